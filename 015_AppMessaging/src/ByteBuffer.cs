/*
 * Keeps a growable byte array plus a separate count of valid bytes, and offers chainable methods
 * that set, append, remove, search and replace byte runs inside it, along with static helpers that
 * search and compare plain arrays. Most instance methods return the buffer itself so calls can be
 * chained. Appends and replacements go through EnsureCapacity, which grows the array before any
 * bytes are copied. Text is converted with a configurable encoding name, while TakeLastChar always
 * decodes UTF-8 up to the last complete character and keeps a trailing partial sequence for a
 * later call.
 */
using System;
using System.Text;

namespace App.Messaging
{
    class ByteBuffer
    {
        /// <summary>
        /// Shared zero-length array that Slice returns when it is given null data.
        /// </summary>
        public static byte[] Empty = new byte[] { };
        private byte[] buffer;
        /// <summary>
        /// Number of valid bytes at the start of buffer; the array may be longer, and bytes past
        /// this count are leftovers.
        /// </summary>
        private int length;
        /// <summary>
        /// Encoding name used by SetString, AppendString, GetStringRange and GetString2; the string
        /// constructor and TakeLastChar ignore it and use UTF-8.
        /// </summary>
        private string encoding = "utf-8";
        /// <summary>
        /// Set to -1 by the constructors that start at 256 bytes, so Reset keeps whatever array has
        /// grown; only the capacity constructor records a size for Reset to restore.
        /// </summary>
        private int initialCapacity;
        /// <summary>
        /// When true, EnsureCapacity forces a full garbage collection after each growth.
        /// </summary>
        private bool collectOnGrow;

        public void SetCollectOnGrow(bool value)
        {
            collectOnGrow = value;
        }

        public ByteBuffer()
        {
            buffer = new byte[0x100];
            initialCapacity = -1;
        }

        public ByteBuffer(string text) : this(StringUtil.GetUtf8Bytes(text))
        {
        }

        public ByteBuffer(byte[] data) : this(data, 0, data.Length)
        {
        }

        public ByteBuffer(byte[] data, int offset, int count)
        {
            buffer = new byte[0x100];
            initialCapacity = -1;
            // The 256-byte array is only a starting point; SetRange swaps it for an exact-size
            // copy when count is 256 or more.
            SetRange(data, offset, count);
        }

        public ByteBuffer(int capacity)
        {
            buffer = new byte[capacity];
            initialCapacity = capacity;
        }

        public ByteBuffer SetEncoding(string name)
        {
            encoding = name;
            return this;
        }

        public void Reset()
        {
            length = 0;
            // Reset clears the content by zeroing length; it reallocates only when a capacity was
            // given at construction and the array has since grown past it.
            if (initialCapacity != -1 && buffer.Length != initialCapacity)
            {
                buffer = new byte[initialCapacity];
            }
        }

        public ByteBuffer SetRange(byte[] data, int offset, int count)
        {
            // A strictly larger existing array is reused; otherwise the array is replaced by a
            // fresh copy of the slice, so its capacity then equals count exactly.
            if (buffer.Length > count)
            {
                ArrayUtil.Copy(data, offset, buffer, 0, count);
            }
            else
            {
                buffer = Slice(data, offset, count);
            }
            length = count;
            return this;
        }

        public ByteBuffer SetFromStart(byte[] data, int count)
        {
            return SetRange(data, 0, count);
        }

        public ByteBuffer SetArray(byte[] data)
        {
            return SetFromStart(data, data.Length);
        }

        public ByteBuffer SetString(string text)
        {
            return SetArray(StringUtil.GetBytes(text, encoding));
        }

        public ByteBuffer AddOrSet(byte[] data)
        {
            // Appends when the buffer already holds bytes and overwrites from the start when it is
            // empty.
            if (length != 0)
            {
                return Append(data);
            }
            return SetArray(data);
        }

        public ByteBuffer AddOrSetRange(byte[] data, int offset, int count)
        {
            if (length != 0)
            {
                // AppendRange takes an end index, not a count, so offset + count is passed.
                return AppendRange(data, offset, offset + count);
            }
            return SetRange(data, offset, count);
        }

        public ByteBuffer AppendBuffer(ByteBuffer other)
        {
            Append(other.ToArray());
            return this;
        }

        public ByteBuffer AppendString(string text)
        {
            return Append(StringUtil.GetBytes(text, encoding));
        }

        public ByteBuffer Append(byte[] data)
        {
            return AppendRange(data, 0, data.Length);
        }

        public ByteBuffer AppendRange(byte[] data, int start, int end)
        {
            // A null array appends nothing and leaves the buffer unchanged.
            if (data != null)
            {
                int count = end - start;
                EnsureCapacity(count);
                ArrayUtil.Copy(data, start, buffer, length, count);
                length += count;
            }
            return this;
        }

        public ByteBuffer AppendByte(byte value)
        {
            EnsureCapacity(1);
            buffer[length++] = value;
            return this;
        }

        public ByteBuffer RemoveRange(int start, int end)
        {
            // Ranges that are empty, reversed, negative or extend past length are ignored;
            // otherwise the tail after end is shifted down onto start.
            if (start >= 0 && start < end && end <= length)
            {
                ArrayUtil.Copy(buffer, end, buffer, start, length - end);
                length -= end - start;
            }
            return this;
        }

        public ByteBuffer RemoveFrom(int start)
        {
            return RemoveRange(start, length);
        }

        public ByteBuffer ReplaceFrom(byte[] search, byte[] replacement, int start)
        {
            if (start >= 0 && start < length)
            {
                // Each pass finds the next match, moves the tail by the size difference, writes
                // the replacement, then resumes just after it, so text inside a replacement is
                // never matched again. For example, replacing "X" with "YY" in "aXb" gives index
                // 1, oldEnd 2, newEnd 3 and delta 1; the tail "b" moves to offset 3 and length
                // becomes 4.
                while (true)
                {
                    int index = FindFrom(search, start);
                    if (index == -1)
                    {
                        break;
                    }
                    int oldEnd = index + search.Length;
                    int newEnd = index + replacement.Length;
                    int delta = newEnd - oldEnd;
                    // With a shorter replacement delta is negative and EnsureCapacity does
                    // nothing, because the tail only moves left.
                    EnsureCapacity(delta);
                    ArrayUtil.Copy(buffer, oldEnd, buffer, newEnd, length - oldEnd);
                    ArrayUtil.Copy(replacement, 0, buffer, index, replacement.Length);
                    start = index + replacement.Length;
                    length += delta;
                }
            }
            return this;
        }

        public ByteBuffer ReplaceAll(byte[] search, byte[] replacement)
        {
            return ReplaceFrom(search, replacement, 0);
        }

        /// <summary>
        /// Grows to the required size plus a quarter of it. For example, length 256 with 10 extra
        /// bytes needs 266 and allocates 332; only the first length bytes are carried over.
        /// </summary>
        private void EnsureCapacity(int extra)
        {
            int required = length + extra;
            if (buffer.Length < required)
            {
                byte[] grown = new byte[required + required / 4];
                ArrayUtil.Copy(buffer, 0, grown, 0, length);
                buffer = grown;
                if (collectOnGrow)
                {
                    GC.Collect();
                }
            }
        }

        public static bool StartsWith(byte[] data, byte[] prefix)
        {
            if (data.Length < prefix.Length)
            {
                return false;
            }
            for (int i = 0; i < prefix.Length; i++)
            {
                if (data[i] != prefix[i])
                {
                    return false;
                }
            }
            return true;
        }

        public static bool EndsWith(byte[] data, byte[] suffix)
        {
            if (data.Length < suffix.Length)
            {
                return false;
            }
            // Compares from the last byte backwards, with i counting positions from the end of
            // each array.
            for (int i = 1; i <= suffix.Length; i++)
            {
                if (data[data.Length - i] != suffix[suffix.Length - i])
                {
                    return false;
                }
            }
            return true;
        }

        public static int IndexOfFrom(byte[] data, byte[] pattern, int start)
        {
            return IndexOfInRange(data, pattern, start, data.Length);
        }

        public static int IndexOfInRange(byte[] data, byte[] pattern, int start, int end)
        {
            // limit is one past the last start index at which the whole pattern still fits before
            // end. For data of length 5 and a 2-byte pattern, limit is 4, so i stops at 3 and the
            // final read is at index 4.
            int limit = end - pattern.Length + 1;
            // An empty pattern never matches, and a pattern longer than the range returns -1
            // before the loop runs.
            if (pattern.Length == 0 || limit < 0)
            {
                return -1;
            }
            byte first = pattern[0];
            for (int i = start; i < limit; i++)
            {
                if (data[i] == first)
                {
                    int matched = 1;
                    // Each candidate is checked by matching its first byte and then extending the
                    // match one byte at a time.
                    while (matched < pattern.Length && data[i + matched] == pattern[matched])
                    {
                        matched++;
                    }
                    if (matched == pattern.Length)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        public static int IndexOf(byte[] data, byte[] pattern)
        {
            return IndexOfInRange(data, pattern, 0, data.Length);
        }

        public int FindFrom(byte[] pattern, int start)
        {
            // Searching stops at length, so leftover bytes past the valid content are never
            // matched.
            return IndexOfInRange(buffer, pattern, start, length);
        }

        public int FindInRange(byte[] pattern, int start, int end)
        {
            return IndexOfInRange(buffer, pattern, start, end);
        }

        public int Find(byte[] pattern)
        {
            return IndexOfInRange(buffer, pattern, 0, length);
        }

        public static int LastIndexOfInRange(byte[] data, byte[] pattern, int last, int stop)
        {
            // last becomes the highest start index at which the pattern still fits, and stop is an
            // exclusive lower bound, so -1 lets the scan reach index 0.
            last -= pattern.Length - 1;
            if (last < 0)
            {
                return -1;
            }
            byte first = pattern[0];
            for (int i = last; i > stop; i--)
            {
                if (data[i] == first)
                {
                    int matched = 1;
                    while (matched < pattern.Length && data[i + matched] == pattern[matched])
                    {
                        matched++;
                    }
                    if (matched == pattern.Length)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        public static int LastIndexOf(byte[] data, byte[] pattern)
        {
            return LastIndexOfInRange(data, pattern, data.Length - 1, -1);
        }

        public int FindLastFrom(byte[] pattern, int last)
        {
            // The caller supplies the starting position, which the method does not check against
            // length.
            return LastIndexOfInRange(buffer, pattern, last, -1);
        }

        public int FindLast(byte[] pattern)
        {
            return LastIndexOfInRange(buffer, pattern, length - 1, -1);
        }

        public byte GetByte(int index)
        {
            return buffer[index];
        }

        public byte[] ToArray()
        {
            byte[] array = new byte[length];
            ArrayUtil.Copy(buffer, 0, array, 0, length);
            return array;
        }

        public byte[] GetRange(int start, int end)
        {
            byte[] array = new byte[end - start];
            ArrayUtil.Copy(buffer, start, array, 0, end - start);
            return array;
        }

        public byte[] GetTail(int start)
        {
            return GetRange(start, length);
        }

        public int CountBytes()
        {
            return length;
        }

        /// <summary>
        /// Returns the backing array itself, which may be longer than CountBytes; writes to it
        /// change the buffer's content.
        /// </summary>
        public byte[] GetBuffer()
        {
            return buffer;
        }

        public static bool ArraysEqual(byte[] left, byte[] right)
        {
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

        public static bool RangeEquals(byte[] left, int leftOffset, byte[] right, int rightOffset, int count)
        {
            if (left == null || right == null)
            {
                return false;
            }
            if (leftOffset < 0)
            {
                leftOffset = 0;
            }
            if (rightOffset < 0)
            {
                rightOffset = 0;
            }
            // The remaining lengths after the two offsets must be equal before count bytes are
            // compared, and negative offsets are treated as 0.
            if (left.Length - leftOffset != right.Length - rightOffset)
            {
                return false;
            }
            for (int i = 0; i < count; i++)
            {
                if (left[leftOffset + i] != right[rightOffset + i])
                {
                    return false;
                }
            }
            return true;
        }

        public static int IndexOfMatch(byte[] data, byte[][] candidates)
        {
            for (int i = 0; i < candidates.Length; i++)
            {
                if (ArraysEqual(data, candidates[i]))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Clamps offset into 0 through data.Length and count so the slice fits. For example, 10
        /// bytes with offset 8 and count 5 return a 2-byte copy, and a negative count returns an
        /// empty array.
        /// </summary>
        public static byte[] Slice(byte[] data, int offset, int count)
        {
            if (data == null)
            {
                return Empty;
            }
            if (offset < 0)
            {
                offset = 0;
            }
            else if (offset > data.Length)
            {
                offset = data.Length;
            }
            if (count < 0)
            {
                count = 0;
            }
            if (offset + count > data.Length)
            {
                count = data.Length - offset;
            }
            return CopyRange(data, offset, count);
        }

        private static byte[] CopyRange(byte[] data, int offset, int count)
        {
            byte[] array = new byte[count];
            ArrayUtil.Copy(data, offset, array, 0, count);
            return array;
        }

        /// <summary>
        /// Decodes the valid bytes as UTF-8, removes the decoded part and returns it. A trailing
        /// incomplete multi-byte sequence stays in the buffer so it can be completed by a later
        /// append.
        /// </summary>
        public string TakeLastChar()
        {
            int offset = 0;
            int heldBack = 0;
            if (length == 0)
            {
                return "";
            }
            int next;
            do
            {
                // Walks backwards from the last byte. An ASCII byte ends the scan with nothing
                // held back, and continuation bytes (10xxxxxx) match no mask, so the walk moves
                // one byte further back.
                byte b = buffer[length - 1 - offset];
                if ((b & 0x80) == 0)
                {
                    break;
                }
                bool found = false;
                // Masks are tried from the longest sequence down so a lead byte is matched to its
                // real length. The index here equals the number of continuation bytes that lead
                // byte expects.
                for (int index = LeadByteMasks.Length; index > 0; index--)
                {
                    if ((b & LeadByteMasks[index - 1]) == LeadByteMasks[index - 1])
                    {
                        // When the continuation bytes seen (offset) equal those expected (index),
                        // the character is complete and nothing is held back; otherwise the lead
                        // byte and its offset followers are kept. For example, a buffer ending E2
                        // 82 finds the lead at offset 1 with index 2, so 2 bytes are held back,
                        // while E2 82 AC finds it at offset 2 and holds back none.
                        heldBack = ((index - offset != 0) ? (offset + 1) : 0);
                        found = true;
                        break;
                    }
                }
                if (found)
                {
                    break;
                }
                next = offset + 1;
                offset = next;
            }
            while (next < length);
            string text = StringUtil.GetString(buffer, 0, length - heldBack, "utf-8");
            // If every byte is held back, start equals end and RemoveRange leaves the buffer
            // unchanged.
            RemoveRange(0, length - heldBack);
            return text;
        }

        public string ToAnsiString()
        {
            // Code page 0 selects the platform's default encoding rather than the configured
            // encoding name.
            return Encoding.GetEncoding(0).GetString(buffer, 0, length);
        }

        public string GetStringRange(int start, int end)
        {
            return StringUtil.GetString(buffer, start, end - start, encoding);
        }

        public string GetString2()
        {
            return StringUtil.GetString(buffer, 0, length, encoding);
        }

        private static void PrintBits(byte value)
        {
            byte mask = 128;
            for (int i = 0; i < 8; i++)
            {
                System.Console.Write((value & mask) == 0 ? "0" : "1");
                mask >>= 1;
            }
        }

        private static void PrintBytes(byte[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                byte value = data[i];
                // Starts a new line before each byte that is not a UTF-8 continuation byte, so
                // each character's bytes print together, with PrintBits writing each byte most
                // significant bit first.
                if ((value & 192) != 128)
                {
                    System.Console.Out.WriteLine();
                }
                PrintBits(value);
                System.Console.Write(" ");
            }
        }

        private static byte TwoByteLeadMask = 192;
        /// <summary>
        /// AND masks that recognise UTF-8 lead bytes of 2- to 6-byte sequences; a lead byte matches
        /// when all the mask's bits are set.
        /// </summary>
        private static byte[] LeadByteMasks = new byte[]
        {
            192,
            224,
            240,
            248,
            252
        };
    }
}
