namespace DataAccess
{
    /// <summary>
    /// The POP session holder nested in the HTTP/2 continuation frame BufferedRecord (BufferedRecord.cs, left out,
    /// README), which SecureTransferClient keeps.
    /// </summary>
    internal sealed partial class BufferedRecord
    {
        internal sealed class PopSession
        {
            internal int flags;
            internal int timeout;
            internal int status;
            internal long byteCount;
            internal string host;
            internal string userName;
            internal string password;
            internal bool isSecure;
            internal ItemList encoder;
            internal ByteBuffer7 decoder;
            internal string subject;
            internal int messageNumber;
            internal string fromAddress;
            internal string toAddress;
            internal nsoftware.core.IPopEvents events;
        } // class PopSession
    }
}
