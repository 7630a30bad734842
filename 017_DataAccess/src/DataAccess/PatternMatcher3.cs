/*
 * Wraps a pattern string and option bits; the constructor maps the bits to RegexOptions, and each
 * call passes the stored text and options to static Regex methods, with ReplacePattern building a
 * matcher with no flags.
 */
using System.Text.RegularExpressions;

namespace DataAccess
{
    /// <summary>
    /// regexp wrapper over System.Text.RegularExpressions
    /// </summary>
    internal sealed class PatternMatcher3
    {
        private System.Text.RegularExpressions.RegexOptions options = System.Text.RegularExpressions.RegexOptions.None;
        private FeedSession.StringHolder pattern = new FeedSession.StringHolder();


        public PatternMatcher3(string a)
            : this(a, 0)
        {
        }

        /// <summary>
        /// Runs once, before the first instance is created or a static member is used.
        /// </summary>
        static PatternMatcher3()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }


        public PatternMatcher3(string a, int b)
        {
            options = RegexOptions.None;
            // Bit 1 wins over bit 2: b = 3 gives Singleline only, while b = 6 gives Multiline and
            // IgnoreCase.
            if ((b & 1) == 1)
                options = options | System.Text.RegularExpressions.RegexOptions.Singleline;
            else if ((b & 2) == 2)
                options = options | System.Text.RegularExpressions.RegexOptions.Multiline;
            if ((b & 4) == 4)
                options = options | System.Text.RegularExpressions.RegexOptions.IgnoreCase;
            // Added whatever b holds, so b = 0 still yields CultureInvariant.
            options = options | System.Text.RegularExpressions.RegexOptions.CultureInvariant;
            pattern.Text = a;
        }
        public bool IsMatch(string a)
        {
            return Regex.IsMatch(a, pattern.Text, options);
        }

        public MatchCursor Match(string a)
        {
            return new MatchCursor(a, Regex.Matches(a, pattern.Text, options));
        }

        public static string ReplacePattern(string a, string b, string c)
        {
            MatchCursor cursor = new PatternMatcher3(b, 0).Match(a);
            // Returns a unchanged unless the cursor reports IsExhausted.
            return (cursor.IsExhausted() ? cursor.RenderWith(c) : a);
        }

    }
}
