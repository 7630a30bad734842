/*
 * Splits a string into tokens separated by any character of a delimiter set, served through
 * HasMoreElements and NextElement. HasPendingElement skips delimiters and caches where the next
 * token starts. ReadNextElement reuses that cached start, then scanToken moves CurrentPosition
 * past the token. With ReturnDelimiters set, delimiters are not skipped, and each delimiter
 * character is returned as its own one-character token.
 */
using System;

namespace DataAccess
{
	internal sealed class StringEnumeration : MelmeTro.core.j2cs.JavaVectorEnumeration
	{
		/// <summary>
		/// Token start found by the last HasPendingElement, or -1 when none is cached; it is reset
		/// after each read.
		/// </summary>
		private int newPosition;
		private MelmeTro.Formatters.arraysum.ReaderState state;

		internal StringEnumeration(string @string, string delim, bool returnDelims)
		{
			CurrentPosition = 0;
			newPosition = -1;
			state.DelimitersChanged = false;
			if (@string == null)
			{
				@string = ResponseParser.DecodeStringAlternate(1, 333513043, '\u00E9');
			}
			state.Text = @string;
			state.MaxPosition = @string.Length;
			state.Delimiters = delim;
			base.ReturnDelimiters = returnDelims;
			// Must run after Delimiters is assigned, because both scans compare characters against
			// MaxDelimiter.
			setMaxDelimCodePoint();
		}

		internal StringEnumeration(string @string, string delim) : this(@string, delim, false)
		{
		}

		internal StringEnumeration(string @string) : this(@string, ReturnValueCommand.DecodeTableEntry(1079389104, 19, 0, 11L), false)
		{
		}

		static StringEnumeration()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		/// <summary>
		/// A character above this maximum cannot be a delimiter, so the scans can skip the IndexOf
		/// search for it.
		/// </summary>
		private void setMaxDelimCodePoint()
		{
			if (state.Delimiters == null)
			{
				MaxDelimiter = '\0';
				return;
			}
			char maxc = '\0';
			for (int i = 0; i < state.Delimiters.Length; i++)
			{
				char c = state.Delimiters[i];
				if (maxc < c)
				{
					maxc = c;
				}
			}
			MaxDelimiter = maxc;
		}

		internal bool HasPendingElement()
		{
			newPosition = skipDelimiters(CurrentPosition);
			return newPosition < state.MaxPosition;
		}

		private int skipDelimiters(int startPos)
		{
			if (state.Delimiters == null)
			{
				throw new NullReferenceException();
			}
			int position = startPos;
			// With ReturnDelimiters on, the loop never runs and startPos comes back unchanged, so
			// delimiters are left to become tokens.
			while (!base.ReturnDelimiters && position < state.MaxPosition)
			{
				char c = state.Text[position];
				if (c > MaxDelimiter || state.Delimiters.IndexOf(c) < 0)
				{
					break;
				}
				position++;
			}
			return position;
		}

		private int scanToken(int startPos)
		{
			int position = startPos;
			while (position < state.MaxPosition)
			{
				char c = state.Text[position];
				if (c <= MaxDelimiter && state.Delimiters.IndexOf(c) >= 0)
				{
					break;
				}
				position++;
			}
			// An empty scan means the token starts on a delimiter, and that single character
			// becomes the token. For "a,,b" with ",", this yields "a", ",", ",", "b"; without
			// ReturnDelimiters it yields "a" and "b".
			if (base.ReturnDelimiters && startPos == position)
			{
				char c = state.Text[position];
				if (c <= MaxDelimiter && state.Delimiters.IndexOf(c) >= 0)
				{
					position++;
				}
			}
			return position;
		}

		internal string ReadNextElement()
		{
			// The cached position is reused only when set (not -1) and state.DelimitersChanged is false;
			// otherwise delimiters are skipped again from CurrentPosition.
			CurrentPosition = (newPosition >= 0 && !state.DelimitersChanged) ? newPosition : skipDelimiters(CurrentPosition);
			state.DelimitersChanged = false;
			newPosition = -1;
			if (CurrentPosition >= state.MaxPosition)
			{
				// Reached when only delimiters, or nothing, remain.
				throw new Exception();
			}
			int start = CurrentPosition;
			CurrentPosition = scanToken(CurrentPosition);
			return state.Text.Substring(start, CurrentPosition - start);
		}

		public override bool HasMoreElements()
		{
			return HasPendingElement();
		}

		public override object NextElement()
		{
			return ReadNextElement();
		}

		internal sealed class ElementTable
		{
			internal MelmeTro.core.j2cs.JavaHashtable<string, MetaCacheStore> Entries;

			internal ElementTable()
			{
			}
		}
	}
}
