namespace App.Messaging {

    /// <summary>
    /// URI class
    /// </summary>
    internal class UriWrapper {
        private System.Uri A;

        public UriWrapper(string spec) {
            // Throws for a relative or malformed spec; the URI must be absolute.
            A = new System.Uri(spec);
        }

        /// <summary>
        /// Gets the host.
        /// </summary>
        public string GetHost() {
            return A.Host;
        }

        /// <summary>
        /// Gets the path.
        /// </summary>
        public string GetAbsolutePath() {
            return A.AbsolutePath;
        }

        /// <summary>
        /// Gets the local path.
        /// </summary>
        public string GetLocalPath() {
            return A.LocalPath;
        }

        /// <summary>
        /// Gets the port.
        /// </summary>
        public int GetPort() {
            return A.Port;
        }

        /// <summary>
        /// Returns -1 for schemes other than http, https, ftp and ssh.
        /// </summary>
        private int GetDefaultPort() {
            string scheme = GetScheme();
            int defaultPort = -1;
            if (scheme.Equals("http")) {
                defaultPort = 80;
            } else if (scheme.Equals("https")) {
                defaultPort = 443;
            } else if (scheme.Equals("ftp")) {
                defaultPort = 21;
            } else if (scheme.Equals("ssh")) {
                defaultPort = 22;
            }
            return defaultPort;
        }

        /// <summary>
        /// Gets the scheme.
        /// </summary>
        public string GetScheme() {
            return A.Scheme;
        }

        /// <summary>
        /// Determines whether the scheme name of this URI references the default port number.
        /// </summary>
        public bool IsDefaultPort() {
            return A.IsDefaultPort;
        }

        /// <summary>
        /// Gets the parent URI.
        /// </summary>
        public string GetDirectoryUri() {
            return BuildDirectoryUri(false);
        }

        /// <summary>
        /// Gets the parent URI.
        /// </summary>
        public string BuildDirectoryUri(bool detailsPath) {
            System.Uri baseURI;
            // A path judged by this check goes up one level with ".."; otherwise "." gives the
            // containing folder.
            if (StringUtil.DirectoryExists(A.AbsolutePath)) {
                baseURI = new System.Uri(A, "..");
            } else {
                baseURI = new System.Uri(A, ".");
            }
            if (detailsPath) {
                return baseURI.Scheme + System.Uri.SchemeDelimiter + baseURI.Host + (baseURI.Port != -1 ? ":" + baseURI.Port : "") + baseURI.AbsolutePath;
            }
            return baseURI.AbsoluteUri;
        }

        /// <summary>
        /// Resolve relative URI to this URI.
        /// </summary>
        public string Resolve(string relativeURI) {
            return this.ResolveUri(relativeURI, false);
        }

        /// <summary>
        /// Resolve relative URI to this URI.
        /// </summary>
        public string ResolveUri(string relativeURI, bool detailsPath) {
            if (detailsPath) {
                System.Uri newURI = new System.Uri(A, relativeURI);
                return newURI.Scheme + System.Uri.SchemeDelimiter + newURI.Host + (newURI.Port != -1 ? ":" + newURI.Port : "") + newURI.AbsolutePath;
            }
            return new System.Uri(A, relativeURI).AbsoluteUri;
        }
    }
}
