using System.IO;

namespace DataAccess;

/// <summary>
/// Read-only view over an existing array; the MemoryStream uses the caller's array rather than
/// copying it.
/// </summary>
internal sealed class MemoryWrapper : ByteStream
{
    internal MemoryWrapper(byte[] buffer)
        : base(new MemoryStream(buffer))
    {
    }

    internal MemoryWrapper(byte[] buffer, int offset, int count)
        : base(new MemoryStream(buffer, offset, count))
    {
    }

    internal static object GetListItem<T0>(T0 list, int index, int key1, int key2) where T0 : System.Collections.ArrayList
    {
        return list[index];
    }

    internal static int EnsureCapacity<T0>(T0 builder, int capacity, int key1, int key2) where T0 : class
    {
        return ((System.Text.StringBuilder)(object)builder).EnsureCapacity(capacity);
    }

    internal static string TrimTail<T0>(T0 text, char[] trimChars, int key1, int key2) where T0 : class
    {
        return ((string)(object)text).TrimEnd(trimChars);
    }
}
