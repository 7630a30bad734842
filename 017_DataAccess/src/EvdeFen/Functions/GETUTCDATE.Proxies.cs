namespace EvdeFen.Functions
{
	partial class GETUTCDATE
	{
		internal static System.Text.RegularExpressions.MatchCollection RegexMatches<T0, T1>(T0 input, T1 pattern, System.Text.RegularExpressions.RegexOptions options, int key1, int key2) where T0 : class where T1 : class
		{
			return System.Text.RegularExpressions.Regex.Matches((string)(object)input, (string)(object)pattern, options);
		}

		internal static System.Text.RegularExpressions.MatchCollection FindMatches<T0, T1>(T0 input, T1 pattern, System.Text.RegularExpressions.RegexOptions options, int key1, int key2) where T0 : class where T1 : class
		{
			return System.Text.RegularExpressions.Regex.Matches((string)(object)input, (string)(object)pattern, options);
		}
	}
}
