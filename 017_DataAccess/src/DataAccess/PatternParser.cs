/*
 * Builds a character filter and an optional length limit from a bracket-and-brace pattern, then
 * uses it to rewrite strings. The constructor scans the pattern once, filling the included and
 * excluded range lists through AddRange and reading lengths from a brace group. Translate then
 * tests each input character against those lists with Matches, keeping accepted characters and
 * replacing or dropping the others. Characters outside a bracket or brace group add nothing to the
 * filter.
 */
using System;
using System.Collections.Generic;
using System.Net;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
    internal sealed class PatternParser
    {
        /// <summary>
        /// Lower length bound from the brace group; -1 until one is parsed.
        /// </summary>
        private int minLength;
        /// <summary>
        /// Ranges from non-negated bracket groups; stays null until one is added, and while null
        /// every character not excluded is accepted.
        /// </summary>
        private JavaArrayList<PatternParser.CharRange> included;
        /// <summary>
        /// Ranges from groups opened with '^'; any hit here rejects a character before the included
        /// list is checked.
        /// </summary>
        private JavaArrayList<PatternParser.CharRange> excluded;
        /// <summary>
        /// Its Value holds the upper length bound that Translate stops at; -1 means no limit.
        /// </summary>
        private NetworkUtilities.ParseState maxLength;

        public PatternParser(string pattern)
        {
            this.minLength = -1;
            this.maxLength.Value = -1;
            for (int i = 0; i < pattern.Length; i++)
            {
                char c = pattern[i];
                if ('[' == c)
                {
                    // Steps past '[' and, below, past an optional '^'; the closing ']' is skipped
                    // by the outer loop's increment after the inner loop breaks on it.
                    i++;
                    c = pattern[i];
                    bool negated = false;
                    if (c == '^')
                    {
                        negated = true;
                        i++;
                    }
                    PatternParser.CharRange range = null;
                    bool rangePending = false;
                    while (i < pattern.Length)
                    {
                        c = pattern[i];
                        if (c == ']')
                        {
                            break;
                        }
                        // A '-' only marks that the next character ends the range opened just
                        // before it, so "a-z" yields one range from 'a' to 'z'.
                        if (c == '-')
                        {
                            rangePending = true;
                        }
                        else
                        {
                            if (rangePending)
                            {
                                if (range != null)
                                {
                                    range.End = c;
                                    range = null;
                                }
                            }
                            else
                            {
                                // Each plain character opens a new range that matches only itself
                                // until a following "-x" sets its End.
                                range = this.AddRange(negated);
                                range.Start = c;
                            }
                            rangePending = false;
                        }
                        i++;
                    }
                }
                else if ('{' == c)
                {
                    // The brace text is split on commas: "{3}" sets both bounds to 3, "{2,}" sets
                    // only the lower bound and "{,5}" only the upper.
                    int num = pattern.IndexOf('}', i + 1);
                    if (num > i)
                    {
                        string source = pattern.Substring(i + 1, num - (i + 1));
                        string[] array = MelmeTro.core.Utilities.SplitString(source, false, ",");
                        if (array.Length == 1)
                        {
                            if (!MelmeTro.core.Utilities.IsNullOrEmpty(array[0]))
                            {
                                this.minLength = MelmeTro.core.Utilities.GetValueAsInt(array[0], -1);
                                this.maxLength.Value = this.minLength;
                            }
                        }
                        else if (array.Length == 2)
                        {
                            if (!MelmeTro.core.Utilities.IsNullOrEmpty(array[0]))
                            {
                                this.minLength = MelmeTro.core.Utilities.GetValueAsInt(array[0], -1);
                            }
                            if (!MelmeTro.core.Utilities.IsNullOrEmpty(array[1]))
                            {
                                this.maxLength.Value = MelmeTro.core.Utilities.GetValueAsInt(array[1], -1);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the result from accepted characters, so with "[a-z_]{1,8}" the text "Hello World"
        /// becomes "_ello__o": rejected characters become '_', and the copy stops once it reaches 8
        /// characters.
        /// </summary>
        public string Translate(string text)
        {
            ByteBuffer byteBuffer = new ByteBuffer();
            char c = '\0';
            // Rejected characters are replaced by '_' only if the pattern itself accepts '_';
            // otherwise they are dropped.
            if (this.Matches('_'))
            {
                c = '_';
            }
            int num = text.Length;
            for (int i = 0; i < num; i++)
            {
                char c2 = text[i];
                if (this.Matches(c2))
                {
                    byteBuffer.Append(c2);
                    // The limit is checked only after an accepted character is appended, though
                    // replacement characters also count toward the length.
                    if (this.maxLength.Value >= 0 && byteBuffer.Length >= this.maxLength.Value)
                    {
                        break;
                    }
                }
                else if (c != '\0')
                {
                    byteBuffer.Append(c);
                }
            }
            return byteBuffer.ToString();
        }

        /// <summary>
        /// Exclusion wins over inclusion, and with no included list the default is to accept.
        /// </summary>
        private bool Matches(char value)
        {
            bool result = this.included == null;
            if (this.excluded != null)
            {
                foreach (PatternParser.CharRange range in this.excluded)
                {
                    if (range.Contains(value))
                    {
                        return false;
                    }
                }
            }
            if (this.included != null)
            {
                foreach (PatternParser.CharRange range in this.included)
                {
                    if (range.Contains(value))
                    {
                        return true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Creates an empty range, files it under excluded or included by the group's negation, and
        /// returns it so the caller can set its bounds.
        /// </summary>
        private PatternParser.CharRange AddRange(bool negated)
        {
            PatternParser.CharRange range = new PatternParser.CharRange();
            if (negated)
            {
                if (this.excluded == null)
                {
                    this.excluded = new JavaArrayList<PatternParser.CharRange>();
                }
                this.excluded.Add(range);
            }
            else
            {
                if (this.included == null)
                {
                    this.included = new JavaArrayList<PatternParser.CharRange>();
                }
                this.included.Add(range);
            }
            return range;
        }

        /// <summary>
        /// One inclusive character span; an End of '\0' means the span is the single character
        /// Start.
        /// </summary>
        internal sealed class CharRange
        {
            public char Start;
            public char End;

            public CharRange()
            {
                this.Start = '\0';
                this.End = '\0';
            }

            public bool Contains(char value)
            {
                bool result;
                if (this.End == '\0')
                {
                    result = (value == this.Start);
                }
                else
                {
                    result = (value >= this.Start && value <= this.End);
                }
                return result;
            }

            /// <summary>
            /// Sets the request's content length only when key and check pass the comparison below;
            /// otherwise the request is left unchanged.
            /// </summary>
            internal static void SetContentLength<T0>(T0 request, long length, int key, char check) where T0 : WebRequest
            {
                if (((check ^ key) - 19) == 0)
                {
                    request.ContentLength = length;
                }
            }
        }
    }
}
