namespace DataAccess
{
    internal sealed partial class BufferedRecord
    {
        internal static void SetBlocking<T0>(T0 socket, bool value, int key1, int key2) where T0 : System.Net.Sockets.Socket
        {
            socket.Blocking = value;
        }
    }
}
