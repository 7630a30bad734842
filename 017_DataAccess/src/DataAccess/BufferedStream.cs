/*
 * Passes its constructor arguments unchanged to SymmetricStream with the constant 2.
 */
namespace DataAccess
{
    internal sealed class BufferedStream : SymmetricStream
    {
        public BufferedStream(object source, object options) : base(source, options, 2) { }
        static BufferedStream() => QueryNormalizer2.RegisterResourceResolver();
    }
}
