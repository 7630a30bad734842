
/*
 * Defines an HMAC named MD5 and keyed with the given bytes, whose digest comes from
 * CryptoHelper.CreateTlsHashAlgorithm.
 */
namespace App.Messaging
{
    internal sealed class Md5KeyGenerator : HmacBase
    {
        public Md5KeyGenerator(byte[] key) : base("MD5", key)
        {
        }

        protected override DigestBase CreateHash(string algorithmName)
        {
            return CryptoHelper.CreateTlsHashAlgorithm(algorithmName);
        }
    }
}
