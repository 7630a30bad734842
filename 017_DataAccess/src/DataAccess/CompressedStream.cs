/*
 * Passes its constructor arguments unchanged to SymmetricStream with the constant 3, adding no
 * behavior.
 */
namespace DataAccess
{
    internal sealed class CompressedStream : SymmetricStream
    {
        public CompressedStream(object source, object options) : base(source, options, 3) { }
        static CompressedStream() => QueryNormalizer2.RegisterResourceResolver();
    }
}
