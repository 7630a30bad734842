using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
	/// <summary>
	/// The engine's localized messages, looked up by the keys in LocalizeConstants (the SQL
	/// expansion errors TableCollectingVisitor raises). Hidden strings: the table and the keys are
	/// not part of the first commit and stay unfilled, so a lookup fails as the string decoders' do.
	/// </summary>
	internal static class Locale
	{
		private static JavaHashtable<string, string> Messages;

		public static string Lookup(string key)
		{
			return Messages.Get(key);
		}
	}

	internal static class LocalizeConstants
	{
		public static readonly string SqlExpandUnspecifiedError;

		public static readonly string SqlExpandExistsClauseError;

		public static readonly string SqlExpandInClauseError;
	}
}
