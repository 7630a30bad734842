namespace DataAccess
{
    /// <summary>
    /// A holder nested in the WebDAV listing reader (left out, README) that OperationResolver keeps.
    /// </summary>
    internal sealed partial class DirectoryListingReader
    {
        internal sealed class ValueHolder
        {
            internal IQueryResolver Sink;
        }
    }
}
