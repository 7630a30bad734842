/*
 * Bundles what is needed to reach a DAV server (host, realm, user, password, domain, path and an
 * SSL flag) into an object that is filled by a constructor, read through getters and copied with a
 * shallow Clone.
 */
namespace App.Messaging
{
    sealed internal class DavCredentials : CloneableBase
    {
        private string user;
        private string password;
        private string domain;
        private string realm;
        private string path;
        private string host;
        private bool useSsl;
        public DavCredentials(string host, string realm, string user, string password, string domain, string path,
            bool useSsl)
        {
            this.user = user;
            this.password = password;
            this.domain = domain;
            this.realm = realm;
            this.path = path;
            this.host = host;
            this.useSsl = useSsl;
        }
        /// <summary>
        /// Delegates to the full constructor with useSsl set to false.
        /// </summary>
        public DavCredentials(string host, string realm, string user, string password, string domain, string path)
            : this(host, realm, user, password, domain, path, false)
        {
        }
        /// <summary>
        /// Every string starts as "" and useSsl as false, so getters on a default instance return
        /// empty values, not null.
        /// </summary>
        public DavCredentials()
        {
            user = "";
            password = "";
            domain = "";
            realm = "";
            path = "";
            host = "";
            useSsl = false;
        }
        public string GetUser()
        {
            return user;
        }
        public string GetPassword()
        {
            return password;
        }
        public string GetDomain()
        {
            return domain;
        }
        public string GetRealm()
        {
            return realm;
        }
        public string GetPath()
        {
            return path;
        }
        public string GetHost()
        {
            return host;
        }
        public bool GetUseSsl()
        {
            return useSsl;
        }

        // Clone into a new copy
        public override object Clone()
        {
            // A memberwise copy is enough because every field is a string or a bool, so the clone
            // cannot alter the original.
            return this.MemberwiseClone();
        }
    }
}
