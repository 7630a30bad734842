namespace App.Messaging
{
	/// <summary>
	/// An element an XML writer has open: its prefix (T), local name and namespace, the namespace
	/// declarations made on it (f, NamespaceEntry), and whether it holds text (A).
	/// </summary>
	internal sealed class XmlOpenElement
	{
		internal string T;
		internal bool A;
		internal ObjectList3 f = new ObjectList3();
		private readonly string localName;
		private readonly string namespaceUri;

		public XmlOpenElement(string prefix, string localName, string namespaceUri)
		{
			T = prefix ?? "";
			this.localName = localName ?? "";
			this.namespaceUri = namespaceUri ?? "";
		}

		/// <summary>
		/// Declares the prefix for the namespace on this element.
		/// </summary>
		public NamespaceEntry j(string prefix, string uri)
		{
			NamespaceEntry entry = new NamespaceEntry(uri, prefix);
			f.Add(entry);
			return entry;
		}

		/// <summary>
		/// The declaration of the prefix on this element, or null.
		/// </summary>
		public NamespaceEntry B(string prefix)
		{
			for (int index = 0; index < f.Size(); index++)
			{
				NamespaceEntry entry = (NamespaceEntry)f.Get(index);
				if (entry.g().Equals(prefix ?? ""))
				{
					return entry;
				}
			}
			return null;
		}

		/// <summary>
		/// The name as written in the end tag.
		/// </summary>
		public string bR()
		{
			return T.Length > 0 ? T + ":" + localName : localName;
		}
	}
}
