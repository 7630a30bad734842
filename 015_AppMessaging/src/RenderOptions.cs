/*
 * Mutable option holder of public string and int fields. Each field is reachable under its full
 * name or through a short-named property that reads and writes that same field, so a value set
 * through one is seen through the other. String fields start unset, while the ints carry the
 * initial values written on their declarations.
 */
namespace App.Messaging { 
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
		/// <summary>
		/// attempts is the one field without a short-named property, so code that uses only the
		/// short names cannot reach it.
		/// </summary>
		public int attempts = -1;

        // the short names the engine reads them under
        public string R { get { return host; } set { host = value; } }
        public string G { get { return domain; } set { domain = value; } }
        public string O { get { return folder; } set { folder = value; } }
        public string u { get { return root; } set { root = value; } }
        public string fub { get { return credential; } set { credential = value; } }
        public string D { get { return secret; } set { secret = value; } }
        public string m { get { return identity; } set { identity = value; } }
        public string c { get { return label; } set { label = value; } }
        public string a { get { return category; } set { category = value; } }
        public string x { get { return extra; } set { extra = value; } }
        public string j { get { return alias; } set { alias = value; } }
        public string T { get { return title; } set { title = value; } }
        public string P { get { return prefix; } set { prefix = value; } }
        public string N { get { return note; } set { note = value; } }
        public int Q { get { return retries; } set { retries = value; } }
        public int W { get { return timeoutSeconds; } set { timeoutSeconds = value; } }

        /// <summary>
        /// These mode numbers are static and not readonly, so an assignment anywhere changes them
        /// for every user of the class.
        /// </summary>
        public static int ModeRead = 0;
        public static int ModeWrite = 1;
        public static int ModeAppend = 2;
	}

}
