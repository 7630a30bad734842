/*
 * Answers name lookups for the built-in algorithms. The constructor fills fixed name lists that
 * the inherited Supports checks search. Each Create method lowercases the requested name and
 * returns a new instance of the matching class, so callers never share algorithm state. A name
 * that no branch matches throws CipherException with the name as given. TLS hashes reuse the plain
 * hash list and factory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Resources;
using System.Security.Cryptography;

namespace App.Messaging
{
	internal sealed class DefaultCryptoProvider : CryptoProvider
	{
		/// <summary>
		/// SetDefaultProviderFrom compares strings against this value to recognise a request for
		/// the built-in provider, and GetName returns it.
		/// </summary>
		public const System.String ProviderName = "/n software Default Crypto Provider";
		/// <summary>
		/// Each list starts empty and is filled once in the constructor. The getters return these
		/// same instances, so a caller that adds to a returned list changes what the Supports
		/// checks accept.
		/// </summary>
		private System.Collections.IList asymmetricNames = new ObjectList3();
		private System.Collections.IList hashNames = new ObjectList3();
		private System.Collections.IList keyedHashNames = new ObjectList3();
		private System.Collections.IList randomNames = new ObjectList3();
		private System.Collections.IList symmetricNames = new ObjectList3();
		public DefaultCryptoProvider()
		{
			// These lists feed the Supports* checks only. The Create* methods accept more names
			// than listed, such as "sha-1", "sha3-256", "twofish" and "chacha20". Check both
			// places when adding a name.
			asymmetricNames.Add("rsa");
			asymmetricNames.Add("dsa");
			asymmetricNames.Add("elgamal");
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
			// "rc4" is also accepted by CreateSymmetric, where it builds a different class from
			// the generator created here.
			randomNames.Add("rng");
			randomNames.Add("rc4");
			symmetricNames.Add("aes");
			symmetricNames.Add("aesgcm");
			symmetricNames.Add("3des");
			symmetricNames.Add("tripledes");
			symmetricNames.Add("des");
			symmetricNames.Add("cast5");
			symmetricNames.Add("cast128");
			symmetricNames.Add("blowfish");
			symmetricNames.Add("arcfour");
			symmetricNames.Add("rc2");
		}
		public override System.String GetName() { return ProviderName; }
		public override System.Collections.IList GetAsymmetricAlgorithmNames() { return asymmetricNames; }
		public override System.Collections.IList GetHashAlgorithmNames() { return hashNames; }
		/// <summary>
		/// TLS names defer to the ordinary hash list, just as CreateTlsHash defers to CreateHash.
		/// </summary>
		public override System.Collections.IList GetTlsHashAlgorithmNames() { return GetHashAlgorithmNames(); }
		public override System.Collections.IList GetKeyedHashAlgorithmNames() { return keyedHashNames; }
		public override System.Collections.IList GetRandomGeneratorNames() { return randomNames; }
		public override System.Collections.IList GetSymmetricAlgorithmNames() { return symmetricNames; }
		/// <summary>
		/// Matching happens after ToLower, so "RSA" and "rsa" both succeed, while the exception
		/// message keeps the caller's spelling.
		/// </summary>
		public override AsymmetricCipher CreateAsymmetric(System.String e)
		{
			System.String g = e.ToLower();
			if (g.Equals("rsa")) { return new RsaCipher2(); }
			if (g.Equals("dsa")) { return new DsaAlgorithm(); }
			if (g.Equals("elgamal")) { return new ElGamalCipher(); }
			throw new CipherException("Could not create asymmetric algorithm: \"" + e + "\" not supported.");
		}
		/// <summary>
		/// Several spellings reach the same class: "SHA-256" lowercases to "sha-256" and yields the
		/// same Sha256Digest2 as "sha256". The SHA-3 names accept either an underscore or a hyphen.
		/// </summary>
		public override DigestBase CreateHash(System.String e)
		{
			System.String g = e.ToLower();
			if (g.Equals("sha1") || g.Equals("sha-1")) { return new Sha1Digest3(); }
			if (g.Equals("md2")) { return new Md2Digest(); }
			if (g.Equals("md4")) { return new Sha1Digest2(); }
			if (g.Equals("md5")) { return new Md5Digest2(); }
			if (g.Equals("md5sha1")) { return new CombinedDigest(); }
			if (g.Equals("sha224") || g.Equals("sha-224")) { return new Sha224Digest2(); }
			if (g.Equals("sha256") || g.Equals("sha-256")) { return new Sha256Digest2(); }
			if (g.Equals("sha384") || g.Equals("sha-384")) { return new Sha384Digest2(); }
			if (g.Equals("sha512") || g.Equals("sha-512")) { return new Sha512Digest(); }
			if (g.Equals("sha512/224") || g.Equals("sha-512/224")) { return new Sha512T224Digest(); }
			if (g.Equals("sha512/256") || g.Equals("sha-512/256")) { return new Sha512T256Digest(); }
			// The three spellings "ripemd160", "ripemd-160" and "md160" share this branch.
			if (g.Equals("ripemd160") || g.Equals("ripemd-160") || g.Equals("md160")) { return new Hasher160(); }
			if (g.Equals("sha3_224") || g.Equals("sha3-224")) { return new Sha3224Digest2(); }
			if (g.Equals("sha3_256") || g.Equals("sha3-256")) { return new Sha3256Digest2(); }
			if (g.Equals("sha3_384") || g.Equals("sha3-384")) { return new Sha3384Digest2(); }
			if (g.Equals("sha3_512") || g.Equals("sha3-512")) { return new KeccakDigest2(); }
			throw new CipherException("Could not create hash algorithm: \"" + e + "\" not supported.");
		}
		public override DigestBase CreateTlsHash(System.String e) { return CreateHash(e); }
		public override KeyedHashBase CreateKeyedHash(System.String e)
		{
			System.String g = e.ToLower();
			if (g.Equals("hmacsha1")) { return new HmacSha12(); }
			if (g.Equals("hmacmd5")) { return new HmacMd5(); }
			if (g.Equals("hmacsha256")) { return new HmacSha2562(); }
			if (g.Equals("hmacsha224")) { return new HmacSha2242(); }
			if (g.Equals("hmacsha384")) { return new HmacSha3842(); }
			if (g.Equals("hmacsha512")) { return new HmacSha5122(); }
			if (g.Equals("hmacripemd160")) { return new HmacRipemd1602(); }
			throw new CipherException("Could not create keyed hash algorithm: \"" + e + "\" not supported.");
		}
		/// <summary>
		/// CryptoHelper's random fills ask for "RNG", which reaches the first branch after
		/// lowercasing.
		/// </summary>
		public override System.Security.Cryptography.RandomNumberGenerator CreateRandomGenerator(System.String e)
		{
			System.String g = e.ToLower();
			if (g.Equals("rng")) { return new SecureRandomSource2(); }
			if (g.Equals("rc4")) { return new Rc4Generator(); }
			throw new CipherException("Could not create random number generator: \"" + e + "\" not supported.");
		}
		/// <summary>
		/// CryptoHelper passes group 1 of its pattern here, so names such as "3des" or "aes-gcm"
		/// arrive without key-length or mode suffixes. "aes-gcm" and "aesgcm" both create GcmCore,
		/// and "rc4" and "arcfour" both create StreamXorHelper.
		/// </summary>
		public override SymmetricCipher2 CreateSymmetric(System.String e)
		{
			System.String g = e.ToLower();
			if (g.Equals("aes")) { return new AesAlgorithm2(); }
			if (g.Equals("3des") || g.Equals("tripledes")) { return new TripleDesCore(); }
			if (g.Equals("des")) { return new DesAlgorithm(); }
			if (g.Equals("rc2")) { return new Rc2Algorithm2(); }
			if (g.Equals("cast5") || g.Equals("cast128")) { return new Cast5Algorithm(); }
			if (g.Equals("blowfish")) { return new BlowfishAlgorithm2(); }
			if (g.Equals("twofish")) { return new TwofishAlgorithm2(); }
			if (g.Equals("idea")) { return new IdeaCore(); }
			if (g.Equals("rc4") || g.Equals("arcfour")) { return new StreamXorHelper(); }
			if (g.Equals("tea")) { return new Xtea(); }
			if (g.Equals("xtea") || g.Equals("blocktea")) { return new XteaAlgorithm(); }
			if (g.Equals("xxtea") || g.Equals("correctedblocktea")) { return new XxteaAlgorithm(); }
			// "rijndael" gets its own class, separate from the one "aes" creates.
			if (g.Equals("rijndael")) { return new Cipher256Algorithm(); }
			if (g.Equals("aes-gcm") || g.Equals("aesgcm")) { return new GcmCore(); }
			if (g.Equals("chacha20")) { return new ChaCha20Core(); }
			throw new CipherException("Could not create symmetric algorithm: \"" + e + "\" not supported.");
		}
	}
}
