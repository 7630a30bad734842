namespace App.Messaging {
	internal partial class HttpRequestRunner {
		/// <summary>
		/// Names whose values are masked when a request is logged (from the config's sensitive
		/// parameters).
		/// </summary>
		private ItemList<string> hiddenHeaderNames;
	}
}
