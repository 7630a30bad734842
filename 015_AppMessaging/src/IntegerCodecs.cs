/*
 * Converts between long values and a given count of bytes at an offset in a byte array, in big- or
 * little-endian order. Each concrete codec hands both directions to matching StringUtil2 helpers,
 * so callers fix the byte order once by picking which codec to create.
 */
namespace App.Messaging
{
    /// <summary>
    /// Writing and reading take the same offset and count, so bytes written by one codec must be
    /// read with that same codec, because the two byte orders lay the bytes out in reverse of each
    /// other.
    /// </summary>
    abstract class IntegerCodec
    {
        /// Set an integer value in a byte array
        public abstract void WriteInteger(long p0, byte[] p1, int p2, int p3);

        /// Get an integer value from a byte array
        public abstract long ReadInteger(byte[] p0, int p1, int p2);
    }

    sealed class BigEndianCodec : IntegerCodec
    {
        public override void WriteInteger(long value, byte[] bytes, int offset, int count)
        {
            StringUtil2.WriteBigEndian(value, bytes, offset, count);
        }

        public override long ReadInteger(byte[] bytes, int offset, int count)
        {
            return StringUtil2.ReadBigEndian(bytes, offset, count);
        }
    }

    sealed class LittleEndianCodec : IntegerCodec
    {
        public override void WriteInteger(long value, byte[] bytes, int offset, int count)
        {
            StringUtil2.WriteLittleEndian(value, bytes, offset, count);
        }

        public override long ReadInteger(byte[] bytes, int offset, int count)
        {
            return StringUtil2.ReadLittleEndian(bytes, offset, count);
        }
    }
}
