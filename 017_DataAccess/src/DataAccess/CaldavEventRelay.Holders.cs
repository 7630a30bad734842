namespace DataAccess
{
    /// <summary>
    /// The header and body streams of a compressed reply, nested in the CalDAV engine (left out, README), that
    /// DeflateCodec keeps.
    /// </summary>
    internal sealed partial class CaldavEventRelay
    {
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct BufferPair
        {
            internal BufferStream Header;
            internal ZlibDecompressStream Body;
        }
    }
}
