/*
 * Computes a CRC-32 checksum with a 256-entry table built from the reflected polynomial
 * 0xEDB88320. The stored value is kept inverted, so each update XORs it with XorMask, folds in
 * bytes, and XORs it back, letting calls chain; results are read as a number or four big-endian
 * bytes.
 */
namespace DataAccess
{
    internal sealed class Crc322 : IBlockReader
    {
        private const uint DefaultPolynomial = 0xedb88320;

        /// <summary>
        /// Shared by all instances; the static constructor sets it to all ones.
        /// </summary>
        internal static uint XorMask;

        private static uint[] table;

        private uint crc = 0u;

        static Crc322()
        {
            XorMask = uint.MaxValue;
            table = new uint[256];
            InitializeTable();
        }

        public Crc322()
        {
            InitializeTable();
        }

        public long GetValue()
        {
            return (long)this.crc;
        }

        public void UpdateByte(int value)
        {
            this.crc ^= XorMask;
            // Only the low eight bits of value affect the table index.
            this.crc = table[((int)this.crc ^ value) & 0xff] ^ (this.crc >> 8);
            this.crc ^= XorMask;
        }

        /// <summary>
        /// Applies no inversion, so the caller passes and keeps the raw register itself.
        /// </summary>
        public static uint UpdateCrc(uint seed, byte value)
        {
            return table[((int)seed ^ value) & 0xff] ^ ((seed >> 8) & 0x00ffffff);
        }

        public void Update(byte[] buffer, int start, int length)
        {
            this.crc ^= XorMask;
            // A zero or negative length skips the loop, and the two inversions cancel, leaving crc
            // unchanged.
            while (--length >= 0)
            {
                this.crc = table[((int)this.crc ^ buffer[start++]) & 0xff] ^ ((this.crc >> 8) & 0x00ffffff);
            }
            this.crc ^= XorMask;
        }

        public byte[] GetBytes()
        {
            long value = this.GetValue();
            var bytes = new byte[4];
            for (int i = 0; i < 4; i += 1)
            {
                // Most significant byte first, so 0x12345678 yields 12 34 56 78.
                bytes[i] = (byte)((value >> (24 - 8 * i)) & 0xff);
            }
            return bytes;
        }

        private static void InitializeTable()
        {
            for (int i = 0; i < 256; i += 1)
            {
                var entry = (uint)i;
                // Eight right shifts, XORing in the polynomial whenever the bit shifted out is 1.
                for (int j = 0; j < 8; j += 1)
                {
                    if ((entry & 1) == 1)
                    {
                        entry = (entry >> 1) ^ DefaultPolynomial;
                        continue;
                    }
                    entry = (entry >> 1);
                }
                table[i] = entry;
            }
        }
    }
}
