namespace App.Caching
{
    using System;

    sealed class HeaderParser
    {
        private static bool IsWhitespace(Char D)
        {
            bool C = D == ' ' || D == '\t';
            return C;
        }

        private string text = "";
        private KeyList keys = new KeyList();

        /// <summary>
        /// Initializes a new instance of the <see cref="HeaderParser" /> class.
        /// </summary>
        internal HeaderParser()
        {
        }


        /// <summary>
        /// Gets the header name from a string.
        /// </summary>
        /// <param name="s">The string to parse.</param>
        /// <returns>The text up to the first ':' (or the whole string if there is none).  This will return an
        ///   empty string if the string is null, empty or starts with whitespace.</returns>
        internal static string GetHeaderName(string s)
        {
            int num1;
            string text1;
            
            // A line that starts with whitespace is a continuation and has no name of its own, so
            // it yields "".
            bool C = s != null && s.Length != 0 && !IsWhitespace(s[0]);
            if (!C)
            {
                text1 = "";
            }
            else
            {
                num1 = s.IndexOf(':');
                // Without a colon, the whole string is taken as the name.
                C = !(num1 == -1);
                if (!C)
                {
                    num1 = s.Length;
                }

                text1 = PathUtil.U(s, 0, num1);
            }
            return text1;
        }


        /// <summary>
        /// Gets the header value from a string.
        /// </summary>
        /// <param name="s">The string to parse.  If it is empty or starts with whitespace, it is taken
        ///   entirely as the value.</param>
        /// <returns>The parsed value.</returns>
        internal static string GetHeaderValue(string s)
        {
            int num1;
            string text1;
            
            bool C = s != null && s.Length != 0 && !IsWhitespace(s[0]);
            if (!C)
            {
                text1 = PathUtil.ii(s,0);
            }
            else
            {
                // ": " is tried first so "Name: value" yields "value" without the space;
                // "Name:value" falls through to the plain ':' search, and a line with no colon
                // gives "".
                num1 = s.IndexOf(": ");
                C = num1 == -1;
                if (!C)
                {
                    text1 = PathUtil.ii(s, num1 + 2);
                }
                else
                {
                    num1 = s.IndexOf(':');
                    text1 = num1 == -1 ? "" : PathUtil.ii(s, num1 + 1);
                }
            }
            return text1;
        }

        /// <summary>
        /// Parses an attribute string to extract the headers.
        /// </summary>
        /// <param name="headerCollection">The collection that will contain the parsed headers.</param>
        /// <param name="s">The string to parse.</param>
        public static void Parse(KeyList headerCollection, string s)
        {
            ParseLines(headerCollection,s,null);
        }
        /// <summary>
        /// Parses an attribute string to extract the headers.
        /// </summary>
        /// <param name="headerCollection">The collection that will contain the parsed headers.</param>
        /// <param name="s">The string to parse.</param>
        /// <param name="error">An array whose first element receives the error resulting from an invalid
        ///   line, or null if errors are not wanted.</param>
        public static void ParseLines(KeyList headerCollection, string s, string[] error)
        {
            // Existing entries are always removed first, even when s is null or empty, so the
            // collection ends up empty in that case.
            headerCollection.Clear();  // clear out anything currently in there

            if (s == null || s.Length == 0)
                return;

            // split on the header names and their values
            int i = 0;
            while (i < s.Length)
            {
                // "logical" descriptor line == aggregation of continuations
                string logicalLine = "";

                while (true)
                {
                   // look for next end-of-line sequence
                    int continuationLoc = s.IndexOf("\r\n", i);
                    bool res = (continuationLoc == -1);
                    if (!res)
                    {
                        // Not the last line, so concatenate the text to this point.
                        logicalLine += PathUtil.U(s, i, continuationLoc);
                        // Skips the two-character CRLF; a trailing CRLF makes i equal s.Length,
                        // which ends both loops.
                        i = continuationLoc + 2;

                        // The next line is a continuation only if it starts with whitespace.
                        if (i == s.Length || !(IsWhitespace(s[i])))
                        {
                            break; // this is the last continued line -- terminate inner loop
                        }

                        // Keep the line break of the continuation.
                        logicalLine += "\r\n";
                        continue;
                    }
                    else  // last continued line -- terminate inner loop
                    {
                        // No more CRLFs, so the remainder of the text is the final logical line
                        // and i is moved to the end to stop the outer loop.
                        int tail = i;
                        i = s.Length;
                        logicalLine += PathUtil.ii(s, tail);
                    }
                    break;  // get out of while loop, all the text has been processed
                }
                
                // now, logicalLine contains the "raw" encoded descriptor

                if (logicalLine.Length == 0)
                    continue;
                
                // find the first unquoted :
                int quoteCount = 0;
                int j;
                for (j = 0; j < logicalLine.Length; j++)
                {
                    Char c = logicalLine[j];
                    if (c == '\"')
                        quoteCount++;
                    // A colon counts as the separator only when an even number of quotes precede
                    // it, so "a\":\"b: c" splits at the last colon; with unbalanced quotes no
                    // colon qualifies and the line is rejected.
                    if ((c == ':') && (!(quoteCount%2==1)) )
                        break;
                    
                }
                
                if (j >= logicalLine.Length)
                {
                    // Only one slot is filled, so when several lines are invalid, the last one's
                    // message is the one left in error[0].
                    if (error != null)  // if they want to know about the error 
                        error[0] = "Invalid header line '" + logicalLine + "'.";
                    
                    // A line with no usable colon is dropped and parsing carries on with the next
                    // logical line.
                    continue; // invalid header -- no :
                }

                string hdrName = PathUtil.U(logicalLine, 0, j++).Trim();
                // Leading whitespace after the colon, including folded line starts, is dropped
                // before the value is taken.
                while ( j < logicalLine.Length && IsWhitespace(logicalLine[j]))
                {
                    j++;
                }
                string hdrValue = PathUtil.ii(logicalLine,j).Trim();

                // A separator found at position zero gives an empty name; that value is handed to
                // the entry returned by headerCollection.G() instead of being added as a new
                // header.
                if (hdrName.Length == 0)
                    ((HeaderEntry)headerCollection.G()).N(hdrValue);
                else
                    headerCollection.d(new HeaderEntry(hdrName, hdrValue));
            }
        }

        /// <summary>
        /// Searches a collection of headers for one that has a specific name.
        /// </summary>
        /// <param name="headerCollection">The collection to search.</param>
        /// <param name="name">The name of the header to search for.</param>
        /// <returns>The found header, or null if the specified one is not found.</returns>
        public static HeaderEntry FindHeader(KeyList headerCollection, string name)
        {
            HeaderEntry  parts;
            // A null collection is treated as containing no headers.
            if (headerCollection == null)
                return null;

            for (int i=0;i<headerCollection.R();i++)
            {
                
                parts = (HeaderEntry) headerCollection.K(i);
                
                if (parts.i(name))
                    return parts;
            }
            return null;
        }

    }
}
