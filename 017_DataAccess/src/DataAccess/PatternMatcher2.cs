/*
 * Holds a regex pattern together with options built from a bit mask. Match runs the pattern over
 * the input and wraps the result in a MatchFormatter. Replace relies on Match and rewrites the
 * input only when that result reports itself complete.
 */
using System.Text.RegularExpressions;

namespace DataAccess
{
	internal sealed class PatternMatcher2
	{
		private RegexOptions options;

		private FeedSession.StringHolder pattern;

		public PatternMatcher2(string a) : this(a, 0)
		{
		}

		public PatternMatcher2(string a, int b)
		{
			pattern = new FeedSession.StringHolder();
			options = RegexOptions.None;
			pattern.Text = ResponseParser.DecodeStringAlternate(2, 333513040, 'À');
			options = RegexOptions.None;
			// Bit 1 selects Singleline and takes precedence over bit 2, so Multiline is set only
			// when bit 1 is clear. For example, b = 3 gives Singleline only. Bit 4 adds IgnoreCase
			// on its own.
			if ((b & 1) == 1)
			{
				options |= RegexOptions.Singleline;
			}
			else if ((b & 2) == 2)
			{
				options |= RegexOptions.Multiline;
			}

			if ((b & 4) == 4)
			{
				options |= RegexOptions.IgnoreCase;
			}

			options |= RegexOptions.CultureInvariant;
			pattern.Text = a;
		}

		public MatchFormatter Match(string a)
		{
			return new MatchFormatter(a, EvdeFen.Functions.GETUTCDATE.RegexMatches<string, string>(a, pattern.Text, options, 466, 393));
		}

		public static string Replace(string a, string b, string c)
		{
			MatchFormatter match = new PatternMatcher2(b).Match(a);
			// When the match is not complete, the input a is returned unchanged.
			return match.IsComplete() ? match.FormatText(c) : a;
		}
	}
}
