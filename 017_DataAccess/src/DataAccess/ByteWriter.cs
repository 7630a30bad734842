/*
 * Collects bytes in one private ByteBuffer7 and offers write, copy, pad and read operations over
 * it. The write methods add bytes at the end, and some of them copy parts of the buffer's own
 * content back onto its end. Null or invalid arguments are either skipped or routed to Flush
 * instead of throwing. Every int-returning method yields 0 on each path, because its only other
 * results come from Flush and Combine, which also return 0. The read methods expose the content as
 * a byte array, a decoded string, single characters or a tail slice.
 */
namespace DataAccess
{
    using System;
    using System.Net;

    internal sealed class ByteWriter
    {
        /// <summary>
        /// Runs QueryNormalizer2.RegisterResourceResolver once, before the type is first used.
        /// </summary>
        static ByteWriter()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public ByteWriter()
        {
            this.buffer = new ByteBuffer7();
        }


        /// <summary>
        /// A null array is skipped; otherwise the whole array goes to the buffer's WriteBuffer.
        /// </summary>
        public int WriteBytes(byte[] of)
        {
            int result;
            if (of == null)
            {
                result = 0;
            }
            else
            {
                this.buffer.WriteBuffer(of);
                result = 0;
            }
            return result;
        }
        /// <summary>
        /// Nothing is written when the count is zero or negative; otherwise the first value bytes
        /// of of are inserted.
        /// </summary>
        public int WriteRange(byte[] of, int value)
        {
            int result;
            if (value <= 0)
            {
                result = 0;
            }
            else
            {
                this.buffer.InsertBytes(of, 0, value);
                result = 0;
            }
            return result;
        }
        /// <summary>
        /// A null string is replaced by a fixed decoded default before it is encoded and appended.
        /// </summary>
        public int WriteString(string of)
        {
            if (of == null)
            {
                of = ResponseParser.DecodeStringAlternate(6, 333513044, '\u0084');
            }
            this.buffer.AppendAllBytes(StringDecoder.EncodeDefault(of));
            return 0;
        }

        /// <summary>
        /// A null frame calls Flush instead of appending anything.
        /// </summary>
        public int WriteFrame(byte[] of)
        {
            int result;
            if (of == null)
            {
                result = this.Flush();
            }
            else
            {
                this.buffer.AppendAllBytes(of);
                result = 0;
            }
            return result;
        }
        /// <summary>
        /// A null array or a negative length calls Flush; otherwise value bytes from of are
        /// appended.
        /// </summary>
        public int WriteSegment(byte[] of, int value)
        {
            int result = 0;
            if (of == null || value < 0)
            {
                result = this.Flush();
            }
            else
            {
                this.buffer.AppendBytes(of, value);
                result = 0;
            }
            return result;
        }
        public int WriteChar(char @of)
        {
            this.buffer.WriteByte((byte)@of);
            return 0;
        }
        public int WriteByte(byte @of)
        {
            this.buffer.WriteByte(@of);
            return 0;
        }
        /// <summary>
        /// Appends a copy of a slice of the writer's own content, taken from of and value, to its
        /// end.
        /// </summary>
        public int Combine(int of, int value)
        {
            this.buffer.AppendAllBytes(this.buffer.Slice(of, value));
            return 0;
        }
        public int WriteEncoded(int of)
        {
            this.buffer.AppendAllBytes(this.buffer.SliceFrom(of));
            return 0;
        }
        /// <summary>
        /// A null name is replaced by a decoded default, then compared with the decoded content
        /// through SmpSessionTable.KeysEqual.
        /// </summary>
        public bool IsNamed(string of)
        {
            if (of == null)
            {
                of = ResponseParser.DecodeStringAlternate(0, 333513042, '\u00B1');
            }
            return SmpSessionTable.KeysEqual<string, string>(this.ReadString(), of, '\u032E', '\u0300');
        }
        public string ReadString()
        {
            return StringDecoder.DecodeDefault(this.buffer.ToArray());
        }

        public byte[] ReadBytes()
        {
            return this.buffer.ToArray();
        }
        public int Flush()
        {
            this.buffer.Trim();
            return 0;
        }
        public int ReadCount()
        {
            return this.buffer.GetPosition();
        }

        /// <summary>
        /// Returns null unless the offset lies in [0, ReadCount()); with 5 bytes written, offsets 0
        /// to 4 give a tail and 5 gives null.
        /// </summary>
        public byte[] ReadBlock(int @of)
        {
            byte[] bytes;
            if (@of >= 0 && @of < this.ReadCount())
            {
                bytes = this.buffer.SliceFrom(@of);
            }
            else
            {
                bytes = null;
            }
            return bytes;
        }        
        /// <summary>
        /// Only the upper bound is checked here; an offset at or past the current position yields
        /// '\0'.
        /// </summary>
        public char ReadChar(int of)
        {
            char @char;
            if (of < this.buffer.GetPosition())
            {
                @char = (char)this.buffer.GetByte(of);
            }
            else
            {
                @char = '\0';
            }
            return @char;
        }
        
        
        /// <summary>
        /// With position 3 and target 6, three spaces are written; with an equal position nothing
        /// changes; with a larger position Combine(0, of) appends the first of bytes.
        /// </summary>
        public int PadTo(int of)
        {
            int result;
            if (this.buffer.GetPosition() == of)
            {
                result = 0;
            }
            else if (this.buffer.GetPosition() > of)
            {
                result = this.Combine(0, of);
            }
            else
            {
                for (int i = this.buffer.GetPosition(); i < of; i++)
                {
                    this.WriteChar(' ');
                }
                result = 0;
            }
            return result;
        }
        /// <summary>
        /// An offset past the end is clamped to the current position, so with position 4 and of 10
        /// the call uses 4.
        /// </summary>
        public int Advance(int of)
        {
            if (of > this.buffer.GetPosition())
            {
                of = this.buffer.GetPosition();
            }
            this.buffer.AppendAllBytes(this.buffer.SliceFrom(of));
            return 0;
        }
        /// <summary>
        /// Passes the whole content through StringDecoder.ToBytesChecked and appends the result.
        /// </summary>
        public int Drain()
        {
            this.buffer.AppendAllBytes(StringDecoder.ToBytesChecked(this.buffer.ToArray()));
            return 0;
        }

        /// <summary>
        /// A string argument is compared by content through IsNamed; any other object falls back to
        /// reference equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            return (obj is string) ? this.IsNamed((string)obj) : base.Equals(obj);
        }
        /// <summary>
        /// Keeps the base hash, so two writers that compare equal to the same string can still hash
        /// differently.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        private ByteBuffer7 buffer;

        /// <summary>
        /// Returns the address's ScopeId only when c XOR b equals 54, and 15 otherwise.
        /// </summary>
        internal static long ComputeKey<T0>(T0 a, int b, int c) where T0 : IPAddress
        {
            long result;
            if ((c ^ b) == 54)
            {
                result = a.ScopeId;
            }
            else
            {
                result = 15L;
            }
            return result;
        }
    }
}
