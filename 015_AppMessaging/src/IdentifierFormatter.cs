using EvdeFen.Sql;

namespace App.Messaging
{
	/// <summary>
	/// Readies a name for its quotes: a closing quote inside the name is doubled, and where the
	/// target stores identifiers in upper or lower case the name takes that case first.
	/// </summary>
	internal static class IdentifierFormatter
	{
		public static string Format(string name, RebuildOptions options)
		{
			if (string.IsNullOrEmpty(name) || options == null)
			{
				return name;
			}
			if (options.GetStoresUpperCaseIdentifiers())
			{
				name = name.ToUpper();
			}
			else if (options.GetStoresLowercaseIdentifiers())
			{
				name = name.ToLower();
			}
			string open;
			string close;
			if (options.SplitPattern(out open, out close))
			{
				name = Escape(name, open, close);
			}
			return name;
		}

		public static string Escape(string name, string open, string close)
		{
			if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(close))
			{
				return name;
			}
			return name.Replace(close, close + close);
		}
	}
}
