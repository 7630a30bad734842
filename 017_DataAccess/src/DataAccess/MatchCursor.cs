/*
 * Walks a regex match collection over an input string and rebuilds that string into a TextBuffer,
 * copying the text between matches and writing a per-match output for each one. One
 * RegexMatchState holds the read position in the collection and the offsets taken from the current
 * and previous match. AdvanceMatch moves this state forward, and ResetState rewinds it and primes
 * the first match. RenderWith is the entry point: it creates a buffer and passes it to
 * WriteResults.
 */
namespace DataAccess
{
    using System;
    using System.Text.RegularExpressions;

    internal sealed class MatchCursor
    {
        private Match currentMatch;
        private ColumnNameFilter.RegexMatchState state;

        public MatchCursor(string input, MatchCollection matches)
        {
            state = new ColumnNameFilter.RegexMatchState();
            state.StartIndex = 0;
            currentMatch = null;
            state.Length = 0;
            state.Index = 0;
            state.Count = 0;
            state.IsMatch = false;
            state.Pattern = input;
            state.Matches = matches as MatchCollection;
            // ResetState runs the first AdvanceMatch, so a new cursor already points at the first
            // match when one exists.
            this.ResetState();
        }

        public bool IsExhausted()
        {
            // IsMatch is set only by ResetState, so this reports whether the first advance after
            // the last reset found a match, not the outcome of later advances.
            return state.IsMatch;
        }

        public bool AdvanceMatch()
        {
            bool result = false;
            if (state.Matches != null)
            {
                // When Matches is null the method returns false and leaves currentMatch as it was.
                result = state.StartIndex < ValueCounter.GetCount<MatchCollection>(state.Matches, 616, 614);
                if (result)
                {
                    currentMatch = HtmlDetailFormatter.GetMatchAt<MatchCollection>(state.Matches, state.StartIndex++, 699, 733);
                    // Keeps the end offset of the previous match so the text between it and this
                    // match can be sliced; on the first match it is 0.
                    state.Count = state.Index;
                    state.Length = EvdeFen.Sql.SqlLoadMemoryQueryStatement.GetCaptureIndex<Capture>(currentMatch, 534, 'ɚ');
                    state.Index = state.Length + CachedResultStatement.MeasureCapture<Capture>(currentMatch, '(', 122);
                }
                else
                {
                    currentMatch = null;
                }
            }

            return result;
        }

        public bool IsNonStringValue(int index)
        {
            object value = this.GetGroupValue(index);
            // A null value, which GetGroupValue returns for a group value that is not a string,
            // also returns true.
            return (value is string)
                ? execmodel.ExistsExecutor.ParseOrLength<string>((string)value, '˫', '˟') == 0
                : true;
        }

        public string GetGroupValue(int index)
        {
            return nsoftware.IPWorksEncrypt.DefaultEDSAEvents.GetGroupAt<GroupCollection>(RsaSession.GetGroups<Match>(currentMatch, 233, 134), index, 634, 526).Value as string;
        }

        public void ResetState()
        {
            state.StartIndex = 0;
            currentMatch = null;
            state.Length = 0;
            state.Index = 0;
            state.Count = 0;
            state.IsMatch = this.AdvanceMatch();
        }

        public string FormatSegment()
        {
            return StringDecoder.Substring(state.Pattern, state.Count, state.Length) as string;
        }

        public void WriteGroup(TextBuffer buffer, string replacement)
        {
            buffer.Append(ParameterDescriptionBuilder.ExtractMatchResult<string, Match>(currentMatch, replacement, 109, 'P'));
        }

        public string ReadCapture()
        {
            return StringDecoder.SubstringFrom(state.Pattern, state.Index) as string;
        }

        public void WriteResults(TextBuffer buffer, string replacement)
        {
            // Rewinds first so the output always covers the whole collection, whatever earlier
            // advances did.
            this.ResetState();

            if (state.IsMatch)
            {
                do
                {
                    buffer.Append(this.FormatSegment());
                    this.WriteGroup(buffer, replacement);
                }
                while (this.AdvanceMatch());
            }

            // Appends the input from the last stored Index onward; with no matches Index is 0, so
            // the whole input is copied.
            buffer.Append(this.ReadCapture());
            // Leaves the cursor rewound and ready for another call.
            this.ResetState();
        }

        public string RenderWith(string replacement)
        {
            object q1 = new TextBuffer();
            this.WriteResults((TextBuffer)q1, replacement);
            return ((TextBuffer)q1).ToText() as string;
        }

        static MatchCursor()
        {
            // Runs once, before the type is first used.
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
