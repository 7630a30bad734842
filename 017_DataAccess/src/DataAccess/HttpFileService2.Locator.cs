#if(WEB)
using System;
namespace DataAccess{
	/// <summary>
	/// This class provides a way to call a MIRORELFile service.
	/// </summary>
	sealed partial class HttpFileService2 : MelmeTro.MIRORELFileService{
        #region private
        #region utils
        private ResourceLocator GetLocator(string uri)
        {
            UriBuilder u = new UriBuilder(uri);
            if (u.Scheme.Equals("tcp"))
            {
                u.Scheme = Uri.UriSchemeHttp;
            }
            else if (u.Scheme.Equals("tcps"))
            {
                u.Scheme = Uri.UriSchemeHttps;
            }
            ResourceLocator b = new ResourceLocator(u.ToString());
            return b;
        }
        #endregion
        #endregion
    }
}
#endif //WEB
