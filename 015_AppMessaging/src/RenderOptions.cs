namespace App.Messaging { 
	/// <summary>
	/// Settings holder with public fields and no checks, which callers read and write directly.
	/// Timeouts are in seconds.
	/// </summary>
	internal class RenderOptions {

		public string host;
		public string domain;
		public string folder;
        public string root;
        public string credential;
        public string secret;
        public string identity;
        public string label;
        public string category;
        public string extra;
        public string alias;
        public string title;
        public string prefix;
        public string note;
        public int retries = -1;
		public int timeoutSeconds= 60;
		public int attempts = -1;

        public static int ModeRead = 0;
        public static int ModeWrite = 1;
        public static int ModeAppend = 2;
	}

}
