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
}
