/*
 * A PacketBuffer whose CreateCodec override returns a LittleEndianCodec. The base constructor
 * calls CreateCodec, so every integer read and write in the base class goes through that codec.
 */
namespace App.Messaging
{
    sealed internal class LittleEndianPacketBuffer : PacketBuffer
    {
        internal LittleEndianPacketBuffer()
        {
            // nothing to do, call base class constructor
        }
        internal LittleEndianPacketBuffer(byte[] bytes, int offset, int length)
            : this()
        {
            this.SetBufferRange(bytes, offset, length);
        }
        internal LittleEndianPacketBuffer(byte[] bytes)
            : this(bytes, 0, bytes.Length)
        {
        }
        /// <summary>
        /// ValidLength ends equal to size here, because SetBuffer sets it from the array length.
        /// </summary>
        internal LittleEndianPacketBuffer(int size)
            : this(new byte[size])
        {
        }

        protected internal override IntegerCodec CreateCodec()
        {
            return new LittleEndianCodec();
        }
    }
}
