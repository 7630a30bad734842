/*
 * Wraps .NET regular expressions. The constructor turns an integer bit mask into RegexOptions and
 * keeps the pattern. Match runs Regex.Matches over an input and wraps the matches, together with
 * that input, in a MatchResultSet. ReplacePattern builds a matcher with no flags and hands the
 * resulting set the replacement string.
 */
namespace App.Errors
{
    internal sealed class PatternMatcher
    {
        private System.Text.RegularExpressions.RegexOptions regexOptions = System.Text.RegularExpressions.RegexOptions.None;

        private string pattern = "";

        public PatternMatcher(string pattern) : this(pattern, 0)
        {
        }

        public PatternMatcher(string pattern, int options)
        {
            this.regexOptions = System.Text.RegularExpressions.RegexOptions.None;
            // Bit 1 selects Singleline, and bit 2 (Multiline) is checked only when bit 1 is clear,
            // so options 3 yields Singleline alone.
            bool flag = ((options & 1) == 1);
            if (flag)
            {
                this.regexOptions |= System.Text.RegularExpressions.RegexOptions.Singleline;
            }
            else
            {
                flag = ((options & 2) == 2);
                if (flag)
                {
                    this.regexOptions |= System.Text.RegularExpressions.RegexOptions.Multiline;
                }
            }
            // Bit 4 adds IgnoreCase on its own; for example, options 6 gives Multiline plus
            // IgnoreCase.
            flag = ((options & 4) == 4);
            if (flag)
            {
                this.regexOptions |= System.Text.RegularExpressions.RegexOptions.IgnoreCase;
            }
            // CultureInvariant is added whatever the mask holds, so case-insensitive matching does
            // not vary with the current culture.
            this.regexOptions |= System.Text.RegularExpressions.RegexOptions.CultureInvariant;
            this.pattern = pattern;
        }

        public MatchResultSet Match(string input)
        {
            MatchResultSet result = new MatchResultSet(input, System.Text.RegularExpressions.Regex.Matches(input, this.pattern, this.regexOptions));
            return result;
        }

        public static string ReplacePattern(string input, string pattern, string replacement)
        {
            PatternMatcher matcher = new PatternMatcher(pattern, 0);
            MatchResultSet matches = matcher.Match(input);
            string result;
            // When j returns false, the input comes back unchanged; otherwise o builds the result
            // from the replacement.
            bool flag = !matches.j();
            if (flag)
            {
                result = input;
            }
            else
            {
                result = matches.o(replacement);
            }
            return result;
        }
    }
}
