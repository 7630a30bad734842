using System.Collections;
using System.Security.Cryptography;

namespace DataAccess
{
    /// <summary>
    /// Holds one key in one of several forms, chosen by KeyType; fields for the other forms are
    /// ignored.
    /// </summary>
    internal sealed class KeyBlob
    {
        public int KeyType;

        public RSAParameters RsaParameters = default(RSAParameters);

        public DSAParameters DsaParameters = default(DSAParameters);

        public CipherTransform2 PublicKey = new CipherTransform2();

        public CipherTransform2 PrivateKey = new CipherTransform2();

        public Hashtable Attributes = new Hashtable();

        static KeyBlob()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public KeyBlob()
        {
            Reset();
        }

        /// <summary>
        /// Checks that the fields needed by the current KeyType are present and non-empty; an
        /// unknown type, including 0 after Reset, is never valid.
        /// </summary>
        public bool IsValid()
        {
            switch (KeyType)
            {
                default:
                    return false;
                case 1:
                    // An RSA key needs its modulus plus either D or the full set P, Q, DP and DQ.
                    return RsaParameters.Modulus != null && RsaParameters.Modulus.Length > 0 && ((RsaParameters.D != null && RsaParameters.D.Length > 0) || (RsaParameters.P != null && RsaParameters.P.Length > 0 && RsaParameters.Q != null && RsaParameters.Q.Length > 0 && RsaParameters.DP != null && RsaParameters.DP.Length > 0 && RsaParameters.DQ != null && RsaParameters.DQ.Length > 0));
                case 2:
                    // All five DSA values, including the private X, must be present.
                    return DsaParameters.P != null && DsaParameters.P.Length > 0 && DsaParameters.Q != null && DsaParameters.Q.Length > 0 && DsaParameters.G != null && DsaParameters.G.Length > 0 && DsaParameters.Y != null && DsaParameters.Y.Length > 0 && DsaParameters.X != null && DsaParameters.X.Length > 0;
                case 3:
                    return PublicKey.Header != null && PublicKey.Header.Length > 0;
                case 4:
                    return PrivateKey.Signature != null && PrivateKey.Signature.Length > 0;
            }
        }

        public bool IsRsaPublic()
        {
            return KeyType == 1;
        }

        public bool IsRsaPrivate()
        {
            return KeyType == 2;
        }

        public bool IsDsaPublic()
        {
            return KeyType == 3;
        }

        public bool IsDsaPrivate()
        {
            return KeyType == 4;
        }

        /// <summary>
        /// Types 1 and 2 need Modulus or P to be non-null, or this throws; call IsValid first.
        /// </summary>
        public int GetSizeInBytes()
        {
            switch (KeyType)
            {
                default:
                    return 0;
                case 1:
                    // Length + 4, divided and multiplied by 8, rounds to the nearest multiple of
                    // 8. A 257-byte modulus with a leading zero gives 261 / 8 * 8 = 256, and 255
                    // bytes also gives 256.
                    return (RsaParameters.Modulus.Length + 4) / 8 * 8;
                case 2:
                    return (DsaParameters.P.Length + 4) / 8 * 8;
                case 3:
                    return NCryptKeyStore.GetSeparatorCode(PublicKey.Position);
                case 4:
                    return NCryptKeyStore.GetSeparatorCode(PrivateKey.Position);
            }
        }

        /// <summary>
        /// Replaces both transforms with new objects instead of clearing them, so references taken
        /// earlier keep their old contents.
        /// </summary>
        public void Reset()
        {
            KeyType = 0;
            RsaParameters = default(RSAParameters);
            DsaParameters = default(DSAParameters);
            PublicKey = new CipherTransform2();
            PrivateKey = new CipherTransform2();
            ResultSetResponse.ClearTable<Hashtable>(Attributes, '\u0300', '\u036C');
        }
    }
}
