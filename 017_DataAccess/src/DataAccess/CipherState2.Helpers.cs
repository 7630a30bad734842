/*
 * Converts hex strings to big-endian byte arrays with optional left zero padding, counts their bit
 * length, and compares CipherState2 instances field by field, stopping at the first unequal array.
 */
namespace DataAccess
{
    sealed partial class CipherState2
    {
        public static byte[] HexToBytes(string a, bool b, int c)
        {
            int d;
            int e;
            int f;

            // An odd digit count gets a leading zero, so "abc" becomes "0abc" and yields two
            // bytes.
            if ((a.Length & 1) != 0) a = "0" + a;
            f = a.Length >> 1;
            byte[] g;
            // When c exceeds the byte count, zeros pad the front: "0abc" with c=4 gives 00 00 0A
            // BC.
            if (c > f)
            {
                g = new byte[c];
                for (d = 0; d < c - f; d++)
                    g[d] = 0;
            }
            else
            {
                g = new byte[f];
                d = 0;
            }
            for (e = 0; e < a.Length; e += 2)
            {
                g[d++] = (byte)StringDecoder.ParseHexLong(a.Substring(e, 2));
            }
        return g;}
        public static int CountSignificantBits(byte[] a)
        {
            if ((a != null) && (a.Length != 0))
            {
                int b = a.Length;
                int c;
                int d,e;
                // Leading zero bytes are skipped, but the last byte is always examined, so an
                // all-zero array yields 0.
                for (c = 0; c < b-1; c++)
                {
                    if (a[c] != 0) break;
                }
                d = a[c] & 0xff;
                // For {00, 05, FF}: c=1, so e starts at 8 for the trailing byte, then adds 3 bits
                // of 05, giving 11.
                e = ((b - c - 1) << 3);
                while (d > 0)
                {
                    e++;
                    d >>= 1;
                }
                return e;
            }
            else return 0;
        }
        private static bool AreEqual (CipherState2 a, CipherState2 b)
        {
            if (!ArraysEqual(a.Header,b.Header)) return false;
            if (!ArraysEqual(a.Key,b.Key)) return false;
            if (!ArraysEqual(a.Iv,b.Iv)) return false;
            if (!ArraysEqual(a.Footer,b.Footer)) return false;
            if (!ArraysEqual(a.Tag,b.Tag)) return false;
            if (!ArraysEqual(a.Checksum,b.Checksum)) return false;
            return true;
        }
        private static bool ArraysEqual(byte[] a, byte[] b)
        {
            bool result = false;
            // Identical references, including two nulls, count as equal; a single null does not.
            if (a == b) return true;
            if (a == null) return false;
            if (b == null) return false;
            result = ByteBuffer7.ContentEquals(CryptoHelpers.NormalizeBigInt(a), CryptoHelpers.NormalizeBigInt(b));
            return result;
        }
    }
}
