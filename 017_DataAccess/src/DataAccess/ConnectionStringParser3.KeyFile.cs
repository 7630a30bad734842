namespace DataAccess
{
    internal partial class ConnectionStringParser3
    {
        /// <summary>
        /// Decodes the key text and parses it together with the other given values.
        /// </summary>
        private static SessionBase2 ReadKeyFile(string keyText, string courseName, string schemaDirMethod, string roleDefinitionLinks, string epoch, string objIndex)
        {
            // The decoded key text is passed in place of the first argument, and the other values
            // are passed on unchanged.
            return ParseConnectionString(StringDecoder.GetBytes(keyText), courseName, schemaDirMethod, roleDefinitionLinks, epoch, objIndex);
        }

        public static byte[] GetKeyBytes(SessionBase2 a, string b, string c)
        {
            return BuildEncryptedPayload(a, b, c, TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.SelectStatement.SourceMap.SourceNode), 8, 1094134420), 16);
        }
    }
}
