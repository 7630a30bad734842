using System;

namespace App.Messaging
{
    /// <summary>
    /// This class defines a generic buffer packet used for network I/O. This class
    /// is useful for reading or writing any kind of data to/from a byte buffer.
    /// </summary>
    internal class PacketBuffer
    {
        protected internal int ValidLength; // writerIndex
        protected internal IntegerCodec Codec = null; // buffer reader/writer class

        // Indexing for buffer reading...
        protected internal int ReadOffset; // readerIndex
        protected internal byte[] Buffer = AuthenticatorSettings.EmptyBytes;

        ///  Default constructor that creates an empty packet buffer.
        internal PacketBuffer()
        {
            Codec = CreateCodec();
        }

        /// @param   bytes   The raw byte buffer used to create this packet.
        /// @param   offset  The start in the byte buffer to begin reading data.
        /// @param   length  The length of data to be read
        internal PacketBuffer(byte[] bytes, int offset, int length)
            : this()
        {
            this.SetBufferRange(bytes, offset, length);
        }

        internal PacketBuffer(byte[] bytes)
            : this(bytes, 0, bytes.Length)
        {
        }

        internal PacketBuffer(int size)
            : this(new byte[size])
        {
			ValidLength = 0;
        }

        // Derived classes need packet reader/writer with specific endianness handling:
        protected internal virtual IntegerCodec CreateCodec()
        {
            return new BigEndianCodec();
        }

        /// Method to set the raw byte buffer for this packet.
        /// @param   bytes   The raw bytes to wrap in this packet.
        public void SetBuffer(byte[] bytes)
        {
            Buffer = bytes;
            ValidLength = bytes.Length;
        }
        public void SetBufferRange(byte[] bytes, int offset, int length)
        {
            if (offset == 0 && length == bytes.Length)
            {
                SetBuffer(bytes);
                return;
            }
            SetBuffer(StringUtil2.CopyRange(bytes, offset, length));
        }

        /// Set or get the byte at the zero based index in this packet's raw data buffer.
        public void WriteByteAt(int index, byte value)
        {
            Buffer[index] = value;
        }

        public byte ReadByteAt(int index)
        {
            return Buffer[index];
        }

        /// Set a 16 bit signed value in the packet's raw data buffer
        /// at the specified index.
        /// @param   index The index in the packet's raw data buffer to store the 16 bit
        ///          data.
        /// @param   data  The 16 bit data to store in the packet at the specified index.
        public void WriteInt16(int index, long data) { Codec.WriteInteger(data, Buffer, index, 2); }

        /// Get a 16 bit signed value from the packet's raw data buffer
        /// at the specified index.
        /// @param   index The index to retrieve the value from.
        public int ReadInt16(int index)
        {
            return (short)Codec.ReadInteger(Buffer, index, 2);
        }

        /// Get a 16 bit unsigned value from the packet's raw data buffer at the
        /// specified index.
        /// @param   index The index in the packet's raw data buffer to get the 16 bit
        ///          data from.
        public int ReadUInt16(int index) { return (int)(Codec.ReadInteger(Buffer, index, 2) & 0xFFFFL); }

        /// Set a 32 bit signed value in the packet's raw data buffer
        /// at the specified index.
        /// @param   index The index in the packet's raw data buffer to store the 32 bit
        ///          data.
        /// @param   data  The 32 bit data to store in the packet at the specified index.
        public void WriteInt32(int index, long data)
        {
            Codec.WriteInteger(data, Buffer, index, 4);
        }

        /// Get a 32 bit signed value from the packet's raw data buffer at the
        /// specified index.
        ///
        /// @param   index The index in the packet's raw data buffer to get the 32 bit
        ///          data from.
        public int ReadInt32(int index) { return (int)(Codec.ReadInteger(Buffer, index, 4)); }

        /// Get a 32 bit unsigned value from the packet's raw data buffer
        /// at the specified index.
        /// @param   index The index in the packet's raw data buffer to get the 32 bit
        ///          data from.
        public long ReadUInt32(int index)
        {
            return (Codec.ReadInteger(Buffer, index, 4));
        }

        /// Set a 24 bit signed value in the packet's raw data buffer
        /// at the specified index.
        /// @param   index The index in the packet's raw data buffer to store the 24 bit
        ///          data.
        /// @param   data  The 24 bit data to store in the packet at the specified index.
        public void WriteInt24(int index, int data)
        { Codec.WriteInteger(data, Buffer, index, 3); }

        /// Get a 24 bit value from the packet's raw data buffer at the
        /// specified index.
        ///
        /// @param   index The index in the packet's raw data buffer to get the 24 bit
        ///          data from.
        public int ReadInt24(int index) { return (int)(Codec.ReadInteger(Buffer, index, 3)); }

        /// Set a 64 bit signed value in the packet's raw data buffer
        /// at the specified index.
        /// @param   index The index in the packet's raw data buffer to store the 64 bit
        ///          data.
        /// @param   data  The 64 bit data to store in the packet at the specified index.
        public void WriteInt64(int index, long data)
        {
            Codec.WriteInteger(data, Buffer, index, 8);
        }

        /// Get a 64 bit signed value from the packet's raw data buffer at
        /// the specified index and return it in a 64 bit signed data type.
        /// @param   index The index in the packet's raw data buffer to get the 64 bit
        ///          data.
        public long ReadInt64(int index)
        {
            return Codec.ReadInteger(Buffer, index, 8);
        }

        /// Write an entire source data buffer in to this packet
        ///
        /// @param   index   Position in the buffer to place the data.
        /// @param   source  Source data to write.
        public void WriteBytesAt(int index, byte[] source)
        {
            WriteBytesRange(index, source, 0, source.Length);
        }

        /// Write a specific range of bytes from the specified source bytes object
        /// into this packet's buffer.
        ///
        /// @param index   Position in the buffer to place the data (IMPORTANT!).
        /// @param src     The source bytes containing the data to write.
        /// @param srcpos  Relative start position in the buffer to retrieve the data.
        /// @param len     Length of the data to write in the buffer.
        public void WriteBytesRange(int index, byte[] src, int srcpos, int len)
        {
            ArrayUtil.Copy(src, srcpos, Buffer, index, len);
        }

        /// Read all available bytes from a specified absolute byte position in the
        /// packet buffer.
        ///
        /// @param   index   The position in the buffer to start reading from.
        /// @param   len     Length of the data to read in the buffer.
        public byte[] ReadBytesAt(int index, int len)
        {
            return StringUtil2.CopyRange(Buffer, index, len);
        }

        /// Get the "write" position of this packet's data.
        ///
        /// @return  The packet's write position relative to the 0 index bytes array.
        public virtual int GetValidLength()
        {
            return ValidLength;
        }

        // Copy a specified number of bytes into an external packet buffer.
        // If there are not enough bytes to copy in the current packet, tha available
        // bytes will be copied into the destination buffer.
        //
        // @param pos Read position where the data should be copied from
        // @param len Number of bytes to copy. If more bytes than are available are
        //        passed in the len field, the available bytes will be copied.
        // @param dest The destination byte array where data will be copied to.
        // @param offset Offset in the destination array to begin writing the data.
        public virtual void CopyOut(int pos, int len, byte[] dest, int offset)
        {
            len = System.Math.Min(ValidLength - pos, len);
            len = System.Math.Min(dest.Length - offset, len);

            ArrayUtil.Copy(Buffer, pos, dest, offset, len);
        }

        /// Get the index position in the buffer's raw byte data where the next read
        /// will be performed.
        /// @return  The buffer's next read position.
        public int GetReadOffset() { return ReadOffset; }

        /// Set the current read position in the raw byte data buffer where the next
        /// reading will occur.
        /// @param   position The read position relative to the 0th index for the
        ///          raw byte buffer managed by this class.
        public void SetReadOffset(int position)
        {
            ReadOffset = position;
        }

        /// Erases the existing data in the buffer and resets the buffer's read position
        /// and write position indexes.
        public void Reset()
        {
            Buffer = AuthenticatorSettings.EmptyBytes;
            ReadOffset = ValidLength = 0;
        }

        /// Reset the buffer's current reader position to the 0th index position. This
        /// enables the methods in this class to be executed again from the start of
        /// the data buffer.
        public void ResetOffset()
        {
            ReadOffset = 0;
        }

        /// Get the number of bytes between the read and write position.
        /// @return  The number of bytes remaining unread in this buffer.
        public int Remaining()
        {
            return GetValidLength() - GetReadOffset();
        }

        /// Get the entire buffer from 0 to number of bytes received from network.
        /// @return A byte array of anything in the packet buffer.
        public virtual byte[] ToArray()
        {
            if (ValidLength == Buffer.Length) return (Buffer);
            return StringUtil2.CopyRange(Buffer, 0, ValidLength);
        }

        /// Get the raw byte buffer in this packet class. This object is good for
        /// doing a shared read/write operation.
        /// @return The raw byte buffer managed by this class. Make sure to get
        ///         the number of bytes to measure the lenght before reading
        ///         data from the buffer.
        public byte[] GetBuffer()
        {
            return (Buffer);
        }

        /// Get the data in the raw buffer beginning at the specified index.
        /// @param   start The byte position in the raw data buffer to begin copying
        ///          from. The data will be copied from here until the end of the
        ///          readable byte buffer.
        /// @return  A byte array containing a subset of bytes from the image buffer.
        public byte[] GetBytesFrom(int start)
        {
            return StringUtil2.CopyRange(Buffer, start, ValidLength - start);
        }

        /// Make certain the buffer has enough bytes to add items without failure.
        ///
        /// @param   bufLen  The number of bytes to be written to the buffer.
        protected internal void EnsureCapacity(int bufLen)
        {
            int extra = ReadOffset + bufLen - Buffer.Length;
            if (extra > 0)
            {
                byte[] grown = new byte[Buffer.Length + extra];
                ArrayUtil.Copy(Buffer, 0, grown, 0, ReadOffset);
                Buffer = grown;
            }
        }

        public void WriteBytes(byte[] data) { WriteRange(data, 0, data.Length); }
        public void WriteRange(byte[] data, int offset, int length)
        {
            EnsureCapacity(length);
            ArrayUtil.Copy(data, offset, Buffer, ReadOffset, length);
            ReadOffset += length;
            ValidLength += length;
        }

        /// Append the specified string as a zero terminated sequence of bytes at
        /// the end of the buffer.
        ///
        /// @param  value  The string to append.
        public void WriteAsciiString(string value)
        {
            byte[] bytes = StringUtil2.GetLatin1Bytes(value);
            int length = 0;
            for (; length < bytes.Length && bytes[length] != 0; ++length)
                ;
            WriteRange(bytes, 0, length);
            if (length == bytes.Length)
                WriteByteValue(0);
        }

        /// Append a boolean byte to the buffer indicating true/false
        /// @param   append_val The value to append.
        public void WriteBoolean(bool append_val)
        {
            AppendByte((byte)(append_val ? 1 : 0));
        }

        /// Append an 8 bit byte to the buffer. If the parameter contains more than
        /// 8 bits, it will be stored as lowest significant 8 bits.
        /// @param   append_val The value to append.
        public void WriteByteValue(int append_val)
        {
            AppendByte((byte)append_val);
        }

        public void AppendByte(byte append_val)
        {
            EnsureCapacity(1);
            Buffer[ReadOffset++] = append_val;
            ++ValidLength;
        }

        /// Append a 16 bit data value to the packet
        /// @param   append_val The value to append.
        public void AppendUInt16(int append_val)
        {
            AppendInteger(append_val, 2);
        }

        /// Append a 16 bit signed data value to the packet
        /// @param   append_val The value to append.
        public void AppendInt16(short append_val)
        {
            AppendInteger(append_val, 2);
        }

        /// Append a 16 bit unsigned data value to the packet
        /// @param   append_val The value to append.
        public void AppendInt16Long(long append_val)
        {
            AppendInteger(append_val, 2);
        }

        /// Append a 24 bit signed data value to the packet buffer
        /// @param   append_val The value to append.
        public void AppendInt24(int append_val)
        {
            AppendInteger(append_val, 3);
        }

        /// Append a 32 bit signed data value to the packet buffer
        /// @param   append_val The value to append.
        public void AppendInt32(int append_val)
        {
            AppendInteger(append_val, 4);
        }

        /// Append a 32 bit unsigned data value to the packet buffer
        /// @param   append_val The value to append.
        public void AppendUInt32(long append_val)
        {
            AppendInteger(append_val, 4);
        }

        /// Append a 64 bit data value to the packet buffer.
        /// @param   append_val The value to append.
        public void AppendInt64(long append_val)
        {
            AppendInteger(append_val, 8);
        }

        /// Append a signed integer number of varying byte length to the buffer.
        /// @param   append_val  The value to append.
        /// @param   numBytes    The number of bytes to write into the buffer. If the
        ///          data passed in could not legally be represented in the buffer,
        ///          the data will overflow and the data portion of the packet will
        ///          be corrupted.
        private void AppendInteger(long append_val, int numBytes)
        {
            EnsureCapacity(numBytes);
            Codec.WriteInteger(append_val, Buffer, ReadOffset, numBytes);
            ReadOffset += numBytes;
            ValidLength += numBytes;
        }

        /// Adds a part of a string to the buffer, preceded by its 32 bit length.
        /// @param   str  The string to append to the end of the buffer.
        /// @param   offset  The offset in the string to begin reading from
        /// @param   length  The length of the data to read from the string.
        public void WriteSubstring(string str, int offset, int length)
        {
            WriteBlock(StringUtil2.GetLatin1Bytes(StringUtil2.Substring(str, offset, length)));
        }

        /// Append a string to the buffer. Creates a byte array that represents the
        /// string based on the encoding method passed in the "encode" parameter.
        ///
        /// @param  value  The string object to add to the buffer.
        /// @param  encode   Character encoding scheme to use (e.g. ISO-8859-1) for
        ///         native string to bytes conversion.
        public void WriteEncodedString(string value, string encode)
        {
            WriteBlock(StringUtil2.GetBytes(value, encode));
        }

        /// Append a string to the buffer. Creates a byte array that represents the
        /// string based on the default encoding
        ///
        /// @param  value  The string object to add to the buffer.
        public void WriteString(string value)
        {
            WriteBlock(StringUtil2.GetLatin1Bytes(value));
        }

        /// Adds an array of bytes that are already a valid sequence of bytes.
        /// @param   str  The bytes to write in binary form to the buffer.
        public virtual void WriteBlock(byte[] str)
        {
            WritePrefixedBytes(str, 0, str.Length);
        }

        /// Adds an array of bytes that are already a valid sequence of bytes.
        /// @param value  The string to send in the packet buffer.
        public void WritePrefixedBytes(byte[] value, int offset, int length)
        {
            EnsureCapacity(length + 4);
            AppendInt32(length); // Write the "sent data" size as a 32 bit number
            WriteRange(value, offset, length); // Now append the data onto the packet buffer
        }

        public void WriteZeros(int count)
        {
            EnsureCapacity(count);
            CryptographyHelper.FillRandomRange(Buffer, ReadOffset, count);

            // increment counters
            ReadOffset += count;
            ValidLength += count;
        }
        protected internal void EnsureReadable(int count)
        {
            if (ReadOffset + count > ValidLength)
            {
                throw new CodedException(0, "Packet too short.");
            }
        }

        /// Copies bytes from the underlying byte buffer to the destination byte array
        ///
        /// @param  dest   The destination byte array to copy to.
        /// @param  offset The first position in the array to start copying to
        /// @param  length The number of characters to copy from the buffer.
        public int ReadBytes(byte[] dest, int offset, int length) {
            length = System.Math.Min(ValidLength - ReadOffset, length);
            ArrayUtil.Copy(Buffer, ReadOffset, dest, offset, length);
            ReadOffset += length;
            return length;
        }

        /// Copy n bytes starting from the current packet read position and return
        /// them in a byte array.
        /// @param   length  Length of data to be read.
        public byte[] ReadExactBytes(int length)
        {
            EnsureReadable(length);
            byte[] bytes = new byte[length];
            ReadBytes(bytes, 0, length);
            return bytes;
        }

        /// Copy all remaining (n - pos) bytes starting from the current packet read
        /// position.
        /// @return A byte array containing all of the remaining bytes in the buffer.
        public byte[] ReadRemainingBytes()
        {
            return ReadExactBytes(ValidLength - ReadOffset);
        }

        /// Get the String data in the buffer beginning at the current read position.
        /// Move the read position index to the end of the string data.
        /// @return  The string read from the buffer.
        public string ReadNullTerminatedString()
        {
            // Deserialize the string
            int end = 0;
            end = ReadOffset;
            for (; end < ValidLength && Buffer[end] != 0; ++end)
                ;
            if (end > ValidLength)
            {
                string message = "Could not find null terminator for string.";
                throw (new CodedException(0, message));
            }

            string text = StringUtil2.ToLatin1String(Buffer, ReadOffset, end - ReadOffset);
            ReadOffset = end + 1;
            return (text);
        }

        /// Read a boolean byte from the buffer indicating true/false
        public bool ReadBoolean()
        {
            return !(ReadByte() == 0);
        }

        /// Read one byte from the buffer at the current read position.
        /// @return The byte read from the buffer.
        public byte ReadByte()
        {
            EnsureReadable(1);
            return Buffer[ReadOffset++];
        }

        /// Read a signed integer of varying length from the buffer.
        /// @param  numBytes   The number of bytes to read from the buffer.
        public long ReadValue(int numBytes)
        {
            EnsureReadable(numBytes);
            long value = Codec.ReadInteger(Buffer, ReadOffset, numBytes);
            ReadOffset += numBytes;
            return value;
        }

        /// Get a 16 bit signed data type beginning at the current read position.
        /// @return The 16 bit data read from the buffer.
        public short ReadInt16Next()
        {
            return ((short)ReadValue(2));
        }

        /// Get a 24 bit signed data type beginning at the current read position.
        /// @return   The 24 bit data type found in the buffer.
        public int ReadInt24Next()
        {
            return ((int)(ReadValue(3)));
        }

        /// Get a 32 bit signed data type beginning at the current read position.
        /// @return   The 32 bit data type found in the buffer.
        public int ReadInt32Next()
        {
            return ((int)(ReadValue(4)));
        }

        /// Get a 64 bit signed data type beginning at the current read position.
        /// @return   The 64 bit data type found in the buffer.
        public long ReadInt64Next()
        {
            return (ReadValue(8));
        }

        /// Return a string parsed from the buffer, preceded by a 32 bit length in bytes.
        /// @param   encode  Character encoding scheme to use.
        public string ReadEncodedString(string encode)
        {
            return StringUtil2.GetString(ReadPrefixedBytes(), encode);
        }

        /// Return a string parsed from the buffer, preceded by a 32 bit length in bytes.
        public string ReadAsciiString()
        {
            return (StringUtil2.ToLatin1String(ReadPrefixedBytes()));
        }

        /// Return a byte array parsed from the buffer containing a 32 bit length
        /// indicator in bytes and n bytes of real data
        public virtual byte[] ReadPrefixedBytes()
        {
            return (ReadExactBytes(ReadInt32Next()));
        }

        /// Read a 32 bit length in bits followed by the bytes holding those bits
        public virtual byte[] ReadBitmapBytes()
        {
            return (ReadExactBytes((ReadInt32Next() + 7) / 8));
        }
    }
}
