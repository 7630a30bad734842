/*
 * Case-insensitive helpers for column names and aliases; string.Compare with ignoreCase uses the
 * current culture, and a null or empty name counts as missing.
 */
namespace App.Messaging
{
	internal class IdentifierComparison
	{
		public static int CompareIgnoreCase(string left, string right)
		{
			return string.Compare(left, right, ignoreCase: true);
		}

		public static bool EqualsIgnoreCase(string left, string right)
		{
			return CompareIgnoreCase(left, right) == 0;
		}

		public static bool IsNullOrEmptyName(string name)
		{
			return name == null || name.Length == 0;
		}
	}
}
