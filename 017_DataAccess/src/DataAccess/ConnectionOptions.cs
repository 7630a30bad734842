using App.Messaging;

namespace DataAccess
{
	/// <summary>
	/// The names of one script keyword (017's twin of 015's KeywordMatcher, on 017's TreeNode): its
	/// plain name, its qualified names under the script namespaces, and its aliases.
	/// </summary>
	internal sealed class ConnectionOptions
	{
		private string name;
		private string[] qualifiedNames;
		private string[] aliases;

		public ConnectionOptions(string name, string first, string second, string third, string[] aliases)
		{
			this.name = name;
			this.qualifiedNames = new string[] { first, second, third };
			this.aliases = aliases;
		}

		/// <summary>
		/// The keyword's name under the element's prefix: the qualified name given for that
		/// namespace, else prefix:name. An element without a prefix is in the script namespace.
		/// </summary>
		public string BuildQueryText(TreeNode node)
		{
			string prefix = KeywordMatcher.GetPrefix(null);
			if (node != null && !StringUtil.IsNullOrEmpty(node.GetItemsText()))
			{
				prefix = node.GetItemsText();
			}
			for (int i = 0; i < qualifiedNames.Length; i++)
			{
				if (!StringUtil.IsNullOrEmpty(qualifiedNames[i]) && prefix.Equals(KeywordMatcher.GetPrefix(qualifiedNames[i])))
				{
					return qualifiedNames[i];
				}
			}
			return prefix + ":" + (StringUtil.IsNullOrEmpty(name) && node != null ? node.GetKeyText() : name);
		}

		/// <summary>
		/// The keyword's name under the prefix of the given name (015's KeywordMatcher.GetPrefixedName):
		/// the qualified name given for that namespace, else prefix:name.
		/// </summary>
		public string ResolveAlias(string qualifiedName)
		{
			string prefix = KeywordMatcher.GetPrefix(qualifiedName);
			for (int i = 0; i < qualifiedNames.Length; i++)
			{
				if (!StringUtil.IsNullOrEmpty(qualifiedNames[i]) && prefix.Equals(KeywordMatcher.GetPrefix(qualifiedNames[i])))
				{
					return qualifiedNames[i];
				}
			}
			return prefix + ":" + name;
		}

		/// <summary>
		/// Whether an element's local name is this keyword or one of its aliases, ignoring case.
		/// </summary>
		public bool IsExcludedName(string localName)
		{
			return new KeywordMatcher(name, null, null, aliases).Matches(localName);
		}

		public static string BuildPath(string qualifiedName, string name)
		{
			return KeywordMatcher.Qualify(qualifiedName, name);
		}

		/// <summary>
		/// Only elements in the script namespaces are parsed as elements.
		/// </summary>
		public static void WriteHeader(EntityEncoder parser)
		{
			parser.Record(KeywordMatcher.MirorelPrefix);
			parser.Record(KeywordMatcher.ApiPrefix);
		}

		internal sealed class ReadBuffer
		{
			internal int Count;
			internal byte[] Data;
			internal ulong Position;
			internal bool IsComplete;
		}

		internal sealed class TokenInfo
		{
			internal string Text;
			internal int Start;
			internal int Length;
		}
	}
}
