/*
 * Builds the program's hash, keyed hash, random, symmetric and asymmetric algorithm objects from
 * an algorithm name, through a provider object chosen for the whole process. CryptoProvider2 keeps
 * one static default provider, which SetDefaultProvider replaces with either a ready provider or a
 * type name. DefaultCryptoProvider2 maps names to built-in classes with if-chains.
 * ReflectionCryptoProvider forwards every request by method name to an object created from a type
 * name. The Supports* methods test a name against the provider's name lists and turn any failure
 * into false, while the Create* methods throw CryptoException for names they cannot build.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Security.Cryptography;

namespace App.Messaging
{
    /// <summary>
    /// Base contract for a provider: each Get*Names list feeds the matching Supports* check, and
    /// each Create* method builds an instance for one name. The two sets are separate, so a
    /// provider can build names its lists do not contain.
    /// </summary>
    internal abstract class CryptoProvider2
    {
        /// <summary>
        /// Shared by every caller in the process. CryptographyHelper reads it at each call through
        /// GetDefaultProvider, so a replacement takes effect on the next factory call. Nothing here
        /// locks around reads or writes.
        /// </summary>
        private static CryptoProvider2 defaultProvider = new DefaultCryptoProvider2();

        /// <summary>
        /// Name lists are returned as non-generic IList. ContainsName casts each element to string,
        /// so a list holding anything else makes the Supports* checks report false.
        /// </summary>
        public abstract string GetProviderName();
        public abstract IList GetAsymmetricAlgorithmNames();

        public abstract IList GetHashAlgorithmNames();
        public abstract IList GetTlsHashAlgorithmNames();
        public abstract IList GetKeyedHashAlgorithmNames();
        public abstract IList GetRandomGeneratorNames();
        public abstract IList GetSymmetricAlgorithmNames();
        public abstract AsymmetricAlgorithmBase CreateAsymmetric(string e);
        public abstract HashAlgorithmBase CreateHash(string e);
        public abstract HashAlgorithmBase CreateTlsHash(string e);
        public abstract SecretKey CreateKeyedHash(string e);
        public abstract RandomNumberGenerator CreateRandomGenerator(string e);
        public abstract SymmetricAlgorithm CreateSymmetric(string e);
        
        /// <summary>
        /// Plain indexer access on a non-generic IDictionary. What a missing key returns or throws
        /// depends on the dictionary implementation passed in.
        /// </summary>
        public static object GetDictionaryValue(IDictionary e, object i)
        {
            return e[i];
        }
        
        public static void SetDictionaryValue(IDictionary e, object i, object k)
        {
            e[i] = k;
        }
        
        /// <summary>
        /// Activator.CreateInstance needs a parameterless constructor and throws
        /// ArgumentNullException for a null type. ReflectionCryptoProvider relies on this when
        /// Type.GetType cannot resolve a name.
        /// </summary>
        public static object CreateInstance(Type e)
        {
            return Activator.CreateInstance(e);
        }
        
        /// <summary>
        /// The flag is only handed to CreateProviderInstance, which ignores it, so this always
        /// installs a new DefaultCryptoProvider2.
        /// </summary>
        public static void ResetDefaultProvider(bool e)
        {
            SetDefaultProvider(CreateProviderInstance(e));
        }

        /// <summary>
        /// Accepts either a provider instance, installed as is, or a string naming the provider.
        /// Any other argument, null included, matches neither branch and leaves the current
        /// provider in place.
        /// </summary>
        public static void SetDefaultProvider(object e)
        {
            if (e is CryptoProvider2)
            {
                defaultProvider = (CryptoProvider2) e;
            }
            else if (e is string)
            {
                string i = (string) e;

                // An empty string or the default provider's name, compared without case, installs
                // a new built-in provider instead of going through reflection. For example
                // "contoso default crypto provider" takes this branch.
                if (i == null || i.Length == 0 || StringUtil2.EqualsIgnoreCase(i, DefaultCryptoProvider2.DefaultProviderName))
                {
                    defaultProvider = new DefaultCryptoProvider2();
                }
                else
                {
                    try
                    {
                        // Any other string is treated as a type name to instantiate by reflection.
                        // The old provider stays installed if construction throws, because the
                        // assignment never happens.
                        defaultProvider = new ReflectionCryptoProvider(i);
                    }
                    catch (Exception k)
                    {
                        // Every construction failure, including an unresolvable type name, is
                        // rethrown as a CodedException with code 202 that carries the inner
                        // message.
                        throw new CodedException(k, 202, "Could not set default crypto provider: " + CodedException.GetMessage(k));
                    }
                }
            }
        }

        public static CryptoProvider2 GetDefaultProvider()
        {
            return defaultProvider;
        }

        /// <summary>
        /// The flag is not read; each call returns a fresh DefaultCryptoProvider2 and leaves the
        /// shared default untouched.
        /// </summary>
        public static CryptoProvider2 CreateProviderInstance(bool e)
        {
            return new DefaultCryptoProvider2();
        }

        /// <summary>
        /// Linear scan using ordinal case-insensitive comparison, so "SHA256" matches "sha256". An
        /// empty list returns false.
        /// </summary>
        private bool ContainsName(IList e, string i)
        {
            for (int k = 0; k < e.Count; k++)
            {
                if (CryptographyHelper.NamesEqualIgnoreCase(i, (string) e[k]))
                {
                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Any exception, such as a reflection failure or a non-string list element, is swallowed
        /// and reported as "not supported". The same pattern holds for every Supports* method
        /// below.
        /// </summary>
        public bool SupportsAsymmetricAlgorithm(string e)
        {
            try
            {
                return ContainsName(GetAsymmetricAlgorithmNames(), e);
            }
            catch (Exception)
            {
            }

            return false;
        }

        public bool SupportsHashAlgorithm(string e)
        {
            try
            {
                return ContainsName(GetHashAlgorithmNames(), e);
            }
            catch (Exception)
            {
            }
            
            return false;
        }

        /// <summary>
        /// The TLS check uses the provider's TLS list. For the built-in provider that list is the
        /// ordinary hash list.
        /// </summary>
        public bool SupportsTlsHashAlgorithm(string e)
        {
            try
            {
                return ContainsName(GetTlsHashAlgorithmNames(), e);
            }
            catch (Exception)
            {
            }
            
            return false;
        }

        public bool SupportsKeyedHashAlgorithm(string e)
        {
            try
            {
                return ContainsName(GetKeyedHashAlgorithmNames(), e);
            }
            catch (Exception)
            {
            }
            
            return false;
        }

        public bool SupportsRandomGenerator(string e)
        {
            try
            {
                return ContainsName(GetRandomGeneratorNames(), e);
            }
            catch (Exception)
            {
            }

            return false;
        }

        public bool SupportsSymmetricAlgorithm(string e)
        {
            try
            {
                return ContainsName(GetSymmetricAlgorithmNames(), e);
            }
            catch (Exception)
            {
            }

            return false;
        }
    }


    /// <summary>
    /// Built-in provider. Its name lists are fixed in the constructor, and each Create* method
    /// lowercases the requested name and compares it against string literals.
    /// </summary>
    internal sealed class DefaultCryptoProvider2 : CryptoProvider2
    {
        /// <summary>
        /// Public and mutable. SetDefaultProvider compares against the value held at call time, so
        /// changing this string changes which name selects the built-in provider.
        /// </summary>
        public static string DefaultProviderName = "Contoso Default Crypto Provider";
        /// <summary>
        /// One list per algorithm family. The getters below return these same list objects rather
        /// than copies.
        /// </summary>
        private IList asymmetricNames = new DeviceList();
        private IList hashNames = new DeviceList();
        private IList keyedHashNames = new DeviceList();
        private IList randomNames = new DeviceList();
        private IList symmetricNames = new DeviceList();


        public DefaultCryptoProvider2() : base()
        {
            asymmetricNames.Add("rsa");
            asymmetricNames.Add("dsa");
            asymmetricNames.Add("elgamal");
            asymmetricNames.Add("ecc");

            // Both the plain and the dashed SHA-2 spellings are listed because ContainsName
            // compares names literally. CreateHash accepts more names than appear here:
            // "sha3-256", "ripemd160" or "shake128" are built but reported as unsupported.
            hashNames.Add("sha1");
            hashNames.Add("sha256");
            hashNames.Add("sha-256");
            hashNames.Add("sha384");
            hashNames.Add("sha-384");
            hashNames.Add("sha512");
            hashNames.Add("sha-512");
            hashNames.Add("sha224");
            hashNames.Add("sha-224");
            hashNames.Add("md2");
            hashNames.Add("md4");
            hashNames.Add("md5");
            hashNames.Add("md5sha1");

            keyedHashNames.Add("hmacsha1");
            keyedHashNames.Add("hmacsha256");
            keyedHashNames.Add("hmacmd5");
            keyedHashNames.Add("hmacsha224");
            keyedHashNames.Add("hmacsha384");
            keyedHashNames.Add("hmacsha512");
            keyedHashNames.Add("hmacripemd160");

            // "rc4" appears here as a random source and is also accepted by CreateSymmetric, which
            // builds a different class for it.
            randomNames.Add("rng");
            randomNames.Add("rc4");

            // Only these names pass SupportsSymmetricAlgorithm. CreateSymmetric also builds
            // "twofish", "idea", "tea", "xtea", "rijndael", "chacha20" and others that are not
            // listed.
            symmetricNames.Add("aes");
            symmetricNames.Add("aesgcm");
            symmetricNames.Add("3des");
            symmetricNames.Add("tripledes");
            symmetricNames.Add("des");
            symmetricNames.Add("cast5");
            symmetricNames.Add("cast128");
            symmetricNames.Add("blowfish");
            symmetricNames.Add("arcfour");
            symmetricNames.Add("chacha20-poly1305");
            symmetricNames.Add("rc2");
        }

        public override string GetProviderName()
        {
            return DefaultProviderName;
        }


        public override IList GetAsymmetricAlgorithmNames()
        {
            return asymmetricNames;
        }


        public override IList GetHashAlgorithmNames()
        {
            return hashNames;
        }


        /// <summary>
        /// The TLS variant shares the ordinary hash list, so both checks always agree for this
        /// provider.
        /// </summary>
        public override IList GetTlsHashAlgorithmNames()
        {
            return GetHashAlgorithmNames();
        }


        public override IList GetKeyedHashAlgorithmNames()
        {
            return keyedHashNames;
        }


        public override IList GetRandomGeneratorNames()
        {
            return randomNames;
        }


        public override IList GetSymmetricAlgorithmNames()
        {
            return symmetricNames;
        }


        /// <summary>
        /// Lowercasing first makes "RSA", "Rsa" and "rsa" equivalent. A null name throws
        /// NullReferenceException from ToLower before any comparison; this holds for every Create*
        /// method of this class.
        /// </summary>
        public override AsymmetricAlgorithmBase CreateAsymmetric(string e)
        {
            string i = e.ToLower();

            if (i.Equals("rsa"))
            {
                return new RsaPkcs1Algorithm();
            }
            else if (i.Equals("dsa"))
            {
                return new DsaAlgorithm2();
            }
            else if (i.Equals("elgamal"))
            {
                return new ElGamalAlgorithm();
            }
            else if (i.Equals("ecc") 
                     || i.Equals("ecdsa") || i.Equals("ecdh") || i.Equals("ecies") || i.Equals("eddsa"))
            {
                // One elliptic-curve class serves "ecc", "ecdsa", "ecdh", "ecies" and "eddsa"
                // alike. Its native provider is switched off here, and callers such as
                // CryptographyHelper then set the mode, for example SetPrehashed, after creation.
                EcdsaCng2 k = new EcdsaCng2();
                k.SetNativeProviderEnabled(false);
                
                return k;
            }

            // The message quotes the name as the caller passed it, before lowercasing.
            throw new CryptoException("Could not create asymmetric algorithm: \"" + e + "\" not supported.");
        }


        /// <summary>
        /// Each digest accepts a plain and a dashed spelling where both exist. For example
        /// "SHA-256" lowercases to "sha-256" and reaches the Sha256Digest branch.
        /// </summary>
        public override HashAlgorithmBase CreateHash(string e)
        {
            string i = e.ToLower();

            if (i.Equals("sha1") || i.Equals("sha-1"))
            {
                return new Sha1Digest();
            }
            else if (i.Equals("md2"))
            {
                return new Md2Hash();
            }
            else if (i.Equals("md4"))
            {
                return new Md4Hash();
            }
            else if (i.Equals("md5"))
            {
                return new Md5Hash();
            }
            else if (i.Equals("md5sha1"))
            {
                return new Md5Sha1Hash();
            }
            else if (i.Equals("sha224") || i.Equals("sha-224"))
            {
                return new Sha224Digest();
            }
            else if (i.Equals("sha256") || i.Equals("sha-256"))
            {
                return new Sha256Digest();
            }
            else if (i.Equals("sha384") || i.Equals("sha-384"))
            {
                return new Sha384Digest();
            }
            else if (i.Equals("sha512") || i.Equals("sha-512"))
            {
                return new LongDigest();
            }
            else if (i.Equals("sha512/224") || i.Equals("sha-512/224"))
            {
                return new Sha512224Digest();
            }
            else if (i.Equals("sha512/256") || i.Equals("sha-512/256"))
            {
                return new Sha512256Digest();
            }
            else if (i.Equals("ripemd160") || i.Equals("ripemd-160") || i.Equals("md160"))
            {
                return new RipeMd160Hash();
            }
            else if (i.Equals("sha3_224") || i.Equals("sha3-224"))
            {
                return new Sha3224Digest();
            }
            else if (i.Equals("sha3_256") || i.Equals("sha3-256"))
            {
                return new Sha3256Digest();
            }
            else if (i.Equals("sha3_384") || i.Equals("sha3-384"))
            {
                return new Sha3384Digest();
            }
            else if (i.Equals("sha3_512") || i.Equals("sha3-512"))
            {
                return new KeccakDigest();
            }
            else if (i.Equals("shake256"))
            {
                return new Shake256Digest();
            }
            else if (i.Equals("shake128"))
            {
                return new Shake128Digest();
            }

            throw new CryptoException("Could not create hash algorithm: \"" + e + "\" not supported.");
        }


        /// <summary>
        /// TLS hashing uses the ordinary hash factory for this provider.
        /// </summary>
        public override HashAlgorithmBase CreateTlsHash(string e)
        {
            return CreateHash(e);
        }


        /// <summary>
        /// Returns a SecretKey. Callers install the key afterwards, for example through
        /// CryptographyHelper.SetKeyedHashKey.
        /// </summary>
        public override SecretKey CreateKeyedHash(string e)
        {
            string i = e.ToLower();

            if (i.Equals("hmacsha1"))
            {
                return new HmacSha1();
            }
            else if (i.Equals("hmacmd5"))
            {
                return new HmacMd52();
            }
            else if (i.Equals("hmacsha256"))
            {
                return new HmacSha256();
            }
            else if (i.Equals("hmacsha224"))
            {
                return new HmacSha224();
            }
            else if (i.Equals("hmacsha384"))
            {
                return new HmacSha384();
            }
            else if (i.Equals("hmacsha512"))
            {
                return new HmacSha512();
            }
            else if (i.Equals("hmacripemd160"))
            {
                return new HmacRipemd160();
            }
            
            throw new CryptoException("Could not create keyed hash algorithm: \"" + e + "\" not supported.");
        }


        /// <summary>
        /// "rng" yields the platform generator from RandomNumberGenerator.Create.
        /// CryptographyHelper asks for "RNG", which matches after lowercasing.
        /// </summary>
        public override RandomNumberGenerator CreateRandomGenerator(string e)
        {
            string i = e.ToLower();

            if (i.Equals("rng"))
            {
                return RandomNumberGenerator.Create();
            }
            else if (i.Equals("rc4"))
            {
                return new Rc4KeyStream();
            }

            throw new CryptoException("Could not create random number generator: \"" + e + "\" not supported.");
        }


        /// <summary>
        /// Names usually arrive here as the first capture group of CryptographyHelper's symmetric
        /// pattern, so suffixes such as "-cbc" or "256" are already stripped. "3des" and
        /// "tripledes" build the same class, while "rijndael" builds a different class from "aes".
        /// </summary>
        public override SymmetricAlgorithm CreateSymmetric(string e)
        {
            string i = e.ToLower();

            if (i.Equals("aes"))
            {
                return new AesAlgorithm3();
            }
            else if (i.Equals("3des") || i.Equals("tripledes"))
            {
                return new TripleDesCore2();
            }
            else if (i.Equals("des"))
            {
                return new DesAlgorithm2();
            }
            else if (i.Equals("rc2"))
            {
                return new Rc2KeySchedule();
            }
            else if (i.Equals("cast5") || i.Equals("cast128"))
            {
                return new Cast5Algorithm2();
            }
            else if (i.Equals("blowfish"))
            {
                return new BlowfishAlgorithm4();
            }
            else if (i.Equals("twofish"))
            {
                return new TwofishCore();
            }
            else if (i.Equals("idea"))
            {
                return new IdeaAlgorithm();
            }
            else if (i.Equals("rc4") || i.Equals("arcfour"))
            {
                return new Rc4Transform();
            }
            else if (i.Equals("tea"))
            {
                return new TeaCore();
            }
            else if (i.Equals("xtea") || i.Equals("blocktea"))
            {
                return new XteaSymmetric();
            }
            else if (i.Equals("xxtea") || i.Equals("correctedblocktea"))
            {
                return new XxteaSymmetric();
            }
            else if (i.Equals("rijndael"))
            {
                return new AesKeySchedule();
            }
            else if (i.Equals("aes-gcm") || i.Equals("aesgcm"))
            {
                return new AesGcmEngine();
            }
            else if (i.Equals("chacha20"))
            {
                return new ModeCipher();
            }
            else if (i.Equals("chacha20-poly1305"))
            {
                return new AeadCipher();
            }

            throw new CryptoException("Could not create symmetric algorithm: \"" + e + "\" not supported.");
        }
    }



    /// <summary>
    /// Adapter that creates an object from a type name and calls its methods by name through
    /// reflection, so the target needs no compile-time relation to CryptoProvider2.
    /// </summary>
    internal sealed class ReflectionCryptoProvider : CryptoProvider2
    {
        /// <summary>
        /// Target object built once in the constructor. Every list and factory call is routed to
        /// it.
        /// </summary>
        private Object provider;
        private string providerName = "";

        /// <summary>
        /// Type.GetType returns null for a name it cannot resolve, and CreateInstance then throws.
        /// SetDefaultProvider wraps that failure with code 202.
        /// </summary>
        public ReflectionCryptoProvider(string e) : base()
        {
            provider = CryptoProvider2.CreateInstance(Type.GetType(e));
            this.providerName = e;
        }

        /// <summary>
        /// Uppercases only the first character, turning "getHashAlgorithms" into
        /// "GetHashAlgorithms". An empty string would throw, but every caller passes a non-empty
        /// literal.
        /// </summary>
        private static string Capitalize(string e)
        {
            char i = e[0];

            if (!char.IsUpper(i))
            {
                e = char.ToUpper(i).ToString() + e.Substring(1);
            }
            
            return e;
        }

        /// <summary>
        /// Looks a method up by its capitalized name and invokes it on the target with the given
        /// arguments. Every failure becomes the same "does not exist" CryptoException, including a
        /// missing method, an ambiguous overload, or an exception thrown by the invoked method
        /// itself.
        /// </summary>
        private static object InvokeMethod(Object e, string i, Object[] k)
        {
            try
            {
                i = Capitalize(i);
                Type[] l = new Type[0];

                if (k != null)
                {
                    l = new Type[k.Length];

                    for (int n = 0; n < k.Length; n++)
                    {
                        l[n] = k[n].GetType();
                    }
                }

                // GetDeclaredMethod searches only methods declared on the target's own runtime
                // type, not inherited ones, and returns null when none matches. The Invoke call on
                // null then lands in the catch below.
                MethodInfo o = e.GetType().GetTypeInfo().GetDeclaredMethod(i);
                
                return o.Invoke(e, k);
            }
            catch (Exception)
            {
                throw new CryptoException("Could not call method \"" + i + "\": method does not exist.");
            }
        }

        /// <summary>
        /// Calls a one-argument factory method with the algorithm name. The label in l, such as
        /// "hash algorithm", is added to the wrapped error message.
        /// </summary>
        private static Object InvokeFactory(Object e, string i, string k, string l)
        {
            try
            {
                return InvokeMethod(e, i, new Object[] {k});
            }
            catch (Exception o)
            {
                throw new CryptoException("Could not create instance of " + l + " \"" + k + "\": " + CodedException.GetMessage(o));
            }
        }



        public override string GetProviderName()
        {
            return providerName;
        }


        
        /// <summary>
        /// The result is cast to IList outside the reflection try block, so a target that returns
        /// some other type raises InvalidCastException rather than CryptoException.
        /// </summary>
        public override IList GetAsymmetricAlgorithmNames()
        {
            return (IList) InvokeMethod(provider, "getAsymmetricAlgorithms", null);
        }


        public override IList GetHashAlgorithmNames()
        {
            return (IList) InvokeMethod(provider, "getHashAlgorithms", null);
        }


        /// <summary>
        /// InvokeMethod turns every failure into CryptoException, so a target without a TLS list,
        /// or one whose TLS method throws, falls back to the ordinary hash list.
        /// </summary>
        public override IList GetTlsHashAlgorithmNames()
        {
            try
            {
                return (IList) InvokeMethod(provider, "getTLSHashAlgorithms", null);
            }
            catch (CryptoException)
            {
                return GetHashAlgorithmNames();
            }
        }


        public override IList GetKeyedHashAlgorithmNames()
        {
            return (IList) InvokeMethod(provider, "getKeyedHashAlgorithms", null);
        }


        public override IList GetRandomGeneratorNames()
        {
            return (IList) InvokeMethod(provider, "getRandomNumberGenerators", null);
        }


        public override IList GetSymmetricAlgorithmNames()
        {
            return (IList) InvokeMethod(provider, "getSymmetricAlgorithms", null);
        }


        public override AsymmetricAlgorithmBase CreateAsymmetric(string e)
        {
            return (AsymmetricAlgorithmBase) InvokeFactory(provider, "getAsymmetricAlgorithm", e, "asymmetric algorithm");
        }


        public override HashAlgorithmBase CreateHash(string e)
        {
            return (HashAlgorithmBase) InvokeFactory(provider, "getHashAlgorithm", e, "hash algorithm");
        }


        /// <summary>
        /// Falls back to the ordinary hash factory whenever the TLS factory call fails for any
        /// reason.
        /// </summary>
        public override HashAlgorithmBase CreateTlsHash(string e)
        {
            try
            {
                return (HashAlgorithmBase) InvokeFactory(provider, "getTLSHashAlgorithm", e, "tls hash algorithm");
            }
            catch (CryptoException)
            {
                return CreateHash(e);
            }
        }


        public override SecretKey CreateKeyedHash(string e)
        {
            return (SecretKey) InvokeFactory(provider, "getKeyedHashAlgorithm", e, "keyed hash algorithm");
        }


        public override RandomNumberGenerator CreateRandomGenerator(string e)
        {
            return (RandomNumberGenerator) InvokeFactory(provider, "getRandomNumberGenerator", e, "random number generator");
        }


        public override SymmetricAlgorithm CreateSymmetric(string e)
        {
            return (SymmetricAlgorithm) InvokeFactory(provider, "getSymmetricAlgorithm", e, "symmetric algorithm");
        }
    }
}
