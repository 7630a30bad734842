/*
 * Gives length, array and reset operations over a ByteStream's underlying stream; ToArray returns
 * null whenever GetResult yields anything other than a byte array.
 */
using System.Runtime.InteropServices;

namespace DataAccess;

internal sealed class MemoryBuffer : ByteStream
{
    [StructLayout(LayoutKind.Auto)]
    internal struct BufferState
    {
        internal BigNumber source;

        internal byte[] data;
    }

    public long GetLength()
    {
        long length;
        length = BaseStream.Length;
        return length;
    }

    public byte[] ToArray()
    {
        object obj = GetResult();
        return (byte[])((obj is byte[]) ? obj : null);
    }

    public void Clear()
    {
        // Rewinding before truncating leaves the stream empty, with the next write starting at
        // offset zero.
        BaseStream.Position = 0L;
        BaseStream.SetLength(0L);
    }
}
