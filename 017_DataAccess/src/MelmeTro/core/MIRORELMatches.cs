/*
 * Walks a precomputed regex MatchCollection over its source string like a cursor. For the current
 * match it keeps the span before it (head) and the text after it (tail), so callers can rebuild
 * the input with matches rewritten. Reset rewinds to the first match and MoveNext advances.
 * ReplaceMatches stitches heads, expanded replacements and the final tail into a ByteBuffer.
 */
using MelmeTro.core;
using System;
using System.Text.RegularExpressions;
using MelmeTro.core.j2cs;
using DataAccess;

namespace MelmeTro.core {
    public class MIRORELMatches {
        private MatchCollection matches;
        private int patternIndex;
        private Match currentMatch;
        private int tailStart;
        private bool success = false;
        private string value_Renamed;

        /// <summary>
        /// Offset is where the previous match ended and ReadCount is the current match index;
        /// GetHead passes both to Converter.GetSubstring.
        /// </summary>
        private KeyBlobBase.SignatureState headText = new KeyBlobBase.SignatureState();

        public MIRORELMatches(String input, MatchCollection matches) {
            this.matches = null;
            patternIndex = 0;
            currentMatch = null;
            headText.Offset = headText.ReadCount = 0;
            tailStart = 0;
            success = false;
            value_Renamed = input;
            this.matches = matches;
            Reset();
        }

        public bool Success() {
            return success;
        }

        public bool MoveNext() {
            bool result = false;
            if (matches != null) {
                result = patternIndex < matches.Count;
                if (result) {
                    this.currentMatch = matches[patternIndex++];

                    // For input a1b22c with \d+ matches at 1 (length 1) and 3 (length 2), the
                    // first call gives Offset 0, ReadCount 1, tailStart 2; the second gives Offset
                    // 2, ReadCount 3, tailStart 5.
                    headText.Offset = tailStart;
                    headText.ReadCount = this.currentMatch.Index;
                    tailStart = headText.ReadCount + this.currentMatch.Length;
                } else {
                    this.currentMatch = null;
                }
            }
            return result;
        }

        public bool Matches() {
            return success;
        }

        public bool GetValueIsEmpty(int group) {
            String result = GetValue(group);
            return (result == null) || (result.Length == 0);
        }

        public String GetValue(int group) {
            // Needs a current match; once MoveNext returns false, currentMatch is null and this
            // throws.
            return currentMatch.Groups[group].Value;
        }

        public void Reset() {
            patternIndex = 0;
            currentMatch = null;
            headText.Offset = headText.ReadCount = 0;
            tailStart = 0;
            // success records only whether the collection has at least one match; MoveNext never
            // updates it.
            success = MoveNext();
        }

        public String GetHead() {
            return Converter.GetSubstring(value_Renamed, headText.Offset, headText.ReadCount);
        }

        public void ReplaceMatch(ByteBuffer buffer, String replacement) {
            // Match.Result expands substitutions such as $1 in the replacement against this match.
            buffer.Append(currentMatch.Result(replacement));
        }

        public String ReplaceMatch(String replacement) {
            object buff = new ByteBuffer();
            ReplaceMatch((buff as ByteBuffer), replacement);
            return ((ByteBuffer)buff).ToString();
        }

        public String GetTail() {
            return Converter.GetSubstring(value_Renamed, tailStart);
        }

        public void ReplaceMatches(ByteBuffer buffer, String replacement) {
            Reset();
            if (success) {
                do {
                    buffer.Append(GetHead());
                    ReplaceMatch(buffer, replacement);
                } while (MoveNext());
            }
            // Appended even when nothing matched; tailStart is then 0, so the tail starts at the
            // beginning of the input.
            buffer.Append(GetTail());
            // Rewinds so the cursor sits on the first match again after the loop has consumed
            // every match.
            Reset();
        }

        public String ReplaceMatches(String replacement) {
            object buff = new ByteBuffer();
            ReplaceMatches((buff as ByteBuffer), replacement);
            return ((ByteBuffer)buff).ToString();
        }
    }

}
