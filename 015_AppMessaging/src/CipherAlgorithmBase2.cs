/*
 * Classifies the algorithm name in AlgorithmUri for the encryption and decryption transforms built
 * on this class. IsPreserveWhitespace is true for the three AES names and, through GetTokenText,
 * for the three AES GCM names. GetTokenText alone singles out the GCM names.
 */
namespace App.Messaging
{
    internal class CipherAlgorithmBase2 : XmlAlgorithmMapper
    {
        protected internal ByteBuffer2 AlgorithmUri = new ByteBuffer2();
        public CipherAlgorithmBase2(object parent, object state) : base(parent, state)
        {
        }

        protected internal bool IsPreserveWhitespace()
        {
            return XmlAlgorithmMapper.MatchesPattern(AlgorithmUri.GetText(), XmlAlgorithmMapper.Aes128Name) || XmlAlgorithmMapper.MatchesPattern(AlgorithmUri.GetText(), XmlAlgorithmMapper.Aes192Name) || XmlAlgorithmMapper.MatchesPattern(AlgorithmUri.GetText(), Aes256Name) || GetTokenText();
        }

        /// <summary>
        /// Subclasses check this to switch to a 12-byte IV and a 128-bit tag.
        /// </summary>
        protected internal bool GetTokenText()
        {
            return XmlAlgorithmMapper.MatchesPattern(AlgorithmUri.GetText(), XmlAlgorithmMapper.Aes128GcmName) || XmlAlgorithmMapper.MatchesPattern(AlgorithmUri.GetText(), Aes192GcmName) || XmlAlgorithmMapper.MatchesPattern(AlgorithmUri.GetText(), XmlAlgorithmMapper.Aes256GcmName);
        }
    }
}
