/*
 * Constructs a SymmetricStream with the value 5 and flag 0x80 set.
 */
namespace DataAccess
{
    internal sealed class TextLineFormatter : SymmetricStream
    {
        public TextLineFormatter(object portNumber, object connectionString) : base(portNumber, connectionString, 5)
        {
            base.SetFlags(0x80);
        }

        /// <summary>
        /// Runs once, before any instance is created.
        /// </summary>
        static TextLineFormatter()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
