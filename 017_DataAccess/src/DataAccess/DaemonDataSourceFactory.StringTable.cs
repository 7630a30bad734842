using System;
using System.Text;

namespace DataAccess {
    internal sealed partial class DaemonDataSourceFactory {

        private static readonly System.Array charTable;

        private static readonly System.Array sharedLockC;

        private static readonly System.Array charBuffer;

        /// <summary>
        /// Rebuilds one text entry from the shared char table and caches it by slot, so each slot
        /// is decoded at most once per process.
        /// </summary>
        internal static string ResolveName(char a, int b, int c, Type d) {
            int offset = c ^ 1485138236 ^ b;
            char[] table = (char[])charTable;
            int slot = table[offset + 2] ^ table[offset];
            string[] cache = (string[])sharedLockC;
            string cached = cache[slot];
            if (cached != null) {
                return cached;
            }
            char[] key = (char[])charBuffer;
            int position = offset;
            char mask = table[position];
            int header = table[position + 1] ^ mask;
            position += 3;
            // Header bit 5 flags an extra length char; other bits form the base length, which that
            // char extends by 15 bits.
            int length = header & 31 | (header & 65472) >> 1;
            if ((header & 32) != 0) {
                length = length << 15 | table[position++] ^ mask;
            }
            int keyLength = key.Length;
            StringBuilder builder = new StringBuilder();
            for (int n = 1; n <= length; n++) {
                // Reads the entry backwards from its end; each char is unmasked with the entry
                // mask and a rotating key char.
                builder.Append((char)(mask ^ table[position + length - n] ^ key[(n + position + 17) % keyLength]));
            }
            string result = builder.ToString();
            cache[slot] = result;
            return result;
        }
    }
}
