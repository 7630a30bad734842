/*
 * Holds a connection descriptor, a salt that starts as DataChannelBase.EmptyBytes, and four labels
 * that ResponseParser.DecodeStringAlternate builds when an instance is created.
 */
namespace DataAccess
{
    internal sealed class EncryptionConstants
    {
        public ConnectionDescriptor ActiveConnection = null;

        public byte[] Salt = DataChannelBase.EmptyBytes;

        public string HeaderLabel = ResponseParser.DecodeStringAlternate(4, 333513046, '\u009F');

        public string TrailerLabel = ResponseParser.DecodeStringAlternate(1, 333513043, '\u00AD');

        public string PrefixLabel = ResponseParser.DecodeStringAlternate(4, 333513046, '\u0097');

        public string SuffixLabel = ResponseParser.DecodeStringAlternate(8, 333513050, '\u00BB');

        /// <summary>
        /// Runs before the type is first used, so the resource resolver is registered before any
        /// field initializer calls the decode routine.
        /// </summary>
        static EncryptionConstants()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
