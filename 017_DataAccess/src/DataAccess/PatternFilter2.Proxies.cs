using System.Text.RegularExpressions;

namespace DataAccess
{
	/// <summary>
	/// The regular expression proxy MIRORELRegex calls; PatternFilter2 itself stands in the left-out
	/// BlockEncoder2.cs.
	/// </summary>
	internal partial class PatternFilter2
	{
		internal static bool IsMatch<T0, T1>(T1 input, T0 pattern, RegexOptions options, char key1, short key2) where T0 : class where T1 : class
		{
			return Regex.IsMatch((string)(object)input, (string)(object)pattern, options);
		}
	}
}
