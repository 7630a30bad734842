namespace nsoftware.core {
	/// <summary>
	/// Callbacks for each outline header field and for each outline with its level, text, URLs and
	/// other attributes.
	/// </summary>
	public interface IOpmlEvents {
		void FireOPMLHeader(string field, string value);
		void FireOPMLOutline(int level, string text, string typeName, string title, string url, string xmlUrl, string htmlUrl, string created, string description, string otherAttrs);
	}
}
