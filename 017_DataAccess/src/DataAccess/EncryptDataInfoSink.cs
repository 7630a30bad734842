/*
 * Implements the encrypted-data-info event interface on top of QueryExecutor4, but its members
 * hold no state: every setter and FireEncryptedDataInfo discard their arguments, IsCompressed
 * returns false, and the three string getters return text from resolver calls instead of from a
 * field. None of the fields declared here is read or written by this class's own methods.
 */
namespace DataAccess
{
    internal class EncryptDataInfoSink : DataAccess.QueryExecutor4, nsoftware.core.IEncryptDataInfoEvents
    {
        internal int dataLength;

        internal bool isEncrypted;

        internal int infoIndex;

        internal DataAccess.ByteBuffer6 infoBuffer;

        internal TokenTypes keyInfo;

        internal DataAccess.QueryState xmlInfo;

        internal DataAccess.ByteBuffer6 outputBuffer;

        internal DataAccess.ByteBuffer6 inputBuffer;

        internal DataAccess.ByteBuffer6 tempBuffer;

        internal DataAccess.ObjectFormatter sourceData;

        internal DataAccess.ObjectFormatter targetData;

        internal DataAccess.ByteBuffer6 resultBuffer;

        internal DataAccess.ItemList encryptionState;

        internal nsoftware.core.IXmlencryptEvents xmlEvents;

        /// <summary>
        /// Runs once, before the type's first use, so the resolver registration is done before any
        /// getter can ask a resolver for its string.
        /// </summary>
        static EncryptDataInfoSink()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public EncryptDataInfoSink(object a, object b) : base(a, b)
        {
        }

        public virtual void FireEncryptedDataInfo(string a, int b, string c)
        {
        }

        public virtual void SetEncryptedData(string a)
        {
        }

        public virtual string GetKeyName()
        {
            string a = DaemonDataSourceFactory.ResolveName('\u009A', 3, 1485173704, typeof(MessageCodec2));
            return a;
        }

        public virtual void SetCompressed(bool a)
        {
        }

        public virtual bool IsCompressed()
        {
            bool a = false;
            return a;
        }

        public virtual void SetKeyName(string a)
        {
        }

        public virtual string GetEncryptedData()
        {
            // GetDataName makes the same decoder call with the same first two arguments. Only the
            // last character differs, which is what lets these two getters return different text.
            string a = ResponseParser.DecodeStringAlternate(3, 333513041, 'Ñ');
            return a;
        }

        public virtual void SetOutputName(string a)
        {
        }

        public virtual string GetDataName()
        {
            string a;
            a = ResponseParser.DecodeStringAlternate(3, 333513041, 'õ');
            return a;
        }
    }
}
