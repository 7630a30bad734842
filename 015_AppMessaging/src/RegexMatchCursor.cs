/*
 * Walks a precomputed MatchCollection over its input string to build replacement text piece by
 * piece. Reset moves to the first match and records whether one exists. MoveNext advances while
 * keeping the end of the previous match, so GetPrefix gives the text between two matches and
 * GetSuffix the text after the current one. ReplaceAll combines these into a full replace.
 */
using System.Text.RegularExpressions;

namespace App.Messaging
{
    #region
    sealed class RegexMatchCursor
    {
        #region Declarations
        private MatchCollection matches;
        private int matchIndex;
        private Match current;
        private int matchStart;
        private int matchEnd;
        private int previousEnd;
        /// <summary>
        /// Set only by Reset, so HasAnyMatch and HasInitialMatch report whether a first match
        /// exists, not whether the cursor is still on one.
        /// </summary>
        private bool hasMatch;

        string input = "";
        #endregion
        #region Methods
        public RegexMatchCursor(string input, MatchCollection matches)
        {
            this.input = input;
            this.matches = matches;
            Reset();
        }

        public bool HasAnyMatch()
        {
            return hasMatch;
        }

        public bool MoveNext()
        {
            bool found = false;
            if (this.matches != null)
            {
                found = matchIndex < this.matches.Count;
                if (found)
                {
                    current = this.matches[matchIndex++];
                    previousEnd = matchEnd;
                    matchStart = current.Index;
                    matchEnd = matchStart + current.Length;
                }
                else
                {
                    // After the last match current is null, but matchStart and matchEnd keep the
                    // last match's positions for GetSuffix.
                    current = null;
                }
            }

            return found;
        }

        public bool HasInitialMatch()
        {
            return hasMatch;
        }

        public bool IsGroupEmpty(int group)
        {
            string value = GetGroupValue(group);
            return value == null || value.Length == 0;
        }

        /// <summary>
        /// Needs a current match, so call it only after Reset or MoveNext has found one.
        /// </summary>
        public string GetGroupValue(int group)
        {
            return current.Groups[group].Value;
        }

        public void Reset()
        {
            matchIndex = 0;
            current = null;
            matchStart = 0;
            matchEnd = 0;
            previousEnd = 0;
            hasMatch = MoveNext();
        }

        public string GetPrefix()
        {
            return StringHelper.Substring(input, previousEnd, matchStart);
        }

        public void AppendReplacement(TextBuilder builder, string replacement)
        {
            builder.Append(current.Result(replacement));
        }

        public string GetReplacement(string replacement)
        {
            TextBuilder builder = new TextBuilder();
            AppendReplacement(builder, replacement);
            return builder.ToString();
        }

        public string GetSuffix()
        {
            return StringHelper.Substring(input, matchEnd);
        }

        /// <summary>
        /// Requires at least one match, since the first AppendReplacement runs before MoveNext is
        /// checked. Example: "a1b2" with matches for \d and replacement "[$0]" appends "a", "[1]",
        /// "b", "[2]" and an empty suffix, giving "a[1]b[2]". The final Reset puts the cursor back
        /// on the first match.
        /// </summary>
        public void AppendAllReplacements(TextBuilder builder, string replacement)
        {
            Reset();
            do
            {
                builder.Append(GetPrefix());
                AppendReplacement(builder, replacement);
            } while (MoveNext());

            builder.Append(GetSuffix());
            Reset();
        }

        public string ReplaceAll(string replacement)
        {
            TextBuilder builder = new TextBuilder();
            AppendAllReplacements(builder, replacement);
            return builder.ToString();
        }
        #endregion
    }
    #endregion
}
