/*
 * Reads RSA keys from DER structures, SSH-style blobs and the platform's RSAParameters, sets the
 * RsaKeyBase fields in each format's order and finishes with ValidateRsaKey. Read failures inside
 * the try blocks become CryptoException code 280 with the incorrect-password message. Layout
 * checks outside those blocks report an unknown ASN.1 format instead.
 */
using System;
using System.Security.Cryptography;
namespace App.Caching
{
        internal sealed class RsaEncryptedPrivateKey : RsaKeyBase
        {
            public RsaEncryptedPrivateKey(byte[] data, string passphrase)
                : base()
            {
                DerReader reader = new DerReader(data);
                try
                {
                    reader.U();
                    reader.w();
                }
                catch (System.Exception)
                {
                    string str = "Error decoding key: password was incorrect.";
                    throw new CryptoException(280, str);
                }
                byte[] value = reader.kk();
                // With bit 16 set, the first element is a block whose first two items are read and
                // ignored. When bit 4 is set on the next element, that element is parsed as its
                // own structure, which then supplies the fields.
                bool flag = (reader.c() & 16) == 16;
                if (flag)
                {
                    // These nested reads are outside any try, so their exceptions reach the caller
                    // unwrapped.
                    DerReader innerReader = new DerReader(value);
                    string a = innerReader.kX();
                    innerReader.kI();
                    value = reader.kk();
                    bool flag2 = (reader.c() & 4) == 4;
                    if (flag2)
                    {
                        reader = new DerReader(value);
                        reader.U();
                        reader.w();
                        value = reader.kk();
                    }
                }
                // This check is outside any try, so its message reaches the caller unchanged.
                bool flag3 = (reader.c() & 2) != 2;
                if (flag3)
                {
                    string str = "Unknown ASN.1 format for RSA key.";
                    throw new CryptoException(280, str);
                }
                try
                {
                    // The eight values must appear in the order n, e, d, p, q, dp, dq,
                    // coefficient. A short structure fails partway and is reported as an incorrect
                    // password.
                    this.Modulus = new BigInteger(1, value);
                    this.PublicExponent = new BigInteger(1, reader.kk());
                    this.PrivateExponent = new BigInteger(1, reader.kk());
                    this.PrimeP = new BigInteger(1, reader.kk());
                    this.PrimeQ = new BigInteger(1, reader.kk());
                    this.PrimeExponentP = new BigInteger(1, reader.kk());
                    this.PrimeExponentQ = new BigInteger(1, reader.kk());
                    this.CrtCoefficient = new BigInteger(1, reader.kk());
                }
                catch (System.Exception)
                {
                    string str = "Error decoding key: password was incorrect.";
                    throw new CryptoException(280, str);
                }
                this.ValidateRsaKey(passphrase);
            }
        }
        internal sealed class RsaPublicKeyDecoder : RsaKeyBase
        {
            public RsaPublicKeyDecoder(byte[] data, string passphrase)
                : base()
            {
                DerReader reader = new DerReader(data);
                byte[] array = null;
                try
                {
                    reader.U();
                    array = reader.kk();
                }
                catch (System.Exception)
                {
                    string str = "Error decoding key: password was incorrect.";
                    throw new CryptoException(280, str);
                }
                // With bit 16 set, the first element is a block whose first two items are read and
                // ignored, and the next element is used.
                bool flag = (reader.c() & 16) == 16;
                if (flag)
                {
                    DerReader innerReader = new DerReader(array);
                    string a = innerReader.kX();
                    innerReader.kI();
                    array = reader.kk();
                }
                // Any tag value with both low bits set passes this test. The element's first byte
                // is then dropped and the remainder is parsed as a structure holding the modulus
                // and exponent.
                bool flag2 = (reader.c() & 3) == 3;
                if (flag2)
                {
                    int num = (int)array[0];
                    reader = new DerReader(PathUtil.a(array, 1, array.Length - 1));
                    reader.U();
                    array = reader.kk();
                }
                bool flag3 = (reader.c() & 2) != 2;
                if (flag3)
                {
                    string str = "Unknown ASN.1 format for RSA key.";
                    throw new CryptoException(280, str);
                }
                try
                {
                    // Only the modulus and public exponent are read, so validation builds only a
                    // public object.
                    this.Modulus = new BigInteger(1, array);
                    this.PublicExponent = new BigInteger(1, reader.kk());
                }
                catch (System.Exception)
                {
                    string str = "Error decoding key: password was incorrect.";
                    throw new CryptoException(280, str);
                }
                this.ValidateRsaKey(passphrase);
            }
        }
        internal sealed class RsaPrivateCrtKeyReader : RsaKeyBase
        {
            public RsaPrivateCrtKeyReader(byte[] data, string passphrase)
                : base()
            {
                try
                {
                    SshReader sshReader = new SshReader(data);
                    sshReader.Z();
                    // After one Z() call the order is e, d, n, coefficient, q, p, so q is read
                    // before p. dp and dq are left null for ValidateRsaKey to derive.
                    this.PublicExponent = new BigInteger(1, sshReader.cP());
                    this.PrivateExponent = new BigInteger(1, sshReader.cP());
                    this.Modulus = new BigInteger(1, sshReader.cP());
                    this.CrtCoefficient = new BigInteger(1, sshReader.cP());
                    this.PrimeQ = new BigInteger(1, sshReader.cP());
                    this.PrimeP = new BigInteger(1, sshReader.cP());
                }
                catch (System.Exception)
                {
                    string str = "Error decoding key: password was incorrect.";
                    throw new CryptoException(280, str);
                }
                this.ValidateRsaKey(passphrase);
            }
        }
        internal sealed class RsaPublicKeyReader : RsaKeyBase
        {
            public RsaPublicKeyReader(SshReader blob, string passphrase)
                : base()
            {
                try
                {
                    // In this blob layout the public exponent comes before the modulus.
                    this.PublicExponent = new BigInteger(1, blob.cV());
                    this.Modulus = new BigInteger(1, blob.cV());
                }
                catch (System.Exception)
                {
                    string str = "Error decoding key: password was incorrect.";
                    throw new CryptoException(280, str);
                }
                this.ValidateRsaKey(passphrase);
            }
        }
        internal sealed class RsaParametersKey : RsaKeyBase
        {
            public RsaParametersKey(System.Security.Cryptography.RSAParameters rsaParams, string passphrase)
                : base()
            {
                try
                {
                    // Each RSAParameters array is copied only when it is non-null and non-empty.
                    // DP and DQ are not copied, so ValidateRsaKey derives them whenever D, P, Q
                    // and Exponent are all present; InverseQ is used as given.
                    bool flag = rsaParams.Exponent != null && rsaParams.Exponent.Length > 0;
                    if (flag)
                    {
                        this.PublicExponent = new BigInteger(1, rsaParams.Exponent);
                    }
                    flag = (rsaParams.Modulus != null && rsaParams.Modulus.Length > 0);
                    if (flag)
                    {
                        this.Modulus = new BigInteger(1, rsaParams.Modulus);
                    }
                    flag = (rsaParams.D != null && rsaParams.D.Length > 0);
                    if (flag)
                    {
                        this.PrivateExponent = new BigInteger(1, rsaParams.D);
                    }
                    flag = (rsaParams.P != null && rsaParams.P.Length > 0);
                    if (flag)
                    {
                        this.PrimeP = new BigInteger(1, rsaParams.P);
                    }
                    flag = (rsaParams.Q != null && rsaParams.Q.Length > 0);
                    if (flag)
                    {
                        this.PrimeQ = new BigInteger(1, rsaParams.Q);
                    }
                    flag = (rsaParams.InverseQ != null && rsaParams.InverseQ.Length > 0);
                    if (flag)
                    {
                        this.CrtCoefficient = new BigInteger(1, rsaParams.InverseQ);
                    }
                }
                catch (System.Exception)
                {
                    string str = "Error decoding key: password was incorrect.";
                    throw new CryptoException(280, str);
                }
                this.ValidateRsaKey(passphrase);
            }
        }
}
