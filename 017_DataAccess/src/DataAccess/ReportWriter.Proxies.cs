namespace DataAccess
{
    // The proxy of ReportWriter (ReportWriter.cs, left out of the build) that Internals calls; the
    // name is also a decoder type key (RecordWriter2).
    internal sealed partial class ReportWriter
    {
        /// <summary>
        /// Forwards directly to Socket.IOControl and returns its byte count. The key and seed
        /// arguments are not read.
        /// </summary>
        internal static int ControlSocket<T0>(T0 socket, int ioControlCode, byte[] optionInValue, byte[] optionOutValue, char key, short seed) where T0 : System.Net.Sockets.Socket
        {
            return socket.IOControl(ioControlCode, optionInValue, optionOutValue);
        }
    }
}
