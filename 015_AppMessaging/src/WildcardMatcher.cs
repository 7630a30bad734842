/*
 * Matches a string against a wildcard pattern. In the pattern, '*' stands for any run of
 * characters, '?' for any single character, and '<...>' for one character from a set of characters
 * and ranges; any other character must match exactly. Match walks both strings with two indexes
 * and, at each '*', recursively tries the rest of the pattern against every remaining suffix.
 * MatchIgnoreCase lower-cases both sides first.
 */
using System;

namespace App.Messaging
{
    internal class WildcardMatcher
    {
        /// <summary>
        /// ワイルドカードの文字列とマッチするか判定
        /// </summary>
        public static bool MatchIgnoreCase(string str, string wildCardPtn)
        {
            return Match(str.ToLower(), wildCardPtn.ToLower());
        }

        public static bool Match(string str, string wildCardPtn)
        {
            char chRightVal;
            int nIdx1 = 0;
            int nIdx2 = 0;
            while (true)
            {
                if (wildCardPtn.Length == nIdx1)
                {
                    if (str.Length != nIdx2)
                    {
                        return false;
                    }
                    return true;
                }
                // A used-up string can only go on matching while the pattern is at a '*'.
                if (str.Length == nIdx2 && wildCardPtn[nIdx1] != '*')
                {
                    return false;
                }
                if (wildCardPtn[nIdx1] == '*')
                {
                    nIdx1++;
                    // A trailing '*' matches any remainder.
                    if (wildCardPtn.Length == nIdx1)
                    {
                        return true;
                    }

                    // Example: "abc" against "a*c" tries "bc" with "c" (no match) and then "c"
                    // with "c" (match); the empty suffix is also tried before giving up.
                    while (true)
                    {
                        if (Match(str.Substring(nIdx2), wildCardPtn.Substring(nIdx1)))
                        {
                            return true;
                        }
                        if (str.Length == nIdx2)
                        {
                            return false;
                        }

                        nIdx2++;
                    }
                }

                if (wildCardPtn[nIdx1] == '?')
                {
                   nIdx1++;
                   nIdx2++;
                   continue;
                }
                if (wildCardPtn[nIdx1] == WildcardMatcher.ClassOpen)
                {
                    nIdx1++;

                    while (true)
                    {
                        // Reaching '>' or the end of the pattern without a hit fails the whole
                        // match.
                        if (wildCardPtn.Length == nIdx1 || wildCardPtn[nIdx1] == WildcardMatcher.ClassClose)
                        {
                            return false;
                        }

                        if (wildCardPtn[nIdx1] == str[nIdx2])
                        {
                            break;
                        }

                        // A '-' between two characters forms a range accepted in either order, so
                        // "<a-c>" and "<c-a>" both take 'b'; a '-' right before '>' is an ordinary
                        // member.
                        if (nIdx1 + 1 < wildCardPtn.Length && wildCardPtn[nIdx1 + 1] == '-' && (wildCardPtn.Length <= nIdx1 + 2 || wildCardPtn[nIdx1 + 2] != WildcardMatcher.ClassClose))
                        {
                            if (wildCardPtn.Length <= nIdx1 + 2)
                            {
                                return false;
                            }
                            chRightVal = wildCardPtn[nIdx1 + 2];
                            if ((wildCardPtn[nIdx1] <= str[nIdx2] && chRightVal >= str[nIdx2]) || (wildCardPtn[nIdx1] >= str[nIdx2] && chRightVal <= str[nIdx2]))
                            {
                                break;
                            }
                            nIdx1 += 2;
                        }
                        nIdx1++;
                    }

                    // After a hit, skip to the closing '>'; in an unclosed set the index ends up
                    // at the end of the pattern.
                    while (wildCardPtn[nIdx1] != WildcardMatcher.ClassClose)
                    {
                        nIdx1++;
                        if (wildCardPtn.Length == nIdx1)
                        {
                            nIdx1--;
                            break;
                        }
                    }
                    nIdx1++;
                    nIdx2++;
                    continue;
                }

                if (wildCardPtn[nIdx1] != str[nIdx2])
                {
                    return false;
                }
                nIdx1++;
                nIdx2++;
            }
        }

        internal static char NegateChar = '^';
        internal static char ClassOpen = '<';
        internal static char ClassClose = '>';
    }
}
