/*
 * Reads DSA keys from DER structures, SSH-style blobs and the platform's DSAParameters, fills the
 * DsaKeyBase fields and ends every constructor with ValidateDsaKey. Parsing errors become
 * CryptoException code 280, mostly with the incorrect-password message, so the message alone does
 * not separate a wrong passphrase from malformed data. Each reader sets the fields in its format's
 * order, and the shared validation then derives the public value when only the private one is
 * present.
 */
using System;
using System.Security.Cryptography;
namespace App.Caching
{
        internal sealed class DsaEncryptedPrivateKey : DsaKeyBase
        {
            internal DsaEncryptedPrivateKey(byte[] data, string passphrase)
                : base()
            {
                // The whole parse sits inside this try, so the CryptoException thrown by the
                // format checks below is also caught and replaced with the incorrect-password
                // message.
                try
                {
                    DerReader reader = new DerReader(data);
                    // innerReader starts as the outer reader, so in the flat layout p, q and g are
                    // all read from the outer sequence.
                    DerReader innerReader = reader;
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
                    // When bit 16 is set, the first element is a nested block. Its first item is
                    // read and discarded, and the item after it opens a reader whose first value
                    // is p.
                    bool flag = (reader.c() & 16) == 16;
                    if (flag)
                    {
                        DerReader paramReader = new DerReader(value);
                        paramReader.kX();
                        innerReader = new DerReader(paramReader.kk());
                        value = innerReader.kk();
                    }
                    // p, q and g must be read in this order from whichever reader was chosen
                    // above.
                    bool flag2 = (innerReader.c() & 2) != 2;
                    if (flag2)
                    {
                        string str3 = "Unknown ASN.1 format for DSA key.";
                        throw new CryptoException(280, str3);
                    }
                    this.PrimeP = new BigInteger(1, value);
                    this.PrimeQ = new BigInteger(1, innerReader.kk());
                    this.BaseG = new BigInteger(1, innerReader.kk());
                    value = reader.kk();
                    // With bit 4 set, the element wraps another structure, and that structure's
                    // first value replaces value.
                    bool flag3 = (reader.c() & 4) == 4;
                    if (flag3)
                    {
                        reader = new DerReader(value);
                        value = reader.kk();
                    }
                    bool flag4 = (reader.c() & 2) != 2;
                    if (flag4)
                    {
                        string str4 = "Unknown ASN.1 format for DSA key.";
                        throw new CryptoException(280, str4);
                    }
                    // If M() is true, the current value is the public value and the next one is
                    // the private value. Otherwise the single value is taken as private, and
                    // ValidateDsaKey derives the public value.
                    bool flag5 = reader.M();
                    if (flag5)
                    {
                        this.PublicValue = new BigInteger(1, value);
                        value = reader.kk();
                        bool flag6 = (reader.c() & 2) != 2;
                        if (flag6)
                        {
                            string str5 = "Unknown ASN.1 format for DSA key.";
                            throw new CryptoException(280, str5);
                        }
                    }
                    this.PrivateValue = new BigInteger(1, value);
                }
                catch (System.Exception)
                {
                    string str6 = "Error decoding key: password was incorrect.";
                    throw new CryptoException(280, str6);
                }
                this.ValidateDsaKey(passphrase);
            }
        }
        /// <summary>
        /// Uses the same parameter layout as DsaEncryptedPrivateKey, but the final element sets
        /// only PublicValue, so validation builds just the public key.
        /// </summary>
        internal sealed class DsaPkcs8PrivateKey : DsaKeyBase
        {
            internal DsaPkcs8PrivateKey(byte[] data, string passphrase)
                : base()
            {
                try
                {
                    DerReader reader = new DerReader(data);
                    DerReader innerReader = reader;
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
                    bool flag = (reader.c() & 16) == 16;
                    if (flag)
                    {
                        DerReader paramReader = new DerReader(array);
                        paramReader.kX();
                        innerReader = new DerReader(paramReader.kk());
                        array = innerReader.kk();
                    }
                    bool flag2 = (innerReader.c() & 2) != 2;
                    if (flag2)
                    {
                        string str2 = "Unknown ASN.1 format for DSA key.";
                        throw new CryptoException(280, str2);
                    }
                    this.PrimeP = new BigInteger(1, array);
                    this.PrimeQ = new BigInteger(1, innerReader.kk());
                    this.BaseG = new BigInteger(1, innerReader.kk());
                    array = reader.kk();
                    // Any tag value with both low bits set, such as 3 or 7, passes this test. The
                    // element's first byte is then dropped and the rest is parsed as a new
                    // structure.
                    bool flag3 = (reader.c() & 3) == 3;
                    if (flag3)
                    {
                        int num = (int)array[0];
                        reader = new DerReader(PathUtil.a(array, 1, array.Length - 1));
                        array = reader.kk();
                    }
                    bool flag4 = (reader.c() & 2) != 2;
                    if (flag4)
                    {
                        string str3 = "Unknown ASN.1 format for DSA key.";
                        throw new CryptoException(280, str3);
                    }
                    this.PublicValue = new BigInteger(1, array);
                }
                catch (System.Exception)
                {
                    string str4 = "Error decoding key: password was incorrect.";
                    throw new CryptoException(280, str4);
                }
                this.ValidateDsaKey(passphrase);
            }
        }
        internal sealed class DsaPrivateKeyReader : DsaKeyBase
        {
            public DsaPrivateKeyReader(byte[] data, string passphrase)
                : base()
            {
                SshReader sshReader = new SshReader(data);
                try
                {
                    sshReader.Z();
                    sshReader.Z();
                    // Values are read in the order p, g, q, public, private, which differs from
                    // the p, q, g order of the other readers; swapping these lines would store g
                    // as q.
                    this.PrimeP = new BigInteger(1, sshReader.cP());
                    this.BaseG = new BigInteger(1, sshReader.cP());
                    this.PrimeQ = new BigInteger(1, sshReader.cP());
                    this.PublicValue = new BigInteger(1, sshReader.cP());
                    this.PrivateValue = new BigInteger(1, sshReader.cP());
                }
                catch (System.Exception)
                {
                    string str = "Error decoding key: password was incorrect.";
                    throw new CryptoException(280, str);
                }
                this.ValidateDsaKey(passphrase);
            }
        }
        internal sealed class DsaPublicKeyReader : DsaKeyBase
        {
            /// <summary>
            /// Reads p, q, g and the public value from the given reader's current position, with no
            /// leading Z() calls.
            /// </summary>
            public DsaPublicKeyReader(SshReader blob, string passphrase)
                : base()
            {
                try
                {
                    this.PrimeP = new BigInteger(1, blob.cV());
                    this.PrimeQ = new BigInteger(1, blob.cV());
                    this.BaseG = new BigInteger(1, blob.cV());
                    this.PublicValue = new BigInteger(1, blob.cV());
                }
                catch (System.Exception)
                {
                    string str = "Error decoding key: password was incorrect.";
                    throw new CryptoException(280, str);
                }
                this.ValidateDsaKey(passphrase);
            }
        }
        internal sealed class DsaParametersKey : DsaKeyBase
        {
            /// <summary>
            /// Copies each DSAParameters array only when it is non-null and non-empty and leaves
            /// the field null otherwise. A parameter set without X gives a public-only key, and one
            /// without P, Q or G is rejected by ValidateDsaKey.
            /// </summary>
            public DsaParametersKey(System.Security.Cryptography.DSAParameters dsaParams, string passphrase)
                : base()
            {
                try
                {
                    bool flag = dsaParams.P != null && dsaParams.P.Length > 0;
                    if (flag)
                    {
                        this.PrimeP = new BigInteger(1, dsaParams.P);
                    }
                    flag = (dsaParams.Q != null && dsaParams.Q.Length > 0);
                    if (flag)
                    {
                        this.PrimeQ = new BigInteger(1, dsaParams.Q);
                    }
                    flag = (dsaParams.G != null && dsaParams.G.Length > 0);
                    if (flag)
                    {
                        this.BaseG = new BigInteger(1, dsaParams.G);
                    }
                    flag = (dsaParams.Y != null && dsaParams.Y.Length > 0);
                    if (flag)
                    {
                        this.PublicValue = new BigInteger(1, dsaParams.Y);
                    }
                    flag = (dsaParams.X != null && dsaParams.X.Length > 0);
                    if (flag)
                    {
                        this.PrivateValue = new BigInteger(1, dsaParams.X);
                    }
                }
                catch (System.Exception)
                {
                    string str = "Error decoding key: password was incorrect.";
                    throw new CryptoException(280, str);
                }
                this.ValidateDsaKey(passphrase);
            }
        }
}
