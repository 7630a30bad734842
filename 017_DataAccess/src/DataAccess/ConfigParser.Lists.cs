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
	}
}
