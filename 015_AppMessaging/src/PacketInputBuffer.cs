/*
 * Feeds the decompressor that CompressedDataPacket.FillBuffer builds. Bytes come from the owner's
 * ReadChunk in blocks of up to 0x20000 (131072) and are handed out one at a time. position and
 * limit mark the unread part of buffer, and a refill that yields nothing shows up as -1, end of
 * data.
 */
namespace App.Messaging
{
    using System;
    using System.IO;

    internal sealed class PacketInputBuffer : ByteStream
    {
        private CompressedDataPacket owner;
        protected internal byte[] buffer;
        protected internal int position;
        protected internal int limit;

        internal PacketInputBuffer(CompressedDataPacket owner)
        {
            this.buffer = new byte[0x20000];
            this.owner = owner;
        }

        public override int ReadRange(byte[] data, int offset, int length)
        {
            if (data == null)
            {
                throw new NullReferenceException();
            }
            if (((offset < 0) || (length < 0)) || (length > (data.Length - offset)))
            {
                throw new Exception();
            }
            if (length == 0)
            {
                return 0;
            }
            // End of data on the first byte returns -1. Later it ends the loop and returns the
            // count: asking for 10 with 4 bytes left returns 4, and the next call returns -1.
            int value = this.ReadByteValue();
            if (value == -1)
            {
                return -1;
            }
            data[offset] = (byte) (value & 0xff);
            int num = 1;
            // An IOException after at least one byte has been read is swallowed, and the bytes
            // read so far are returned.
            try
            {
                while (num < length)
                {
                    if ((value = this.ReadByteValue()) == -1)
                    {
                        return num;
                    }
                    data[offset + num] = (byte) (value & 0xff);
                    num++;
                }
            }
            catch (IOException)
            {
            }
            return num;
        }

        public override int ReadByteValue()
        {
            int num = -1;
            if (this.position >= this.limit)
            {
                this.Refill();
                if (this.limit == 0)
                {
                    return num;
                }
            }
            num = this.buffer[this.position++] & 0xff;
            return num;
        }

        public override int ReadArray(byte[] data)
        {
            return this.ReadRange(data, 0, data.Length);
        }

        protected internal void Refill()
        {
            // 0x69 is PgpConstants.ErrorNoSource (105).
            if (this.owner == null)
            {
                throw new CodedException(0x69, PgpHelper.GetPgpPacketError(0x69));
            }
            // The counters are reset before ReadChunk, so a result of zero or less leaves limit at
            // 0, which ReadByteValue reports as -1.
            this.position = 0;
            this.limit = 0;
            int num = this.owner.ReadChunk(this.buffer, 0x20000);
            if (num > 0)
            {
                this.limit = num;
            }
        }
    }
}
