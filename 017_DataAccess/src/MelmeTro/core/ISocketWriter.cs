/*
 * Sink that takes len bytes of buf, starting at offset.
 */
using System.Net.Sockets;

namespace MelmeTro.core
{
    public interface ISocketWriter
    {
        void Write(byte[] buf, int offset, int len);
    }
}
