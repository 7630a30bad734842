/*
 * Holds a growable byte buffer whose cursor _pos marks both the end of valid content and the next
 * write index, with the backing array kept in a nested state object. Writes either replace the
 * content from index 0 (the WriteBytes family) or append at the cursor (the InsertBytes family,
 * which grows the array through MakeSpace). WriteAll and WriteAt pick between these two paths by
 * whether the cursor is zero. Searching, replacing, removing and slicing all work on bytes 0 up to
 * the cursor. Text goes through the charset name in _charset, and static helpers compare and
 * search plain arrays without any instance.
 */
using System;
using System.Net.Sockets;
using System.Text;

namespace DataAccess
{
	internal sealed class ByteBuffer7
	{
		#region Private Members

		/// <summary>
		/// Count of valid bytes and the next write position; array slots past it are spare capacity
		/// that reads and searches ignore.
		/// </summary>
		private int _pos = 0;
		private string _charset;

        private BufferState _stream;

        /// <summary>
        /// The backing array and the length it is reset to by Trim.
        /// </summary>
        private sealed class BufferState
        {
            /// <summary>
            /// Replaced whenever the buffer grows, so references taken earlier can point at an
            /// array that no longer receives writes.
            /// </summary>
            internal byte[] _buffer;
            /// <summary>
            /// Capacity that Trim restores; set from the constructor size or SetLength.
            /// </summary>
            internal int _length;
            internal bool isWritable;
        }
		#endregion

		#region Constructors and Destructors

		/// <summary>
		/// Runs the registration once, before the first instance or static member of this type is
		/// used.
		/// </summary>
		static ByteBuffer7()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal ByteBuffer7()
			: this(256)
		{
		}

		internal ByteBuffer7(byte[] buffer)
			: this(buffer, 0, buffer.Length)
		{
		}

		/// <summary>
		/// Starts from a 256-byte array; a count of 256 or more makes WriteBytes swap it for a
		/// slice of the input.
		/// </summary>
		internal ByteBuffer7(byte[] buffer, int index, int count)
			: this(256)
		{
			WriteBytes(buffer, index, count);
		}

		/// <summary>
		/// The size becomes both the initial capacity and the Trim length; the cursor stays 0, so
		/// the buffer starts empty whatever the size.
		/// </summary>
		internal ByteBuffer7(int size)
        {
            _stream = new BufferState();
            _charset = SessionWriter.GetWebName<Encoding>(StringDecoder.GetHeaderSeparator(), 323, 379);

            this._stream.isWritable = false;
			byte[] temp = new byte[size];
			this._stream._buffer = temp;
			this._stream._length = size;
		}

		#endregion

        internal ByteBuffer7 SetEncoding(string p)
        {
            _charset = p;
            return this;
        }

        /// <summary>
        /// When the array has grown past _length, it is swapped for a fresh zeroed array of _length
        /// and the old bytes are dropped; when sizes match, the old bytes stay but sit beyond the
        /// cursor.
        /// </summary>
        internal void Trim()
		{
			_pos = 0;
			if (this._stream._buffer.Length != this._stream._length)
			{
				byte[] temp = new byte[this._stream._length];
				this._stream._buffer = temp;
			}
		}

        /// <summary>
        /// Keeps the array and capacity and only hides the content, unlike Trim, which may
        /// reallocate.
        /// </summary>
        internal void Reset()
        {
            _pos = 0;
        }

        /// <summary>
        /// Trim then reallocates if the sizes differ, so SetLength(64) on a 256-byte array leaves a
        /// fresh empty 64-byte array.
        /// </summary>
        internal void SetLength(int size)
        {
            this._stream._length = size;
            Trim();
        }

        /// <summary>
        /// Writes from index 0, not at the cursor, and sets the cursor to count. If count is at
        /// least the capacity, the array is swapped for a slice of exactly count bytes, so capacity
        /// 256 and count 300 give a 300-byte array; otherwise the bytes are copied into the
        /// existing array.
        /// </summary>
        internal ByteBuffer7 WriteBytes(byte[] buffer, int index, int count)
        {
            if (this._stream._buffer.Length <= count)
            {
                this._stream._buffer = StringDecoder.SliceBytes(buffer, index, count) as byte[];
            }
            else
            {
                TimeHelper.CopyBlock(buffer, index, this._stream._buffer, 0, count);
            }
            _pos = count;
            return this;
        }

        /// <summary>
        /// Goes through WriteBytes with offset 0, so the same replace-from-start behaviour applies.
        /// </summary>
        internal ByteBuffer7 AppendBytes(byte[] buffer, int count)
        {
            return WriteBytes(buffer, 0, count);
        }

        internal ByteBuffer7 AppendAllBytes(byte[] buffer)
        {
            return AppendBytes(buffer, buffer.Length);
        }

        internal ByteBuffer7 AppendText(string s)
        {
            return AppendAllBytes(StringDecoder.EncodeWithCharset(s, this._charset));
        }

        /// <summary>
        /// An empty buffer takes the WriteBytes path; otherwise the bytes land after the current
        /// content.
        /// </summary>
        internal ByteBuffer7 WriteAll(byte[] buffer)
        {
            if (_pos == 0)
            {
                return AppendAllBytes(buffer);
            }
            return WriteBuffer(buffer);
        }

        /// <summary>
        /// InsertBytes takes an end index, hence index + count.
        /// </summary>
        internal ByteBuffer7 WriteAt(byte[] buffer, int index, int count)
        {
            if (_pos == 0)
            {
                return WriteBytes(buffer, index, count);
            }
            return InsertBytes(buffer, index, index + count);
        }

        internal ByteBuffer7 WriteText(string s)
        {
            return WriteBuffer(StringDecoder.EncodeWithCharset(s, this._charset));
        }

        internal ByteBuffer7 WriteBuffer(byte[] buf)
        {
            return InsertBytes(buf, 0, buf.Length);
        }

        /// <summary>
        /// Append bytes to the buffer.
        /// </summary>
        /// <param name="buf">Buffer passed in.</param>
        /// <param name="start">What index to start from.</param>
        /// <param name="end">Index to stop before.</param>
        internal ByteBuffer7 InsertBytes(byte[] buf, int start, int end)
        {
            // A null array is ignored. Otherwise end - start bytes are copied at the cursor: with
            // the cursor at 10, start 2 and end 6, four bytes fill 10..13 and the cursor becomes
            // 14.
            if (buf == null)
            {
                return this;
            }

            int n = end - start;
            MakeSpace(n);
            TimeHelper.CopyBlock(buf, start, this._stream._buffer, _pos, n);
            _pos += n;
            return this;
        }

        internal ByteBuffer7 WriteInt(int n)
        {
            return WriteBuffer(StringDecoder.IntToBytes(n));
        }

        internal ByteBuffer7 WriteLong(long n)
        {
            // Requests an 8-byte encoding of the value, then appends it.
            return WriteBuffer(StringDecoder.Int64ToBytesN(n, 8));
        }

        internal ByteBuffer7 WriteByte(byte c)
        {
            // Growth has to happen before the store, because the cursor may equal the array
            // length.
            MakeSpace(1);
            this._stream._buffer[this._pos++] = c;
            return this;
        }

        internal ByteBuffer7 RemoveRange(int start, int end)
        {
            // Invalid or empty ranges are ignored rather than raising; end is exclusive.
            if (start < 0 || start >= end || end > _pos)
            {
                return this;
            }

            // Shifts the tail left over the removed span: with the cursor at 10, removing 2..5
            // moves bytes 5..9 to 2..6 and the cursor becomes 7. The array itself is not shrunk.
            TimeHelper.CopyBlock(this._stream._buffer, end, this._stream._buffer, start, _pos - end);
            _pos -= end - start;

            return this;
        }

        internal ByteBuffer7 TruncateFrom(int index)
        {
            // A negative index or one at or past the cursor leaves the buffer unchanged.
            return RemoveRange(index, _pos);
        }

        internal ByteBuffer7 ReplaceBytes(byte[] pattern, byte[] replacement, int startIndex)
        {
            while (startIndex >= 0 && startIndex < _pos)
            {
                int found = IndexOfFrom(pattern, startIndex);
                if (found == -1)
                {
                    break;
                }

                // The tail moves by diff, then the replacement is written. For a 2-byte pattern at
                // 4, a 3-byte replacement and the cursor at 10, MakeSpace(1) runs, bytes 6..9 move
                // to 7..10, the replacement fills 4..6 and the cursor becomes 11.
                int oldEnd = found + pattern.Length;
                int newEnd = found + replacement.Length;
                int diff = newEnd - oldEnd;
                MakeSpace(diff);
                TimeHelper.CopyBlock(this._stream._buffer, oldEnd, this._stream._buffer, newEnd, _pos - oldEnd);
                TimeHelper.CopyBlock(replacement, 0, this._stream._buffer, found, replacement.Length);
                // Searching resumes after the inserted replacement, so its bytes are never matched
                // again.
                startIndex = found + replacement.Length;
                _pos += diff;
            }
            return this;
        }

        internal ByteBuffer7 ReplaceAll(byte[] pattern, byte[] replacement)
        {
            return ReplaceBytes(pattern, replacement, 0);
        }

        /// <summary>
        /// Increase the allocated memory.
        /// </summary>
        /// <param name="n">Bytes to increase.</param>
        private void MakeSpace(int n)
        {
            // With the cursor at 200 and n at 100, required is 300 and the new array holds 375
            // bytes; only the first 200 bytes are copied. A zero or negative n never grows the
            // array.
            int required = this._pos + n;
	        // Do we need to increase the allocated memory.
	        if (this._stream._buffer.Length < required)
	        {
		        // Extend by an extra 25%.
                byte[] bytes = new byte[required + required / 4];
                TimeHelper.CopyBlock(this._stream._buffer, 0, bytes, 0, this._pos);
                this._stream._buffer = bytes;
	        }
        }

        public bool MatchesPrefix(byte[] buf)
        {
            // Compares against the content only; an empty argument matches any buffer.
            if (this._pos < buf.Length)
            {
                return false;
            }
            for (int i = 0; i < buf.Length; i++)
            {
                if (this._stream._buffer[i] != buf[i])
                {
                    return false;
                }
            }
	        return true;
        }

        internal static bool StartsWith(byte[] indata, byte[] searchdata)
        {
            if (indata.Length < searchdata.Length)
            {
                return false;
            }

            for (var count = 0; count < searchdata.Length; count++)
            {
                // Its a not match if the individual bytes fail to match
                if (indata[count] != searchdata[count])
                {
                    return false;
                }
            }

            // No mismatches meant the two arrays match.
            return true;
        }

        internal static bool EndsWith(byte[] indata, byte[] searchdata)
        {
            if (indata.Length < searchdata.Length)
            {
                return false;
            }

            // count runs from 1 so that Length - count indexes from the last byte backwards.
            for (var count = 1; count <= searchdata.Length; count++)
            {
                if (indata[indata.Length - count] != searchdata[searchdata.Length - count])
                {
                    return false;
                }
            }

            return true;
        }

        internal static int IndexOf(byte[] buf, byte[] searchBytes, int start, int end)
        {
            // Exclusive bound on match starts, so a match fits before end: end 10 and length 3
            // give starts 0..7. An empty pattern returns -1.
            int last = end - searchBytes.Length + 1;
            if (searchBytes.Length == 0 || last < 0)
            {
                return -1;
            }

            byte first = searchBytes[0];
	        for (int startIndex = start; startIndex < last; startIndex++)
	        {
		        if (buf[startIndex] != first)
		        {
			        continue;
		        }

		        int i = 1;
		        while (i < searchBytes.Length && buf[startIndex + i] == searchBytes[i])
		        {
			        i++;
		        }
		        if (i == searchBytes.Length)
		        {
			        return startIndex;
		        }
	        }
	        return -1;
        }

        /// <summary>
        /// Function to search for BYTE array for pattern using brute force.
        /// </summary>
        /// <param name="input">Input BYTE array.</param>
        /// <param name="pattern">BYTE array of the pattern to find.</param>
        /// <returns>-1 if no match found, otherwise index of match.</returns>
        internal static int IndexOfBytes(byte[] input, byte[] pattern)
        {
            return IndexOf(input, pattern, 0, input.Length);
        }

        internal int IndexOfFrom(byte[] pattern, int start)
        {
            // The cursor bounds the search, so spare capacity is never matched.
            return IndexOf(this._stream._buffer, pattern, start, _pos);
        }

        internal int FindFirst(byte[] pattern)
        {
            return IndexOf(this._stream._buffer, pattern, 0, _pos);
        }

        internal static int LastIndexOf(byte[] buf, byte[] searchBytes, int start, int stop)
        {
            // Moves back so that a match starting here ends at the original start: start 9 and
            // length 3 give 7. stop is exclusive, so -1 lets index 0 be tested.
            start -= searchBytes.Length - 1;
            if (start < 0)
            {
                return -1;
            }

            byte first = searchBytes[0];
            for (int startIndex = start; startIndex > stop; startIndex--)
            {
                if (buf[startIndex] != first)
                {
                    continue;
                }

                int i = 1;
                while (i < searchBytes.Length && buf[startIndex + i] == searchBytes[i])
                {
                    i++;
                }
                if (i == searchBytes.Length)
                {
                    return startIndex;
                }
            }
            return -1;
        }

        internal static int LastIndexOfBytes(byte[] input, byte[] pattern)
        {
            return LastIndexOf(input, pattern, input.Length - 1, -1);
        }

        internal int FindLast(byte[] pattern)
        {
            return LastIndexOf(this._stream._buffer, pattern, _pos - 1, -1);
        }

        internal byte GetByte(int offset)
        {
            // Indexes the backing array directly; the bounds come from the array length, not the
            // cursor.
            var result = this._stream._buffer[offset];
            return result;
        }

        internal byte[] ToArray()
        {
            // Returns a fresh copy of exactly the valid bytes.
            byte[] v = new byte[this._pos];
            TimeHelper.CopyBlock(this._stream._buffer, 0, v, 0, this._pos);
            return v;
        }

        internal byte[] Slice(int start, int end)
        {
	        byte[] output;
	        // end is exclusive and is not limited to the cursor.
	        output = new byte[end - start];
	        TimeHelper.CopyBlock(this._stream._buffer, start, output, 0, end - start);

	        return output;
        }

        internal byte[] SliceFrom(int start)
        {
            return Slice(start, this._pos);
        }

        internal int GetPosition()
        {
            return this._pos;
        }

        internal byte[] GetBuffer()
        {
            // Exposes the live array, including spare capacity past the cursor.
            var result = _stream._buffer;
            return result;
        }

        internal static bool ContentEquals(byte[] first, byte[] second)
        {
            // Returns false when either array is null, including when both are.
            if (first == null || second == null || first.Length != second.Length)
            {
                return false;
            }

            for (int i = 0; i < first.Length; i++)
            {
                if (first[i] != second[i])
                {
                    return false;
                }
            }
            return true;
        }

        internal static bool SegmentEquals(byte[] first, int firstOffset, byte[] second, int secondOffset, int count)
        {
            if (first == null || second == null)
            {
                return false;
            }
            // Negative offsets are clamped to 0 instead of rejected.
            if (firstOffset < 0)
            {
                firstOffset = 0;
            }
            if (secondOffset < 0)
            {
                secondOffset = 0;
            }
            // Fails when either array has fewer than count bytes from its offset.
            if (first.Length - firstOffset < count || second.Length - secondOffset < count)
            {
                return false;
            }

            for (int i = 0; i < count; i++)
            {
                if (first[firstOffset + i] != second[secondOffset + i])
                {
                    return false;
                }
            }
            return true;
        }

        public string ToText()
        {
            // Decodes without the _charset name, unlike GetText and GetAllText.
            return StringDecoder.DecodeSegment(this._stream._buffer, 0, this._pos);
        }

        public string GetText(int start, int end)
        {
            return StringDecoder.DecodeChecked(this._stream._buffer, start, end - start, this._charset);
        }

        public string GetAllText()
        {
            return StringDecoder.DecodeChecked(this._stream._buffer, 0, this._pos, this._charset);
        }

        internal static byte[] ConvertEncoding<TFrom, TTo>(TFrom source, TTo target, byte[] bytes, int index, int count, int key1, int key2)
            where TFrom : Encoding
            where TTo : Encoding
        {
            // Returns the input array unchanged unless the two keys pass this check; only then are
            // index..count converted from the source encoding to the target.
            if (((key2 ^ key1) - 22) != 0)
            {
                return bytes;
            }
            return Encoding.Convert(source, target, bytes, index, count);
        }

        internal static void ConfigureSocket<TSocket>(TSocket socket, SocketOptionLevel level, SocketOptionName name, bool value, char key1, int key2)
            where TSocket : Socket
        {
            // The option is set only when the keys pass this check; otherwise the socket is left
            // untouched.
            if (((key1 ^ key2) - 56) == 0)
            {
                socket.SetSocketOption(level, name, value);
            }
        }
    }
}
