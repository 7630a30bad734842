/*
 * Reads and writes ASN.1 tag-length-value data in BER style. Decoding walks a byte array with a
 * cursor. ReadHeader and ReadLength parse each identifier and length, and the Read…At methods use
 * SkipToElement to count elements before decoding one. Nested readers share the parent's array,
 * and SkipEndOfContents hands their final position back to the parent. Encoding appends to a
 * private output stream: EncodeContent wraps that output in a header when an encoding tag is set,
 * and WriteBlock and WriteBuffer nest encoded children into a parent. The output stream exists
 * only after the parameterless constructor or Reset, so one object holds both decoding and
 * encoding state.
 */
using System;

namespace App.Messaging {
    internal
    sealed
    partial class Asn1Buffer {

    /// <summary>
    /// Error codes carried by MailException. HasMoreElements and the Try… methods tell failures
    /// apart by these values. ErrorNoDataCode is what PeekByte, ReadByte and the content copies
    /// raise when input runs out.
    /// </summary>
    public const int ErrorEncodingCode = 445;
    public const int ErrorDecodingCode = 446;
    public const int ErrorNoDataCode = 447;
    public const int ErrorUnsupportedVersionCode = 305;
    /// <summary>
    /// Universal tag numbers as they appear in the low five bits of an identifier octet.
    /// TagSequence and TagSet are combined with FormConstructed when they are set as encoding tags.
    /// </summary>
    public const int TagBoolean = 1;
    public const int TagInteger = 2;
    public const int TagBitString = 3;
    public const int TagOctetString = 4;
    public const int TagNull = 5;
    public const int TagObjectIdentifier = 6;
    public const int TagEnumerated = 10;
    public const int TagUtf8String = 12;
    public const int TagSequence = 16;
    public const int TagSet = 17;
    public const int TagPrintableString = 19;
    public const int TagIA5String = 22;
    public const int TagUtcTime = 23;
    public const int TagGeneralizedTime = 24;
    /// <summary>
    /// Class bits occupy the top two bits of an identifier octet.
    /// </summary>
    public const int ClassUniversal = 0;
    public const int ClassApplication = 64;
    public const int ClassContextSpecific = 128;
    public const int ClassPrivate = 192;
    /// <summary>
    /// Several constants here are also used as plain numbers elsewhere: FormConstructed as a 32-bit
    /// shift, TagGeneralizedTime as a 24-bit shift, MaxLengthOctets as the OCTET STRING tag,
    /// BitsPerByte + TagInteger as the ENUMERATED tag, and TagBoolean as a one-octet length.
    /// Changing any of them changes those uses too.
    /// </summary>
    public const int FormPrimitive = 0;
    public const int FormConstructed = 32;
    /// <summary>
    /// LongFormFlag marks a long-form or indefinite length octet and also serves as the sign-bit
    /// test for integers. ContinuationFlag marks a subidentifier octet with more to follow.
    /// TagNumberMask with all its bits set announces a multi-octet tag number.
    /// </summary>
    public const int LongFormFlag = 128;
    public const int HighTagNumberMarker = 30;
    public const int TagNumberMask = 31;
    public const int ContinuationFlag = 128;

        /// <summary>
        /// AllBitsMask is the -1 start value that sign-extends negative integers while decoding.
        /// ByteMask keeps the low eight bits of an octet, and it is also the slot count of the
        /// object identifier work arrays.
        /// </summary>
        internal const int AllBitsMask = -1;
        internal const int ByteMask = 255;

        /// <summary>
        /// MaxLengthOctets caps long-form length octets and int content at four. IntegerOctets and
        /// BitsPerByte drive the integer size checks and shifts.
        /// </summary>
        private const int MaxLengthOctets = 4;
        private const int IntegerOctets = 4;
        private const int BitsPerByte = 8;

        /// <summary>
        /// Index of the next octet to read; ReadByte and PeekByte only read below Limit.
        /// </summary>
        protected internal int Position;
        /// <summary>
        /// elementStart and elementIndex remember where SkipToElement last stopped, so moving
        /// forward continues from there instead of rescanning.
        /// </summary>
        private int elementStart;
        private int elementIndex;
        /// <summary>
        /// Exclusive read bound. Nested readers narrow it to the end of a definite-length element.
        /// </summary>
        protected internal int Limit;
        /// <summary>
        /// CurrentTag, ContentLength and IsIndefinite describe the header most recently read by
        /// ReadHeader. Every header read overwrites them, including the look-ahead in
        /// HasMoreElements, which restores only Position, ContentLength and CurrentTag.
        /// </summary>
        protected internal int CurrentTag;
        protected internal int ContentLength;
        protected internal bool IsIndefinite;
        // flag for indefinite length.
        protected internal bool IsInsideIndefinite;
        /// <summary>
        /// Set by ReadLength when the header just read is the end-of-contents marker: tag and
        /// length both zero apart from the FormConstructed bit.
        /// </summary>
        protected internal bool IsEndOfContents;
        /// <summary>
        /// Identifier octet that EncodeContent, or a parent's WriteBuffer, puts in front of this
        /// instance's output; 0 means no header. For readers made from extracted content, it holds
        /// the tag of the element that content came from.
        /// </summary>
        private int encodingTag;
        /// <summary>
        /// Encoding output. Only the parameterless constructor and Reset create it, so only such
        /// instances can be written to.
        /// </summary>
        private MemoryStreamBuffer output;

        /// <summary>
        /// Reader that created this one through CreateNestedReader; SkipEndOfContents copies the
        /// final Position back into it.
        /// </summary>
        protected internal Asn1Buffer Parent;

        /// <summary>
        /// Bytes being decoded. It starts empty, so an encoding-only instance has nothing to read.
        /// </summary>
        protected internal byte[] Buffer = PlatformInfo.EmptyBytes;

        /// <summary>
        /// Set by WriteBlock when a nested block arrived in indefinite form. While positive,
        /// EncodeContent also uses indefinite form and reports this value plus two as its own
        /// HeaderLength.
        /// </summary>
        internal int PrefixLength;

        /// <summary>
        /// When false, EncodeContent writes the indefinite form (tag, 0x80, content, 00 00) instead
        /// of a definite header.
        /// </summary>
        internal bool UseDefiniteLength = true;

        /// <summary>
        /// Nested reader over the parent's array. Limit covers the whole array until
        /// CreateNestedReader narrows it, and IsInsideIndefinite captures the parent's last header
        /// at this moment.
        /// </summary>
        internal Asn1Buffer(byte[] data, int tag, Asn1Buffer parent) {
            Buffer = data;
            encodingTag = tag;
            IsInsideIndefinite = parent.IsIndefinite;
            Limit = data.Length;
            Parent = parent;
        }

        /// <summary>
        /// Reader over an extracted content array. The tag records which element the content came
        /// from and is returned by GetEncodingTag.
        /// </summary>
        internal Asn1Buffer(byte[] data, int tag) {
            Buffer = data;
            encodingTag = tag;
            Limit = data.Length;
        }

        internal Asn1Buffer(byte[] data) {
            Buffer = data;
            Limit = data.Length;
        }

        /// <summary>
        /// Starts a fresh output stream and clears the decode cursors and the encoding tag so the
        /// instance can be reused. PrefixLength, UseDefiniteLength and the length flags keep their
        /// values.
        /// </summary>
        internal void Reset() {
            output = new MemoryStreamBuffer();
            Buffer = PlatformInfo.EmptyBytes;
            encodingTag = 0;
            Parent = null;
            Position = 0;
            elementStart = 0;
            elementIndex = 0;
            Limit = 0;
            CurrentTag = 0;
            ContentLength = 0;
        }

        internal int GetEncodingTag() {
            return encodingTag;
        }

        internal int GetCurrentTag() {
            return CurrentTag;
        }

        /// <summary>
        /// Replaces Buffer with a new array holding the old bytes followed by the new ones. Limit
        /// grows by the appended count while Position stays, so reading resumes where it stopped. A
        /// null array appends nothing.
        /// </summary>
        internal void AppendBytes(byte[] bytes) {
            if (bytes == null) {
                bytes = new byte[0];
            }

            byte[] previous = Buffer;
            Limit += bytes.Length;
            Buffer = new byte[Limit];
            ArrayUtil.Copy(previous, 0, Buffer, 0, previous.Length);
            ArrayUtil.Copy(bytes, 0, Buffer, previous.Length, bytes.Length);
        }

        internal bool IsEndOfData() {
            return !HasMoreElements();
        }

        /// <summary>
        /// Peeks at the next header without consuming it. It returns false at Limit, at an
        /// end-of-contents marker, or when input runs out. Inside an indefinite element, any other
        /// header counts as another element.
        /// </summary>
        protected internal bool HasMoreElements() {
            int savedPosition = Position;
            int savedLength = ContentLength;
            int savedTag = CurrentTag;
            bool result;

            try {
                if (Position < Limit) {
                    ReadHeader();

                    if (IsEndOfContents) {
                        result = false;
                    } else {
                        if (IsInsideIndefinite) {
                            result = true;
                        } else {
                            // For a definite element, the whole content must lie inside the array;
                            // e.g. Position 2 with ContentLength 3 needs at least 5 octets.
                            result = Position + ContentLength - 1 < Buffer.Length;
                        }
                    }
                }
                else {
                    result = false;
                }
            } catch (MailException ex) {
                // Running out of input while reading the header only means there is no further
                // element; any other decoding error propagates.
                if (ex.ErrorCodeValue() == ErrorNoDataCode) {
                    result = false;
                }
                else {
                    throw ex;
                }
            }

            // Undo the look-ahead so the caller's next read starts at the same header.
            Position = savedPosition;
            ContentLength = savedLength;
            CurrentTag = savedTag;
            return result;
        }

        /// <summary>
        /// Drops the octets before Position. E.g. Limit 10 and Position 4 leave a 6-octet array
        /// holding old octets 4–9, with Position 0. elementStart and elementIndex are not touched,
        /// so ReadContentBytes resets them afterwards.
        /// </summary>
        internal void DiscardConsumed() {
            Limit -= Position;
            byte[] previous = Buffer;
            Buffer = new byte[Limit];
            ArrayUtil.Copy(previous, Position, Buffer, 0, Limit);
            Position = 0;
        }

        /// <summary>
        /// Replaces the buffer with the content of the next element and resets the cursors, so
        /// later reads index that element's children from 0. Raises ErrorNoDataCode when the
        /// content runs past the array.
        /// </summary>
        internal void TrimToElement() {
            ReadHeader();

            if (Position + ContentLength > Buffer.Length) {
                throw new MailException(ErrorNoDataCode, "No more data.");
            }

            byte[] content = new byte[ContentLength];
            ArrayUtil.Copy(Buffer, Position, content, 0, ContentLength);

            Buffer = content;
            Limit = ContentLength;
            Position = elementStart = elementIndex = 0;
        }

        // This converts int array to a string.
        internal static string FormatObjectId(int[] ids) {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();

            for (int count = ids.Length, index = 0; index < count; index++) {
                // Masking with 4294967295L prints each arc as an unsigned 32-bit value, so -1
                // prints as 4294967295; e.g. {1, 2, 840} becomes "1.2.840".
                builder.Append(4294967295L & ids[index]);

                if (index < count - 1) {
                    builder.Append('.');
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// When HasMoreElements sees an element, SkipToElement(TagBoolean), i.e. index 1, moves
        /// elementStart past one element. The bytes from array index 0 up to there, header
        /// included, are returned and dropped with DiscardConsumed. The cursors are then reset so
        /// the next call starts at the following element. Returns null when nothing is left.
        /// </summary>
        internal byte[] ReadContentBytes() {
            if (HasMoreElements()) {
                SkipToElement(TagBoolean);
                byte[] result = new byte[elementStart];
                ArrayUtil.Copy(Buffer, 0, result, 0, result.Length);
                DiscardConsumed();
                elementStart = Position;
                elementIndex = 0;
                CurrentTag = 0;
                ContentLength = 0;
                encodingTag = 0;
                return result;
            }

            return null;
        }

        /// <summary>
        /// Wraps the next element's content in a new reader tagged with that element's tag, or
        /// returns null when HasMoreElements finds none. ReadNestedElement does the same without
        /// that check.
        /// </summary>
        internal Asn1Buffer ReadNestedBuffer() {
            if (!HasMoreElements()) {
                return null;
            }
            return new Asn1Buffer(ReadOctetContent(), CurrentTag);
        }

        internal Asn1Buffer ReadNestedElement() {
            return new Asn1Buffer(ReadOctetContent(), CurrentTag);
        }

        /// <summary>
        /// Skips to the element at the zero-based index and wraps its content in a new reader.
        /// </summary>
        internal Asn1Buffer ReadNestedBufferAt(int index) {
            return new Asn1Buffer(ReadBytesAt(index), CurrentTag);
        }

        /// <summary>
        /// Returns null when the element is absent or reading it raises errorCode; errors with
        /// other codes propagate.
        /// </summary>
        internal Asn1Buffer TryReadNested(int index, int errorCode) {
            try {
                byte[] content = TryReadBytesAt(index, errorCode);
                if (content == null) {
                    return null;
                }
                return new Asn1Buffer(content, CurrentTag);
            } catch (MailException ex) {
                if (ex.ErrorCodeValue() != errorCode) {
                    throw ex;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null when index is exactly one past the last element, because SkipToElement then
        /// ends at Limit. A larger index makes SkipToElement raise ErrorNoDataCode.
        /// </summary>
        internal Asn1Buffer ReadNestedOptional(int index) {
            SkipToElement(index);
            if (Position >= Limit) {
                return null;
            }

            return new Asn1Buffer(ReadOctetContent(), CurrentTag);
        }

        internal int ReadInt32At(int index) {
            SkipToElement(index);
            return DecodeInt32();
        }

        // Decode a two's complement integer in +/– 2^31.
        internal int DecodeInt32() {
            ReadHeader();
            int value;

            // Content longer than four octets is accepted only when the extra leading octets are
            // zero. They are consumed here so the loop below reads the last four.
            if (ContentLength > MaxLengthOctets) {
                for (int skipped = 0; skipped < ContentLength - MaxLengthOctets; skipped++) {
                    if (ReadByte() != 0) {
                        throw new MailException(ErrorDecodingCode, "Error decoding.");
                    }
                }
            }

            // Start from all ones when the next octet's top bit is set, so shifting the octets in
            // sign-extends; e.g. content FF gives -1 and content 01 00 gives 256.
            value = (PeekByte() & Asn1Buffer.LongFormFlag) != 0 ? AllBitsMask : FormPrimitive;

            for (int read = Math.Max(ContentLength - MaxLengthOctets, 0); read < ContentLength; read++) {
                value = (value << BitsPerByte | ReadByte());
            }

            return value;
        }

        /// <summary>
        /// Allows up to five content octets, the fifth only as a leading zero, and returns the
        /// 32-bit pattern as a non-negative long; e.g. 00 FF FF FF FF yields 4294967295.
        /// </summary>
        internal long ReadUInt32At(int index) {
            SkipToElement(index);
            ReadHeader();

            int first = PeekByte();

            if (ContentLength > IntegerOctets + 1 || (ContentLength == IntegerOctets + 1 && first != 0)) {
                throw new MailException(ErrorDecodingCode, "Error decoding.");
            }

            int value = (first & LongFormFlag) != 0 ? AllBitsMask : FormPrimitive;

            for (int read = 0; read < ContentLength; read++) {
                value = (value << BitsPerByte | ReadByte());
            }

            // (1L << FormConstructed) - 1 keeps the low 32 bits, which undoes the sign extension
            // done above.
            return value & ((1L << FormConstructed) - 1);
        }

        /// <summary>
        /// Same as ReadUInt32At without the length check. With more than four octets, the earlier
        /// ones shift out of the int and only the last four count.
        /// </summary>
        internal long ReadUInt32Unchecked(int index) {
            SkipToElement(index);
            ReadHeader();

            int value = (PeekByte() & LongFormFlag) != 0 ? AllBitsMask : FormPrimitive;

            for (int read = 0; read < ContentLength; read++) {
                value = (value << BitsPerByte | ReadByte());
            }

            return value & ((1L << FormConstructed) - 1);
        }

        // Decode a two's complement integer in the range +/– 2^63.
        internal long ReadInt64At(int index) {
            SkipToElement(index);
            ReadHeader();

            // The first content octet decides the sign. ClassApplication / 8 + 1 below is nine, so
            // at most nine octets pass, and the ninth only behind a zero octet.
            int first = PeekByte();
            // Test for overflow.
            if (ContentLength > ClassApplication / 8 + 1 || (ContentLength == ClassApplication / 8 + 1 && first != 0)) {
                throw new MailException(ErrorDecodingCode, "Error decoding.");
            }

            long value = (first & LongFormFlag) != 0 ? -1L : 0;
            for (int read = 0; read < ContentLength; read++) {
                value = (value << BitsPerByte | ReadByte());
            }

            return value;
        }

        internal byte[] ReadBytesAt(int index) {
            SkipToElement(index);
            return ReadOctetContent();
        }

        /// <summary>
        /// Returns null when index is one past the last element, or when reading raises errorCode.
        /// Passing ErrorNoDataCode therefore turns any missing element into null.
        /// </summary>
        internal byte[] TryReadBytesAt(int index, int errorCode) {
            try {
                SkipToElement(index);
                if (Position >= Limit) {
                    return null;
                }

                return ReadOctetContent();
            } catch (MailException ex) {
                if (ex.ErrorCodeValue() != errorCode) {
                    throw ex;
                }
            }

            return null;
        }

        /// <summary>
        /// Reads a header and returns a reader over the same array, starting at that element's
        /// content. For a definite length, Limit is cut to the end of the content. For an
        /// indefinite length it stays at the whole array, and the end-of-contents marker ends
        /// reading instead.
        /// </summary>
        protected internal Asn1Buffer CreateNestedReader() {
            ReadHeader();
            Asn1Buffer reader = null;

            reader = new Asn1Buffer(Buffer, CurrentTag, this);
            reader.Position = Position;

            if (!IsIndefinite) {
                reader.Limit = Position + ContentLength;
            }

            return reader;
        }

        /// <summary>
        /// Called on a nested reader once its elements are read; it requires IsEndOfData. It steps
        /// over the 00 00 marker when the parent element was indefinite, then hands Position back
        /// to the parent so the parent continues after the nested element.
        /// </summary>
        protected internal void SkipEndOfContents() {
            if (!IsEndOfData()) {
                throw new MailException(ErrorDecodingCode, "Error decoding.");
            }

            if (IsInsideIndefinite) {
                Position += 2;
            }

            if (Parent != null) {
                Parent.Position = Position;
            }
        }

        /// <summary>
        /// Returns the content of the next element and moves past it. A definite length is copied
        /// directly, and ErrorNoDataCode is raised if the content runs past the array. An
        /// indefinite length is assembled from its segments below.
        /// </summary>
        internal byte[] ReadOctetContent() {
            ReadHeader();

            if (!IsIndefinite) {
                if (Position + ContentLength > Buffer.Length) {
                    throw new MailException(ErrorNoDataCode, "No more data.");
                }

                byte[] content = new byte[ContentLength];
                ArrayUtil.Copy(Buffer, Position, content, 0, ContentLength);
                Position += ContentLength;

                return content;
            }

            // Indefinite Length
            if ((CurrentTag | FormConstructed) == 0) {
                throw new MailException(ErrorDecodingCode, "Error decoding.");
            }

            // Step back over the two header octets (a one-octet tag, since ReadHeader allows no
            // other, and the 0x80 length octet) so CreateNestedReader rereads this header and its
            // reader starts at the content.
            Position -= 2;
            Asn1Buffer reader = CreateNestedReader();

            ByteBuffer5 collected = new ByteBuffer5();
            // Each inner element is a segment whose content is appended in order. Indefinite
            // segments inside are handled by the recursive ReadOctetContent call.
            while (!reader.IsEndOfData()) {
                collected.AppendBytes(reader.ReadOctetContent());
            }

            // Consumes the end-of-contents octets and moves this reader's Position past them.
            reader.SkipEndOfContents();
            return collected.ToArray();
        }

        /// <summary>
        /// Exactly four octets are required; each is printed as a decimal from 0 to 255, joined
        /// with dots.
        /// </summary>
        internal string ReadIpAddressAt(int index) {
            byte[] octets = ReadBytesAt(index);
            if (octets.Length != 4) {
                throw new MailException(ErrorDecodingCode, "Error decoding.");
            }

            return string.Concat(new object[] { octets[0] & ByteMask, '.', octets[1] & ByteMask, '.', octets[2] & ByteMask, '.', octets[3] & ByteMask});
        }

        /// <summary>
        /// The first content octet is the count of unused bits in the last octet and must be 0–7.
        /// It stays at the front of the returned array.
        /// </summary>
        internal byte[] ReadBitStringContent() {
            byte[] content = ReadOctetContent();
            if (ContentLength == 0 || content[0] > 7) {
                throw new MailException(ErrorDecodingCode, "Error decoding.");
            }

            return content;
        }

        internal int[] ReadObjectIdentifierAt(int index) {
            SkipToElement(index);
            return DecodeObjectIdentifier();
        }

        internal string ReadObjectIdentifierString() {
            return FormatObjectId(DecodeObjectIdentifier());
        }

        /// <summary>
        /// Decodes base-128 subidentifiers into slots from 1 on, leaving slot 0 for splitting the
        /// first subidentifier into the first two arcs. Empty content returns {0}.
        /// </summary>
        internal int[] DecodeObjectIdentifier() {
            int subId;
            int count = 1;
            int[] ids = new int[ByteMask];

            ReadHeader();
            if (ContentLength == 0) {
                return new int[1];
            }

            int remaining = ContentLength;

            while (remaining > 0) {

                subId = 0;

                int octet;

                do {
                    // Loop is for subIdentifiers .. each is 7 bits of value.
                    octet = ReadByte();
                    // Check for overflow.
                    if ((subId & 4261412864L) != 0) {
                        throw new MailException(ErrorDecodingCode, "Error decoding: subidentifier too long.");
                    }

                    // Each octet adds seven bits, and its top bit only says another octet follows.
                    // E.g. content 2A 86 48 gives subidentifiers 42 and 840 (6 * 128 + 72).
                    subId = (subId << 7) + (octet & (~128));
                    remaining--;
                } while ((octet & 128) != 0);

                // count starts at 1, so at most 254 subidentifiers fit in the 255-slot array.
                if (count == ByteMask) {
                    throw new MailException(ErrorDecodingCode, "Error decoding: MaxObjID value (" + ByteMask + ") has been reached.");
                }

                ids[count++] = subId;
            }

            int[] result = new int[count];
            ArrayUtil.Copy(ids, 0, result, 0, count);
            // The first subidentifier holds 40 * first + second arc. So 42 becomes 1 and 2, and 2A
            // 86 48 decodes to {1, 2, 840}. Values of 80 and above give first arc 2, with the rest
            // as the second arc.
            subId = result[1];
            result[FormPrimitive] = subId < 80 ? subId / 40 : 2;
            result[1] = subId < 80 ? subId % 40 : subId - 80;

            return result;
        }

        internal string ReadObjectIdentifierStringAt(int index) {
            return FormatObjectId(ReadObjectIdentifierAt(index));
        }

        /// <summary>
        /// Accepts only a zero-length element, whatever its tag.
        /// </summary>
        internal void ReadNull() {
            ReadHeader();
            if (ContentLength != 0) {
                throw new MailException(ErrorDecodingCode, "Error decoding: malformed NULL.");
            }
        }

        internal int ReadEnumeratedAt(int index) {
            SkipToElement(index);
            return PeekByte();
        }

        /// <summary>
        /// Returns the next octet without consuming it, or AllBitsMask (-1) when none is left.
        /// </summary>
        internal int TryReadInt32() {
            try {
                return PeekByte();
            } catch (MailException) {
                return AllBitsMask;
            }
        }

        // Used to determine type of an incoming element.
        internal void ReadHeader() {
            CurrentTag = ReadByte();

            // Tag number 31 in the low five bits announces a multi-octet tag number. It is
            // rejected, which keeps every tag one octet long; the two-octet step back in
            // ReadOctetContent relies on that.
            if ((CurrentTag & TagNumberMask) == TagNumberMask) {
                throw new MailException(ErrorUnsupportedVersionCode, "Unsupported version.");
            }

            ReadLength();
        }

        // Based on the first identifier octet, this part decodes the length octets.
        internal void ReadLength() {
            int length = ReadByte();

            // End-of-contents is 00 00, with the FormConstructed bit ignored in both octets.
            // ContentLength and IsIndefinite keep their previous values in that case.
            IsEndOfContents = (CurrentTag & ~FormConstructed) == 0 && (length & ~FormConstructed) == 0;

            if (IsEndOfContents) {
                return;
            }

            // Long form: the low seven bits count the length octets that follow, and 0 means
            // indefinite length. E.g. 82 01 2C means two octets and length 300.
            if ((length & LongFormFlag) > 0) {
                length = (byte) (length & ~LongFormFlag);

                IsIndefinite = (length == 0);

                if (IsIndefinite) {
                    return;
                }

                if (length > MaxLengthOctets) {
                    throw new MailException(ErrorDecodingCode, "Error decoding.");
                }

                ContentLength = 0;
                for (int read = 0; read < length; read++) {
                    ContentLength = (ContentLength << BitsPerByte | ReadByte());
                }
            }
            else {
                IsIndefinite = false;
                ContentLength = length;
            }

            // A four-octet length with its top bit set becomes negative and is rejected.
            if (ContentLength < 0) {
                throw new MailException(ErrorDecodingCode, "Error decoding.");
            }
        }

        // Returns the unsigned value of the next octet.
        // Does not modify the object instance.
        protected internal int PeekByte() {
            if (Position < Limit) {
                return Buffer[Position] & ByteMask;
            }
            else {
                throw new MailException(ErrorNoDataCode, "No more data.");
            }
        }

        internal int GetPosition() {
            return Position;
        }

        // Returns the unsigned value of the next octet.
        internal int ReadByte() {
            if (Position < Limit) {
                return Buffer[Position++] & ByteMask;
            }
            else {
                throw new MailException(ErrorNoDataCode, "No more data.");
            }
        }

        /// <summary>
        /// Positions at the element with the given zero-based index by reading headers and jumping
        /// over contents. Moving forward continues from the cached elementStart, while an earlier
        /// index rescans from array index 0. E.g. after index 2, index 3 skips one more element,
        /// but index 1 restarts and skips one from 0. Position and elementStart end at the chosen
        /// element's header.
        /// </summary>
        internal void SkipToElement(int index) {
            if (index < elementIndex) {
                elementIndex = elementStart = FormPrimitive;
            }

            Position = elementStart;
            while (elementIndex < index) {
                ReadHeader();
                Position += ContentLength;
                elementIndex++;
            }
            elementStart = Position;
        }

        /// <summary>
        /// Encoding instance. Only this constructor and Reset create the output stream that the
        /// Write methods append to.
        /// </summary>
        internal Asn1Buffer() {
            output = new MemoryStreamBuffer();
        }
        
        // Converts string to int[]
        internal static int[] ParseObjectIdentifier(string text) {
            int[] parts = new int[ByteMask];
            int count = 0;
            int start = 0;
            int end = 0;
            int length = text.Length;

            // Any run of non-digits separates arcs, so "1.2.840" and " 1 2 840" both give {1, 2,
            // 840}. A string with no digits gives an empty array.
            while (end < length) {
                start = end;
                while (start < length && !char.IsDigit(text[start])) {
                    start++;
                }
                end = start;

                while (end < length && char.IsDigit(text[end])) {
                    end++;
                }

                if (start != end) {
                    // Each digit run is parsed as a long and then narrowed to int.
                    parts[count++] = (int)long.Parse(StringHelper.Substring(text, start, end));
                }
            }

            int[] result = new int[count];
            ArrayUtil.Copy(parts, 0, result, 0, count);

            return result;
        }

        internal void SetEncodingTag(int tag) {
            encodingTag = tag;
        }

        // Encoding

        internal void WriteBlock(EncodedBlock block) {
            // A block with a header came from an indefinite-length encoding. Recording
            // PrefixLength (its header length plus what was already written) makes this instance's
            // EncodeContent use indefinite form as well.
            if (block.HeaderLength > 0) {
                PrefixLength = block.HeaderLength + (int) output.GetLength();
            }

            try {
                output.WriteBytes(block.Data);
            } catch (System.IO.IOException ex) {
                throw new MailException(ex);
            }
        }

        /// <summary>
        /// Appends the bytes with no header. I/O failures surface as MailException, as in every
        /// write method here.
        /// </summary>
        internal void WriteRaw(byte[] bytes) {
            try {
                output.WriteBytes(bytes);
            } catch (System.IO.IOException ex) {
                throw new MailException(ex);
            }
        }

        /// <summary>
        /// MaxLengthOctets is 4, the OCTET STRING tag; WriteOctets and WriteIpAddress use the same
        /// value.
        /// </summary>
        internal void WriteOctetString(byte[] bytes) {
            WriteBytes(bytes, MaxLengthOctets);
        }

        internal void WriteInteger(int value) {
            WriteMinimalInt(value, TagInteger);
        }

        /// <summary>
        /// Unlike WriteInteger, this goes through WriteSignedInt, which writes negatives as their
        /// unsigned 32-bit pattern.
        /// </summary>
        internal void WriteSmallInteger(int value) {
            WriteSignedInt(value, TagInteger);
        }

        /// <summary>
        /// Always writes eight or nine content octets; see WriteInt64Tagged.
        /// </summary>
        internal void WriteLongInteger(long value) {
            WriteInt64Tagged(value, TagInteger);
        }

        /// <summary>
        /// One content octet: FF for true, 00 for false. TagBoolean doubles as the length 1.
        /// </summary>
        internal void WriteBooleanTagged(bool value, int tag) {
            try {
                WriteHeader(output, tag, TagBoolean);
                output.WriteLowByte(value ? ByteMask : FormPrimitive);
            } catch (System.IO.IOException ex) {
                throw new MailException(ex);
            }
        }

        internal void WriteBoolean(bool value) {
            WriteBooleanTagged(value, TagBoolean);
        }

        internal void WriteIntegerTagged(int value, int tag) {
            WriteMinimalInt(value, tag);
        }

        /// <summary>
        /// BitsPerByte + TagInteger is 10, the ENUMERATED tag.
        /// </summary>
        internal void WriteEnumeratedValue(int value) {
            WriteSignedInt(value, BitsPerByte + TagInteger);
        }

        internal void WriteBytesTagged(byte[] bytes, int tag) {
            WriteBytes(bytes, tag);
        }

        internal void WriteOctets(byte[] bytes) {
            WriteBytes(bytes, MaxLengthOctets);
        }

        internal void WriteIpAddress(string address) {
            WriteIpAddressTagged(address, MaxLengthOctets);
        }

        /// <summary>
        /// The converter's bytes for the given text are written under tag. A lookup failure becomes
        /// ErrorEncodingCode.
        /// </summary>
        internal void WriteIpAddressTagged(string address, int tag) {
            try {
                WriteBytes(IpAddressConverter.GetByName(address).GetAddressBytes(), tag);
            } catch (IpAddressException) {
                throw new MailException(ErrorEncodingCode, "Error encoding: IPAddress not known.");
            }
        }

        /// <summary>
        /// Writes the tag with a zero length, i.e. 05 00.
        /// </summary>
        internal void WriteNullValue() {
            WriteTag(TagNull);
        }

        internal void WriteObjectIdentifierTagged(string text, int tag) {
            EncodeObjectIdentifier(ParseObjectIdentifier(text), TagObjectIdentifier);
        }

        internal void WriteObjectIdentifier(string text) {
            EncodeObjectIdentifier(ParseObjectIdentifier(text), TagObjectIdentifier);
        }

        /// <summary>
        /// Marks this instance as a SEQUENCE, so EncodeContent or a parent's WriteBuffer wraps its
        /// output under identifier 0x30; SetSetTag does the same with 0x31.
        /// </summary>
        internal void SetSequenceTag() {
            encodingTag = TagSequence | FormConstructed;
        }

        internal void SetSetTag() {
            encodingTag = TagSet | FormConstructed;
        }

        /// <summary>
        /// Drops leading octets while the top nine bits are all zeros or all ones, shifting value
        /// so the kept octets sit at the top, then writes them from the top byte down. E.g. with
        /// tag 2, 127 gives 02 01 7F, 128 gives 02 02 00 80 and -1 gives 02 01 FF.
        /// </summary>
        internal void WriteMinimalInt(int value, int tag) {
            uint mask = 4286578688u;

            // Get the minimum length octets needed to represent this value.
            int length = MaxLengthOctets;
            for (;
                    ((value & (long)mask) == 0 ||
                     (value & (long)mask) == (long)mask) && length > 1;
                    length--, value <<= BitsPerByte);

            try {
                WriteHeader(output, tag, length);
            } catch (System.IO.IOException ex) {
                throw new MailException(ex);
            }

            // TagGeneralizedTime (24) is used here only as the shift that brings the top byte
            // down.
            mask = 4278190080u;
            for (; length > 0; length--) {
                output.WriteLowByte((byte) ((value & mask) >> TagGeneralizedTime));
                value <<= BitsPerByte;
            }
        }

        /// <summary>
        /// Adds a zero octet when the value's top byte has its high bit set, then drops leading
        /// octets whose top nine bits are zero. E.g. 200 gives 02 02 00 C8, while -1 gives 02 05 00
        /// FF FF FF FF, its bit pattern read as unsigned.
        /// </summary>
        internal void WriteSignedInt(int value, int tag) {
            bool padded = false;

            int length = MaxLengthOctets;

            uint mask = 4278190080u;
            if ((((value) & (long) (unchecked (mask))) >> TagGeneralizedTime & Asn1Buffer.LongFormFlag) != 0) {
                padded = true;
                length++;
            }

            mask = 4286578688u;
            for (;
                    (value & (long) (unchecked (mask))) == 0 &&
                    length > 1; length--, value <<= BitsPerByte);

            try {
                WriteHeader(output, tag, length);
            } catch (System.IO.IOException ex) {
                throw new MailException(ex);
            }

            // Add the zero to encode two's complement correctly.
            if (padded) {
                output.WriteLowByte(FormPrimitive);
                length--;
            }

            mask = 4278190080u;
            for (; length > 0; length--) {
                output.WriteLowByte((byte) ((value & (long) (unchecked (mask))) >> TagGeneralizedTime));
                value <<= BitsPerByte;
            }
        }

        /// <summary>
        /// Writes all eight octets, high word first, without trimming, plus a leading zero when bit
        /// 63 is set; e.g. 1 gives 02 08 00 00 00 00 00 00 00 01.
        /// </summary>
        internal void WriteInt64Tagged(long value, int tag) {
            bool padded = false;
            int length = BitsPerByte;

            uint low = (uint)value;
            uint high = (uint)(value >> FormConstructed);

            // Mask value for the first 8 bits.
            uint mask = 4278190080u;
            if ((((high) & mask) >> TagGeneralizedTime & LongFormFlag) > 0) {
                padded = true;
                length++;
            }

            try {
                WriteHeader(output, tag, length);
            } catch (System.IO.IOException ex) {
                throw new MailException(ex);
            }

            if (padded) {
                output.WriteLowByte(FormPrimitive);
                length--;
            }

            while (length > 0) {
                output.WriteLowByte((byte) ((high & mask) >> TagGeneralizedTime));
                // Shift the word pair left one octet, moving the low word's top byte into the high
                // word.
                high = high << BitsPerByte | (low & mask) >> TagGeneralizedTime;
                low <<= BitsPerByte;
                length--;
            }
        }

        /// <summary>
        /// Writes a definite-length header and then the bytes unchanged; null is rejected with
        /// ErrorEncodingCode.
        /// </summary>
        internal void WriteBytes(byte[] bytes, int tag) {
            if (bytes == null) {
                throw new MailException(ErrorEncodingCode, "Error encoding.");
            }

            // (Length, Content)
            try {
                WriteHeader(output, tag, bytes.Length);
                output.WriteBytes(bytes);
            } catch (System.IO.IOException ex) {
                throw new MailException(ex);
            }
        }

        internal void WriteUnsignedInteger(byte[] bytes) {
            WriteIntegerBytes(bytes, TagInteger);
        }

        internal void WriteIntegerBytes(byte[] bytes, int tag) {
            if (bytes == null) {
                throw new MailException(ErrorEncodingCode, "Error encoding.");
            }
            // A zero octet goes in front when the array has more than one byte and the first is
            // 0x80 or above; e.g. {0x80, 0x01} gives 02 03 00 80 01. A single byte is written
            // unchanged.
            bool padded = bytes.Length > 1 && !(bytes[0] < LongFormFlag);
            try {
                WriteHeader(output, tag, (bytes.Length + (padded ? TagBoolean : FormPrimitive)));
                // (Length, 0x00 if needed, Content)
                if (padded) {
                    output.WriteLowByte(FormPrimitive);
                }
                output.WriteBytes(bytes);
            } catch (System.IO.IOException ex) {
                throw new MailException(ex);
            }
        }

        /// <summary>
        /// The first byte is the unused-bit count and must be 0–7, the same rule
        /// ReadBitStringContent applies on input.
        /// </summary>
        internal void WriteBitString(byte[] bytes, int tag) {
            if (bytes == null || bytes.Length == 0 || bytes[0] > 7) {
                throw new MailException(ErrorEncodingCode, "Error encoding.");
            }
            WriteBytes(bytes, tag);
        }

        internal void WriteTag(int tag) {
            // (Length)
            try {
                WriteHeader(output, tag, FormPrimitive);
            } catch (System.IO.IOException ex) {
                throw new MailException(ex);
            }
        }

        private void EncodeObjectIdentifier(int[] ids, int tag) {
            int count = ids.Length;
            int index = 0;

            uint value;
            uint mask;
            uint probe;
            int shift, probeShift;

            MemoryStreamBuffer content = new MemoryStreamBuffer();

            // The first two arcs share one octet, 40 * first + second, e.g. 1.2 gives 2A. With
            // fewer than two arcs, a single zero octet is written and the first arc is skipped.
            if (count < 2) {
                content.WriteLowByte(0);
                index++;
            }
            else {
                content.WriteLowByte(40 * ids[0] + ids[1]);
                index += 2;
            }

            while (index < count) {
                value = (uint) ids[index++];

                // Arcs below 127 fit in one octet.
                if (0 <= value && value < 127) {
                    content.WriteLowByte((long) value);
                } else {
                    mask = 127;
                    shift = 0;
                    probe = 127;
                    probeShift = 0;

                    // Find the highest 7-bit group that has a set bit. probe moves up seven bits
                    // at a time until it shifts out of the 32-bit word.
                    while (probe != 0) {
                        if ((value & probe) != 0) {
                            mask = probe;
                            shift = probeShift;
                        }
                        probe <<= 7;
                        probeShift += 7;
                    }

                    // Write groups from the top down with the continuation bit set, then the low
                    // group without it. E.g. 840 gives 86 48, so 1.2.840 is encoded as 06 03 2A 86
                    // 48.
                    while (mask != 127) {
                        // Shifting the topmost group's mask right leaves only four bits of the
                        // group below, so the mask is widened to that whole seven-bit group.
                        if (mask == 31457280) {
                            mask = 266338304;
                        }
                        content.WriteLowByte((long) (((value & mask) >> shift) | 128));
                        mask >>= 7;
                        shift -= 7;
                    }
                    content.WriteLowByte((long) (value & mask));
                }
            }

            byte[] encoded = content.GetBytes();

            try {
                WriteHeader(output, tag, encoded.Length);
                output.WriteBytes(encoded);
            } catch (System.IO.IOException ex) {
                throw new MailException(ex);
            }
        }

        /// <summary>
        /// Nests another instance's output: with a definite header of its encodingTag when that is
        /// set, otherwise copied raw. Its PrefixLength and UseDefiniteLength are not consulted
        /// here; WriteBlock with EncodeContent is the path that carries indefinite form.
        /// </summary>
        internal void WriteBuffer(Asn1Buffer other) {
            try {
                if (other.encodingTag != 0) {
                    WriteHeader(output, other.encodingTag, (int) other.output.GetLength());
                }
                output.WriteBytes(other.output.GetBytes());
            } catch (System.IO.IOException ex) {
                throw new MailException(ex);
            }
        }

        /// <summary>
        /// One identifier octet, then the length in short or long form.
        /// </summary>
        private static void WriteHeader(ByteStream2 stream, int tag, int length) {
            // (identifier, Length)
            stream.WriteLowByte(tag);
            WriteLength(stream, length);
        }

        /// <summary>
        /// Tag followed by 0x80; EncodeContent appends the matching 00 00.
        /// </summary>
        private static void WriteIndefiniteHeader(ByteStream2 stream, int tag) {
            stream.WriteLowByte(tag);
            stream.WriteLowByte(LongFormFlag);
        }

        /// <summary>
        /// Below 128 the length is a single octet. Otherwise it is 0x80 plus the number of length
        /// octets, then the length big-endian. E.g. 300 needs two octets and is written 82 01 2C.
        /// </summary>
        private static void WriteLength(ByteStream2 stream, int length) {
            if (length < LongFormFlag) {
                stream.WriteLowByte(length);
            }
            else {
                int octets = 0;

                // The highest non-zero byte of length sets the octet count.
                for (int index = 0; index < MaxLengthOctets; index++) {
                    if ((length >> (BitsPerByte * index)) != 0) {
                        octets = (index + 1);
                    }
                }

                stream.WriteLowByte(octets | LongFormFlag);

                for (int index = octets; index > 0; index--) {
                    stream.WriteLowByte(((uint) (length >> BitsPerByte * index - 8)) & ByteMask);
                }
            }
        }

        internal bool IsDefiniteLength() {
            return UseDefiniteLength;
        }

        internal void SetDefiniteLength(bool value) {
            UseDefiniteLength = value;
        }

        internal byte[] GetEncodedBytes() {
            return EncodeContent().Data;
        }

        /// <summary>
        /// Produces this instance's final encoding together with the header length that an
        /// enclosing writer passes to WriteBlock.
        /// </summary>
        internal EncodedBlock EncodeContent() {
            EncodedBlock block = new EncodedBlock();
            if (encodingTag != 0) {
                MemoryStreamBuffer encoded = new MemoryStreamBuffer();

                try {
                    // Indefinite form is used when definite length is off or a nested block was
                    // indefinite. The returned HeaderLength, PrefixLength + 2, lets a parent's
                    // WriteBlock switch to indefinite form in turn.
                    if (PrefixLength > 0 || !UseDefiniteLength) {
                        WriteIndefiniteHeader(encoded, encodingTag);
                        block.HeaderLength = PrefixLength + 2;
                    }
                    else {
                       WriteHeader(encoded, encodingTag, (int) output.GetLength());
                    }

                    encoded.WriteBytes(output.GetBytes());

                    // Only the indefinite branch sets HeaderLength, so only it gets the 00 00
                    // end-of-contents.
                    if (block.HeaderLength != 0) {
                        encoded.WriteBytes(new byte[2]);
                    }
                    block.Data = encoded.GetBytes();
                } catch (System.IO.IOException ex) {
                    throw new MailException(ex);
                }
            }
            else {
                // With no tag, the output passes on as is, and PrefixLength is carried up so the
                // enclosing writer still sees the indefinite content inside.
                block.Data = output.GetBytes();
                block.HeaderLength = PrefixLength;
            }

            return block;
        }

        /// <summary>
        /// Checks framing only. Each queued array must start with a header whose content either
        /// fits (definite) or is closed by an end-of-contents pair (indefinite). Constructed
        /// contents and any trailing bytes are queued and checked the same way. Primitive contents
        /// are not inspected, and any exception, including one from empty input, gives false.
        /// </summary>
        public static bool IsWellFormed(byte[] data) {
            ObjectList3 pending = new ObjectList3();
            pending.Add(data);

            while (pending.Size() > 0) {
                byte[] message = (byte[]) pending.Get(0);
                pending.RemoveItemAt(0);

                try {
                    Asn1Buffer reader = new Asn1Buffer(message);
                    reader.ReadHeader();

                    int length = reader.ContentLength;
                    byte[] inner = null;
                    byte[] rest = null;

                    if (reader.IsIndefinite) {
                        // Indefinite Length, Find the EOC and seperate messages.
                        bool found = false;

                        // The first octet pair that reads as end-of-contents (FormConstructed bit
                        // ignored) closes the element; the bytes after it are the next message.
                        for (int pos = reader.Position; pos < reader.Limit - 1; pos++) {
                            byte first = reader.Buffer[pos];
                            byte second = reader.Buffer[pos + 1];
                            found = (first & ~FormConstructed) == 0 && (second & ~FormConstructed) == 0;

                            if (found) {
                                if ((reader.CurrentTag & FormConstructed) == FormConstructed) {
                                    inner = StringUtilities.CopyRange(reader.Buffer, reader.Position, pos - reader.Position);
                                }

                                if (pos + 2 >= reader.Limit) {
                                    // In case the next message is empty.
                                    break;
                                }

                                // The next message.
                                rest = StringUtilities.CopyRange(reader.Buffer, pos + 2, reader.Limit - pos - 2);
                                break;
                            }
                        }

                        if (!found) {
                            return false;
                        }
                    } else if (reader.Position + length <= reader.Limit) {
                        if ((reader.CurrentTag & FormConstructed) == FormConstructed) {
                            inner = StringUtilities.CopyRange(reader.Buffer, reader.Position, length);
                        }

                        if (reader.Position + length < reader.Limit) {
                            // The next message exists.
                            rest = StringUtilities.CopyRange(reader.Buffer, reader.Position + length, reader.Limit - reader.Position - length);
                        }
                    } else {
                        return false;
                    }

                    if (inner != null) {
                        pending.Add(inner);
                    }

                    if (rest != null) {
                        pending.Add(rest);
                    }
                } catch (Exception) {
                    return false;
                }
            }

            return true;
        }
    }
}
