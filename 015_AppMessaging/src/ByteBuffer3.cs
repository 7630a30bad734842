/*
 * Searches and copies ranges of a byte array that is held by reference. The searches return an
 * index or -1, and slices return new arrays. TrimSpaces strips space bytes (32) from both ends of
 * an array it is given.
 */
namespace App.Messaging {
internal sealed class ByteBuffer3
{
    private byte[] data = new byte[0];

    public ByteBuffer3(byte[] value)
    {
        // The caller's array is stored as it is, not copied, so later changes to it show through
        // here; SetData does the same.
        this.data = value;
    }

    public void SetData(byte[] value)
    {
        this.data = value;
    }

    public int IndexOfByte(byte value)
    {
        return this.IndexOfByteFrom(value, 0);
    }

    public int IndexOfByteFrom(byte value, int start)
    {
        int index = start;
        for (; index < this.data.Length; index++)
        {
            if (this.data[index] == value)
            {
                return index;
            }
        }
        return -1;
    }

    /// <summary>
    /// Scans from start for pattern[0], then compares the remaining pattern bytes in place. A
    /// candidate that would run past the end of data is dropped. An empty pattern throws at
    /// pattern[0] as soon as the loop runs.
    /// </summary>
    public int IndexOfSequence(byte[] pattern, int start)
    {
        for (int index = start; index < this.data.Length; index++)
        {
            if (this.data[index] == pattern[0])
            {
                for (int offset = 1; offset < pattern.Length; offset++)
                {
                    if (index + offset >= this.data.Length || this.data[index + offset] != pattern[offset])
                    {
                        break;
                    }
                    if (offset == pattern.Length - 1)
                    {
                        return index;
                    }
                }
            }
        }
        return -1;
    }

    public byte[] Slice(int start)
    {
        return this.SliceRange(start, this.data.Length);
    }

    /// <summary>
    /// end is exclusive: SliceRange(2, 5) returns the bytes at indexes 2, 3 and 4, and Slice(start)
    /// runs to the end of data.
    /// </summary>
    public byte[] SliceRange(int start, int end)
    {
        byte[] result = new byte[end - start];
        for (int index = 0; index < result.Length; index++)
        {
            result[index] = this.data[start + index];
        }
        return result;
    }

    /// <summary>
    /// Only byte 32 counts, not tabs. For {32, 65, 66, 32}, first stops at 1 and last at 2, giving
    /// {65, 66}. For all-space or empty input the length last + 1 - first works out to 0.
    /// </summary>
    public static byte[] TrimSpaces(byte[] value)
    {
        int first = 0;
        for (; first < value.Length; first++)
        {
            if (value[first] != 32)
            {
                break;
            }
        }
        int last = value.Length - 1;
        for (; last > first; last--)
        {
            if (value[last] != 32)
            {
                break;
            }
        }
        byte[] result = new byte[last + 1 - first];
        ArrayUtil.Copy(value, first, result, 0, last + 1 - first);
        return result;
    }
}
}
