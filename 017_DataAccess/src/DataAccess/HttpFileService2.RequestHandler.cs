#if(WEB)
using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;
namespace DataAccess{
	/// <summary>
	/// This class provides a way to call a MIRORELFile service.
	/// </summary>
	sealed partial class HttpFileService2 : MelmeTro.MIRORELFileService{
        #region private class HttpRequestHandler
        private sealed class HttpRequestHandler
        {
            ResourceLocator Locator_;
            HttpWebRequest Req_;
            HttpWebResponse Resp_;

            public HttpRequestHandler(ResourceLocator locator)
            {
                this.Locator_ = locator;
                this.Initialize();
            }
            private void Initialize()
            {
                this.Req_ = (HttpWebRequest)System.Net.WebRequest.Create(this.Locator_.ToUri());
                this.Req_.Timeout = 500000;
            }
            public Stream GetStream()
            {
                Req_.Method = "GET";
                FetchResponse();
                return Resp_.GetResponseStream();
            }
            public HttpWebResponse GetResponse()
            {
                Req_.Method = "HEAD";
                FetchResponse();
                return Resp_;
            }
            public Stream GetRequestStream()
            {
                Req_.Method = "POST";
                if (!string.IsNullOrEmpty(Locator_.ReadScheme()))
                {
                    Req_.ContentType = Locator_.ReadScheme();
                }
                return Req_.GetRequestStream();
            }
            public void SetRequestHeaders()
            {
                Req_.Method = "DELETE";
                FetchResponse();
                Resp_.Close();
            }
            public void PrepareEmptyRequest()
            {
                Req_.Method = "POST";
                Req_.ContentLength = 0;
                FetchResponse();
                Resp_.Close();
            }
            public void FetchResponse()
            {
                this.Req_.Headers.Add("X-RSS-Date", DateTime.UtcNow.ToString("r"));
                SignRequest();
                try
                {
                    this.Resp_ = (HttpWebResponse)this.Req_.GetResponse();
                }
                catch (WebException e)
                {
                    if (e.Response == null)
                        throw;
                    throw CreateException(e.Response);
                }
            }
            private void SignRequest()
            {
                if (string.IsNullOrEmpty(Locator_.ReadHost()))
                {
                    return;
                }
                StringBuilder builder = new StringBuilder();
                builder.Append(this.Req_.Method);
                builder.Append('\n');
                builder.Append('\n');
                builder.Append(this.Req_.ContentType);
                builder.Append('\n');
                builder.Append('\n');
                builder.Append(this.BuildCanonicalHeaders());
                builder.Append(this.BuildCanonicalResource());
                this.Req_.Headers["Authorization"] = "RSS " + Locator_.ReadRequestPath() + ":" + ComputeSignature(builder.ToString());
            }
            private string BuildCanonicalHeaders()
            {
                List<string> keys = new List<string>();
                foreach (string key in this.Req_.Headers.Keys)
                {
                    if (key.StartsWith("X-RSS"))
                        keys.Add(key);
                }

                keys.Sort();

                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < keys.Count; i++)
                {
                    string val = this.Req_.Headers.Get(keys[i]);
                    builder.Append(keys[i].ToLowerInvariant()).Append(':');
                    val = val.Trim(new char[0]);
                    val = val.Replace(" ", "+");
                    val = val.Replace("%20", "+");
                    val = val.Replace("+", "%20");
                    builder.Append(val).Append('\n');
                }
                return builder.ToString();
            }
            private string BuildCanonicalResource()
            {
                string resource = "/" + Locator_.ReadPath();
                string path = Locator_.ReadQuery();
                if (!string.IsNullOrEmpty(path))
                {
                    if (!path.StartsWith("/"))
                    {
                        resource = resource + '/';
                    }
                    resource = resource + path;
                }
                return resource + Locator_.BuildQuery();
            }
            private string ComputeSignature(string a)
            {
                System.Diagnostics.Debug.WriteLine(a);
                byte[] key = Encoding.UTF8.GetBytes(Locator_.ReadHost());
                using (HMACSHA1 hmac = new HMACSHA1(key))
                {
                    byte[] utf8string = Encoding.UTF8.GetBytes(a);
                    return Convert.ToBase64String(hmac.ComputeHash(utf8string));
                }
            }
            private Exception CreateException(WebResponse resp)
            {
                string code = null;
                string message = null;
                using (Stream s = resp.GetResponseStream())
                {
                    using (XmlTextReader reader = new XmlTextReader(s))
                    {
                        reader.DtdProcessing = DtdProcessing.Ignore;
                        reader.XmlResolver = null;
                        while (reader.Read())
                        {
                            if (reader.NodeType != XmlNodeType.Element)
                                continue;
                            string name = reader.LocalName;
                            if (name == null)
                                continue;
                            if (name == "Code" || name == "ErrorCode")
                            {
                                code = reader.ReadElementString();
                                if (reader.NodeType != XmlNodeType.Element)
                                {
                                    reader.ReadToNextSibling("Message");
                                }
                                message = reader.ReadElementString();
                            }
                        }
                    }
                }
                return new MelmeTro.MIRORELException("ALERT_RSBFILE_REQUESTFAILED", string.Format("{0}: {1}", code, message));
            }
        }
        #endregion
    }
}
#endif //WEB
