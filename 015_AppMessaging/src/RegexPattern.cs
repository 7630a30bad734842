/*
 * Stores a pattern string and translated RegexOptions, and builds no Regex object of its own; each
 * call passes both to the static Regex methods. Matches wraps the resulting collection in a
 * RegexMatchCursor, and Replace uses that cursor to rebuild the string.
 */
using System.Text.RegularExpressions;

namespace App.Messaging
{
    #region
    sealed class RegexPattern
    {
        #region Declarations
        public const int OptionNone = 0;


        public const int OptionSingleLine = 1;


        public const int OptionMultiLine = 2;


        public const int OptionIgnoreCase = 4;

        string pattern = "";
        RegexOptions options;
        #endregion
        #region Static Methods
        public static string Replace(string input, string pattern, string replacement)
        {
            // Flags 0 give case-sensitive matching with only CultureInvariant. The no-match check
            // is needed because ReplaceAll requires at least one match.
            RegexPattern regex = new RegexPattern(pattern, 0);
            RegexMatchCursor cursor = regex.Matches(input);
            if (!cursor.HasAnyMatch())
            {
                return input;
            }

            return cursor.ReplaceAll(replacement);
        }
        #endregion
        #region Methods
        public RegexPattern(string pattern) : this(pattern, 0)
        {
        }

        public RegexPattern(string pattern, int flags)
        {
            options = RegexOptions.None;
            // Flag 1 wins over flag 2, so when both are set only Singleline applies. Example:
            // flags 7 give Singleline, IgnoreCase and CultureInvariant.
            if ((flags & 1) == 1)
            {
                options |= RegexOptions.Singleline;
            }
            else if ((flags & 2) == 2)
            {
                options |= RegexOptions.Multiline;
            }

            if ((flags & 4) == 4)
            {
                options |= RegexOptions.IgnoreCase;
            }

            // CultureInvariant is added for every flag value.
            options |= RegexOptions.CultureInvariant;
            this.pattern = pattern;
        }

        public string GetPattern()
        {
            return this.pattern;
        }

        public bool IsMatch(string input)
        {
            return Regex.IsMatch(input, this.pattern, options);
        }

        public RegexMatchCursor Matches(string input)
        {
            return new RegexMatchCursor(input, Regex.Matches(input, this.pattern, options));
        }
        #endregion
    }
    #endregion
}
