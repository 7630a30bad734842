using System.Collections;

namespace DataAccess
{
    /// <summary>
    /// Two holders nested in the WebDAV listing reader (left out, README) that BatchWorker and OperationResolver keep.
    /// </summary>
    internal sealed partial class DirectoryListingReader
    {
        internal sealed class RequestState
        {
            internal Queue Pending;
            internal object Payload;
            internal int Attempts;
            internal long Timestamp;
            internal string Label;
            internal XmlEventHandler Source;
            internal MelmeTro.MIRORELItem Item;
            internal IEventSink Filter;
            internal IPositionSetter Log;
        }

        internal sealed class ValueHolder
        {
            internal IQueryResolver Sink;
        }
    }
}
