/*
 * Collects bytes in a growable array kept on a BlobHolder, with count marking how many leading
 * bytes are valid. AppendRange and the Set* wrappers built on it replace the content from index
 * zero. WriteRange, SetBytes and WriteByte append at count. LoadContent and AddBytes replace when
 * the buffer is empty and append otherwise. Text is converted using the encoding name stored on
 * the holder, and static helpers compare and search byte arrays, which the instance search methods
 * limit to the first count bytes.
 */
using System.Data;
using System.Data.Common;
namespace DataAccess
{
	internal sealed class ByteBuffer2
	{
		/// <summary>
		/// Number of valid bytes at the start of holder.Data, and also the offset where appends
		/// write.
		/// </summary>
		private int count;
		private int initialSize;
		private ExtendedPushOptimizer.BlobHolder holder;
		internal ByteBuffer2()
		{
			holder = new ExtendedPushOptimizer.BlobHolder();
			string encoding = SessionWriter.GetWebName<System.Text.Encoding>(ByteConverter.GetDefaultEncoding(), 605, 613);
			holder.Name = encoding;
			bool enabled = false;
			holder.IsEnabled = enabled;
			byte[] data = new byte[256];
			holder.Data = data;
			// With initialSize at -1, ResetBuffer only zeroes count and keeps the current array.
			initialSize = -1;
		}
		internal ByteBuffer2(byte[] bytes)
			: this(bytes, 0, bytes.Length)
		{
		}
		internal ByteBuffer2(byte[] bytes, int offset, int length)
		{
			holder = new ExtendedPushOptimizer.BlobHolder();
			string encoding2 = SessionWriter.GetWebName<System.Text.Encoding>(ByteConverter.GetDefaultEncoding(), 175, 151);
			holder.Name = encoding2;
			bool enabled2 = false;
			holder.IsEnabled = enabled2;
			byte[] data = new byte[256];
			holder.Data = data;
			initialSize = -1;
			AppendRange(bytes, offset, length);
		}
		internal ByteBuffer2 SetEncodingName(string encodingName)
		{
			holder.Name = encodingName;
			return this;
		}
		internal void ResetBuffer()
		{
			count = 0;
			// The array is reallocated only when a size other than -1 is recorded, so otherwise
			// old bytes remain past count.
			if (initialSize != -1 && holder.Data.Length != initialSize)
			{
				holder.Data = new byte[initialSize];
			}
		}
		/// <summary>
		/// Writes at index zero and sets count to length, discarding earlier content. When length
		/// is at least the array length, the array is replaced by a slice of the input instead of
		/// being grown: a 256-byte array and a length of 300 give a new 300-byte array.
		/// </summary>
		internal ByteBuffer2 AppendRange(byte[] bytes, int offset, int length)
		{
			if (holder.Data.Length <= length)
			{
				holder.Data = ByteConverter.SliceBytes(bytes, offset, length);
			}
			else
			{
				TimeHelper.CopyBlock(bytes, offset, holder.Data, 0, length);
			}
			count = length;
			return this;
		}
		internal ByteBuffer2 SetContentPrefix(byte[] bytes, int length)
		{
			return AppendRange(bytes, 0, length);
		}
		internal ByteBuffer2 SetContent(byte[] bytes)
		{
			return SetContentPrefix(bytes, bytes.Length);
		}
		internal ByteBuffer2 SetText(string text)
		{
			return SetContent(ByteConverter.ComputeKeyBytes(text, holder.Name));
		}
		/// <summary>
		/// An empty buffer takes the bytes as its whole content, and a non-empty one gets them
		/// appended.
		/// </summary>
		internal ByteBuffer2 LoadContent(byte[] bytes)
		{
			if (count == 0)
			{
				return SetContent(bytes);
			}
			return SetBytes(bytes);
		}
		/// <summary>
		/// end is exclusive, so the replace path receives the length end - start while the append
		/// path passes start and end through unchanged.
		/// </summary>
		internal ByteBuffer2 AddBytes(byte[] bytes, int start, int end)
		{
			if (count == 0)
			{
				return AppendRange(bytes, start, end - start);
			}
			return WriteRange(bytes, start, end);
		}
		internal ByteBuffer2 SetTextBytes(string text)
		{
			return SetBytes(ByteConverter.ComputeKeyBytes(text, holder.Name));
		}
		internal ByteBuffer2 SetBytes(byte[] bytes)
		{
			return WriteRange(bytes, 0, bytes.Length);
		}
		internal ByteBuffer2 WriteRange(byte[] bytes, int start, int end)
		{
			// A null array leaves the buffer untouched.
			if (bytes == null)
			{
				return this;
			}
			int num = end - start;
			// Growing happens before the copy so that writing at offset count fits.
			EnsureCapacity(num);
			TimeHelper.CopyBlock(bytes, start, holder.Data, count, num);
			count += num;
			return this;
		}
		internal ByteBuffer2 SetInt(int value)
		{
			return SetBytes(ByteConverter.IntToBytes(value));
		}
		internal ByteBuffer2 WriteByte(byte value)
		{
			EnsureCapacity(1);
			holder.Data[count++] = value;
			return this;
		}
		internal ByteBuffer2 RemoveRange(int start, int end)
		{
			// Invalid or empty ranges are ignored. Otherwise the tail shifts left over the removed
			// span: with count 10, removing 2..5 copies bytes 5..9 to index 2 and leaves count at
			// 7.
			if (start >= 0 && start < end && end <= count)
			{
				TimeHelper.CopyBlock(holder.Data, end, holder.Data, start, count - end);
				count -= end - start;
			}
			return this;
		}
		private void EnsureCapacity(int extra)
		{
			int num = count + extra;
			if (holder.Data.Length < num)
			{
				// Grows to a quarter more than needed: with count 250 and extra 10 the new array
				// holds 325 bytes, and only the first count bytes are copied.
				byte[] grown = new byte[num + num / 4];
				TimeHelper.CopyBlock(holder.Data, 0, grown, 0, count);
				holder.Data = grown;
			}
		}
		internal static bool BytesEqual(byte[] source, byte[] prefix)
		{
			if (source.Length < prefix.Length)
			{
				return false;
			}
			for (int i = 0; i < prefix.Length; i++)
			{
				if (source[i] != prefix[i])
				{
					return false;
				}
			}
			return true;
		}
		internal static bool EndsWithBytes(byte[] source, byte[] suffix)
		{
			if (source.Length < suffix.Length)
			{
				return false;
			}
			// Compares from the last byte backwards, with i counting positions from the end.
			for (int i = 1; i <= suffix.Length; i++)
			{
				if (source[source.Length - i] != suffix[suffix.Length - i])
				{
					return false;
				}
			}
			return true;
		}
		internal static int IndexOfFrom(byte[] source, byte[] pattern, int start, int end)
		{
			// last is one past the final start index where the pattern still fits before end. With
			// end 10 and a 3-byte pattern, last is 8, so starts up to 7 are tried and a match may
			// end at index 9.
			int last = end - pattern.Length + 1;
			if (pattern.Length == 0 || last < 0)
			{
				return -1;
			}
			byte first = pattern[0];
			for (int i = start; i < last; i++)
			{
				if (source[i] != first)
				{
					continue;
				}
				int j = 1;
				while (j < pattern.Length && source[i + j] == pattern[j])
				{
					j++;
				}
				if (j == pattern.Length)
				{
					return i;
				}
			}
			return -1;
		}
		internal static int FirstIndexOf(byte[] source, byte[] pattern)
		{
			int num = IndexOfFrom(source, pattern, 0, source.Length);
			return num;
		}
		internal int IndexOfFromPosition(byte[] pattern, int start)
		{
			// The search is bounded by count, so stale bytes beyond it are never matched.
			return IndexOfFrom(holder.Data, pattern, start, count);
		}
		internal int IndexOfInBuffer(byte[] pattern)
		{
			return IndexOfFrom(holder.Data, pattern, 0, count);
		}
		internal static int LastIndexOfFrom(byte[] source, byte[] pattern, int start, int limit)
		{
			// start names where the pattern's last byte may sit, and it is moved back to where the
			// pattern would begin. limit is exclusive.
			start -= pattern.Length - 1;
			if (start < 0)
			{
				return -1;
			}
			byte first = pattern[0];
			for (int i = start; i > limit; i--)
			{
				if (source[i] != first)
				{
					continue;
				}
				int j = 1;
				while (j < pattern.Length && source[i + j] == pattern[j])
				{
					j++;
				}
				if (j == pattern.Length)
				{
					return i;
				}
			}
			return -1;
		}
		internal static int LastIndexOfFull(byte[] source, byte[] pattern)
		{
			// A limit of -1 lets index 0 be tested.
			return LastIndexOfFrom(source, pattern, source.Length - 1, -1);
		}
		internal byte GetByte(int index)
		{
			return holder.Data[index];
		}
		internal byte[] ToArray()
		{
			byte[] result = new byte[count];
			TimeHelper.CopyBlock(holder.Data, 0, result, 0, count);
			return result;
		}
		internal byte[] GetRange(int start, int end)
		{
			byte[] array = new byte[end - start];
			TimeHelper.CopyBlock(holder.Data, start, array, 0, end - start);
			return array;
		}
		internal int GetPosition()
		{
			return count;
		}
		internal byte[] GetBuffer()
		{
			// Returns the live array, which can be longer than count and is replaced when the
			// buffer grows.
			return holder.Data;
		}
		internal static bool SequenceEqual(byte[] left, byte[] right)
		{
			// A null on either side counts as unequal, even when both are null.
			if (left == null || right == null || left.Length != right.Length)
			{
				return false;
			}
			for (int i = 0; i < left.Length; i++)
			{
				if (left[i] != right[i])
				{
					return false;
				}
			}
			return true;
		}
		internal static bool MatchesAt(byte[] left, int leftOffset, byte[] right, int rightOffset, int length)
		{
			if (left == null || right == null)
			{
				return false;
			}
			// Negative offsets are clamped to zero rather than rejected.
			if (leftOffset < 0)
			{
				leftOffset = 0;
			}
			if (rightOffset < 0)
			{
				rightOffset = 0;
			}
			if (left.Length - leftOffset < length || right.Length - rightOffset < length)
			{
				return false;
			}
			for (int i = 0; i < length; i++)
			{
				if (left[leftOffset + i] != right[rightOffset + i])
				{
					return false;
				}
			}
			return true;
		}
		public string ToText()
		{
			// Decodes without holder.Name, unlike ToEncodedText, which passes it.
			string result = ByteConverter.DecodeEncodedRange(holder.Data, 0, count);
			return result;
		}
		public string ToEncodedText()
		{
			return ByteConverter.DecodeWithEncoding(holder.Data, 0, count, holder.Name);
		}
		static ByteBuffer2()
		{
			// Runs once, before the first use of the class.
			QueryNormalizer2.RegisterResourceResolver();
		}
		internal static int UpdateAdapter<T0, T1>(T1 adapter, T0 table, char key, short check) where T0 : DataTable where T1 : DbDataAdapter
		{
			// Update runs only when key XOR check, minus 109, is zero. Otherwise 2 is returned and
			// the adapter is not used.
			if ((key ^ check) - 109 == 0)
			{
				return ((DbDataAdapter)adapter).Update((DataTable)table);
			}
			return 2;
		}
	}
}
