#if(WEB)
using System;
namespace DataAccess{
	/// <summary>
	/// This class provides a way to call a MIRORELFile service.
	/// </summary>
	sealed partial class HttpFileService2 : MelmeTro.MIRORELFileService{
        #region internal class ResourceLocator
        internal sealed class ResourceLocator
        {
            private string host;
            private int port;
            private string bucket;
            private string contentType;
            private bool isVirtualHost;
            private string secretKey;
            private string accessKey;
            private string subResource;
            private string path = "/";

            public ResourceLocator(string Addr)
            {
                Uri uri = new Uri(Addr);

                this.host = uri.Host;
                this.port = uri.Port;

                this.SetPath(uri.AbsolutePath);
                this.ParseQuery(uri);
            }
            public ResourceLocator()
            {
                this.path = "/";
            }
            public string ReadPath()
            {
                return this.bucket;
            }
            public string ReadHost()
            {
                return this.secretKey;
            }
            public string ReadRequestPath()
            {
                return this.accessKey;
            }
            public string ReadQuery()
            {
                return this.path;
            }
            public string ReadLocation()
            {
                return this.subResource;
            }
            public string ReadScheme()
            {
                return this.contentType;
            }
            public string BuildQuery()
            {
                if (string.IsNullOrEmpty(this.subResource))
                {
                    return "";
                }
                return "?" + ReadLocation();
            }
            public ResourceLocator Clone()
            {
                ResourceLocator b = new ResourceLocator();
                b.bucket = this.bucket;
                b.port = this.port;
                b.secretKey = this.secretKey;
                b.accessKey = ReadRequestPath();
                b.host = this.host;
                b.path = "/";
                return b;
            }
            public Uri ToUri()
            {
                UriBuilder uri = new UriBuilder();
                uri.Host = this.host;
                uri.Port = this.port;
                uri.Path = this.path;
                uri.Query = this.BuildQuery();
                return uri.Uri;
            }
            private void SetPath(string value)
            {
                this.isVirtualHost = this.IsVirtualHost();
                this.path = value;
                if (this.isVirtualHost)
                {
                    return;
                }
                if (value.StartsWith("/"))
                {
                    value = value.Substring(1);
                }
                int idx = value.IndexOf('/');
                if (idx > 0)
                {
                    this.bucket = value.Substring(0, idx);
                }
                else if (idx < 0 && value.Length > 0)
                {
                    this.bucket = value;
                }
            }
            private bool IsVirtualHost()
            {
                if (!this.host.EndsWith(".storage.example", StringComparison.CurrentCultureIgnoreCase))
                {
                    return false;
                }
                this.bucket = this.host.Substring(0, this.host.Length - ".storage.example".Length);
                return true;
            }
            private void ParseQuery(Uri uri)
            {
                App.Messaging.ObjectList3 pairs = App.Messaging.NameValuePair.ParseAll(uri.Query, '&');
                foreach (App.Messaging.NameValuePair pair in pairs)
                {
                    if (pair.MatchesName("ContentType"))
                    {
                        this.contentType = pair.GetValue();
                        continue;
                    }
                    if (pair.MatchesName("SecretKey") || pair.MatchesName("Password"))
                    {
                        this.secretKey = pair.GetValue();
                        continue;
                    }
                    if (pair.MatchesName("AccessKey"))
                    {
                        this.accessKey = pair.GetValue();
                    }
                }
                if (string.IsNullOrEmpty(this.secretKey))
                {
                    throw new MelmeTro.MIRORELException("ALERT_RSBFILE_NOSECRETKEY", "A secret key is required.");
                }
                if (string.IsNullOrEmpty(this.accessKey))
                {
                    throw new MelmeTro.MIRORELException("ALERT_RSBFILE_NOACCESSKEY", "An access key is required.");
                }
                this.secretKey = this.secretKey.Replace(' ', '+');
            }
        }
        #endregion
    }
}
#endif //WEB
