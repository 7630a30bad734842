/*
 * Passes constant 0 to SymmetricStream and nests Cursor2, a holder pairing an IWriteBuffer with an
 * offset.
 */
namespace DataAccess
{
    internal sealed class PlainStream : SymmetricStream
    {
        public PlainStream(object source, object options) : base(source, options, 0) { }
        static PlainStream() => QueryNormalizer2.RegisterResourceResolver();
        /// <summary>
        /// A new instance starts at offset zero with no source.
        /// </summary>
        internal sealed class Cursor2
        {
            internal int Offset = default;
            internal IWriteBuffer Source = default;
            internal Cursor2() { }
        }
    }
}
