/*
 * Static helpers between messaging code and the crypto providers. They create algorithms through
 * CryptoProvider2's current default provider and read or set key, IV and size properties. They
 * also fill buffers with random bytes that contain no zeros, sign and verify with RSA, DSA or
 * elliptic-curve keys, and convert between big-number byte arrays and DER signature encodings. The
 * key object's type selects the algorithm: RSAParameters for RSA, DhPublicParameters for DSA, and
 * DsaPublicKey for ECDSA or EdDSA. The *WithFlag variants build a fresh default provider instead
 * of reading the shared one.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace App.Messaging
{
    internal sealed class CryptographyHelper
    {
        /// <summary>
        /// Extracts the base cipher name from a full specification. Capture group 1 is the name
        /// handed to CreateSymmetric: "3des-ede-cbc" and "aes256-cbc" yield "3des" and "aes". The
        /// longer alternatives "chacha20-poly1305" and "aes-gcm" come before their prefixes so they
        /// win, and "aes-gcm" only matches where the input ends.
        /// </summary>
        private static PatternMatcher symmetricNamePattern = new PatternMatcher("((?:3|triple)?des|aes-gcm$|aes|rijndael|rc2|cast5|cast128|(?:blow|two)fish|rc4|chacha20-poly1305|chacha20|idea|arcfour|(?:xx|x)?tea)((?<=aes)128|192|256)?((?<=arcfour)[128|256])?(?:(?<=(?:3|triple)des)-ede)?(?:-(cbc|ecb))?", 4);

        /// <summary>
        /// The cast to unsigned makes the shift fill with zeros instead of copying the sign bit.
        /// For example -1 shifted by 28 gives 15 here, while the signed shift gives -1.
        /// </summary>
        public static int ShiftRightUnsignedInt(int e, int i)
        {
            return (int)((uint)(e) >> i);
        }
        
        public static long ShiftRightUnsignedLong(long e, int i)
        {
            return (long)((ulong)(e) >> i);
        }
        
        public static void SetInitialVector(SymmetricAlgorithm e, CipherMode2 i)
        {
            e.Mode = i;
        }
        
        public static CipherMode2 GetInitialVector(SymmetricAlgorithm e)
        {
            return e.Mode;
        }
        
        public static void SetPaddingMode(SymmetricAlgorithm e, CacheLevel i)
        {
            e.Padding = i;
        }

        public static CacheLevel GetPaddingMode(SymmetricAlgorithm e)
        {
            return e.Padding;
        }

        /// <summary>
        /// Classes derived from CipherAlgorithmBase receive the IV through their own SetIV method;
        /// every other SymmetricAlgorithm uses the standard IV property. SetKeyBytes below follows
        /// the same split.
        /// </summary>
        public static void SetIvBytes(SymmetricAlgorithm e, byte[] i)
        {
            if (e is CipherAlgorithmBase)
            {
                ((CipherAlgorithmBase)e).SetIV(i);
            }
            else
            {
                e.IV = i;
            }
        }

        public static byte[] GetIvBytes(SymmetricAlgorithm e)
        {
            return e.IV;
        }

        public static void SetKeyBytes(SymmetricAlgorithm e, byte[] i)
        {
            if (e is CipherAlgorithmBase)
            {
                ((CipherAlgorithmBase)e).SetKey(i);
            }
            else
            {
                e.Key = i;
            }
        }
        
        public static byte[] GetKeyBytes(SymmetricAlgorithm e)
        {
            return e.Key;
        }

        public static void SetKeySize(SymmetricAlgorithm e, int i)
        {
            e.KeySize = i;
        }
        
        public static int GetKeySize(SymmetricAlgorithm e)
        {
            return e.KeySize;
        }
        
        public static int GetBlockSize(SymmetricAlgorithm e)
        {
            return e.BlockSize;
        }

        public static int GetFeedbackSize(SymmetricAlgorithm e)
        {
            return e.FeedbackSize;
        }

        public static void SetAsymmetricKeySize(AsymmetricAlgorithmBase e, int i)
        {
            e.KeySize = i;
        }

        public static int GetAsymmetricKeySize(AsymmetricAlgorithmBase e)
        {
            return e.KeySize;
        }
        

        /// <summary>
        /// Dispatches on the concrete algorithm class and casts the parameter object to the type
        /// that class imports. Passing the wrong parameter type raises InvalidCastException, and an
        /// unknown algorithm class raises CryptoException.
        /// </summary>
        public static void SetAsymmetricKeyParameters(AsymmetricAlgorithmBase e, object i)
        {
            if (e is RsaPkcs1Algorithm)
            {
                ((RsaPkcs1Algorithm)e).ImportParameters((RSAParameters)i);
            }
            else if (e is DsaAlgorithm2)
            {
                ((DsaAlgorithm2)e).ImportParameters((DhPublicParameters) i);
            }
            else if (e is ElGamalAlgorithm)
            {
                ((ElGamalAlgorithm)e).ImportKey((ElGamalParameters)i);
            }
            else if (e is EcdsaCng2)
            {
                ((EcdsaCng2)e).ImportParameters((DsaPublicKey) i);
            }
            else
            {
                throw new CryptoException("Invalid asymmetric algorithm");   
            }
        }
        
        /// <summary>
        /// The flag is passed unchanged to each algorithm's own export method. The return value is
        /// boxed as object, so callers must cast it back to the matching parameter type.
        /// </summary>
        public static object ExportAsymmetricKeyParameters(AsymmetricAlgorithmBase e, bool i)
        {
            if (e is RsaPkcs1Algorithm)
            {
                return ((RsaPkcs1Algorithm)e).ExportParameters(i);
            }
            else if (e is DsaAlgorithm2)
            {
                return ((DsaAlgorithm2)e).ExportParameters(i);
            }
            else if (e is ElGamalAlgorithm)
            {
                return ((ElGamalAlgorithm)e).ExportKey(i);
            }
            else if (e is EcdsaCng2)
            {
                return ((EcdsaCng2)e).ExportParameters(i);
            }
            throw new CryptoException("Invalid asymmetric algorithm");
        }


        public static int GetTransformOutputSize(IStreamCodec e)
        {
            return e.OutputBlockSize;
        }

        public static int GetTransformBlockSize(IStreamCodec e)
        {
            return e.BlockSize;
        }
        
        
        public static int GetHashStateBits(HashAlgorithmBase e)
        {
            return e.HashSize;
        }
        
        
        /// <summary>
        /// Returns the digest size in bits for the six undashed names only. Dashed spellings such
        /// as "sha-256", and any other name, give -1.
        /// </summary>
        public static int GetHashSizeByName(string e)
        {
            if (StringUtil2.EqualsIgnoreCase(e, "sha1"))
            {
                return 160;
            }
            else if (StringUtil2.EqualsIgnoreCase(e, "sha256"))
            {
                return 256;
            }
            else if (StringUtil2.EqualsIgnoreCase(e, "sha224"))
            {
                return 224;
            }
            else if (StringUtil2.EqualsIgnoreCase(e, "sha384"))
            {
                return 384;
            }
            else if (StringUtil2.EqualsIgnoreCase(e, "sha512"))
            {
                return 512;
            }
            else if (StringUtil2.EqualsIgnoreCase(e, "md5"))
            {
                return 128;
            }
            
            return -1;
        }


        public static byte[] GetHashDigestBytes(HashAlgorithmBase e)
        {
            return e.HashValue;
        }


        public static void SetKeyedHashKey(SecretKey e, byte[] i)
        {
            e.Key = i;
        }

        public static byte[] GetKeyedHashKey(SecretKey e)
        {
            return e.Key;
        }
        
        
        /// <summary>
        /// Ordinal comparison, so the result does not depend on culture. Two null strings compare
        /// as equal.
        /// </summary>
        public static bool NamesEqualIgnoreCase(string e, string i)
        {
            return string.Compare(e, i, StringComparison.OrdinalIgnoreCase) == 0;
        }
        
        
        /// <summary>
        /// Type.GetType returns null when this assembly-qualified name cannot be resolved, so
        /// callers must handle a null result.
        /// </summary>
        public static System.Type GetAesProviderType()
        {
            return System.Type.GetType("System.Security.Cryptography.AesCryptoServiceProvider, System.Core, Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");
        }
        
        
        /// <summary>
        /// A name that matches somewhere in the input passes only its base name to the provider.
        /// For "AES256-CBC" the provider receives the group-1 text, and mode or key-size suffixes
        /// are dropped here.
        /// </summary>
        public static SymmetricAlgorithm CreateSymmetricAlgorithm(string e)
        {
            MatchEnumerator i = symmetricNamePattern.Match(e);
        
            if (i.HasMatch())
            {
                return CryptoProvider2.GetDefaultProvider().CreateSymmetric(i.GetGroupValue(1));
            }
        
            throw new CryptoException("Symmetric algorithm \"" + e + "\" is not supported.");
        }
        
        /// <summary>
        /// Same parsing as above, but the algorithm comes from a fresh built-in provider rather
        /// than the shared default.
        /// </summary>
        public static SymmetricAlgorithm CreateSymmetricAlgorithmWithFlag(string e, bool i)
        {
            MatchEnumerator l = symmetricNamePattern.Match(e);

            if (l.HasMatch())
            {
                return CryptoProvider2.CreateProviderInstance(i).CreateSymmetric(l.GetGroupValue(1));
            }

            throw new CryptoException("Symmetric algorithm \"" + e + "\" is not supported.");
        }
        
        
        public static RandomNumberGenerator CreateRandomNumberGenerator(string e)
        {
            return CryptoProvider2.GetDefaultProvider().CreateRandomGenerator(e);
        }
        
        
        /// <summary>
        /// Returns null instead of throwing when the provider rejects the name with
        /// CryptoException. Any other exception still propagates.
        /// </summary>
        public static RandomNumberGenerator TryCreateRandomNumberGenerator(string e)
        {
            RandomNumberGenerator i = null;

            try
            {
                i = CryptoProvider2.GetDefaultProvider().CreateRandomGenerator(e);
            }
            catch (CryptoException)
            {
            }
            
            return i;
        }
        
        
        public static HashAlgorithmBase CreateHashAlgorithm(string e)
        {
            return CryptoProvider2.GetDefaultProvider().CreateHash(e);
        }


        public static HashAlgorithmBase CreateTlsHashAlgorithm(string e)
        {
            return CryptoProvider2.GetDefaultProvider().CreateTlsHash(e);
        }


        /// <summary>
        /// A new hash object is created for every call, so no state carries over between calls.
        /// </summary>
        public static byte[] ComputeHashOfRange(string e, byte[] i, int l, int n)
        {
            return CreateHashAlgorithm(e).ComputeHashSegment(i, l, n);
        }




        public static byte[] ComputeHashOfBytes(string e, byte[] i)
        {
            return ComputeHashOfRange(e, i, 0, i.Length);
        }




        public static SecretKey CreateKeyedHashAlgorithm(string e)
        {
            return CryptoProvider2.GetDefaultProvider().CreateKeyedHash(e);
        }
        
        
        public static SecretKey CreateKeyedHashAlgorithmWithFlag(string e, bool i)
        {
            return CryptoProvider2.CreateProviderInstance(i).CreateKeyedHash(e);
        }
        
        
        public static AsymmetricAlgorithmBase CreateAsymmetricAlgorithm(string e)
        {
            return CryptoProvider2.GetDefaultProvider().CreateAsymmetric(e);
        }
        
        
        /// <summary>
        /// The returned array never contains a zero byte, because every fill goes through
        /// FillRandomRangeFrom.
        /// </summary>
        public static byte[] GenerateRandomBytes(int e)
        {
            byte[] i = new byte[e];

            FillRandomRange(i, 0, e);

            return i;
        }


        public static byte[] GenerateRandomBytesFrom(RandomNumberGenerator e, int i)
        {
            byte[] l = new byte[i];

            FillRandomRangeFrom(e, l, 0, i);

            return l;
        }


        public static void FillRandomBytes(byte[] e)
        {
            FillRandomRange(e, 0, e.Length);
        }


        public static void FillRandomBytesFrom(RandomNumberGenerator e, byte[] i)
        {
            FillRandomRangeFrom(e, i, 0, i.Length);
        }
        
        
        /// <summary>
        /// Draws from the default provider's "RNG" generator, which the built-in provider maps to
        /// the platform generator.
        /// </summary>
        public static void FillRandomRange(byte[] e, int i, int l)
        {
            FillRandomRangeFrom(TryCreateRandomNumberGenerator("RNG"), e, i, l);
        }


        /// <summary>
        /// Fills i[l] onward with n random bytes from generator e, with zeros replaced by non-zero
        /// draws.
        /// </summary>
        public static void FillRandomRangeFrom(RandomNumberGenerator e, byte[] i, int l, int n)
        {
            // The count is clamped to the space left after the offset. For a 10-byte array, offset
            // 4 and count 10, only 6 bytes are written. An offset past the end makes n negative,
            // and the allocation below then throws OverflowException.
            n = Math.Min(n, i.Length - l);

            byte[] o = new byte[n];
            e.GetBytes(o);
            // Runs before the copy, so the target array only ever receives the final zero-free
            // bytes.
            ReplaceZeroBytes(e, o);

            Array.Copy(o, 0, i, l, n);
        }


        /// <summary>
        /// Counts the zero bytes, then overwrites each one with the next non-zero byte from a spare
        /// batch drawn from the same generator. Two zeros, for example, draw a 6-byte batch.
        /// </summary>
        private static void ReplaceZeroBytes(RandomNumberGenerator e, byte[] i)
        {
            int l = 0;
            int n;
            int o;
            
            for (int r = 0; r < i.Length; r++)
            {
                if (i[r] == 0)
                {
                    l++;
                }
            }

            n = 0;
            o = 0;

            // If a round runs out of non-zero draws, the outer loop draws a new batch. Position n
            // carries over, so earlier replacements are kept.
            while (l > 0)
            {
                // Three spare bytes per remaining zero gives the batch room for draws that are
                // themselves zero. When l shrinks, later batches shrink with it.
                byte[] z = new byte[l * 3];
                e.GetBytes(z);
                o = 0;

                for (; n < i.Length; n++)
                {
                    if (i[n] == 0)
                    {
                        for (; o < z.Length; o++)
                        {
                            if (z[o] != 0)
                            {
                                i[n] = z[o++];
                                l--;
                                break;
                            }
                        }

                        // Stops the scan either because the batch had no non-zero byte left,
                        // leaving i[n] zero for the next round to retry, or because every zero has
                        // been replaced.
                        if (i[n] == 0 || l <= 0)
                        {
                            break;
                        }
                    }
                }
            }
        }
        
        
        /// <summary>
        /// Hashes the data with the named hash and signs the digest. For an EdDSA key with no hash
        /// name, the raw data is instead signed in one step by non-prehashed EdDSA.
        /// </summary>
        public static byte[] SignBytes(object e, byte[] i, string l)
        {
            string n = l;
        
            if (e is DsaPublicKey)
            {
                DsaPublicKey o = (DsaPublicKey) e;
    
                // Only an EdDSA curve key with a null or empty hash name takes this path. An EdDSA
                // key given a hash name falls through to hash-then-sign, where SignDataCore uses
                // prehashed EdDSA.
                if (EcdsaCng2.IsEdDsaCurveId(o) && StringUtil2.IsNullOrEmpty(l))
                {
                    EcdsaCng2 r = (EcdsaCng2)CreateAsymmetricAlgorithm("EdDSA");
    
                    r.SetPrehashed(false);
                    r.SetNativeProviderEnabled(false);
                    r.ImportParameters(o);
    
                    return r.SignDataDefaultHash(i);
                }
            }
    
            // The digest, not the data, goes on to SignDataWithName together with the original
            // hash name.
            byte[] z = CreateHashAlgorithm(l).ComputeHash(i);
    
            return SignDataWithName(e, z, n);
        }
        
        public static byte[] SignDataWithName(object e, byte[] i, string l)
        {
            return SignDataWithFlag(e, i, l, false);
        }
        
        /// <summary>
        /// Fills the remaining options with defaults: the hash name doubles as the string option o,
        /// r is -1, the format switch z is off, and ae selects the hash-name RSA path.
        /// </summary>
        public static byte[] SignDataWithFlag(object e, byte[] i, string l, bool n)
        {
            return SignDataCore(e, i, l, n, l, -1, false, true);
        }




        public static byte[] SignDataWithOptions(object e, byte[] i, string l, bool n, string o, int r, bool z)
        {
            return SignDataCore(e, i, l, n, o, r, z, true);
        }




        /// <summary>
        /// Signs an existing digest i with key object e, choosing the algorithm from the key's
        /// type. Only the RSA branch reads n, o, r and ae; z changes the output format for the DSA
        /// and elliptic-curve branches.
        /// </summary>
        public static byte[] SignDataCore(object e, byte[] i, string l, bool n, string o, int r, bool z, bool ae)
        {
            if (e is RSAParameters)
            {
                RsaPkcs1Algorithm ag = (RsaPkcs1Algorithm) CreateAsymmetricAlgorithm("RSA");

                ag.ImportParameters((RSAParameters) e);

                // When true, RSA receives the hash name l along with the options; when false, it
                // uses SignPaddedHash without l. Every shown caller passes true.
                if (ae)
                {
                    return ag.SignWithHashNameOptions(i, l, n, o, r);
                }
                else
                {
                    return ag.SignPaddedHash(i, n, o, r);
                }
            }
            else if (e is DhPublicParameters)
            {
                DsaAlgorithm2 ak = (DsaAlgorithm2) CreateAsymmetricAlgorithm("DSA");

                ak.ImportParameters((DhPublicParameters) e);
                
                // The switch z selects a different DSA signature format through SetSignatureFormat
                // before signing.
                if (z) {
                    ak.SetSignatureFormat(1);
                }

                return ak.SignHash(i, l);
            }
            else if (e is DsaPublicKey)
            {
                DsaPublicKey al = (DsaPublicKey) e;
                
                EcdsaCng2 an;
                // EdDSA keys sign the digest as prehashed EdDSA here; all other curve keys use
                // ECDSA.
                if (EcdsaCng2.IsEdDsaCurveId(al))
                {
                    an = (EcdsaCng2) CreateAsymmetricAlgorithm("EdDSA");
                    an.SetPrehashed(true);
                }
                else
                {
                    an = (EcdsaCng2) CreateAsymmetricAlgorithm("ECDSA");
                }
                
                an.ImportParameters(al);

                // With z set, the elliptic-curve signer is told not to use the P1363 format.
                if (z) {
                    an.SetUseP1363Format(false);
                }

                return an.SignHash(i);
            }

            // Reached for any key object that is neither RSAParameters, DhPublicParameters nor
            // DsaPublicKey.
            throw new CryptoException("Cannot use \"" + e.ToString() + "\" algorithm for data signing.");
        }
        
        
        
        /// <summary>
        /// Mirrors SignBytes: i is the signature, l the data and n the hash name. A CryptoException
        /// anywhere becomes false, while other exceptions still propagate.
        /// </summary>
        public static bool VerifyData(object e, byte[] i, byte[] l, string n)
        {
            try
            {
                string o = n;

                if (e is DsaPublicKey)
                {
                    DsaPublicKey r = (DsaPublicKey) e;
    
                    if (EcdsaCng2.IsEdDsaCurveId(r) && StringUtil2.IsNullOrEmpty(n))
                    {
                        EcdsaCng2 ae = (EcdsaCng2) CreateAsymmetricAlgorithm("EdDSA");
    
                        ae.SetPrehashed(false);
                        ae.SetNativeProviderEnabled(false);
                        ae.ImportParameters(r);
    
                        return ae.VerifyDataDefaultHash(l, i);
                    }
                }
    
                // The computed digest replaces the data, and the original hash name travels on to
                // VerifyDataDefault.
                byte[] z = CreateHashAlgorithm(n).ComputeHash(l);
    
                return VerifyDataDefault(e, i, z, o);
            }
            catch (CryptoException)
            {
            }
    
            return false;
        }
        
        
        /// <summary>
        /// Uses the same defaults as SignDataWithFlag: the hash name doubles as the string option,
        /// the int option is -1, and the hash-name RSA path is selected.
        /// </summary>
        public static bool VerifyDataDefault(object e, byte[] i, byte[] l, string n)
        {
            return VerifyDataCore(e, i, l, n, false, n, -1, true);
        }

        public static bool VerifyDataWithOptions(object e, byte[] i, byte[] l, string n, bool o, string r, int z)
        {
            return VerifyDataCore(e, i, l, n, o, r, z, true);
        }
        
        
        
        /// <summary>
        /// Checks signature i against digest l with key e. Only the RSA branch reads the options o,
        /// r, z and ae. A CryptoException gives false.
        /// </summary>
        public static bool VerifyDataCore(object e, byte[] i, byte[] l, string n, bool o, string r, int z, bool ae)
        {
            try
            {
                if (e is RSAParameters)
                {
                    RsaPkcs1Algorithm ak = (RsaPkcs1Algorithm) CreateAsymmetricAlgorithm("RSA");

                    ak.ImportParameters((RSAParameters) e);

                    // The RSA verifier takes the digest, hash name and signature, then the options
                    // unchanged.
                    return ak.VerifyHashNameFull(l, n, i, o, r, z, ae);
                }
                else if (e is DsaPublicKey)
                {
                    // EdDSA curves are verified as prehashed EdDSA, matching SignDataCore. Other
                    // keys use ECDSA.
                    bool ap = EcdsaCng2.IsEdDsaCurveId((DsaPublicKey) e);
                    EcdsaCng2 al = (EcdsaCng2) CreateAsymmetricAlgorithm(ap ? "EdDSA" : "ECDSA");

                    if (ap)
                    {
                        al.SetPrehashed(true);
                    }

                    al.ImportParameters((DsaPublicKey) e);

                    return al.VerifyHash(l, i);
                }

                // Any key that is neither RSA nor an elliptic-curve key is cast to
                // DhPublicParameters. A key of some other type raises InvalidCastException, which
                // this catch does not handle.
                DsaAlgorithm2 an = (DsaAlgorithm2) CreateAsymmetricAlgorithm("DSA");

                an.ImportParameters((DhPublicParameters) e);

                return an.VerifyHash(l, n, i);
            }
            catch (CryptoException)
            {
            }
            
            return false;
        }
        
        
        
        public static byte[] EncryptPublicData(object e, byte[] i, bool l)
        {
            return EncryptPublicDataCore(e, i, l, null, null, null);
        }




        /// <summary>
        /// Only RSA keys can encrypt here; n, o and r go straight to RsaPkcs1Algorithm.Encrypt. A
        /// DSA parameter object only changes the algorithm named in the error, and any other key
        /// type reports "UNKNOWN".
        /// </summary>
        public static byte[] EncryptPublicDataCore(object e, byte[] i, bool l, byte[] n, object o, string r)
        {
            string z = "UNKNOWN";
        
            if (e is RSAParameters)
            {
                z = "RSA";
                RsaPkcs1Algorithm ae = (RsaPkcs1Algorithm) CreateAsymmetricAlgorithm(z);
        
                ae.ImportParameters((RSAParameters) e);
        
                return ae.Encrypt(i, l, n, o, r);
            }
            else if (e is DhPublicParameters)
            {
                z = "DSA";
            }
        
            throw new CryptoException("Algorithm \"" + z + "\" cannot be used to for public-key data encryption.");
        }
        
        
        public static byte[] DecryptPublicData(object e, byte[] i, bool l)
        {
            return DecryptPublicDataCore(e, i, l, null, null, null);
        }


        /// <summary>
        /// Decryption follows the same rules: RSA only, with the extra arguments forwarded
        /// unchanged.
        /// </summary>
        public static byte[] DecryptPublicDataCore(object e, byte[] i, bool l, byte[] n, object o, string r)
        {
            string z = "UNKNOWN";
        
            if (e is RSAParameters)
            {
                z = "RSA";
                RsaPkcs1Algorithm ae = (RsaPkcs1Algorithm) CreateAsymmetricAlgorithm(z);

                ae.ImportParameters((RSAParameters) e);

                return ae.Decrypt(i, l, n, o, r);
            }
            else if (e is DhPublicParameters)
            {
                z = "DSA";
            }

            throw new CryptoException("Algorithm \"" + z + "\" cannot be used to for public-key data decryption.");
        }
        
        
        
        
        /// <summary>
        /// Drops the sign byte that a signed big-number encoding adds when the top bit is set.
        /// </summary>
        public static byte[] ToUnsignedBytes(BigNumber2 e)
        {
            return StripLeadingZero(e.ToByteArray());
        }
        
        
        
        
        /// <summary>
        /// At most one zero byte is removed, so {0x00, 0x80} becomes {0x80} and {0x00, 0x00, 0x01}
        /// becomes {0x00, 0x01}. An empty array throws IndexOutOfRangeException.
        /// </summary>
        public static byte[] StripLeadingZero(byte[] e)
        {
            // Subtract 1 byte if leading byte is zero
            // - if byte array is extraneously padded.
        
            if (e[0] == 0)
            {
                byte[] i = new byte[e.Length - 1];
                Array.Copy(e, 1, i, 0, i.Length);
                e = i;
            }
        
            return e;
        }
        
        
        
        
        public static byte[] ToSignedBytes(BigNumber2 e)
        {
            return AddLeadingZeroIfNeeded(e.ToByteArray());
        }
        
        
        
        
        /// <summary>
        /// A first byte above 127 would read as negative in a signed encoding, so a zero byte is
        /// prepended. {0x80} becomes {0x00, 0x80}, while {0x7F} is returned as is.
        /// </summary>
        public static byte[] AddLeadingZeroIfNeeded(byte[] e)
        {
            if (e[0] > 127)
            {
                byte[] i = new byte[e.Length + 1];
                Array.Copy(e, 0, i, 1, e.Length);
                i[0] = 0;
                e = i;
            }
        
            return e;
        }
        
        
        
        
        /// <summary>
        /// An array of exactly the requested length comes back unchanged. A shorter array gets one
        /// zero byte prepended, and a longer one goes through StripLeadingZero, which removes at
        /// most one leading zero.
        /// </summary>
        public static byte[] PadToLength(byte[] e, int i)
        {
            if (e.Length == i)
            {
                return e;
            }
            else if (e.Length < i)
            {
                byte[] l = new byte[e.Length + 1];
                Array.Copy(e, 0, l, 1, e.Length);
                l[0] = 0;
                return l;
            }
        
            return StripLeadingZero(e);
        }
        
        
        
        
        public static int GetKeySizeMin(KeySizes e)
        {
            return e.MinSize;
        }
        
        
        
        
        public static int GetKeySizeMax(KeySizes e)
        {
            return e.MaxSize;
        }
        
        
        
        
        public static int GetKeySizeStep(KeySizes e)
        {
            return e.SkipSize;
        }
        
        
        
        
        /// <summary>
        /// A size is valid when some range contains it and it lies on that range's step grid; a
        /// step of 0 allows only the minimum. With range 128 to 256 step 64, a size of 192 passes
        /// and 200 fails. An empty array is never valid.
        /// </summary>
        public static bool IsKeySizeValid(KeySizes[] e, int i)
        {
            for (int l = 0; l < e.Length; l++)
            {
                KeySizes n = e[l];
        
                if (i >= GetKeySizeMin(n) && i <= GetKeySizeMax(n) && (GetKeySizeStep(n) == 0 ? i == GetKeySizeMin(n) : (i - GetKeySizeMin(n)) % GetKeySizeStep(n) == 0))
                {
                    return true;
                }
            }
        
            return false;
        }
        
        
        
        
        /// <summary>
        /// Always throws. The message combines the smallest minimum, the largest maximum and the
        /// first non-zero step across all ranges; an empty array reports zeros.
        /// </summary>
        public static void ThrowInvalidKeySize(KeySizes[] e)
        {
            int i = 0;
            int l = 0;
            int n = 0;
        
            for (int o = 0; o < e.Length; o++)
            {
                KeySizes r = e[o];

                if (i == 0 || GetKeySizeMin(r) < i)
                {
                    i = GetKeySizeMin(r);
                }

                if (l == 0 || GetKeySizeMax(r) > l)
                {
                    l = GetKeySizeMax(r);
                }

                if (n == 0)
                {
                    n = GetKeySizeStep(r);
                }
            }
        
            throw new CryptoException("Invalid key size: must be a multiple of " + n + " bits between " + i + " and " + l + ".");
        }
        
        
        
        
        /// <summary>
        /// Streams input through the codec, writing output as it goes and returning the total bytes
        /// written. The last block of input, full or partial, is held back in r and passed to
        /// Process instead of Transform. Empty input writes nothing and never calls Process.
        /// </summary>
        public static int ProcessStreamBlocks(IStreamCodec e, Stream i, Stream l)
        {
            int n = GetTransformBlockSize(e);
            // The working buffer holds 1000 blocks. Variable z marks that r holds a held-back
            // block, an is its length, and ag counts carried-over bytes at the start of o.
            byte[] o = new byte[n * 1000];
            byte[] r = new byte[n];
            bool z = false;
            int ae = 0;
            int ag = 0;
            int ak = 0;
            int al = 0;
            int an = r.Length;

            while ((ae = i.Read(o, ag, o.Length - ag)) > 0)
            {
                int ao = ag + ae;
                ag = 0;

                // A block held back from the previous read is not the last one after all, so it is
                // transformed now. A short read can leave it partial, in which case the new bytes
                // first top it up to a full block.
                if (z)
                {
                    if (an < n)
                    {
                        int ap = Math.Min(ao, n - an);
                        Array.Copy(o, 0, r, an, ap);
                        ao -= ap;
                        an += ap;

                        // All newly read bytes went into completing the held block, so the next
                        // read decides whether it is the final one.
                        if (ao == 0)
                        {
                            continue;
                        }

                        ag = ap;
                    }

                    al = e.Transform(r, 0, an, r, 0);
                    l.Write(r, 0, al);
                    ak += al;
                    z = false;
                }

                // Picks the tail to hold back. With block size 16, 40 bytes hold back the last 8,
                // and 32 bytes hold back the last full 16.
                an = ao % n;

                if (an == 0)
                {
                    an = Math.Min(ao, r.Length);
                }

                Array.Copy(o, ag + ao - an, r, 0, an);
                ao -= an;
                z = true;

                // Transforms the rest in place and writes what the codec produced.
                al = e.Transform(o, ag, ao, o, 0);
                l.Write(o, 0, al);
                ak += al;

                // Bytes the codec did not consume are moved to the buffer start, and ag makes the
                // next Read append after them.
                Array.Copy(o, ag + ao - al, o, 0, ao - al);
                ag = ao - al;
            }

            // The final held-back block goes through Process, which returns a new array of any
            // length.
            if (z)
            {
                byte[] au = e.Process(r, 0, an);
                l.Write(au, 0, au.Length);
                ak += au.Length;
            }

            return ak;
        }
        
        
        
        
        /// <summary>
        /// Searches [e, i] for a prime congruent to l modulo n and returns null if none is found.
        /// </summary>
        private static BigNumber2 FindPrimeInRange(BigNumber2 e, BigNumber2 i, BigNumber2 l, BigNumber2 n)
        {
            BigNumber2 o = l.Gcd(n);
        
            BigNumber2 r = BigNumber2.ValueOf(2L);
        
            // When l and n share a factor g, every value congruent to l mod n is a multiple of g.
            // In that case only g itself is considered, returned if it lies within [e, i].
            if (!o.Equals(BigNumber2.One))
            {
                if (e.CompareTo(o) <= 0 && o.CompareTo(i) <= 0)
                {
                    return o;
                }
                else
                {
                    return null;
                }
            }
            
        
            // For an odd modulus, the condition "odd" is folded in, doubling the modulus so only
            // odd values are tried. For l = 2 and n = 5 this searches residue 7 mod 10.
            if (n.TestBit(0))
            {
                return FindPrimeInRange(e, i, BigNumber2.One.Subtract(l).Mod(r).Multiply(n).Add(l), n.Multiply(r));
            }
            else
            {
                // Moves the lower bound up to the first value that is at least e and congruent to
                // l mod n. If that value passes i, the range has no candidate.
                e = l.Subtract(e).Mod(n).Add(e);
        
                if (e.CompareTo(i) == 1)
                {
                    return null;
                }
        
                PrimeCandidateGenerator z = new PrimeCandidateGenerator(e, i, n);
                e = z.NextCandidate();
        
                while (e != null)
                {
                    // Returns the first candidate from the generator that passes the
                    // probable-prime test.
                    if (e.IsProbablePrime(20))
                    {
                        return e;
                    }
            
                    e = z.NextCandidate();
                }
            }
        
            return null;
        }


        /// <summary>
        /// Looks for a prime in [e, i] congruent to l mod n by trying random short windows,
        /// repeating until one yields a prime.
        /// </summary>
        public static BigNumber2 ComputeModularSquareRoot(BigNumber2 e, BigNumber2 i, BigNumber2 l, BigNumber2 n, Random o)
        {
            BigNumber2 r;
            
            int z = 0;
        
            do
            {
                // On the sixteenth pass only, a search over the whole range from e runs. If it
                // finds no prime at all, the method gives up with null.
                if (++z == 16)
                {
                    r = FindPrimeInRange(e, i, l, n);

                    if (r != null)
                    {
                        if (FindPrimeInRange(r, i, l, n) == null)
                        {
                            return r;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
        
                // Draws numbers of the same bit length as i minus e and rejects any above it, so
                // the random start r lands within [e, i].
                BigNumber2 ae = i.Subtract(e);
        
                do
                {
                    r = new BigNumber2(ae.BitLength(), o);
                }
                while (r.CompareTo(ae) > 0);
        
                r = r.Add(e);
                // The window spans n times the bit length of i, capped at i. For a 1024-bit i and
                // n = 2, it covers 2048 above r.
                BigNumber2 ag = r.Add(n.Multiply(BigNumber2.ValueOf(i.BitLength())));
        
                if (ag.CompareTo(i) > 0)
                {
                    ag = i;
                }
        
                r = FindPrimeInRange(r, ag, l, n);

            } while (r == null);

            return r;
        }
        
        
        
        
        /// <summary>
        /// Parses a DER SEQUENCE of two INTEGERs, copying their bytes into Primary and Secondary.
        /// It returns false rather than throwing on malformed or short input. For {0x30, 0x06,
        /// 0x02, 0x01, 0x05, 0x02, 0x01, 0x07}, Primary becomes {0x05} and Secondary {0x07}. Bytes
        /// after the second integer are ignored.
        /// </summary>
        public static bool TryDecodeDerIntegers(byte[] e, KeyParts i)
        {
            int l = e == null ? 0 : e.Length;
        
            if (l < 6)
            {
                return false;
            }
        
            int n = 0;
            int o;
            int r = 0;
        
            if (e[n++] != 48)
            {
                return false;
            }

            o = e[n++] & 255;
        
            // A long-form sequence length may use at most four length bytes. The total is only
            // checked against the buffer end, not matched exactly.
            if ((o & 128) > 0)
            {
                o &= 127;
        
                if (o > 4)
                {
                    return false;
                }
        
                for (int z = 0; z < o; z++)
                {
                    if (n >= l)
                    {
                        return false;
                    }
        
                    r = (r << 8) | (e[n++] & 255);
                }
            }
            else
            {
                r = o;
            }
        
            if ((n + r) > l)
            {
                return false;
            }
        
            // Each INTEGER length is read from a single byte and must fit inside the buffer before
            // it is copied.
            if (e[n++] != 2)
            {
                return false;
            }
        
            o = e[n++] & 255;
        
            if ((n + o) > l)
            {
                return false;
            }
        
            i.Primary = new byte[o];
            Array.Copy(e, n, i.Primary, 0, o);
            n += o;
        
            if (n >= l || e[n++] != 2)
            {
                return false;
            }
        
            o = e[n++] & 255;
        
            if ((n + o) > l)
            {
                return false;
            }

            i.Secondary = new byte[o];
            Array.Copy(e, n, i.Secondary, 0, o);

            return true;
        }
        
        
        
        
        /// <summary>
        /// Makes a big-endian integer a minimal positive DER INTEGER body, changing at most one
        /// byte. {0x80, 0x01} becomes {0x00, 0x80, 0x01}, and {0x00, 0x12, 0x34} becomes {0x12,
        /// 0x34}. A single-byte input is returned unchanged.
        /// </summary>
        public static byte[] TrimDerInteger(byte[] e)
        {
            byte[] i = e;
            int l = e.Length;
        
            if (l > 1 && (e[0] & 255) >= 128)
            {
                i = new byte[l + 1];
                Array.Copy(e, 0, i, 1, l);

                return i;
            }
            else if (l > 2 && e[0] == 0 && (e[1] & 255) < 128)
            {
                i = new byte[l - 1];
                Array.Copy(e, 1, i, 0, i.Length);
            }
        
            return i;
        }
        
        
        
        
        /// <summary>
        /// Wraps two integers, typically a signature's two halves, in a DER SEQUENCE. The content
        /// length counts both bodies plus a tag and length byte for each. Two 32-byte halves give
        /// content 68 and a 70-byte result.
        /// </summary>
        public static byte[] EncodeDerSignature(byte[] e, byte[] i)
        {
            byte[] l;
            int n = 0;
        
            e = TrimDerInteger(e);
            i = TrimDerInteger(i);
        
            int o = e.Length + i.Length + 4;
        
        
            // Content of 128 or more, such as two 66-byte halves giving 136, needs the long-form
            // prefix 0x81 followed by one length byte.
            if ((o & 128) != 0)
            {
                l = new byte[o + 3];
                l[n++] = 48;
                l[n++] = 129;
            }
            else
            {
                l = new byte[o + 2];
                l[n++] = 48;
            }
        
            l[n++] = (byte)(o & 255);
            l[n++] = 2;
            l[n++] = (byte)(e.Length & 255);
            Array.Copy(e, 0, l, n, e.Length);
            n += e.Length;
        
            l[n++] = 2;
            l[n++] = (byte)(i.Length & 255);
            Array.Copy(i, 0, l, n, i.Length);
        
            return l;
        }
    }
}
