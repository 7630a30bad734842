/*
 * Classifies a LIKE pattern by where its % signs sit and keeps the remaining text together with a
 * column value.
 */
using EvdeFen.Sql;
using EvdeFen.Util;

namespace App.Messaging
{
    internal class LikePattern
    {
        public readonly int Kind;
        public readonly string Text;
        public readonly string Column;

        public LikePattern(int i, string p, string m)
        {
            Kind = i;
            Text = p;
            Column = m;
        }

        /// <summary>
        /// Only a leading or trailing % counts; an inner % or _ stays in Text. The kinds are 0 for
        /// null or a lone "%" (Text null), 1 with no edge %, 2 for "abc%", 3 for "%abc" and 4 with
        /// % at both ends. The checks run in that order, so "%%" is kind 4, and for "abc%" and
        /// "%abc" Text is "abc".
        /// </summary>
        public static LikePattern Parse(string pattern, string imatch)
        {
            int l = 0;
            string p = null;
            if (pattern == null)
            {
                l = 0;
                p = null;
            }
            else if (pattern.Equals("%"))
            {
                l = 0;
                p = null;
            }
            else if (pattern.StartsWith("%") && pattern.EndsWith("%"))
            {
                l = 4;
                p = StringHelper.Substring(pattern, 1, pattern.Length - 1);
            }
            else if (pattern.EndsWith("%"))
            {
                l = 2;
                p = StringHelper.Substring(pattern, 0, pattern.Length - 1);
            }
            else if (pattern.StartsWith("%"))
            {
                l = 3;
                p = StringHelper.Substring(pattern, 1);
            }
            else
            {
                l = 1;
                p = pattern;
            }

            return new LikePattern(l, p, imatch);
        }
    }
}
