/*
 * Plain holder of rendering settings as public mutable fields. String fields start null, limit and
 * attempts start at -1 and timeoutSeconds at 60. Three static integers number the read, write and
 * append modes 0 to 2.
 */
namespace App.Messaging { 
	internal class RenderOptions {

		public string source;
		public string category;
		public string description;
        public string title;
        public string filter;
        public string format;
        public string cookie;
        public string charset;
        public string mimeType;
        public string proxyHeader;
        public string origin;
        public string tag;
        public string label;
        public string note;
        public int limit = -1;
		public int timeoutSeconds= 60;
		public int attempts = -1;

        public static int ModeRead = 0;
        public static int ModeWrite = 1;
        public static int ModeAppend = 2;
	}

}
