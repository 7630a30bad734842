namespace App.Messaging
{
	/// <summary>
	/// One attribute read by MarkupParser: local name, namespace URI, prefix and value.
	/// </summary>
	internal sealed class AttributeNode
	{
		internal string LocalName;
		internal string Value;
		private string namespaceUri;
		private string prefix;

		public AttributeNode(string localName, string uri, string namePrefix, string value)
		{
			LocalName = localName;
			namespaceUri = uri;
			prefix = namePrefix;
			Value = value;
		}

		public string GetName()
		{
			return LocalName;
		}

		public string GetValue()
		{
			return Value;
		}

		public string GetPrefix()
		{
			return prefix;
		}

		public string GetNamespace()
		{
			return namespaceUri;
		}
	}
}
