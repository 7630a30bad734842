/*
 * Holds a growable byte array whose valid bytes are the first length entries, while the array
 * itself is often larger. Assign methods overwrite from index 0 and Append methods write at
 * length; both grow the array through EnsureCapacity, which adds a quarter beyond the need.
 * Strings are converted with the encoding field, which starts as the default encoding's web name,
 * except in ToRawString and the string constructor, which use StringUtil2's Latin-1 helpers.
 * Static helpers search and compare plain byte arrays, and the instance search methods run the
 * same code on the backing array.
 */
namespace App.Messaging
{
  internal sealed class ByteBuffer4
  {
    /// <summary>
    /// When set, every growth in EnsureCapacity calls GC.Collect right after the old array is
    /// replaced.
    /// </summary>
    public void SetForceGarbageCollect(bool value)
    {
      forceGarbageCollect = value;
    }

    private string encoding = StringUtil2.GetDefaultEncoding().WebName;
    private byte[] buffer = null;
    private bool forceGarbageCollect = false;
    private int length = 0;
    /// <summary>
    /// -1 means the constructor was given no capacity; Reset uses this to pick the size of the new
    /// array.
    /// </summary>
    private int initialCapacity = -1;
    internal ByteBuffer4()
    {
      this.buffer = new byte[256];
      this.initialCapacity = -1;
    }

    internal ByteBuffer4(string value) : this(StringUtil2.GetLatin1Bytes(value))
    {

    }

    internal ByteBuffer4(byte[] data) : this(data, 0, data.Length)
    {

    }

    internal ByteBuffer4(byte[] data, int offset, int count)
    {
      this.buffer = new byte[256];
      this.initialCapacity = -1;
      Assign(data, offset, count);
    }

    internal ByteBuffer4(int capacity)
    {
      this.buffer = new byte[capacity];
      this.initialCapacity = capacity;
    }

    internal ByteBuffer4 SetEncoding(string value)
    {
      encoding = value;
      return this;
    }

    /// <summary>
    /// Empties the buffer and allocates a new array. It uses the initial capacity when one was set
    /// and the array has since changed size, and 256 bytes in every other case.
    /// </summary>
    internal void Reset()
    {
      length = 0;
      if (this.initialCapacity != -1 && this.buffer.Length != this.initialCapacity)
      {
        this.buffer = new byte[this.initialCapacity];
      }
      else
      {
        this.buffer = new byte[256];
      }
    }

    /// <summary>
    /// Unlike Reset, keeps the current array and its contents; only the valid length drops to zero.
    /// </summary>
    internal void Clear()
    {
      length = 0;
    }

    /// <summary>
    /// Reuses the array only when it is strictly larger than count. With a 256-byte array and count
    /// 256, the array is replaced by the copy StringUtil2.CopyRange returns.
    /// </summary>
    internal ByteBuffer4 Assign(byte[] data, int offset, int count)
    {
      if (this.buffer.Length > count)
      {
        ArrayUtil.Copy(data, offset, this.buffer, 0, count);
      }
      else
      {
        this.buffer = StringUtil2.CopyRange(data, offset, count);
      }
      length = count;
      return this;
    }

    internal ByteBuffer4 AssignPrefix(byte[] data, int count)
    {
      return Assign(data, 0, count);
    }

    internal ByteBuffer4 AssignAll(byte[] data)
    {
      return AssignPrefix(data, data.Length);
    }

    internal ByteBuffer4 AssignString(string value)
    {
      return this.AssignAll(StringUtil2.GetBytes(value, encoding));
    }

    internal ByteBuffer4 AppendOrAssign(byte[] data)
    {
      if (length != 0)
      {
        return Append(data);
      }
      return this.AssignAll(data);
    }

    /// <summary>
    /// AppendRange takes an end index, so count is turned into offset plus count here.
    /// </summary>
    internal ByteBuffer4 AssignOrAppendRange(byte[] data, int offset, int count)
    {
      if (length != 0)
      {
        return this.AppendRange(data, offset, offset + count);
      }
      return Assign(data, offset, count);
    }

    internal ByteBuffer4 AppendBuffer(ByteBuffer4 other)
    {
      Append(other.ToArray());
      return this;
    }

    internal ByteBuffer4 AppendString(string value)
    {
      return Append(StringUtil2.GetBytes(value, encoding));
    }

    internal ByteBuffer4 Append(byte[] data)
    {
      return this.AppendRange(data, 0, data.Length);
    }

    /// <summary>
    /// Takes a start and an exclusive end rather than a count; a null array leaves the buffer
    /// unchanged.
    /// </summary>
    internal ByteBuffer4 AppendRange(byte[] data, int start, int end)
    {
      if (data != null)
      {
        int count = end - start;
        EnsureCapacity(count);
        ArrayUtil.Copy(data, start, this.buffer, length, count);
        length += count;
      }
      return this;
    }

    internal ByteBuffer4 AppendInt(int value)
    {
      return Append(StringUtil2.ToBigEndian(value));
    }

    internal ByteBuffer4 AppendShort(int value, int size)
    {
      return Append(StringUtil2.ToBigEndian(value, size));
    }

    internal ByteBuffer4 AppendLong(long value)
    {
      return Append(StringUtil2.ToBigEndian(value, 8));
    }

    internal ByteBuffer4 AppendByte(byte value)
    {
      EnsureCapacity(1);
      this.buffer[length++] = value;
      return this;
    }

    /// <summary>
    /// Shifts the tail left over the removed span. With length 10, RemoveRange(2, 5) moves bytes 5
    /// to 9 down to index 2 and leaves length 7. Spans that are empty, reversed or past length are
    /// ignored.
    /// </summary>
    internal ByteBuffer4 RemoveRange(int start, int end)
    {
      if (0 <= start && start < end && end <= length)
      {
        ArrayUtil.Copy(this.buffer, end, this.buffer, start, length - end);
        length -= end - start;
      }
      return this;
    }

    internal ByteBuffer4 RemoveFrom(int start)
    {
      return RemoveRange(start, length);
    }

    /// <summary>
    /// Replaces each match from start on, shifting the tail by the size difference before copying
    /// the replacement in. It resumes after the inserted bytes, so they are never searched again;
    /// replacing X by YY in aXbX gives aYYbYY with length 6. A start outside the valid bytes
    /// changes nothing, and so does an empty search pattern, since SearchForward returns -1 for it.
    /// </summary>
    internal ByteBuffer4 ReplaceFrom(byte[] search, byte[] replacement, int start)
    {
      if (0 <= start && start < length)
      {
        while (true)
        {
          int found = IndexOfFrom(search, start);
          if (found == -1)
          {
            break;
          }
          int tailStart = found + search.Length;
          int newTailStart = found + replacement.Length;
          int growth = newTailStart - tailStart;
          EnsureCapacity(growth);
          ArrayUtil.Copy(this.buffer, tailStart, this.buffer, newTailStart, length - tailStart);
          ArrayUtil.Copy(replacement, 0, this.buffer, found, replacement.Length);
          start = found + replacement.Length;
          length += growth;
        }
      }
      return this;
    }

    internal ByteBuffer4 ReplaceAll(byte[] search, byte[] replacement)
    {
      return this.ReplaceFrom(search, replacement, 0);
    }

    /// <summary>
    /// Grows to the needed size plus a quarter and copies only the valid bytes: length 256 plus 10
    /// needs 266 and allocates 332.
    /// </summary>
    private void EnsureCapacity(int extra)
    {
      int required = length + extra;
      if (this.buffer.Length < required)
      {
        byte[] grown = new byte[required + required / 4];
        ArrayUtil.Copy(this.buffer, 0, grown, 0, length);
        this.buffer = grown;
        if (forceGarbageCollect)
        {
          System.GC.Collect();
        }
      }
    }

    public bool StartsWith(byte[] prefix)
    {
      if (length < prefix.Length)
      {
        return false;
      }
      for (int index = 0; index < prefix.Length; index++)
      {
        if (this.buffer[index] != prefix[index])
        {
          return false;
        }
      }
      return true;
    }

    internal static bool StartsWith(byte[] data, byte[] prefix)
    {
      if (data.Length < prefix.Length)
      {
        return false;
      }
      for (int index = 0; index < prefix.Length; index++)
      {
        if (data[index] != prefix[index])
        {
          return false;
        }
      }
      return true;
    }

    internal static bool EndsWith(byte[] data, byte[] suffix)
    {
      if (data.Length < suffix.Length)
      {
        return false;
      }
      // Compares from the last byte backward so both arrays are aligned at their ends.
      for (int index = 1; index <= suffix.Length; index++)
      {
        if (data[data.Length - index] != suffix[suffix.Length - index])
        {
          return false;
        }
      }
      return true;
    }

    internal static int IndexOf(byte[] data, byte[] pattern, int start)
    {
      return SearchForward(data, pattern, start, data.Length);
    }

    /// <summary>
    /// Searches data from start up to the exclusive end. limit is one past the last index where the
    /// whole pattern still fits, so end 10 and a three-byte pattern scan indexes up to 7. An empty
    /// pattern, or one longer than the range, returns -1.
    /// </summary>
    internal static int SearchForward(byte[] data, byte[] pattern, int start, int end)
    {
      int limit = end - pattern.Length + 1;
      if (pattern.Length == 0 || limit < 0)
      {
        return -1;
      }
      byte first = pattern[0];
      for (int index = start; index < limit; index++)
      {
        if (data[index] == first)
        {
          int matched = 1;
          for (; matched < pattern.Length; matched++)
          {
            if (data[index + matched] != pattern[matched])
            {
              break;
            }
          }
          if (matched == pattern.Length)
          {
            return index;
          }
        }
      }
      return -1;
    }

    internal static int IndexOfFromStart(byte[] data, byte[] pattern)
    {
      return SearchForward(data, pattern, 0, data.Length);
    }

    internal int IndexOfFrom(byte[] pattern, int start)
    {
      return SearchForward(this.buffer, pattern, start, length);
    }

    internal int IndexOfBetween(byte[] pattern, int start, int end)
    {
      return SearchForward(this.buffer, pattern, start, end);
    }

    internal int IndexOfAll(byte[] pattern)
    {
      return SearchForward(this.buffer, pattern, 0, length);
    }

    /// <summary>
    /// start is the last index of the range and is moved back to the last index where the whole
    /// pattern fits. Scanning then runs down to stop, which is excluded, so stop -1 lets index 0
    /// match. For ten bytes and a three-byte pattern, start 9 becomes 7.
    /// </summary>
    internal static int SearchBackward(byte[] data, byte[] pattern, int start, int stop)
    {
      start -= pattern.Length - 1;
      if (start < 0)
      {
        return -1;
      }
      byte first = pattern[0];
      for (int index = start; index > stop; index--)
      {
        if (data[index] == first)
        {
          int matched = 1;
          for (; matched < pattern.Length; matched++)
          {
            if (data[index + matched] != pattern[matched])
            {
              break;
            }
          }
          if (matched == pattern.Length)
          {
            return index;
          }
        }
      }
      return -1;
    }

    internal static int LastIndexOf(byte[] data, byte[] pattern)
    {
      return SearchBackward(data, pattern, data.Length - 1, -1);
    }

    internal int LastIndexOfFrom(byte[] pattern, int start)
    {
      return SearchBackward(this.buffer, pattern, start, -1);
    }

    internal int LastIndexOfAll(byte[] pattern)
    {
      return SearchBackward(this.buffer, pattern, length - 1, -1);
    }

    internal byte ByteAt(int index)
    {
      return this.buffer[index];
    }

    /// <summary>
    /// Copies the valid bytes only. GetBuffer instead returns the backing array, which can be
    /// longer than length and is replaced whenever the buffer grows.
    /// </summary>
    internal byte[] ToArray()
    {
      byte[] result;
      result = new byte[length];
      ArrayUtil.Copy(this.buffer, 0, result, 0, length);
      return result;
    }

    internal byte[] GetRange(int start, int end)
    {
      byte[] result;
      result = new byte[end - start];
      ArrayUtil.Copy(this.buffer, start, result, 0, end - start);
      return result;
    }

    internal byte[] GetRangeFrom(int start)
    {
      return this.GetRange(start, length);
    }

    internal int GetLength()
    {
      return length;
    }

    internal byte[] GetBuffer()
    {
      return this.buffer;
    }

    /// <summary>
    /// Any null argument, including two nulls, compares unequal.
    /// </summary>
    internal static bool ArrayEquals(byte[] first, byte[] second)
    {
      if (first == null || second == null || first.Length != second.Length)
      {
        return false;
      }
      for (int index = 0; index < first.Length; index++)
      {
        if (first[index] != second[index])
        {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Negative offsets are clamped to 0, and a region that runs past either array returns false
    /// rather than throwing.
    /// </summary>
    internal static bool RegionEquals(byte[] first, int firstOffset, byte[] second, int secondOffset, int count)
    {
      if (first == null || second == null)
      {
        return false;
      }
      if (firstOffset < 0)
      {
        firstOffset = 0;
      }
      if (secondOffset < 0)
      {
        secondOffset = 0;
      }
      if (first.Length - firstOffset < count || second.Length - secondOffset < count)
      {
        return false;
      }
      for (int index = 0; index < count; index++)
      {
        if (first[firstOffset + index] != second[secondOffset + index])
        {
          return false;
        }
      }
      return true;
    }

    internal static int FindArrayIndex(byte[] data, byte[][] candidates)
    {
      for (int index = 0; index < candidates.Length; index++)
      {
        if (ArrayEquals(data, candidates[index]))
        {
          return index;
        }
      }
      return -1;
    }

    /// <summary>
    /// Decodes with StringUtil2's Latin-1 helper regardless of the encoding field.
    /// </summary>
    public string ToRawString()
    {
      return StringUtil2.ToLatin1String(this.buffer, 0, length);
    }

    public string GetStringRange(int start, int end)
    {
      return StringUtil2.GetString(this.buffer, start, end - start, encoding);
    }

    public string GetEncodedString()
    {
      return StringUtil2.GetString(this.buffer, 0, length, encoding);
    }
  }
}
