#if(WEB)
using System;
using System.IO;
using System.Net;
namespace DataAccess{
	/// <summary>
	/// This class provides a way to call a MIRORELFile service.
	/// </summary>
	sealed partial class HttpFileService2 : MelmeTro.MIRORELFileService{

        #region MIRORELFileService Members

        public Stream Open(string SvcName, string Mode, bool forEdit)
        {
            ValidateMode(Mode);
            ResourceLocator b = GetLocator(SvcName);
            if (Mode.IndexOf('f') >= 0)
            {
                TryCreateDirectory(b.Clone());
            }
            if (Mode.IndexOf('r') >= 0)
            {
                return new HttpRequestHandler(b).GetStream();
            }
            return new HttpStream(b);
        }

        public Stream OpenWrite(string SvcName, string Mode, bool forEdit)
        {
            return this.Open(SvcName, Mode + "&WRITE=1", forEdit);
        }

        public void Move(string SvcName, string Destination)
        {
            ResourceLocator b = GetLocator(SvcName);
            ResourceLocator b2 = GetLocator(Destination);
            HttpRequestHandler agent = new HttpRequestHandler(b);

            using (Stream stream1 = agent.GetStream())
            {
                using (Stream stream2 = new HttpStream(b2))
                {
                    byte[] bytes = new byte[4096];
                    int numRead;
                    while ((numRead = stream1.Read(bytes, 0, bytes.Length)) > 0)
                    {
                        stream2.Write(bytes, 0, numRead);
                    }
                }
            }
            Delete(SvcName);
        }
        public void Delete(string SvcName)
        {
            ResourceLocator b = GetLocator(SvcName);
            HttpRequestHandler agent = new HttpRequestHandler(b);
            agent.SetRequestHeaders();
        }
        public void CreateDir(string SvcName)
        {
            ResourceLocator b = GetLocator(SvcName);
            HttpRequestHandler agent = new HttpRequestHandler(b);
            agent.PrepareEmptyRequest();
        }

        public string GetFileName(string SvcName)
        {
            Uri uri = new Uri(SvcName);
            return Path.GetFileName(uri.AbsolutePath);
        }
        
        public long GetLastModified(string SvcName)
        {
            ResourceLocator b = GetLocator(SvcName);
            HttpRequestHandler agent = new HttpRequestHandler(b);
            using (HttpWebResponse resp = agent.GetResponse())
            {
                DateTime lastModified = resp.LastModified.ToLocalTime();
                return TimeConversions.ToUnixMilliseconds(lastModified.Ticks);
            }
        }

        #endregion


        #region private
        private void TryCreateDirectory(ResourceLocator o)
        {
            try
            {
                HttpRequestHandler agent = new HttpRequestHandler(o);
                agent.PrepareEmptyRequest();
            }
            catch (Exception)
            {
            }
        }

        private void ValidateMode(string mode)
        {
            if (mode.IndexOf('r') >= 0 && mode.IndexOf('w') >= 0)
            {
                throw new MelmeTro.MIRORELException("ALERT_RSBFILE_INVALIDMODE", "Read and write access not currently supported");
            }
            if (mode.IndexOf('+') >= 0)
            {
                throw new MelmeTro.MIRORELException("ALERT_RSBFILE_UNSUPPORTEDMODE", "File not currently supported");
            }
        }
        #endregion
	}
}
#endif //WEB
