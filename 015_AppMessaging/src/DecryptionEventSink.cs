/*
 * Supplies no-op defaults for the callbacks that EncryptedDataDecryptor raises while decrypting
 * (the algorithm, key-name and EncryptedData-info callbacks), so a subclass overrides only what it
 * needs. The getters return fixed defaults: TripleDesName as the algorithm, false for OAEP, and
 * empty key and digest names.
 */
namespace App.Messaging
{
    internal class DecryptionEventSink : SignatureContext, IEncryptionContext
    {
        public DecryptionEventSink(object parent, object state) : base(parent, state)
        {
        }

        public virtual void OnEncryptedDataInfo(string id, int type, string mimeType)
        {
        }

        public virtual void OnAlgorithm(string algorithm)
        {
        }

        public virtual string GetDefaultAlgorithm()
        {
            return XmlAlgorithmMapper.TripleDesName;
        }

        public virtual void OnOaepMode(bool useOaep)
        {
        }

        public virtual bool ShouldUseOaep()
        {
            return false;
        }

        public virtual void OnKeyName(string keyName)
        {
        }

        public virtual string GetKeyName()
        {
            return "";
        }

        public virtual void OnDigestAlgorithm(string digestAlgorithm)
        {
        }

        public virtual string GetDigestAlgorithm()
        {
            return "";
        }
    }
}
