/*
 * A growable byte buffer with one cursor that serves both sequential writes and reads, plus
 * random-access helpers that work at explicit indexes. Data is the backing array, Length counts
 * the valid bytes in it, and Position is the shared cursor. Multi-byte integers are encoded and
 * decoded through a BufferBackend chosen by the virtual CreateBackend. The base class uses
 * DefaultBufferBackend and NativeBinaryBuffer uses StreamAdapter. Writes grow Data through
 * EnsureCapacity, and sequential reads check Position against Length through EnsureAvailable.
 */
namespace DataAccess {
    using System;
    using System.Globalization;
    using System.Runtime.InteropServices;
    
    
    internal class BinaryBuffer {
        
        /// <summary>
        /// Backing array. Its length is the capacity, which can exceed Length, so bytes past Length
        /// are not content.
        /// </summary>
        protected internal byte[] Data = DeferredResult.EmptyBytes;
        
        /// <summary>
        /// Number of valid bytes. Every sequential write adds the number of bytes it writes to this
        /// value.
        /// </summary>
        protected internal int Length = 0;
        
        protected internal BufferBackend Backend = null;
        
        /// <summary>
        /// Single cursor shared by sequential reads and writes. Rewind resets only this value and
        /// leaves Length alone.
        /// </summary>
        protected internal int Position = 0;
        
        /// <summary>
        /// Runs once for this type, before its first use.
        /// </summary>
        static BinaryBuffer() {
            QueryNormalizer2.RegisterResourceResolver();
        }
        
        internal BinaryBuffer() {
            // Runs from the constructor, so a subclass override executes before the subclass
            // constructor body and must not rely on that subclass's fields.
            this.Backend = this.CreateBackend();
        }
        
        internal BinaryBuffer(byte[] data, int offset, int count) : 
                this() {
            this.LoadSegment(data, offset, count);
        }
        
        internal BinaryBuffer(byte[] data) : 
                this(data, 0, data.Length) {
        }
        
        internal BinaryBuffer(int size) : 
                this(new byte[size]) {
            // The array of size bytes is only preallocated capacity, so the buffer starts empty
            // with Length 0.
            Length = 0;
        }
        
        protected internal virtual BufferBackend CreateBackend() {
            return new DefaultBufferBackend();
        }
        
        public void SetData(byte[] data) {
            Data = data;
            Length = data.Length;
        }
        
        public void LoadSegment(byte[] data, int offset, int count) {
            // Copies only when a sub-range is requested. For the whole array, Data refers to the
            // caller's array, so later changes to either one are visible in the other.
            if (((offset != 0) 
                        || (count != data.Length))) {
                SetData(ByteConverter.SliceBytes(data, offset, count));
            }
            else {
                SetData(data);
            }
        }
        
        public byte PeekByte(int index) {
            byte value = Data[index];
            return value;
        }
        
        /// <summary>
        /// Writes at an explicit index without moving Position or changing Length, and without
        /// growing Data.
        /// </summary>
        public void WriteInt16At(int index, long value) {
            Backend.WriteValue(value, Data, index, 2);
        }
        
        public int ReadInt16At(int index) {
            // The cast to short sign-extends, so a raw 0xFFFF from the backend comes back as -1.
            short value = ((short)(Backend.ReadValue(Data, index, 2)));
            return value;
        }
        
        public void WriteInt32At(int index, long value) {
            Backend.WriteValue(value, Data, index, 4);
        }
        
        public void WriteInt24At(int index, int value) {
            Backend.WriteValue(value, Data, index, 3);
        }
        
        public int ReadInt24At(int index) {
            int value = ((int)(Backend.ReadValue(Data, index, 3)));
            return value;
        }
        
        public byte[] CopySegment(int offset, int count) {
            return ByteConverter.SliceBytes(Data, offset, count);
        }
        
        public virtual int GetLength() {
            return Length;
        }
        
        public virtual void CopyTo(int sourceOffset, int count, byte[] destination, int destinationOffset) {
            // The count is passed through TableBuilder.ComputeSlot twice, first with the bytes
            // left after sourceOffset and then with the room left in destination. The result is
            // what gets copied.
            count = TableBuilder.ComputeSlot((Length - sourceOffset), count, 240, '\u0091');
            count = TableBuilder.ComputeSlot((destination.Length - destinationOffset), count, 335, 'Į');
            TimeHelper.CopyBlock(Data, sourceOffset, destination, destinationOffset, count);
        }
        
        public int GetPosition() {
            return Position;
        }
        
        public void Clear() {
            Data = DeferredResult.EmptyBytes;
            Position = Length = 0;
        }
        
        public void Rewind() {
            Position = 0;
        }
        
        public int Remaining() {
            return (GetLength() - GetPosition());
        }
        
        public virtual byte[] ToArray() {
            // Returns the backing array itself, with no copy, when it holds exactly Length bytes.
            // Otherwise it returns a trimmed copy.
            if ((Length != Data.Length)) {
                return ByteConverter.SliceBytes(Data, 0, Length);
            }
            return Data;
        }
        
        /// <summary>
        /// Returns the backing array, including any unused capacity past Length.
        /// </summary>
        public byte[] GetBuffer() {
            return Data;
        }
        
        public byte[] ReadTail(int offset) {
            return ByteConverter.SliceBytes(Data, offset, (Length - offset));
        }
        
        /// <summary>
        /// Grows the array only by the shortfall. For example, with Data.Length 10, Position 8 and
        /// needed 4, missing is 2, so a 12-byte array is made and the first 8 bytes are copied into
        /// it.
        /// </summary>
        protected internal void EnsureCapacity(int needed) {
            int missing = ((Position + needed) 
                        - Data.Length);
            if ((missing <= 0)) {
                return;
            }
            byte[] grown = new byte[(Data.Length + missing)];
            TimeHelper.CopyBlock(Data, 0, grown, 0, Position);
            Data = grown;
        }
        
        public void WriteAll(byte[] data) {
            WriteRange(data, 0, data.Length);
        }
        
        public void WriteRange(byte[] data, int offset, int count) {
            EnsureCapacity(count);
            TimeHelper.CopyBlock(data, offset, Data, Position, count);
            Position += count;
            Length += count;
        }
        
        /// <summary>
        /// Writes the UTF-8 bytes up to the first zero byte. A zero terminator is appended only
        /// when the encoded text contains no zero byte.
        /// </summary>
        public void WriteString(string text) {
            byte[] bytes = ByteConverter.EncodeUtf8Bytes(text);
            int count = 0;
            while (((count < bytes.Length) 
                        && (bytes[count] != 0))) {
                count++;
            }
            WriteRange(bytes, 0, count);
            if ((count == bytes.Length)) {
                WriteByteValue(0);
            }
        }
        
        public void WriteByteValue(int value) {
            WriteByte(((byte)(value)));
        }
        
        public void WriteByte(byte value) {
            EnsureCapacity(1);
            Data[Position++] = value;
            Length++;
        }
        
        public void WriteInt16(int value) {
            WriteNumber(value, 2);
        }
        
        public void WriteInt16Value(short value) {
            WriteNumber(value, 2);
        }
        
        public void WriteInt24(int value) {
            WriteNumber(value, 3);
        }
        
        public void WriteInt32(int value) {
            WriteNumber(value, 4);
        }
        
        public void WriteInt32Long(long value) {
            WriteNumber(value, 4);
        }
        
        public void WriteInt64(long value) {
            WriteNumber(value, 8);
        }
        
        /// <summary>
        /// Shared by all the sized write methods. It makes room, lets the backend encode size bytes
        /// at Position, and then advances both Position and Length.
        /// </summary>
        private void WriteNumber(long value, int size) {
            EnsureCapacity(size);
            Backend.WriteValue(value, Data, Position, size);
            Position += size;
            Length += size;
        }
        
        public void WriteText(string text) {
            WriteBlock(ByteConverter.EncodeUtf8Bytes(text));
        }
        
        public virtual void WriteBlock(byte[] data) {
            WriteBlockRange(data, 0, data.Length);
        }
        
        public void WriteBlockRange(byte[] data, int offset, int count) {
            // Reserves room for the 4-byte length prefix and the payload together, so the array
            // grows at most once.
            EnsureCapacity((count + 4));
            WriteInt32(count);
            this.WriteRange(data, offset, count);
        }
        
        /// <summary>
        /// The skipped bytes are filled by CryptoHelper.FillRandomSegment, and they count toward
        /// Length like any other written bytes.
        /// </summary>
        public void SkipBytes(int count) {
            EnsureCapacity(count);
            CryptoHelper.FillRandomSegment(Data, Position, count);
            Position += count;
            Length += count;
        }
        
        /// <summary>
        /// Throws a ProtocolException when fewer than needed bytes remain between Position and
        /// Length.
        /// </summary>
        protected internal void EnsureAvailable(int needed) {
            if (((Position + needed) 
                        > Length)) {
                throw new ProtocolException(0, MelmeTro.core.ConnectionOption.DecodeString(needed, 1116050892, 2));
            }
        }
        
        public int ReadInto(byte[] destination, int offset, int count) {
            // The returned count, not the requested one, is what gets copied and added to
            // Position. Callers should use the return value.
            count = TableBuilder.ComputeSlot((Length - Position), count, 15, 'n');
            TimeHelper.CopyBlock(Data, Position, destination, offset, count);
            Position += count;
            return count;
        }
        
        public byte[] ReadBytes(int count) {
            // Checked up front so a short buffer throws instead of handing back a partly filled
            // array.
            EnsureAvailable(count);
            byte[] bytes = new byte[count];
            ReadInto(bytes, 0, count);
            return bytes;
        }
        
        public byte[] ReadRest() {
            return ReadBytes((Length - Position));
        }
        
        /// <summary>
        /// Scans from Position to the first zero byte or to Length, decodes the bytes in between,
        /// and moves Position one past the terminator.
        /// </summary>
        public string ReadString() {
            int end = Position;
            while (((end < Length) 
                        && (Data[end] != 0))) {
                end++;
            }
            if ((end > Length)) {
                throw new ProtocolException(0, ReturnValueCommand.DecodeTableEntry(1079440478, 22, 8, 1L));
            }
            string text = ByteConverter.DecodeEncodedRange(Data, Position, (end - Position));
            Position = (end + 1);
            return text;
        }
        
        public byte ReadByte() {
            EnsureAvailable(1);
            return Data[Position++];
        }
        
        public long ReadSized(int size) {
            EnsureAvailable(size);
            long value = Backend.ReadValue(Data, Position, size);
            Position += size;
            return value;
        }
        
        public short ReadInt16() {
            return ((short)(ReadSized(2)));
        }
        
        public int ReadInt24() {
            return ((int)(ReadSized(3)));
        }
        
        public int ReadInt32() {
            return ((int)(ReadSized(4)));
        }
        
        public long ReadInt64() {
            return ReadSized(8);
        }
        
        public string ReadBlockText() {
            return ByteConverter.DecodeText(ReadBlock());
        }
        
        /// <summary>
        /// Reads the 4-byte length prefix written by WriteBlockRange and then that many bytes.
        /// </summary>
        public virtual byte[] ReadBlock() {
            return ReadBytes(ReadInt32());
        }
        
        public virtual byte[] ReadBits() {
            // The prefix counts bits, rounded up to whole bytes. For example, 9 bits gives (9 + 7)
            // / 8 = 2 bytes.
            return ReadBytes(((ReadInt32() + 7) 
                            / 8));
        }
        
        internal sealed class BufferCache {
            
            internal PathTokenizer Reader;

            internal PathTokenizer Writer;

            internal TreeNode Context;

            internal BufferCache() {
            }
        }
    }
    
    internal sealed class NativeBinaryBuffer : BinaryBuffer {
        
        internal NativeBinaryBuffer() {
        }

        internal NativeBinaryBuffer(byte[] data, int offset, int count) : 
                this() {
            this.LoadSegment(data, offset, count);
        }

        internal NativeBinaryBuffer(byte[] data) : 
                this(data, 0, data.Length) {
        }

        /// <summary>
        /// Swaps in a different encoder for every sized read and write, while the rest of the
        /// buffer logic stays the same.
        /// </summary>
        protected internal override BufferBackend CreateBackend() {
            return new StreamAdapter();
        }

        static NativeBinaryBuffer() {
            QueryNormalizer2.RegisterResourceResolver();
        }
        
        /// <summary>
        /// Copies count bytes from the unmanaged address into destination, starting at offset,
        /// through Marshal.Copy.
        /// </summary>
        internal static void CopyFromNative(IntPtr source, byte[] destination, int offset, int count, short check, int seed) {
            Marshal.Copy(source, destination, offset, count);
        }
    }
    
    internal abstract class BufferBackend {
        
        public abstract void WriteValue(long value, byte[] buffer, int offset, int size);

        public abstract long ReadValue(byte[] buffer, int offset, int size);
    }
    
    internal sealed class DefaultBufferBackend : BufferBackend {
        
        /// <summary>
        /// Encodes the low size bytes of value at offset, using ByteConverter.WriteBigEndian.
        /// </summary>
        public override void WriteValue(long value, byte[] buffer, int offset, int size) {
            ByteConverter.WriteBigEndian(value, buffer, offset, size);
        }

        public override long ReadValue(byte[] buffer, int offset, int size) {
            long value = ByteConverter.ReadBigEndianLong(buffer, offset, size);
            return value;
        }

        public DefaultBufferBackend() {
        }

        static DefaultBufferBackend() {
            QueryNormalizer2.RegisterResourceResolver();
        }
        
        /// <summary>
        /// Casts text through object to string, so any T1 other than string throws
        /// InvalidCastException, and then parses it with decimal.Parse using the given styles and
        /// provider.
        /// </summary>
        internal static decimal ParseDecimal<T0, T1>(T1 text, NumberStyles styles, T0 provider, int check, char seed) where T0 : IFormatProvider where T1 : class {
            return decimal.Parse(((string)((object)(text))), styles, provider);
        }
    }
}
