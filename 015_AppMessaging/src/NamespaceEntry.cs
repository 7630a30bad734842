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

		public string y()
		{
			return uri;
		}

		public void c(string namespaceUri)
		{
			uri = namespaceUri ?? "";
		}

		public string g()
		{
			return prefix;
		}

		public bool d(string namespaceUri)
		{
			return uri.Equals(namespaceUri ?? "");
		}

		public bool E()
		{
			return written;
		}

		public void g(bool value)
		{
			written = value;
		}
	}
}
