/*
 * Holds a start, end and size as three public long fields.
 */
namespace DataAccess {
    internal sealed class SpanInfo {
        public long Start;
        public long End;
        public long Size;
    }
}
