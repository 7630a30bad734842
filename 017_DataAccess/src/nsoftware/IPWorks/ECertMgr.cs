using System;
using System.Text;

namespace nsoftware.IPWorks
{
    public partial class ECertMgr
    {
        private static readonly System.Array MgrTable;

        private static readonly System.Array MgrCache;

        private static readonly System.Array MgrPad;

        private readonly IECertMgrEvents events;

        public ECertMgr(IECertMgrEvents sink)
        {
            this.events = sink;
        }

        /// <summary>
        /// Rebuilds one text entry from this class's char table and caches it by slot, in the layout
        /// ResponseParser.DecodeStringFromTable reads; the tables are not filled in this tree.
        /// </summary>
        internal static string Ⴍ(int a, int b, int c)
        {
            int index = c ^ 675151872 ^ b;
            char[] table = (char[])MgrTable;
            int slot = table[index];
            slot = table[index + 2] ^ slot;
            string[] cache = (string[])MgrCache;
            string text = cache[slot];
            if (text != null)
            {
                return text;
            }
            char[] pad = (char[])MgrPad;
            int position = index;
            StringBuilder builder = new StringBuilder();
            char seed = table[position];
            int header = table[position + 1] ^ seed;
            position += 3;
            int length = header & 31 | (header & 65472) >> 1;
            if ((header & 32) != 0)
            {
                length = length << 15 | table[position++] ^ seed;
            }
            int padLength = pad.Length;
            for (int i = 1; i <= length; i++)
            {
                builder.Append((char)(seed ^ table[position + length - i] ^ pad[(i + position + 17) % padLength]));
            }
            text = builder.ToString();
            cache[slot] = text;
            return text;
        }

        /// <summary>
        /// The same entry read under the other names its callers use.
        /// </summary>
        internal static string DecodeString(int a, int b, int c)
        {
            return Ⴍ(a, b, c);
        }

        internal static string DecodeText(int a, int b, int c)
        {
            return Ⴍ(a, b, c);
        }

        internal static string Decode(int a, int b, int c)
        {
            return Ⴍ(a, b, c);
        }

        internal static string DecodeName(int a, int b, int c)
        {
            return Ⴍ(a, b, c);
        }

        internal static string DecodeValue(int a, int b, int c)
        {
            return Ⴍ(a, b, c);
        }

        internal static string GetString(int a, int b, int c)
        {
            return Ⴍ(a, b, c);
        }

        internal static string GetText(int a, int b, int c)
        {
            return Ⴍ(a, b, c);
        }

        internal static string GetValue(int a, int b, int c)
        {
            return Ⴍ(a, b, c);
        }

        internal static string LookupString(int a, int b, int c)
        {
            return Ⴍ(a, b, c);
        }
    }
}
