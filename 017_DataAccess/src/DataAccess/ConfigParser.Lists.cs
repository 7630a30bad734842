using MelmeTro.core.j2cs;

namespace DataAccess
{
	internal sealed partial class ConfigParser
	{
		/// <summary>
		/// The keys of a table, as 015's MirorelHelpers.GetBasicResult gives them.
		/// </summary>
		internal static JavaEnumeration GetKeyEnumerator(JavaHashtable table)
		{
			return table.Keys();
		}

		/// <summary>
		/// The trimmed, non-empty parts of a list split at any of the separators (015's
		/// MirorelHelpers.SplitTokens; null separators are its defaults).
		/// </summary>
		internal static JavaVector SplitList(string text, string separators)
		{
			return new JavaVector(App.Messaging.MirorelHelpers.SplitTokens(text, separators));
		}

		/// <summary>
		/// Whether text matches the wildcard pattern ('*', '?', '[...]'), ignoring case; used for
		/// file name filters, item names and error codes.
		/// </summary>
		internal static bool MatchesIgnoreCase(string text, string pattern)
		{
			return PatternMatcher.IsPatternMatchWithOption(text, pattern, true);
		}
	}
}
