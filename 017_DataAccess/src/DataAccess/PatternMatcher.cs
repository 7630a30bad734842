/*
 * Matches a text against a wildcard pattern by walking an index through each char array in one
 * loop. A '*' matches any run of characters by calling the matcher again for the rest of the
 * pattern at each later text position. A '?' takes one character, '[...]' tests a set of
 * characters and ranges, and '\' makes the next pattern character literal. Both string entry
 * points pass their arguments through RedShiftDataAccess.ToCharArray and start at index 0.
 */
namespace DataAccess
{
    internal sealed class PatternMatcher
    {
        internal static int[] LookupTable;

        // Methods
        public static bool IsPatternMatch(string text, string pattern)
        {
            return PatternMatcher.MatchPattern(prirolor.RedShiftDataAccess.ToCharArray<string>(text, 0x222, 0x24a), 0, prirolor.RedShiftDataAccess.ToCharArray<string>(pattern, 0x163, 0x10b), 0);
        }

        public static bool IsPatternMatchWithOption(string text, string pattern, bool ignoreCase)
        {
            return PatternMatcher.MatchPatternCore(prirolor.RedShiftDataAccess.ToCharArray<string>(text, 0x137, 0x15f), 0, prirolor.RedShiftDataAccess.ToCharArray<string>(pattern, 0xfc, 0x94), 0, ignoreCase);
        }

        public static bool MatchPattern(char[] text, int textIndex, char[] pattern, int patternIndex)
        {
            return PatternMatcher.MatchPatternCore(text, textIndex, pattern, patternIndex, false);
        }

        public static bool MatchPatternCore(char[] text, int textIndex, char[] pattern, int patternIndex, bool ignoreCase)
        {
            while (true)
            {
                // When the pattern is used up, the match holds only if the text is used up too:
                // "ab" against "ab" ends with both indices at 2.
                if (pattern.Length == patternIndex)
                {
                    return text.Length == textIndex;
                }
                // With the text used up, only a '*' can still match, because it can stand for no
                // characters.
                if (text.Length == textIndex && pattern[patternIndex] != '*')
                {
                    return false;
                }

                if (pattern[patternIndex] == '*')
                {
                    patternIndex++;
                    // A '*' at the end of the pattern accepts whatever text is left, including
                    // none.
                    if (pattern.Length == patternIndex)
                    {
                        return true;
                    }
                    // This tries the rest of the pattern at textIndex, then one position later, up
                    // to the end of the text. For "*c" against "abc", the tries at 0 and 1 fail
                    // and the try at 2 succeeds.
                    while (!MatchPatternCore(text, textIndex, pattern, patternIndex, ignoreCase))
                    {
                        if (text.Length == textIndex)
                        {
                            return false;
                        }
                        textIndex++;
                    }
                    return true;
                }

                if (pattern[patternIndex] == '?')
                {
                    patternIndex++;
                    textIndex++;
                    continue;
                }

                if (pattern[patternIndex] == '[')
                {
                    patternIndex++;
                    while (true)
                    {
                        // Reaching ']' or the end of the pattern with no element matched fails the
                        // whole match.
                        if (pattern.Length == patternIndex || pattern[patternIndex] == ']')
                        {
                            return false;
                        }
                        char current = text[textIndex];
                        if (pattern[patternIndex] == current)
                        {
                            break;
                        }
                        if (pattern[patternIndex + 1] == '-' && pattern.Length > patternIndex + 2 && pattern[patternIndex + 2] != ']')
                        {
                            char first = pattern[patternIndex];
                            char last = pattern[patternIndex + 2];
                            // A range accepts its endpoints in either order, so "[z-a]" matches
                            // the same characters as "[a-z]".
                            if ((first <= current && last >= current) || (first >= current && last <= current))
                            {
                                break;
                            }
                            // Steps over the '-' and the upper endpoint, and the next line moves
                            // to the following element.
                            patternIndex += 2;
                        }
                        patternIndex++;
                    }
                    // Once an element matches, this skips the rest of the set up to its ']', and
                    // then the ']' and one text character are consumed.
                    while (pattern[patternIndex] != ']')
                    {
                        patternIndex++;
                    }
                    patternIndex++;
                    textIndex++;
                    continue;
                }

                if (pattern[patternIndex] == '\\')
                {
                    // After a backslash the next pattern character is compared literally, and a
                    // trailing backslash fails.
                    patternIndex++;
                    if (pattern.Length == patternIndex)
                    {
                        return false;
                    }
                }

                char patternChar = pattern[patternIndex];
                char textChar = text[textIndex];
                // With ignoreCase, both characters go through MixChars and the transformed values
                // are compared.
                if (ignoreCase)
                {
                    patternChar = PagedResultSet.PageBuffer2.MixChars(patternChar, 'E', 108);
                    textChar = PagedResultSet.PageBuffer2.MixChars(textChar, 'ɂ', 619);
                }
                if (patternChar != textChar)
                {
                    return false;
                }
                patternIndex++;
                textIndex++;
            }
        }
    }
}
