/*
 * Builds lookup tables for the standard Base64 alphabet and for two 32-character alphabets, in
 * both directions: index-to-character arrays and character-to-value arrays. InitializeTables fills
 * all of them in one pass.
 */
namespace DataAccess
{
    internal sealed partial class ArchiveReader2 : ConnectionHandler2
    {
        internal void InitializeTables()
        {
            var i = 0;
            for (var c = 'A'; c <= 'Z'; c++)
            {
                alphabet[i++] = c;
            }
            for (var c = 'a'; c <= 'z'; c++)
            {
                alphabet[i++] = c;
            }
            for (var c = '0'; c <= '9'; c++)
            {
                alphabet[i++] = c;
            }
            alphabet[i++] = '+';
            alphabet[i++] = '/';

            // Resets codes 0–122, which reaches 'z' (122), so any non-alphabet character in that
            // range reads as -1.
            for (i = 0; i < 123; i++)
            {
                decodeTable[i] = -1;
            }
            decodeTable['+'] = 62;
            decodeTable['/'] = 63;
            for (var n = 0; n < 10; n++)
            {
                decodeTable['0' + n] = (sbyte)(52 + n);
            }
            // '=' gets 99, outside both -1 and the 0–63 digit range, so padding stays distinct
            // from invalid input.
            decodeTable['='] = 99;
            for (var n = 0; n < 26; n++)
            {
                decodeTable['A' + n] = (sbyte)n;
                decodeTable['a' + n] = (sbyte)(26 + n);
            }

            // charTableB gets 64 entries: 0–31 are A–Z then 2–7, and 32–63 are 0–9 then A–V, two
            // 32-character alphabets back to back.
            i = 0;
            for (var c = 'A'; c <= 'Z'; c++)
            {
                charTableB[i++] = c;
            }
            for (var c = '2'; c <= '7'; c++)
            {
                charTableB[i++] = c;
            }
            for (var c = '0'; c <= '9'; c++)
            {
                charTableB[i++] = c;
            }
            for (var c = 'A'; c <= 'V'; c++)
            {
                charTableB[i++] = c;
            }

            for (i = 0; i < 256; i++)
            {
                decodeTable2[i] = -1;
            }
            for (var n = 0; n < 6; n++)
            {
                decodeTable2['2' + n] = (sbyte)(26 + n);
            }
            decodeTable2['='] = 99;
            for (var n = 0; n < 26; n++)
            {
                decodeTable2['A' + n] = (sbyte)n;
            }
            // The second alphabet is offset by 128 so its entries don't overwrite the first; for
            // example, 'A' is 0 at index 65 but 10 at 193.
            for (var n = 0; n < 10; n++)
            {
                decodeTable2[128 + '0' + n] = (sbyte)n;
            }
            decodeTable2[128 + '='] = 99;
            for (var n = 0; n < 22; n++)
            {
                decodeTable2[128 + 'A' + n] = (sbyte)(10 + n);
            }
        }
    }
}
