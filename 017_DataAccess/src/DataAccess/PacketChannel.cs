/*
 * Walks a byte layout step by step: three ignored bytes, a one-byte flag set, six ignored bytes,
 * then optional sections chosen by flag bits 4, 8, 0x10 and 2 in that fixed order, ending with
 * state zero. currentCode names the step whose bytes ProcessChunk is about to receive, and each
 * step sets both the next code and how many bytes it needs. For example, flags 0x0A go from the
 * six bytes to the zero-terminated section for bit 8 and then to two final bytes.
 */
namespace DataAccess
{
    internal sealed class PacketChannel : ChannelBase
    {
        /// <summary>
        /// Flag byte read at step 110; later steps test its bits to choose what follows.
        /// </summary>
        internal int flags = 0;
        internal int currentCode = 100;
        internal ByteBuffer6 outputBuffer = new ByteBuffer6();

        public PacketChannel()
        {
            this.SetState(3);
            this.currentCode = 100;
        }

        public override void ProcessChunk(byte[] data, int index, int length)
        {
            switch (this.currentCode)
            {
                case 100:
                    this.currentCode = 110;
                    this.SetState(1);
                    return;

                case 110:
                    // Only this step stores input in a field; the other steps just decide what to
                    // skip next.
                    this.flags = data[index];
                    this.currentCode = 120;
                    this.SetState(6);
                    return;

                case 120:
                    // Each branch requests the first present section; with none of the four bits
                    // set the parse ends here.
                    if ((this.flags & 4) != 0)
                    {
                        this.currentCode = 130;
                        this.SetState(2);
                        return;
                    }
                    if ((this.flags & 8) != 0)
                    {
                        this.currentCode = 140;
                        this.SetState(1);
                        return;
                    }
                    if ((this.flags & 0x10) != 0)
                    {
                        this.currentCode = 150;
                        this.SetState(1);
                        return;
                    }
                    if ((this.flags & 2) != 0)
                    {
                        this.currentCode = 160;
                        this.SetState(2);
                        return;
                    }
                    this.SetState(0);
                    return;

                case 130:
                {
                    // Little-endian 16-bit length: bytes 0x05 0x01 give 5 + 256 = 261 bytes to
                    // skip at step 131; zero goes straight to the later flag checks.
                    int extraLength = (data[index] & 0xff) + ((data[index + 1] & 0xff) << 8);
                    if (extraLength > 0)
                    {
                        this.currentCode = 131;
                        this.SetState(extraLength);
                        return;
                    }
                    if ((this.flags & 8) != 0)
                    {
                        this.currentCode = 140;
                        this.SetState(1);
                        return;
                    }
                    if ((this.flags & 0x10) != 0)
                    {
                        this.currentCode = 150;
                        this.SetState(1);
                        return;
                    }
                    if ((this.flags & 2) != 0)
                    {
                        this.currentCode = 160;
                        this.SetState(2);
                        return;
                    }
                    this.SetState(0);
                    return;
                }

                case 131:
                    // This zero is overwritten by any branch below that requests another section.
                    this.SetState(0);
                    if ((this.flags & 8) != 0)
                    {
                        this.currentCode = 140;
                        this.SetState(1);
                        return;
                    }
                    if ((this.flags & 0x10) != 0)
                    {
                        this.currentCode = 150;
                        this.SetState(1);
                        return;
                    }
                    if ((this.flags & 2) != 0)
                    {
                        this.currentCode = 160;
                        this.SetState(2);
                        return;
                    }
                    this.SetState(0);
                    return;

                case 140:
                    // A nonzero byte returns without SetState, so the request stays at one byte
                    // and the next byte is read; a zero byte ends the section.
                    if ((byte) (data[index] & 0xff) != 0)
                    {
                        return;
                    }
                    if ((this.flags & 0x10) != 0)
                    {
                        this.currentCode = 150;
                        this.SetState(1);
                        return;
                    }
                    if ((this.flags & 2) != 0)
                    {
                        this.currentCode = 160;
                        this.SetState(2);
                        return;
                    }
                    this.SetState(0);
                    return;

                case 150:
                    // Same one-byte scan as step 140, stopping at a zero byte.
                    if ((byte) (data[index] & 0xff) != 0)
                    {
                        return;
                    }
                    if ((this.flags & 2) != 0)
                    {
                        this.currentCode = 160;
                        this.SetState(2);
                        return;
                    }
                    this.SetState(0);
                    return;

                case 160:
                    // The two bytes for bit 2 are discarded and parsing ends.
                    this.SetState(0);
                    return;
            }
        }

        /// <summary>
        /// Returns the item removed from the front of the queue; key1 and key2 do not affect the
        /// result, and an empty queue makes Dequeue throw InvalidOperationException.
        /// </summary>
        internal static object DrainQueue<T0>(T0 queue, int key1, int key2) where T0 : System.Collections.Queue
        {
            return queue.Dequeue();
        }
    }
}
