namespace App.Messaging
{
	/// <summary>
	/// A namespace declaration: the URI bound to a prefix (empty for the default namespace), and
	/// whether a writer has already written it out.
	/// </summary>
	internal sealed class NamespaceEntry
	{
		private string uri;
		private string prefix;
		private bool written;

		public NamespaceEntry(string namespaceUri, string namespacePrefix)
		{
			uri = namespaceUri ?? "";
			prefix = namespacePrefix ?? "";
		}

		public string GetUri()
		{
			return uri;
		}

		public void SetUri(string namespaceUri)
		{
			uri = namespaceUri ?? "";
		}

		public string GetPrefix()
		{
			return prefix;
		}

		public bool HasUri(string namespaceUri)
		{
			return uri.Equals(namespaceUri ?? "");
		}

		public bool IsWritten()
		{
			return written;
		}

		public void SetWritten(bool value)
		{
			written = value;
		}
	}
}
