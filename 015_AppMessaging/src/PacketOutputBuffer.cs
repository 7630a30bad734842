/*
 * Collects written bytes in a 131072-byte array and passes them to the owning CompressedDataPacket
 * through WriteChunk. This happens when the array is full and a new byte arrives, and on every
 * Flush or Finish. Every write method, whatever its argument type, ends up in WriteByteValue, and
 * Count holds the number of bytes waiting in Data.
 */
namespace App.Messaging
{
    using System;

    internal sealed class PacketOutputBuffer : ByteStream
    {
        private CompressedDataPacket owner;
        protected internal byte[] Data;
        protected internal int Count;

        internal PacketOutputBuffer(CompressedDataPacket owner)
        {
            this.Data = new byte[0x20000];
            this.owner = owner;
        }

        public override void Flush()
        {
            this.Emit();
        }

        /// <summary>
        /// Rejects a negative offset or length and any range past the array's end. The (offset +
        /// length) &lt; 0 test catches integer overflow. A zero length writes nothing.
        /// </summary>
        public override void WriteRange(byte[] data, int offset, int length)
        {
            if (data == null)
            {
                throw new NullReferenceException();
            }
            if (((offset < 0) || (offset > data.Length)) || ((length < 0) || (((offset + length) > data.Length) || ((offset + length) < 0))))
            {
                throw new Exception();
            }
            if (length != 0)
            {
                for (int j = 0; j < length; j++)
                {
                    this.WriteByteValue((int) data[offset + j]);
                }
            }
        }

        public override void Finish()
        {
            this.Emit();
        }

        /// <summary>
        /// A full array is emitted only when another byte arrives, not when it fills. Only the low
        /// 8 bits are stored, so 0x1FF becomes 0xFF.
        /// </summary>
        public override void WriteByteValue(int value)
        {
            if (this.Count >= 0x20000)
            {
                this.Emit();
            }
            this.Data[this.Count++] = (byte) (value & 0xff);
        }

        public override void WriteArray(byte[] data)
        {
            this.WriteRange(data, 0, data.Length);
        }

        /// <summary>
        /// Characters above 0xFF lose their high bits.
        /// </summary>
        public override void WriteChar(char value)
        {
            this.WriteByteValue((int) value);
        }

        /// <summary>
        /// Only the low 8 bits of the value are written, so this writes one byte, not eight.
        /// </summary>
        public override void WriteLong(long value)
        {
            this.WriteByteValue((int) value);
        }

        public override void WriteText(string value)
        {
            this.WriteArray(StringUtil2.GetLatin1Bytes(value));
        }

        /// <summary>
        /// A null owner throws error 0x6a. Emit also runs when Count is 0, so Flush or Finish on an
        /// empty buffer still passes a zero-length chunk.
        /// </summary>
        protected internal void Emit()
        {
            if (this.owner == null)
            {
                throw new CodedException(0x6a, PgpHelper.GetPgpPacketError(0x6a));
            }
            this.owner.WriteChunk(this.Data, this.Count);
            this.Count = 0;
        }
    }
}
