/*
 * Holds a pattern and option flags for the .NET Regex engine and hands matching to the static
 * Regex methods, which take the pattern text on each call. Match wraps the results in a
 * MatchEnumerator.
 */
using System.Text.RegularExpressions;

namespace App.Messaging
{
    internal sealed class PatternMatcher
    {
        /// <summary>
        /// No special options.
        /// </summary>
        public const int None = 0;
        /// <summary>
        /// Single line mode.
        /// </summary>
        public const int SingleLine = 1;
        /// <summary>
        /// Multiline mode.
        /// </summary>
        public const int Multiline = 2;
        /// <summary>
        /// Case insensitive.
        /// </summary>
        public const int IgnoreCase = 4;

        private RegexOptions options;

        public PatternMatcher(string pattern) : this(pattern, 0) {}

        private string patternText = "";

        public PatternMatcher(string pattern, int flags) {
            options = RegexOptions.None;
            // SingleLine wins over Multiline, so flags 3 yields only RegexOptions.Singleline.
            // IgnoreCase combines with either, and CultureInvariant is always added.
            if ((flags & SingleLine) == SingleLine)
                options |= RegexOptions.Singleline;
            else if ((flags & Multiline) == Multiline)
                options |= RegexOptions.Multiline;
            if ((flags & IgnoreCase) == IgnoreCase)
                options |= RegexOptions.IgnoreCase;
            options |= RegexOptions.CultureInvariant;
            patternText = pattern;
        }

        public string GetPattern() {
            return patternText;
        }

        public bool IsMatch(string input) {
            return Regex.IsMatch(input, patternText, options);
        }

        public MatchEnumerator Match(string input) {
            return new MatchEnumerator(input, Regex.Matches(input, patternText, options));
        }

        /// <summary>
        /// Each match is replaced through Match.Result, so $1-style substitutions in the
        /// replacement are expanded.
        /// </summary>
        public static string ReplaceMatch(string input, string pattern, string replacement) {
            PatternMatcher matcher = new PatternMatcher(pattern, 0);
            MatchEnumerator matches = matcher.Match(input);
            // Returning early keeps ReplaceAll from running without a current match, and with no
            // match the input comes back unchanged.
            if (!matches.HasMatch())
                return input;
            return matches.ReplaceAll(replacement);
        }
    }
}
