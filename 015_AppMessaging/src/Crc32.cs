namespace App.Messaging {
    /// <summary>
    /// CRC-32 (polynomial 0xEDB88320, as in zip and gzip) over the bytes passed to Update.
    /// </summary>
    internal sealed class Crc32 : IChecksum {
        private static readonly uint[] Table = BuildTable();
        private uint crc = 0xFFFFFFFF;

        private static uint[] BuildTable() {
            uint[] table = new uint[256];
            for (uint n = 0; n < 256; n++) {
                uint c = n;
                for (int k = 0; k < 8; k++) {
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                table[n] = c;
            }
            return table;
        }

        public void Update(byte[] data, int offset, int count) {
            for (int index = offset; index < offset + count; index++) {
                crc = Table[(crc ^ data[index]) & 0xFF] ^ (crc >> 8);
            }
        }

        public long GetValue() {
            return (crc ^ 0xFFFFFFFF) & 0xFFFFFFFFL;
        }

        public byte[] GetValueBytes() {
            long value = GetValue();
            return new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }
    }
}
