namespace App.Messaging
{
	/// <summary>
	/// One attribute read by MarkupParser: local name (iln), namespace URI, prefix and value (B).
	/// </summary>
	internal sealed class AttributeNode
	{
		internal string iln;
		internal string B;
		private string namespaceUri;
		private string prefix;

		public AttributeNode(string localName, string uri, string namePrefix, string value)
		{
			iln = localName;
			namespaceUri = uri;
			prefix = namePrefix;
			B = value;
		}

		public string r()
		{
			return iln;
		}

		public string g()
		{
			return B;
		}

		public string Q()
		{
			return prefix;
		}

		public string GetName()
		{
			return iln;
		}

		public string GetValue()
		{
			return B;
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
