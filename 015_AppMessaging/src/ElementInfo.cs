namespace App.Messaging
{
	/// <summary>
	/// The name parts of an element or attribute: Prefix, LocalName, NamespaceUri
	/// and the name as written (Name, prefix:local).
	/// </summary>
	internal sealed class ElementInfo
	{
		internal string Prefix = "";
		internal string LocalName = "";
		internal string NamespaceUri = "";
		internal string Name = "";

		public ElementInfo()
		{
		}

		/// <summary>
		/// A name without prefix or namespace.
		/// </summary>
		public ElementInfo(string name)
		{
			LocalName = name ?? "";
			Name = LocalName;
		}

		public ElementInfo(string prefix, string localName, string uri)
		{
			Prefix = prefix ?? "";
			LocalName = localName ?? "";
			NamespaceUri = uri ?? "";
			Name = GetQualifiedName();
		}

		public ElementInfo(string prefix, string localName, string uri, string name)
		{
			Prefix = prefix ?? "";
			LocalName = localName ?? "";
			NamespaceUri = uri ?? "";
			Name = name ?? "";
		}

		/// <summary>
		/// A copy (of nothing: an empty name).
		/// </summary>
		public ElementInfo(ElementInfo source)
		{
			if (source != null)
			{
				Prefix = source.Prefix;
				LocalName = source.LocalName;
				NamespaceUri = source.NamespaceUri;
				Name = source.Name;
			}
		}

		/// <summary>
		/// The prefix; the written name follows.
		/// </summary>
		public void SetPrefix(string prefix)
		{
			Prefix = prefix ?? "";
			Name = GetQualifiedName();
		}

		/// <summary>
		/// The local name; the written name follows.
		/// </summary>
		public void SetLocalName(string localName)
		{
			LocalName = localName ?? "";
			Name = GetQualifiedName();
		}

		/// <summary>
		/// prefix:local, or the local name alone when there is no prefix.
		/// </summary>
		public string GetQualifiedName()
		{
			return Prefix.Length > 0 ? Prefix + ":" + LocalName : LocalName;
		}

		/// <summary>
		/// Whether the name is this one: as written, or as the local name when it has no prefix.
		/// </summary>
		public bool Matches(string name)
		{
			if (name.Equals(Name) || name.Equals(GetQualifiedName()))
				return true;
			return name.IndexOf(':') < 0 && name.Equals(LocalName);
		}
	}
}
