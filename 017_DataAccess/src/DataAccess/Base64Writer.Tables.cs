/*
 * Fills the lookup tables for Base64 and Base32 conversion: alphabet arrays map a digit value to
 * its character, and decode arrays map a character code back to its value. Decode entries hold -1
 * for invalid characters and 99 for '=' padding.
 */
namespace DataAccess
{
    internal sealed partial class Base64Writer : ConnectionBuffer
    {
        internal void InitializeTables()
        {
            const string base64Chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
            const string base32Chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";
            const string base32HexChars = "0123456789ABCDEFGHIJKLMNOPQRSTUV";
            const sbyte invalid = -1;
            // 99 lies outside every digit range (0–63), so padding can be told apart from data and
            // from the -1 marker.
            const sbyte padding = 99;

            // Base64 alphabet
            for (int i = 0; i < base64Chars.Length; i++)
            {
                alphabetTable[i] = base64Chars[i];
            }

            // Base64 decode table, covering characters up to 'z'
            for (int i = 0; i <= 'z'; i++)
            {
                // Codes 0 through 'z' (122, the highest Base64 character) start invalid, so only
                // the 64 alphabet characters and '=' get non-negative entries.
                decodeTable[i] = invalid;
            }
            for (int i = 0; i < base64Chars.Length; i++)
            {
                // Each character maps to its position; for example, 'c' gets 26 + 2 = 28.
                decodeTable[base64Chars[i]] = (sbyte)i;
            }
            decodeTable['='] = padding;

            // Base32 alphabet followed by the Base32 hex alphabet
            for (int i = 0; i < base32Chars.Length; i++)
            {
                encodeTable[i] = base32Chars[i];
            }
            for (int i = 0; i < base32HexChars.Length; i++)
            {
                // The hex digits start at offset 32, so one array holds both alphabets.
                encodeTable[base32Chars.Length + i] = base32HexChars[i];
            }

            // Base32 decode table in the first 128 entries, Base32 hex decode table in the next 128
            for (int i = 0; i < 256; i++)
            {
                decodeTable2[i] = invalid;
            }
            for (int i = 0; i < base32Chars.Length; i++)
            {
                decodeTable2[base32Chars[i]] = (sbyte)i;
            }
            decodeTable2['='] = padding;
            for (int i = 0; i < base32HexChars.Length; i++)
            {
                // Offset 128 selects the hex half; for example, hex 'A' lands at 128 + 65 = 193
                // with value 10, while plain Base32 'A' at 65 holds 0.
                decodeTable2[128 + base32HexChars[i]] = (sbyte)i;
            }
            decodeTable2[128 + '='] = padding;
        }
    }
}
