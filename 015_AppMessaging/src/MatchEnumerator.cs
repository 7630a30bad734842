/*
 * Walks a MatchCollection over the input text one match at a time and rebuilds the text with each
 * match replaced. Reset rewinds to the first match and records in found whether there is any
 * match. MoveNext keeps the end of the previous match, so GetPrecedingText can return the gap
 * between two matches, and GetTrailingText returns what follows the current match.
 */
using System.Text.RegularExpressions;

namespace App.Messaging
{
	internal sealed class MatchEnumerator
    {
        private MatchCollection matches;
		private int nextIndex;
		private Match current;
		private int matchStart;
		private int matchEnd;
		private int previousEnd;
		private bool found;
        private string input = "";

        public MatchEnumerator(string text, MatchCollection matchCollection) {
			input = text;
            matches = matchCollection;
			this.Reset(); // first match
        }	
		
		public bool HasMatch() {
			return found;
		}
		
		public bool MoveNext() {
			bool available = false;
			if (matches != null) {
				available = nextIndex < matches.Count;
				if (available) {
					// previousEnd must be taken before matchEnd is overwritten; for "a1b2c" the
					// second match gives previousEnd 2 and matchStart 3, so the preceding text is
					// "b".
					current = matches[nextIndex++];
					previousEnd = matchEnd;
					matchStart = current.Index;
					matchEnd = matchStart + current.Length;
				} else {
					current = null;
				}
			}
			return available;
		}
		
		public bool HasCurrent() {
			return current != null;
		}
		
		public bool IsGroupEmpty(int group) {
			string value = GetGroupValue(group);
			return value == null || value.Length == 0;
		}
		
		public string GetGroupValue(int group) {
			// Reads from the current match, so HasCurrent must be true.
			return current.Groups[group].Value;
		}
		
		public void Reset() {
			nextIndex = 0;
			current = null;
			matchStart = 0;
			matchEnd = 0;
			previousEnd = 0;
			found = MoveNext();
		}
		
		public string GetPrecedingText() {
			return StringUtil2.Substring(input, previousEnd, matchStart);
		}
		
		public void AppendResult(TextBuffer2 buffer, string replacement) {
			buffer.Append(current.Result(replacement));
		}
		
		public string GetResult(string replacement) {
			TextBuffer2 buffer = new TextBuffer2();
			AppendResult(buffer, replacement);
			return buffer.ToString();
		}

		public string GetTrailingText() {
			return StringUtil2.Substring(input, matchEnd);
		}

		public void AppendAllResults(TextBuffer2 buffer, string replacement) {
			this.Reset();
            do {
                buffer.Append(this.GetPrecedingText());
                AppendResult(buffer, replacement);
            } while (this.MoveNext());
            buffer.Append(this.GetTrailingText());
            // Rewinding again leaves the enumerator on the first match for the next caller.
            this.Reset();
        }

        public string ReplaceAll(string replacement) {
            TextBuffer2 buffer = new TextBuffer2();
            AppendAllResults(buffer, replacement);
            return buffer.ToString();
        }
    }
}
