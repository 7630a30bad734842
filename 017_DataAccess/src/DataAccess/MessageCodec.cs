/*
 * Builds and parses framed byte messages, using the buffer read and write primitives inherited
 * from ByteBuffer3. A message is byte 2, a two-digit marker, byte 58, a three-digit count and byte
 * 9, then tagged fields of the form three-digit tag, 58, value, 9, and finally a checksum text and
 * byte 3. The parsing constructor reads the header, scans every field to pick out tags 900 and
 * 901, then rewinds so callers can read the fields again in order. A reply is a codec with the
 * same count and a marker 50 higher; IsSameState checks that pairing.
 */
using System.Collections.Generic;
using System.Linq;

namespace DataAccess
{
    internal sealed partial class MessageCodec : ByteBuffer3
    {
        private string detailText;
        private KeyBlobBase.SignatureState state;

        /// <summary>
        /// Writes only the header, so fields must be added with WriteTagged, WriteTextField or
        /// SetIndex, and WriteChecksummed must come last.
        /// </summary>
        public MessageCodec(int a, int b)
        {
            // Defaults are set first so Offset stays -1 when no tag 900 field is ever seen or set.
            this.state = new KeyBlobBase.SignatureState();
            this.Marker = 0;
            this.state.ReadCount = 0;
            this.state.Offset = -1;
            this.detailText = null;

            this.Marker = a;
            this.state.ReadCount = b;

            this.WriteByte(2);
            this.WritePaddedNumber(a, 2);
            this.WriteByte(58);
            this.WritePaddedNumber(b, 3);
            this.WriteByte(9);
        }

        public MessageCodec(byte[] a) : base(a)
        {
            this.state = new KeyBlobBase.SignatureState();
            this.Marker = 0;
            this.state.ReadCount = 0;
            this.state.Offset = -1;
            this.detailText = null;

            // ExpectByte throws on any mismatch, so a buffer with a bad header fails in the
            // constructor.
            this.ExpectByte(base.ReadByte(), 2);
            this.Marker = this.ToNumber(this.ReadByteArray(2));
            this.ExpectByte(base.ReadByte(), 58);
            this.state.ReadCount = this.ToNumber(this.ReadByteArray(3));
            this.ExpectByte(base.ReadByte(), 9);

            int position = Position;
            while (this.ReadString())
            {
                int tag = this.GetRemaining();
                if (tag == 900)
                {
                    this.state.Offset = this.ReadLength();
                }
                else if (tag == 901)
                {
                    this.detailText = this.ReadText3();
                }
                else
                {
                    // Any tag other than 900 or 901 has its value read and dropped, so the scan
                    // stays aligned with the next tag.
                    this.ReadField();
                }
            }
            Position = position;
        }

        public int Rewind()
        {
            return this.Marker;
        }

        public string GetPosition()
        {
            // Markers up to 50 map straight to their text; a higher marker is treated as a reply,
            // so the text for marker minus 50 is joined with a second decoded string.
            if (this.Marker <= 50)
            {
                return GetExtendedText(this.Marker);
            }

            return QueryPreparationStatement.ConcatenateValues<string, string>(GetExtendedText(this.Marker - 50), ReturnValueCommand.DecodeTableEntry(1079325322, 23, 2, 11L), 590, 600) as string;
        }

        public int ToArray()
        {
            return this.state.ReadCount;
        }

        public int GetBuffer()
        {
            return this.state.Offset;
        }

        public string ReadRemaining()
        {
            // Falls back to status text looked up from Offset when no tag 901 text was read or
            // set, or when its length comes out as zero or less.
            if (this.detailText == null || execmodel.ExistsExecutor.GetLength<string>(this.detailText, 'Ŭ', 'Ř') <= 0)
            {
                return GetStatusText(this.state.Offset);
            }

            return this.detailText;
        }

        public bool Reset()
        {
            // False for the default of -1 and also for 0.
            return this.state.Offset > 0;
        }

        public bool IsSameState(MessageCodec a)
        {
            if (a == null)
            {
                return false;
            }

            // A matches only if it is the reply to this codec, the form that ReadBool builds.
            if (a.Rewind() != this.Rewind() + 50)
            {
                return false;
            }

            return a.ToArray() == this.ToArray();
        }

        public MessageCodec ReadBool()
        {
            ByteBuffer3 reply = new MessageCodec(this.Rewind() + 50, this.ToArray());
            return (object)reply as MessageCodec;
        }

        public bool ReadString()
        {
            // A byte 3 at the read position ends the field list.
            bool hasMore = this.GetByte(base.GetPosition()) != 3;
            if (!hasMore)
            {
                return false;
            }

            // When exactly three bytes remain, the byte two places ahead (the buffer's last byte)
            // decides, so the loop stops before a two-byte checksum text followed by 3.
            if (base.GetPosition() == this.GetLength() - 3)
            {
                hasMore = this.GetByte(base.GetPosition() + 2) != 3;
            }

            return hasMore;
        }

        public int GetRemaining()
        {
            return this.ToNumber(this.ReadByteArray(3));
        }

        private byte[] ReadField()
        {
            ByteBuffer7 field = new ByteBuffer7();
            byte current = base.ReadByte();

            // Drops the 58 that WriteTagged puts between tag and value.
            if (current != 58 && current != 9)
            {
                field.WriteByte(current);
            }

            while ((current = base.ReadByte()) != 9)
            {
                field.WriteByte(current);
            }

            return (byte[])field.ToArray();
        }

        public int ReadLength()
        {
            return this.ToNumber(this.ReadField());
        }

        public string ReadText3()
        {
            object text = StringDecoder.DecodeAll(this.ReadField());
            return text as string;
        }

        public byte[] ReadBlob()
        {
            object blob = StringDecoder.ApplyCipherBytes(8, this.ReadField());
            return blob as byte[];
        }

        public void Skip()
        {
            this.ReadField();
        }

        private void WritePaddedNumber(int a, int b)
        {
            ByteBuffer6 digits = new ByteBuffer6();
            digits.Append(a);

            // Example: 7 with width 3 gives padding 2, so the buffer is rebuilt as two '0'
            // characters then 7, written as "007"; a negative padding trims the surplus digits
            // instead.
            int padding = b - digits.GetLength();

            if (padding > 0)
            {
                digits.Clear();
                digits.AppendRepeated(padding, '0');
                digits.Append(a);
            }
            else if (padding < 0)
            {
                digits.Remove(-padding);
            }

            this.WriteBytes(digits.GetBytes());
        }

        public void WriteBlob2(byte[] a)
        {
            this.WriteBytes(a);
        }

        public void WriteTagged(int a, byte[] b)
        {
            this.WritePaddedNumber(a, 3);
            this.WriteByte(58);
            this.WriteBytes(b);
            this.WriteByte(9);
        }

        public void WriteTextField(int a, string b)
        {
            // Keeps the text so ReadRemaining on a codec built for sending returns it without
            // parsing.
            if (a == 901)
            {
                this.detailText = b;
            }

            this.WriteTagged(a, StringDecoder.EncodeDefault(b));
        }

        public void SetIndex(int a, int b)
        {
            // Keeps the number so GetBuffer and Reset reflect it on a codec built for sending.
            if (a == 900)
            {
                this.state.Offset = b;
            }

            this.WriteTextField(a, SubExpressionWrapper.ToText<object>((object)b, 'ʿ', 764));
        }

        public void WriteChecksummed()
        {
            // Sums everything written so far, so any field added after this call is outside the
            // checksum.
            byte[] content = (byte[])((ByteBuffer3)this).ToArray();
            byte checksum = 0;
            int index = 0;

            while (index < content.Length)
            {
                // Byte addition wraps modulo 256, so bytes 200 and 100 give 44.
                checksum += content[index];
                checksum &= 255;
                index++;
            }

            // The prefix depends only on whether the checksum is below 16.
            string prefix = (checksum < 16)
                ? MelmeTro.core.ConnectionOption.DecodeString(10, 1116023735, 7)
                : ResponseParser.DecodeStringAlternate(6, 333513044, '\u0008');
            string text = QueryPreparationStatement.ConcatenateValues<string, string>(prefix, StringDecoder.IntToLabel(checksum), 726, 704) as string;

            this.WriteBytes(StringDecoder.EncodeDefault(text));
            this.WriteByte(3);
        }

        private void ExpectByte(byte a, byte b)
        {
            if (a != b)
            {
                throw new AppException(627, ResponseParser.DecodeStringFromTable(3, 851910295, '\u0006'));
            }
        }

        private int ToNumber(byte[] a)
        {
            // An empty or missing digit field counts as 0 rather than failing; any other text must
            // parse strictly.
            if (a == null || a.Length == 0)
            {
                return 0;
            }

            return StringDecoder.ParseInt32Strict(StringDecoder.DecodeAll(a));
        }

        static MessageCodec()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        internal sealed class ReaderState
        {
            internal ByteStream header;
            internal byte[] data;
            internal Base64Decoder2 options;
            internal Base64Decoder metadata;

            internal ReaderState()
            {
            }
        }

        /// <summary>
        /// Returns the month, 1 to 12; key1 and key2 do not affect the result.
        /// </summary>
        internal static int MonthCode(ref System.DateTime date, int key1, char key2)
        {
            return date.Month;
        }
    }
}
