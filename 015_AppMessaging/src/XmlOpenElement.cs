namespace App.Messaging
{
	/// <summary>
	/// An element an XML writer has open: its prefix, local name and namespace, the namespace
	/// declarations made on it (Declarations, NamespaceEntry), and whether it holds text (HasText).
	/// </summary>
	internal sealed class XmlOpenElement
	{
		internal string Prefix;
		internal bool HasText;
		internal ObjectList3 Declarations = new ObjectList3();
		private readonly string localName;
		private readonly string namespaceUri;

		public XmlOpenElement(string prefix, string localName, string namespaceUri)
		{
			Prefix = prefix ?? "";
			this.localName = localName ?? "";
			this.namespaceUri = namespaceUri ?? "";
		}

		/// <summary>
		/// Declares the prefix for the namespace on this element.
		/// </summary>
		public NamespaceEntry Declare(string prefix, string uri)
		{
			NamespaceEntry entry = new NamespaceEntry(uri, prefix);
			Declarations.Add(entry);
			return entry;
		}

		/// <summary>
		/// The declaration of the prefix on this element, or null.
		/// </summary>
		public NamespaceEntry FindDeclaration(string prefix)
		{
			for (int index = 0; index < Declarations.Size(); index++)
			{
				NamespaceEntry entry = (NamespaceEntry)Declarations.Get(index);
				if (entry.GetPrefix().Equals(prefix ?? ""))
				{
					return entry;
				}
			}
			return null;
		}

		/// <summary>
		/// The name as written in the end tag.
		/// </summary>
		public string GetQualifiedName()
		{
			return Prefix.Length > 0 ? Prefix + ":" + localName : localName;
		}
	}
}
