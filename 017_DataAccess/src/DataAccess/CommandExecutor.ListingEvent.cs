/*
 * Delivers one directory-listing entry: when off the thread held in dns it is handed to the
 * session source, otherwise it may be buffered in a capped target queue and then goes to the event
 * sink.
 */
namespace DataAccess {
    internal sealed partial class CommandExecutor : SocketTransfer {

        public void RaiseDirectoryListing(string entry, string str, bool flag, long val, string directoryListing) {
            RecordBase decl;
            if (IsTemporary)
            {
                // On this path the arguments go to the source and handles are released; nothing is
                // queued or fired.
                if (dns != null && (object)NetworkUtilities.GetCurrentThread() != (object)dns)
                {
                    session.Source.LoadArguments(entry, str, flag, val, directoryListing);
                    ReleaseHandles();
                    return;
                }
            }

            // bytesSent caps the queue: -1 or 0 skips buffering, and with 3 an entry is queued
            // only while the target holds 0 to 2.
            if (bytesSent != -1)
            {
                if (bytesSent > 0)
                {
                    if (session.Target.GetCount() < bytesSent)
                    {
                        decl = new ColumnDescriptor(entry, str, flag, val, directoryListing);
                        session.Target.Enqueue(decl);
                    }

                }

            }

            if (eventSink != null)
            {
                eventSink.FireDirList(entry, str, flag, val, directoryListing);
                return;
            }

        }

        static CommandExecutor() {
            // Runs once, before the type's first use.
            QueryNormalizer2.RegisterResourceResolver();
        }

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct ConnectionState2
        {
            internal int retryCount;
            internal long timestamp;

            internal MelmeTro.core.ConnectionPool Pool;
        }
    }
}
