/*
 * Constructs a SymmetricStream with the value 6 and flag 0x800 set.
 */
namespace DataAccess
{
    internal sealed class BlockFormatter : SymmetricStream
    {
        public BlockFormatter(object portNumber, object connectionString) : base(portNumber, connectionString, 6)
        {
            base.SetFlags(0x800);
        }

        /// <summary>
        /// Runs once, before any instance is created.
        /// </summary>
        static BlockFormatter()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
