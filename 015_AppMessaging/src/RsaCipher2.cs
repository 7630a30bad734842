/*
 * Implements RSA encryption, decryption, signing and verification over big-integer key fields,
 * with PKCS#1 v1.5 and OAEP padding for encryption and PKCS#1 v1.5 and PSS padding for signatures,
 * plus a block-buffered SHA-1 digest and a SHA-224 variant of a SHA-256 digest. Public entry
 * points resolve a hash from a name or digest object, take or compute a digest, build a padded
 * block and pass it through PublicTransform or PrivateTransform, which both read the same modulus,
 * exponent and CRT fields. Those fields are set by ImportKeyParameters, or by key generation on
 * first export, and cleared by ClearKeys. The encrypt, decrypt, sign and verify paths throw while
 * no modulus is loaded.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace App.Messaging {

		internal sealed partial class RsaCipher2 : RsaProviderBase {
		
		private const string InvalidCipherTextMessage = "Invalid cipher text. The data may not have been encrypted with the public key corresponding to the specified private key data.";
		
		/// <summary>
		/// Key material as non-negative big integers, where null means absent; modulus gates every
		/// operation, and the CRT fields below only decide which path PrivateTransform takes.
		/// </summary>
		private BigNumber modulus;
		
		private BigNumber exponent;
		
		private BigNumber privateExponent;
		
		/// <summary>
		/// After key generation primeP holds the larger factor, and inverseQ is computed relative
		/// to it.
		/// </summary>
		private BigNumber primeP;
		
		private BigNumber primeQ;
		
		/// <summary>
		/// Q⁻¹ mod P; together with P, Q, DP and DQ it enables the CRT path of PrivateTransform.
		/// </summary>
		private BigNumber inverseQ;
		
		private BigNumber exponentP;
		
		private BigNumber exponentQ;
		
		/// <summary>
		/// When set, ImportKeyParameters rejects a modulus whose bit length falls outside
		/// legalKeySizes; generated keys are not checked.
		/// </summary>
		private bool checkKeySize;

		/// <summary>
		/// Used as the OAEP label hash when the label is null or empty; the encrypt and decrypt
		/// paths pick a table by digest length of 20, 28, 32, 48 or 64 bytes.
		/// </summary>
		private static byte[] emptyLabelHashSha1 = new byte[] {
				218,
				57,
				163,
				238,
				94,
				107,
				75,
				13,
				50,
				85,
				191,
				239,
				149,
				96,
				24,
				144,
				175,
				216,
				7,
				9};
		
		private static byte[] emptyLabelHashSha224 = new byte[] {
				209,
				74,
				2,
				140,
				42,
				58,
				43,
				201,
				71,
				97,
				2,
				187,
				40,
				130,
				52,
				196,
				21,
				162,
				176,
				31,
				130,
				142,
				166,
				42,
				197,
				179,
				228,
				47};
		
		private static byte[] emptyLabelHashSha256 = new byte[] {
				227,
				176,
				196,
				66,
				152,
				252,
				28,
				20,
				154,
				251,
				244,
				200,
				153,
				111,
				185,
				36,
				39,
				174,
				65,
				228,
				100,
				155,
				147,
				76,
				164,
				149,
				153,
				27,
				120,
				82,
				184,
				85};
		
		private static byte[] emptyLabelHashSha384 = new byte[] {
				56,
				176,
				96,
				167,
				81,
				172,
				150,
				56,
				76,
				217,
				50,
				126,
				177,
				177,
				227,
				106,
				33,
				253,
				183,
				17,
				20,
				190,
				7,
				67,
				76,
				12,
				199,
				191,
				99,
				246,
				225,
				218,
				39,
				78,
				222,
				191,
				231,
				111,
				101,
				251,
				213,
				26,
				210,
				241,
				72,
				152,
				185,
				91};
		
		private static byte[] emptyLabelHashSha512 = new byte[] {
				207,
				131,
				225,
				53,
				126,
				239,
				184,
				189,
				241,
				84,
				40,
				80,
				214,
				109,
				128,
				7,
				214,
				32,
				228,
				5,
				11,
				87,
				21,
				220,
				131,
				244,
				169,
				33,
				211,
				108,
				233,
				206,
				71,
				208,
				209,
				60,
				93,
				133,
				242,
				176,
				255,
				131,
				24,
				210,
				135,
				126,
				236,
				47,
				99,
				185,
				49,
				189,
				71,
				65,
				122,
				129,
				165,
				56,
				50,
				122,
				249,
				39,
				218,
				62};
		
		/// <summary>
		/// Prefixes placed between the zero separator and the digest in PKCS#1 v1.5 signature
		/// blocks; SignPkcs1 and VerifyPkcs1 read the last byte of each as the expected digest
		/// length.
		/// </summary>
		private static byte[] md2Prefix = new byte[] {
				48,
				32,
				48,
				12,
				6,
				8,
				42,
				134,
				72,
				134,
				247,
				13,
				2,
				2,
				5,
				0,
				4,
				16};
		
		private static byte[] md5Prefix = new byte[] {
				48,
				32,
				48,
				12,
				6,
				8,
				42,
				134,
				72,
				134,
				247,
				13,
				2,
				5,
				5,
				0,
				4,
				16};
		
		private static byte[] sha1Prefix = new byte[] {
				48,
				33,
				48,
				9,
				6,
				5,
				43,
				14,
				3,
				2,
				26,
				5,
				0,
				4,
				20};
		
		private static byte[] sha256Prefix = new byte[] {
				48,
				49,
				48,
				13,
				6,
				9,
				96,
				134,
				72,
				1,
				101,
				3,
				4,
				2,
				1,
				5,
				0,
				4,
				32};
		
		private static byte[] sha384Prefix = new byte[] {
				48,
				65,
				48,
				13,
				6,
				9,
				96,
				134,
				72,
				1,
				101,
				3,
				4,
				2,
				2,
				5,
				0,
				4,
				48};
		
		private static byte[] sha512Prefix = new byte[] {
				48,
				81,
				48,
				13,
				6,
				9,
				96,
				134,
				72,
				1,
				101,
				3,
				4,
				2,
				3,
				5,
				0,
				4,
				64};
		
		private static byte[] sha224Prefix = new byte[] {
				48,
				45,
				48,
				13,
				6,
				9,
				96,
				134,
				72,
				1,
				101,
				3,
				4,
				2,
				4,
				5,
				0,
				4,
				28};
		
		private static byte[] ripemd160Prefix = new byte[] {
				48,
				33,
				48,
				9,
				6,
				5,
				43,
				36,
				3,
				2,
				1,
				5,
				0,
				4,
				20};
		
		/// <summary>
		/// Compared by reference in SignPkcs1 and VerifyPkcs1, which leave its one byte out of the
		/// block and use it only as the expected digest length.
		/// </summary>
		private static byte[] md5Sha1Prefix = new byte[] {
				36};
		
		/// <summary>
		/// Empty prefix for raw digests; SignPkcs1 skips the length check for it. SignRawHash also
		/// passes it as the hash argument of SignPss, where, being neither string nor DigestBase,
		/// it makes ResolvePssHash choose the hash by digest length.
		/// </summary>
		private static byte[] noPrefix = new byte[0];
		
		/// <summary>
		/// Maps a digest object to its prefix by runtime type. Sha224Digest2 derives from
		/// Sha256Digest2, so its test must stay ahead of the Sha256Digest2 test, or a SHA-224
		/// digest would match the parent type and get the SHA-256 prefix. Any unlisted type throws
		/// CipherException.
		/// </summary>
		private static byte[] GetDigestInfoPrefix(DigestBase hash) {
			if (hash is Md5Digest2) {
				return md5Prefix;
			}
			if (hash is Md2Digest) {
				return md2Prefix;
			}
			if (hash is Sha1Digest3) {
				return sha1Prefix;
			}
			if (hash is Sha224Digest2) {
				return sha224Prefix;
			}
			if (hash is Sha256Digest2) {
				return sha256Prefix;
			}
			if (hash is Sha384Digest2) {
				return sha384Prefix;
			}
			if (hash is Sha512Digest) {
				return sha512Prefix;
			}
			if (hash is CombinedDigest) {
				return md5Sha1Prefix;
			}
			if (hash is Hasher160) {
				return ripemd160Prefix;
			}
			throw new CipherException("Unsupported hash.");
		}
		
		/// <summary>
		/// Name-based twin of the type-based lookup, used when only a digest and a hash name are
		/// given. Matching is case-insensitive through ToUpper; a null name selects the SHA-1
		/// prefix, both RIPEMD spellings map to one table, and an unknown name throws
		/// CipherException.
		/// </summary>
		private static byte[] GetDigestInfoPrefix(string hashName) {
			if ((hashName != null)) {
				hashName = hashName.ToUpper();
			}
			if (((hashName == null) || hashName.Equals("SHA1"))) {
				return sha1Prefix;
			}
			if (hashName.Equals("MD5")) {
				return md5Prefix;
			}
			if (hashName.Equals("MD2")) {
				return md2Prefix;
			}
			if (hashName.Equals("SHA256")) {
				return sha256Prefix;
			}
			if (hashName.Equals("SHA384")) {
				return sha384Prefix;
			}
			if (hashName.Equals("SHA512")) {
				return sha512Prefix;
			}
			if (hashName.Equals("SHA224")) {
				return sha224Prefix;
			}
			if ((hashName.Equals("RIPEMD160") || hashName.Equals("RIPEMD-160"))) {
				return ripemd160Prefix;
			}
			if (hashName.Equals("MD5SHA1")) {
				return md5Sha1Prefix;
			}
			throw new CipherException("Unsupported hash.");
		}

			/// <summary>
			/// Turns the caller's hash argument into a digest object: a string goes through
			/// CryptoHelper.CreateHashAlgorithm, a DigestBase is used as passed, null throws
			/// ArgumentNullException and any other type throws ArgumentException. The signing and
			/// verifying paths that hash data call this first, so a bad hash argument fails before
			/// any key field is read.
			/// </summary>
			private static DigestBase ResolveHash(object hashAlgorithm) {
			if ((hashAlgorithm == null)) {
				throw new System.ArgumentNullException("halg");
			}
			DigestBase hash;
			if ((hashAlgorithm is string)) {
				hash = CryptoHelper.CreateHashAlgorithm(((string)(hashAlgorithm)));
			}
			else {
				if ((hashAlgorithm is DigestBase)) {
					hash = ((DigestBase)(hashAlgorithm));
				}
				else {
					throw new System.ArgumentException("RSA requires a hash.");
				}
			}
			return hash;
		}
		
		public RsaCipher2() : 
				this(false) {
		}
		
		/// <summary>
		/// The legal range is 384 to 4096 bits in steps of 8, and 1024 bits is the size used when a
		/// key is generated before any import.
		/// </summary>
		public RsaCipher2(bool checkKeySize) {
			this.checkKeySize = checkKeySize;
			legalKeySizes = new KeySizeRange[] {
					new KeySizeRange(384, 4096, 8)};
			currentKeySize = 1024;
		}
		
		/// <summary>
		/// Raises the input to the public exponent modulo the modulus. The unsigned result is
		/// shorter than a full block when its high bytes are zero, so it is left-padded to
		/// currentKeySize/8 bytes; for a 1024-bit key a 126-byte result gets two leading zero
		/// bytes.
		/// </summary>
		private byte[] PublicTransform(byte[] input) {
			if (((this.modulus == null) || (exponent == null))) {
				throw new CipherException("RSA parameters not set (public key data missing).");
			}
			BigNumber value = new BigNumber(1, input);
			byte[] result = CryptoHelper.ToUnsignedBytes(value.ModPow(exponent, modulus));
			if ((result.Length < (currentKeySize / 8))) {
				byte[] padded = new byte[currentKeySize / 8];
				System.Array.Copy(result, 0, padded, (padded.Length - result.Length), result.Length);
				result = padded;
			}
			return result;
		}
		
		/// <summary>
		/// A private key is usable with D and the modulus, or with P, Q and InverseQ; this first
		/// check rejects a key that has neither.
		/// </summary>
		private byte[] PrivateTransform(byte[] input) {
			if (((privateExponent == null) || (modulus == null))) {
				if (((primeP == null) || ((primeQ == null) || (inverseQ == null)))) {
					throw new CipherException("RSA parameters not set (private key data missing).");
				}
			}
			BigNumber value = new BigNumber(1, input);
			byte[] result = null;
			// With all five CRT values the result comes from two half-size exponentiations:
			// resultP and resultQ are the input raised to DP mod P and to DQ mod Q, coefficient is
			// (resultP − resultQ)·InverseQ mod P, and resultQ + Q·coefficient is the value modulo
			// P·Q. Otherwise the single exponentiation with D over the modulus is used.
			if (((((this.exponentP != null) && (exponentQ != null)) && (primeP != null)) && ((primeQ != null) && (inverseQ != null)))) {
				BigNumber resultP = value.ModPow(this.exponentP, primeP);
				BigNumber resultQ = value.ModPow(exponentQ, primeQ);
				BigNumber coefficient = resultP.Subtract(resultQ).Multiply(inverseQ).Mod(primeP);
				BigNumber correction = primeQ.Multiply(coefficient);
				result = resultQ.Add(correction).ToByteArray();
			}
			else {
				if (((privateExponent != null) && (modulus != null))) {
					result = value.ModPow(privateExponent, modulus).ToByteArray();
				}
				else {
					throw new CipherException("RSA parameters not set (private key data missing).");
				}
			}
			// One leading zero byte is removed, so the output is never padded to key length;
			// callers pad it back (SignPkcs1, SignPss, DecryptOaep) or, like DecryptPkcs1, read
			// decrypted[0] as the type byte.
			if ((result[0] == 0)) {
				byte[] trimmed = new byte[result.Length - 1];
				System.Array.Copy(result, 1, trimmed, 0, trimmed.Length);
				result = trimmed;
			}
			return result;
		}
		
		/// <summary>
		/// Reverses EncryptOaep: the private result is right-aligned in a keyLength block, the seed
		/// is unmasked with mask output from the masked data block, the data block with mask output
		/// from the seed, and the block is checked for a zero first byte, the label hash and the
		/// 0x01 separator before the bytes after the separator are returned. With no hashAlgorithm
		/// the digest length is 20 and SHA-1 hashes a non-empty label.
		/// </summary>
		internal byte[] DecryptOaep(byte[] data, byte[] label, object hashAlgorithm, string maskHashName) {
			if ((data == null)) {
				throw new ArgumentNullException("rgb");
			}
			if ((modulus == null)) {
				throw new CipherException("RSA parameters not set.");
			}
			int hashLength = 20;
			DigestBase hash = null;
			if ((hashAlgorithm != null)) {
				hash = ResolveHash(hashAlgorithm);
				hashLength = (CryptoHelper.GetHashSizeBits(hash) / 8);
			}
			// keyLength is the modulus size in whole bytes; a 1024-bit modulus gives 128, and with
			// a 20-byte hash the block must hold at least 2·20+2 = 42 bytes.
			int keyLength = ((modulus.BitLength() + 7) / 8);
			if ((keyLength < ((2 * hashLength) 
						+ 2))) {
				throw new CipherException("RSA key too short.");
			}
			// A result longer than the modulus cannot fit the block; a shorter one is
			// right-aligned so its lost leading zeros come back as zero bytes.
			byte[] decrypted = PrivateTransform(data);
			if ((decrypted.Length > keyLength)) {
				throw new CipherException("Invalid cipher text length.");
			}
			byte[] block = new byte[keyLength];
			System.Array.Copy(decrypted, 0, block, (keyLength - decrypted.Length), decrypted.Length);
			CounterHashDeriver maskGenerator = new CounterHashDeriver();
			// Any exception from SetHashName is ignored and decoding continues with the generator
			// as it stands.
			if (!StringUtilities.IsNullOrEmpty(maskHashName)) {
				try {
					maskGenerator.SetHashName(maskHashName);
				}
				catch (Exception) {
				}
			}
			// The data block is everything after byte 0 and the masked seed: for keyLength 128 and
			// hashLength 20 it spans block bytes 21..127, 107 bytes.
			byte[] dataBlock = new byte[(keyLength - hashLength) 
				- 1];
			System.Array.Copy(block, (hashLength + 1), dataBlock, 0, (keyLength - hashLength) 
				- 1);
			byte[] seedMask = maskGenerator.Transform(dataBlock, hashLength);
			byte[] seed = new byte[hashLength];
			int i = 0;
			while ((i < hashLength)) {
				seed[i] = ((byte)((block[(i + 1)] ^ seedMask[i])));
				i = (i + 1);
			}
			byte[] dataBlockMask = maskGenerator.Transform(seed, dataBlock.Length);
			i = 0;
			while ((i < dataBlock.Length)) {
				dataBlock[i] = ((byte)((dataBlock[i] ^ dataBlockMask[i])));
				i = (i + 1);
			}
			// Failures are folded into check by OR instead of returning early, so the first byte,
			// the label hash and the separator all feed one final test and one exception message.
			int check = block[0];
			byte[] labelHash = null;
			// Lengths other than 20, 28, 32, 48 and 64 fall back to the 20-byte table.
			if (((label == null) 
						|| (label.Length == 0))) {
				if ((hashLength == 20)) {
					labelHash = emptyLabelHashSha1;
				}
				else {
					if ((hashLength == 28)) {
						labelHash = emptyLabelHashSha224;
					}
					else {
						if ((hashLength == 32)) {
							labelHash = emptyLabelHashSha256;
						}
						else {
							if ((hashLength == 48)) {
								labelHash = emptyLabelHashSha384;
							}
							else {
								if ((hashLength == 64)) {
									labelHash = emptyLabelHashSha512;
								}
								else {
									labelHash = emptyLabelHashSha1;
								}
							}
						}
					}
				}
			}
			else {
				if ((hash != null)) {
					labelHash = hash.ComputeHash(label);
				}
				else {
					labelHash = CryptoHelper.CreateHashAlgorithm("SHA1").ComputeHash(label);
				}
			}
			i = 0;
			while ((i < hashLength)) {
				check = (check | (dataBlock[i] ^ labelHash[i]));
				i = (i + 1);
			}
			// Skips the zero padding after the label hash. The bound keyLength−hashLength−2 is the
			// last index of the data block, so i stays in range even when every byte is zero, and
			// the byte at i must then be the 0x01 separator.
			i = hashLength;
			while ((i < (((keyLength - hashLength) 
							- 2)))) {
				if ((dataBlock[i] != 0)) {
					break;
				}
				i = (i + 1);
			}
			check = (check | (dataBlock[i] ^ 1));
			if ((check != 0)) {
				throw new CipherException("Invalid cipher text length.");
			}
			// The message starts after the separator: with keyLength 128, hashLength 20 and the
			// separator at index 96, the message is data block bytes 97..106, 10 bytes.
			i = (i + 1);
			byte[] message = new byte[dataBlock.Length - i];
			System.Array.Copy(dataBlock, i, message, 0, (dataBlock.Length - i));
			return message;
		}
		
		/// <summary>
		/// Checks the block EncryptPkcs1 builds: a type byte of at most 2, at least eight non-zero
		/// padding bytes, a zero separator, then the message. decrypted[0] is read as the type byte
		/// and padding starts at index 1.
		/// </summary>
		internal byte[] DecryptPkcs1(byte[] data) {
			if ((data == null)) {
				throw new System.ArgumentNullException("rgb");
			}
			if ((modulus == null)) {
				throw new CipherException("RSA parameters not set.");
			}
			int keyLength = ((modulus.BitLength() + 7) / 8);
			if ((keyLength < 11)) {
				throw new CipherException("RSA key too short to decrypt message.");
			}
			byte[] decrypted = PrivateTransform(data);
			if ((decrypted.Length > keyLength)) {
				throw new CipherException("Invalid cipher text length.");
			}
			if (((decrypted[0] & 255) > 2)) {
				throw new CipherException("Invalid cipher text. The data may not have been encrypted with the public key corresponding to the specified private key data.");
			}
			// index ends on the first zero after the type byte. Example: a 128-byte key and a
			// 10-byte message give a 127-byte decrypted value with the type byte at 0, padding at
			// 1..115 and the zero at 116, so the message is bytes 117..126.
			int index = 1;
			while (((index < decrypted.Length) 
						&& (decrypted[index] != 0))) {
				index = (index + 1);
			}
			// An index below 9 means fewer than eight padding bytes; an index equal to the length
			// means no separator was found.
			if ((index < 9)) {
				throw new CipherException("Invalid cipher text. The data may not have been encrypted with the public key corresponding to the specified private key data.");
			}
			if ((index == decrypted.Length)) {
				throw new CipherException("Invalid cipher text. The data may not have been encrypted with the public key corresponding to the specified private key data.");
			}
			byte[] message = new byte[decrypted.Length - index 
				- 1];
			System.Array.Copy(decrypted, (index + 1), message, 0, message.Length);
			return message;
		}
		
		/// <summary>
		/// Decrypts with no label, the default 20-byte digest length and the generator's own mask
		/// hash on the OAEP path.
		/// </summary>
		public byte[] Decrypt(byte[] data, bool useOaep) {
			return this.DecryptWithOptions(data, useOaep, null, null, null);
		}
		
		public byte[] DecryptWithOptions(byte[] data, bool useOaep, byte[] label, object hashAlgorithm, string maskHashName) {
			if (useOaep) {
				return DecryptOaep(data, label, hashAlgorithm, maskHashName);
			}
			return this.DecryptPkcs1(data);
		}
		
		public override byte[] EncryptBytes(byte[] data) {
			return this.DecryptPkcs1(data);
		}
		
		/// <summary>
		/// Builds the data block as label hash, padding, 0x01, message; masks it with mask output
		/// from a random seed, masks the seed with mask output from the masked block, and lays out
		/// a zero byte, the masked seed and the masked block in one keyLength block for
		/// PublicTransform. The message may be at most keyLength−2·hashLength−2 bytes: 86 for a
		/// 128-byte key with a 20-byte hash.
		/// </summary>
		internal byte[] EncryptOaep(byte[] data, byte[] padding, RandomNumberGenerator random, byte[] label, object hashAlgorithm, string maskHashName) {
			if ((data == null)) {
				throw new ArgumentNullException("rgb");
			}
			if ((modulus == null)) {
				throw new CipherException("RSA parameters not set.");
			}
			int hashLength = 20;
			DigestBase hash = null;
			if ((hashAlgorithm != null)) {
				hash = ResolveHash(hashAlgorithm);
				hashLength = (CryptoHelper.GetHashSizeBits(hash) / 8);
			}
			int keyLength = ((modulus.BitLength() + 7) / 8);
			if ((data.Length > ((keyLength - (2 * hashLength)) 
						- 2))) {
				throw new CipherException("Message too long.");
			}
			byte[] dataBlock = new byte[(keyLength - hashLength) 
				- 1];
			byte[] labelHash = null;
			if (((label == null) 
						|| (label.Length == 0))) {
				if ((hashLength == 20)) {
					labelHash = emptyLabelHashSha1;
				}
				else {
					if ((hashLength == 28)) {
						labelHash = emptyLabelHashSha224;
					}
					else {
						if ((hashLength == 32)) {
							labelHash = emptyLabelHashSha256;
						}
						else {
							if ((hashLength == 48)) {
								labelHash = emptyLabelHashSha384;
							}
							else {
								if ((hashLength == 64)) {
									labelHash = emptyLabelHashSha512;
								}
								else {
									labelHash = emptyLabelHashSha1;
								}
							}
						}
					}
				}
			}
			else {
				if ((hash != null)) {
					labelHash = hash.ComputeHash(label);
				}
				else {
					labelHash = CryptoHelper.CreateHashAlgorithm("SHA1").ComputeHash(label);
				}
			}
			int offset = 0;
			System.Array.Copy(labelHash, 0, dataBlock, offset, labelHash.Length);
			offset = (offset + hashLength);
			// paddingLength fills the gap so the parts sum exactly to the data block: for
			// keyLength 128, hashLength 20 and a 10-byte message it is 76, and 20 + 76 + 1 + 10 =
			// 107. The padding stays zero unless a padding array is passed, whose first
			// paddingLength bytes at most are copied in.
			int paddingLength = (((keyLength - data.Length) 
						- (2 * hashLength)) 
						- 2);
			if (((paddingLength > 0) 
						&& (padding != null))) {
				if ((padding.Length <= paddingLength)) {
					System.Array.Copy(padding, 0, dataBlock, offset, padding.Length);
				}
				else {
					System.Array.Copy(padding, 0, dataBlock, offset, paddingLength);
				}
			}
			offset = (offset + paddingLength);
			dataBlock[offset] = 1;
			offset = (offset + 1);
			System.Array.Copy(data, 0, dataBlock, offset, data.Length);
			CounterHashDeriver maskGenerator = new CounterHashDeriver();
			if (!StringUtilities.IsNullOrEmpty(maskHashName)) {
				try {
					maskGenerator.SetHashName(maskHashName);
				}
				catch (Exception) {
				}
			}
			// The seed is hashLength random bytes from the caller's generator. The data block is
			// masked first because the seed mask is derived from the masked block, the order
			// DecryptOaep undoes in reverse.
			byte[] seed = CryptoHelper.GetRandomBytes(random, hashLength);
			byte[] dataBlockMask = maskGenerator.Transform(seed, dataBlock.Length);
			int i = 0;
			while ((i < dataBlock.Length)) {
				dataBlock[i] = ((byte)((dataBlock[i] ^ dataBlockMask[i])));
				i = (i + 1);
			}
			byte[] seedMask = maskGenerator.Transform(dataBlock, hashLength);
			i = 0;
			while ((i < hashLength)) {
				seed[i] = ((byte)((seed[i] ^ seedMask[i])));
				i = (i + 1);
			}
			byte[] block = new byte[keyLength];
			System.Array.Copy(seed, 0, block, 1, hashLength);
			System.Array.Copy(dataBlock, 0, block, (hashLength + 1), dataBlock.Length);
			return PublicTransform(block);
		}
		
		/// <summary>
		/// Builds a keyLength block of 0, 2, non-zero random padding, 0 and the message, then
		/// encrypts it with the public key; the limit of keyLength−11 message bytes leaves at least
		/// eight padding bytes.
		/// </summary>
		internal byte[] EncryptPkcs1(byte[] data, RandomNumberGenerator random) {
			if ((data == null)) {
				throw new System.ArgumentNullException("rgb");
			}
			if ((modulus == null)) {
				throw new CipherException("RSA parameters not set.");
			}
			int keyLength = ((modulus.BitLength() + 7) / 8);
			if ((data.Length > (keyLength - 11))) {
				throw new CipherException("Message too long.");
			}
			byte[] block = new byte[keyLength];
			block[1] = 2;
			// Random bytes cover indices 2 through keyLength−data.Length−2, and the loop turns any
			// zero there into 1, since a zero would be read as the separator; the byte at
			// keyLength−data.Length−1 stays zero as the real separator.
			CryptoHelper.FillRandomBytesRange(block, 2, (keyLength - data.Length) 
							- 3);
			for (int i = 2; (i 
						< (((keyLength - data.Length) 
						- 1))); i = (i + 1)) {
				if ((block[i] == 0)) {
					block[i] = 1;
				}
			}
			System.Array.Copy(data, 0, block, (keyLength - data.Length), data.Length);
			return PublicTransform(block);
		}
		
			/// <summary>
			/// Encrypts with no label, the default 20-byte digest length and the generator's own
			/// mask hash on the OAEP path.
			/// </summary>
			public byte[] Encrypt(byte[] data, bool useOaep) {
			return this.EncryptWithOptions(data, useOaep, null, null, null);
		}
		
			/// <summary>
			/// Each call draws randomness from a new SecureRandomSource2, and OAEP gets no caller
			/// padding bytes.
			/// </summary>
			public byte[] EncryptWithOptions(byte[] data, bool useOaep, byte[] label, object hashAlgorithm, string maskHashName) {
			if (useOaep) {
				return EncryptOaep(data, null, new SecureRandomSource2(), label, hashAlgorithm, maskHashName);
			}
			return EncryptPkcs1(data, new SecureRandomSource2());
		}
		
		public override byte[] DecryptBytes(byte[] data) {
			return EncryptPkcs1(data, new SecureRandomSource2());
		}
		
		/// <summary>
		/// A keyless instance generates with GenerateKeyPairFast unless skipKeyGeneration is set;
		/// in that case it reaches ExportKeyParameters still keyless, which generates with
		/// GenerateKeyPair instead.
		/// </summary>
		public RSAParameters ExportParameters(bool includePrivateParameters, bool skipKeyGeneration) {
			if (((this.modulus == null) 
						&& !skipKeyGeneration)) {
				GenerateKeyPairFast();
			}
			return ExportKeyParameters(includePrivateParameters);
		}
		
		/// <summary>
		/// Creates a key with GenerateKeyPair when none is loaded, then writes each field as
		/// unsigned bytes through CryptoHelper.ToUnsignedBytes; private fields are written only
		/// when requested.
		/// </summary>
		public override RSAParameters ExportKeyParameters(bool includePrivateParameters) {
			if ((modulus == null)) {
				GenerateKeyPair();
			}
			RSAParameters parameters = new RSAParameters();
			parameters.Modulus = CryptoHelper.ToUnsignedBytes(modulus);
			parameters.Exponent = CryptoHelper.ToUnsignedBytes(exponent);
			if (includePrivateParameters) {
				parameters.P = CryptoHelper.ToUnsignedBytes(primeP);
				parameters.Q = CryptoHelper.ToUnsignedBytes(primeQ);
				parameters.DP = CryptoHelper.ToUnsignedBytes(exponentP);
				parameters.DQ = CryptoHelper.ToUnsignedBytes(exponentQ);
				parameters.InverseQ = CryptoHelper.ToUnsignedBytes(inverseQ);
				parameters.D = CryptoHelper.ToUnsignedBytes(privateExponent);
			}
			return parameters;
		}
		
		/// <summary>
		/// Validation, including the optional key-size check, runs before any field is assigned, so
		/// a rejected modulus, exponent or D leaves the previous key in place. After that the whole
		/// key is replaced: CRT fields are cleared and rebuilt, with DP and DQ derived as D mod
		/// (P−1) and D mod (Q−1), and InverseQ as Q⁻¹ mod P, when they are absent or empty.
		/// </summary>
		public override void ImportKeyParameters(RSAParameters parameters) {
			BigNumber newModulus = null;
			BigNumber newExponent = null;
			BigNumber newPrivateExponent = null;
			if ((parameters.Modulus == null)) {
				throw new CipherException("Missing RSA parameter: Modulus.");
			}
			newModulus = new BigNumber(1, parameters.Modulus);
			if (newModulus.Equals(BigNumber.Zero)) {
				throw new CipherException("Invalid RSA parameter: Modulus cannot be zero.");
			}
			if (((parameters.Exponent == null) 
						&& (parameters.D == null))) {
				throw new CipherException("Missing RSA parameters: Public or Private exponent must be present.");
			}
			if ((parameters.Exponent != null)) {
				newExponent = new BigNumber(1, parameters.Exponent);
				if (newExponent.Equals(BigNumber.Zero)) {
					throw new CipherException("Invalid RSA parameter: Exponent cannot be zero.");
				}
			}
			if ((parameters.D != null)) {
				newPrivateExponent = new BigNumber(1, parameters.D);
				if (newPrivateExponent.Equals(BigNumber.Zero)) {
					throw new CipherException("Invalid RSA paramete: D cannot be zero.");
				}
			}
			if ((checkKeySize && !CryptoHelper.IsValidKeySize(legalKeySizes, newModulus.BitLength()))) {
				CryptoHelper.ThrowInvalidKeySize(legalKeySizes);
			}
			// currentKeySize follows the imported modulus and sets the output width of
			// PublicTransform: a 2048-bit modulus makes public results 256 bytes.
			currentKeySize = newModulus.BitLength();
			modulus = newModulus;
			exponent = newExponent;
			privateExponent = newPrivateExponent;
			primeP = null;
			primeQ = null;
			exponentP = null;
			exponentQ = null;
			inverseQ = null;
			if (((parameters.P != null) 
						&& (parameters.P.Length != 0))) {
				primeP = new BigNumber(1, parameters.P);
			}
			if (((parameters.Q != null) 
						&& (parameters.Q.Length != 0))) {
				primeQ = new BigNumber(1, parameters.Q);
			}
			if (((parameters.DP != null) 
						&& (parameters.DP.Length != 0))) {
				exponentP = new BigNumber(1, parameters.DP);
			}
			else {
				if (((privateExponent != null) 
							&& (primeP != null))) {
					exponentP = privateExponent.Mod(primeP.Subtract(BigNumber.One));
				}
			}
			if (((parameters.DQ != null) 
						&& (parameters.DQ.Length != 0))) {
				exponentQ = new BigNumber(1, parameters.DQ);
			}
			else {
				if (((privateExponent != null) 
							&& (primeQ != null))) {
					exponentQ = privateExponent.Mod(primeQ.Subtract(BigNumber.One));
				}
			}
			if (((parameters.InverseQ != null) 
						&& (parameters.InverseQ.Length != 0))) {
				inverseQ = new BigNumber(1, parameters.InverseQ);
			}
			else {
				if (((this.primeP != null) 
							&& (primeQ != null))) {
					inverseQ = primeQ.ModInverse(primeP);
				}
			}
		}
		
		/// <summary>
		/// Builds the block 0, 1, 0xFF padding, 0, prefix, digest and applies the private key. The
		/// last prefix byte must equal the digest length, and the key needs room for prefix, digest
		/// and eleven bytes of framing.
		/// </summary>
		private byte[] SignPkcs1(byte[] hash, byte[] prefix) {
			if ((hash == null)) {
				throw new System.ArgumentNullException("rgbHash");
			}
			if (((prefix.Length != 0) 
						&& (hash.Length != prefix[(prefix.Length - 1)]))) {
				throw new CipherException("Hash size invalid.");
			}
			if ((modulus == null)) {
				throw new CipherException("RSA parameters not set.");
			}
			int keyLength = ((modulus.BitLength() + 7) / 8);
			if ((keyLength < (((prefix.Length + hash.Length) 
						+ 11)))) {
				throw new CipherException("RSA key too short to sign message.");
			}
			byte[] block = new byte[keyLength];
			block[1] = 1;
			byte[] signature;
			// For md5Sha1Prefix the prefix is not written: 0xFF fills indices
			// 2..keyLength−hash.Length−2, a zero follows and the digest takes the last hash.Length
			// bytes. For 128 bytes and a 36-byte digest that is 0xFF at 2..90, zero at 91 and the
			// digest at 92..127.
			if ((prefix != md5Sha1Prefix)) {
				// prefixOffset is where the prefix starts, and 0xFF stops two bytes earlier so
				// that prefixOffset−1 stays the zero separator. With an empty prefix and a 20-byte
				// digest in 128 bytes: 0xFF at 2..106, zero at 107, digest at 108..127.
				int prefixOffset = ((keyLength - prefix.Length) - hash.Length);
				for (int i = 2; (i 
							< (prefixOffset - 1)); i = (i + 1)) {
					block[i] = 255;
				}
				System.Array.Copy(prefix, 0, block, prefixOffset, prefix.Length);
				System.Array.Copy(hash, 0, block, (prefixOffset + prefix.Length), hash.Length);
			}
			else {
				int paddingEnd = ((keyLength - hash.Length) - 3);
				for (int i = 2; (i 
							< (paddingEnd + 2)); i = (i + 1)) {
					block[i] = 255;
				}
				System.Array.Copy(hash, 0, block, (paddingEnd + 3), hash.Length);
			}
			signature = PrivateTransform(block);
			return PadLeft(signature, keyLength);
		}
		
		/// <summary>
		/// Right-aligns data in a zero-filled array of the given length; an array already that long
		/// or longer is returned as is, not truncated.
		/// </summary>
		private byte[] PadLeft(byte[] data, int length) {
			if ((data.Length < length)) {
				byte[] padded = new byte[length];
				System.Array.Copy(data, 0, padded, (((length - data.Length))), data.Length);
				data = padded;
			}
			return data;
		}
		
		/// <summary>
		/// The hash of a PSS signature: the named one, or for a bare digest the SHA-2 or SHA-1
		/// hash of its length.
		/// </summary>
		private static DigestBase ResolvePssHash(byte[] hash, object hashAlgorithm) {
			if (hashAlgorithm is string || hashAlgorithm is DigestBase) {
				return ResolveHash(hashAlgorithm);
			}
			switch (hash.Length) {
				case 32:
					return CryptoHelper.CreateHashAlgorithm("SHA256");
				case 48:
					return CryptoHelper.CreateHashAlgorithm("SHA384");
				case 64:
					return CryptoHelper.CreateHashAlgorithm("SHA512");
				default:
					return CryptoHelper.CreateHashAlgorithm("SHA1");
			}
		}
		
		private static CounterHashDeriver CreatePssMask(string maskHashName) {
			CounterHashDeriver mask = new CounterHashDeriver();
			if (!StringUtilities.IsNullOrEmpty(maskHashName)) {
				mask.SetHashName(maskHashName);
			}
			return mask;
		}
		
		/// <summary>
		/// EMSA-PSS encoding (RFC 8017, 9.1.1) of the digest into emBits bits; a negative salt
		/// length takes the length of the digest.
		/// </summary>
		private byte[] EncodePss(byte[] hash, object hashAlgorithm, string maskHashName, int emBits, int saltLength, RandomNumberGenerator random) {
			DigestBase digest = ResolvePssHash(hash, hashAlgorithm);
			// hashLength comes from the supplied digest, and the sizes below assume the resolved
			// hash yields the same length, since h is copied into the hashLength bytes before the
			// final byte.
			int hashLength = hash.Length;
			int saltBytes = (saltLength < 0) ? hashLength : saltLength;
			int emLength = (emBits + 7) / 8;
			if (emLength < hashLength + saltBytes + 2) {
				throw new CipherException("Encoding error: the key is too short for the hash and salt.");
			}
			byte[] salt = CryptoHelper.GetRandomBytes(random, saltBytes);
			// The hashed input is eight zero bytes, the digest and the salt; its hash h both ends
			// the encoding and seeds the mask, tying the salt to the digest.
			byte[] prefixed = new byte[8 + hashLength + saltBytes];
			System.Array.Copy(hash, 0, prefixed, 8, hashLength);
			System.Array.Copy(salt, 0, prefixed, 8 + hashLength, saltBytes);
			byte[] h = digest.ComputeHash(prefixed);
			// block holds zero padding, a single 1 and the salt, filling everything before h and
			// the final byte. Example: emLength 128 with a 32-byte digest and salt gives a 95-byte
			// block with the 1 at index 62 and the salt at 63..94.
			byte[] block = new byte[emLength - hashLength - 1];
			block[block.Length - saltBytes - 1] = 1;
			System.Array.Copy(salt, 0, block, block.Length - saltBytes, saltBytes);
			byte[] mask = CreatePssMask(maskHashName).Transform(h, block.Length);
			for (int i = 0; i < block.Length; i++) {
				block[i] = (byte)(block[i] ^ mask[i]);
			}
			// Clears the high 8·emLength−emBits bits of the first byte; for a 1024-bit modulus
			// emBits is 1023, so one bit is cleared and the encoding stays below the modulus.
			block[0] &= (byte)(0xFF >> (8 * emLength - emBits));
			byte[] encoded = new byte[emLength];
			System.Array.Copy(block, 0, encoded, 0, block.Length);
			System.Array.Copy(h, 0, encoded, block.Length, h.Length);
			encoded[emLength - 1] = 0xBC;
			return encoded;
		}
		
		/// <summary>
		/// EMSA-PSS verification (RFC 8017, 9.1.2) of the encoded block against the digest. The
		/// block may carry a leading zero byte when emBits is a multiple of 8.
		/// </summary>
		private bool VerifyPssEncoding(byte[] hash, byte[] encoded, object hashAlgorithm, string maskHashName, int emBits, int saltLength) {
			DigestBase digest = ResolvePssHash(hash, hashAlgorithm);
			int hashLength = hash.Length;
			int emLength = (emBits + 7) / 8;
			// Extra leading bytes, such as the one in a 129-byte padded block for a 1025-bit
			// modulus where emLength is 128, must all be zero and are then dropped.
			if (encoded.Length > emLength) {
				for (int i = 0; i < encoded.Length - emLength; i++) {
					if (encoded[i] != 0) {
						return false;
					}
				}
				byte[] trimmed = new byte[emLength];
				System.Array.Copy(encoded, encoded.Length - emLength, trimmed, 0, emLength);
				encoded = trimmed;
			}
			if (encoded.Length != emLength || emLength < hashLength + 2 || encoded[emLength - 1] != 0xBC) {
				return false;
			}
			byte[] block = new byte[emLength - hashLength - 1];
			byte[] h = new byte[hashLength];
			System.Array.Copy(encoded, 0, block, 0, block.Length);
			System.Array.Copy(encoded, block.Length, h, 0, hashLength);
			// The bits EncodePss cleared must be zero before unmasking, and are cleared again
			// afterwards because the mask can set them.
			int topMask = 0xFF >> (8 * emLength - emBits);
			if ((block[0] & ~topMask) != 0) {
				return false;
			}
			byte[] mask = CreatePssMask(maskHashName).Transform(h, block.Length);
			for (int i = 0; i < block.Length; i++) {
				block[i] = (byte)(block[i] ^ mask[i]);
			}
			block[0] &= (byte)topMask;
			// The separator is the first non-zero byte of the unmasked block and must be 1;
			// everything after it is salt, so the salt length is recovered rather than assumed and
			// is checked only when saltLength is not negative.
			int separator = 0;
			while (separator < block.Length && block[separator] == 0) {
				separator++;
			}
			if (separator == block.Length || block[separator] != 1) {
				return false;
			}
			int saltBytes = block.Length - separator - 1;
			if (saltLength >= 0 && saltBytes != saltLength) {
				return false;
			}
			byte[] prefixed = new byte[8 + hashLength + saltBytes];
			System.Array.Copy(hash, 0, prefixed, 8, hashLength);
			System.Array.Copy(block, separator + 1, prefixed, 8 + hashLength, saltBytes);
			byte[] expected = digest.ComputeHash(prefixed);
			// Acceptance rests on recomputing h from the digest and the recovered salt; the
			// comparison stops at the first differing byte.
			for (int i = 0; i < hashLength; i++) {
				if (expected[i] != h[i]) {
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Encodes into modulus bits − 1 bits, applies the private key and pads to keyLength; a
		/// null or empty mask hash name is rejected before the digest or key is looked at.
		/// </summary>
		private byte[] SignPss(byte[] hash, object hashAlgorithm, string maskHashName, int saltLength, RandomNumberGenerator random) {
			if (((maskHashName == null) 
						|| (maskHashName.Length == 0))) {
				throw new ArgumentNullException("mgf1HashAlg");
			}
			if ((hash == null)) {
				throw new ArgumentNullException("rgbHash");
			}
			if ((modulus == null)) {
				throw new CipherException("RSA parameters not set.");
			}
			byte[] encoded = EncodePss(hash, hashAlgorithm, maskHashName, (modulus.BitLength() - 1), saltLength, random);
			byte[] signature = PrivateTransform(encoded);
			int keyLength = ((modulus.BitLength() + 7) / 8);
			return PadLeft(signature, keyLength);
		}
		
		/// <summary>
		/// The prefix comes from the digest object's type, and the signature covers the whole
		/// array.
		/// </summary>
		public byte[] SignData(byte[] data, object hashAlgorithm) {
			DigestBase hash = ResolveHash(hashAlgorithm);
			return SignPkcs1(hash.ComputeHash(data), GetDigestInfoPrefix(hash));
		}
		
		/// <summary>
		/// saltLength 0 is passed but not used on this non-PSS path.
		/// </summary>
		public byte[] SignSegment(byte[] data, int offset, int count, object hashAlgorithm) {
			return SignSegmentCore(data, offset, count, hashAlgorithm, false, "", 0);
		}
		
		/// <summary>
		/// A salt length of −1 makes EncodePss use a salt as long as the digest.
		/// </summary>
		public byte[] SignSegmentWithOptions(byte[] data, int offset, int count, object hashAlgorithm, bool usePss, string maskHashName) {
			return SignSegmentCore(data, offset, count, hashAlgorithm, usePss, maskHashName, -1);
		}
		
		/// <summary>
		/// The same hashAlgorithm argument goes on to SignPss, where it decides the hash used
		/// inside the PSS encoding.
		/// </summary>
		public byte[] SignSegmentCore(byte[] data, int offset, int count, object hashAlgorithm, bool usePss, string maskHashName, int saltLength) {
			DigestBase hash = ResolveHash(hashAlgorithm);
			if (usePss) {
				return SignPss(hash.ComputeHash(data, offset, count), hashAlgorithm, maskHashName, saltLength, new SecureRandomSource2());
			}
			return SignPkcs1(hash.ComputeHash(data, offset, count), GetDigestInfoPrefix(hash));
		}
		
		/// <summary>
		/// An IOException raised while hashing the stream is rethrown as CipherException; other
		/// exceptions pass through.
		/// </summary>
		public byte[] SignStream(ByteStream2 input, object hashAlgorithm) {
			DigestBase hash = ResolveHash(hashAlgorithm);
			try {
				return SignPkcs1(hash.ComputeHash(input), GetDigestInfoPrefix(hash));
			}
			catch (IOException) {
				throw new CipherException("Cannot read from input stream.");
			}
		}
		
		public byte[] SignHashByName(byte[] hash, string hashName) {
			return SignPkcs1(hash, GetDigestInfoPrefix(hashName));
		}
		
		/// <summary>
		/// The digest is taken as given; hashName only picks the prefix, or the PSS hash when
		/// usePss is set.
		/// </summary>
		public byte[] SignHashWithOptions(byte[] hash, string hashName, bool usePss, string maskHashName, int saltLength) {
			if (usePss) {
				return SignPss(hash, hashName, maskHashName, saltLength, new SecureRandomSource2());
			}
			return SignPkcs1(hash, GetDigestInfoPrefix(hashName));
		}
		
		/// <summary>
		/// For PKCS#1 v1.5 the digest is placed with no prefix; for PSS the byte-array noPrefix
		/// stands in for the hash argument, so ResolvePssHash picks SHA-256, SHA-384, SHA-512 or
		/// SHA-1 by digest length.
		/// </summary>
		public byte[] SignRawHash(byte[] hash, bool usePss, string maskHashName, int saltLength) {
			if (usePss) {
				return SignPss(hash, noPrefix, maskHashName, saltLength, new SecureRandomSource2());
			}
			return SignPkcs1(hash, noPrefix);
		}
		
		/// <summary>
		/// Signs the digest bytes as they are, PKCS#1 v1.5 without a prefix.
		/// </summary>
		public byte[] SignDefault(byte[] hash) {
			return SignRawHash(hash, false, "", -1);
		}
		
		/// <summary>
		/// Only signatures exactly keyLength bytes long are accepted, so a short or long array
		/// throws rather than returning false; the public result is padded back to keyLength before
		/// decoding.
		/// </summary>
		private bool VerifyPss(byte[] hash, object hashAlgorithm, string maskHashName, byte[] signature, int saltLength) {
			if ((hash == null)) {
				throw new ArgumentNullException("rgbHash");
			}
			if ((signature == null)) {
				throw new ArgumentNullException("rgbSignature");
			}
			if (((maskHashName == null) 
						|| (maskHashName.Length == 0))) {
				throw new ArgumentNullException("mgf1HashAlg");
			}
			if ((modulus == null)) {
				throw new CipherException("RSA parameters not set.");
			}
			int keyLength = ((modulus.BitLength() + 7) / 8);
			if ((signature.Length != keyLength)) {
				throw new CipherException("Invalid signature.");
			}
			byte[] decoded = PublicTransform(signature);
			return VerifyPssEncoding(hash, PadLeft(decoded, keyLength), hashAlgorithm, maskHashName, (modulus.BitLength() - 1), saltLength);
		}
		
		/// <summary>
		/// Rebuilds the layout SignPkcs1 writes and compares it byte by byte, returning false at
		/// the first mismatch. prefix must be non-empty because its last byte is read as the
		/// expected digest length; both prefix lookups return a non-empty table or throw.
		/// </summary>
		private bool VerifyPkcs1(byte[] hash, byte[] prefix, byte[] signature, bool strict) {
			if ((hash == null)) {
				throw new System.ArgumentNullException("rgbHash");
			}
			if ((signature == null)) {
				throw new System.ArgumentNullException("rgbSignature");
			}
			if ((hash.Length != prefix[(prefix.Length - 1)])) {
				throw new CipherException("Invalid hash size.");
			}
			if ((modulus == null)) {
				throw new CipherException("RSA parameters not set.");
			}
			int keyLength = ((modulus.BitLength() + 7) / 8);
			if ((keyLength < (((prefix.Length + hash.Length) 
						+ 11)))) {
				throw new CipherException("RSA key too short to decrypt message.");
			}
			byte[] decoded = PublicTransform(signature);
			decoded = PadLeft(decoded, keyLength);
			if (((decoded[0] != 0) 
						|| (decoded[1] != 1))) {
				return false;
			}
			// offset is the index of the zero separator: for 128 bytes, a 15-byte prefix and a
			// 20-byte digest it is 92, so 0xFF is checked at 2..91.
			int offset = (((keyLength - prefix.Length) 
						- hash.Length) - 1);
			int i = 2;
			while ((i < offset)) {
				if ((decoded[i] != 255)) {
					return false;
				}
				i = (i + 1);
			}
			// In strict mode the separator and each prefix byte are compared; otherwise, and for
			// md5Sha1Prefix, both are stepped over unchecked and only the padding and digest
			// decide. For md5Sha1Prefix this lands on the digest in the last hash.Length bytes,
			// where SignPkcs1 wrote it.
			if ((strict && (prefix != md5Sha1Prefix))) {
				if ((decoded[offset] != 0)) {
					return false;
				}
				offset = (offset + 1);
				int j = 0;
				while ((j < prefix.Length)) {
					if ((decoded[((offset + j))] != prefix[j])) {
						return false;
					}
					j = (j + 1);
				}
			}
			else {
				offset = (offset + 1);
			}
			offset = (offset + prefix.Length);
			int k = 0;
			while ((k < hash.Length)) {
				if ((decoded[offset] != hash[k])) {
					return false;
				}
				k = (k + 1);
				offset = (offset + 1);
			}
			return true;
		}
		
			/// <summary>
			/// Strict PKCS#1 v1.5 check; salt length 0 is not used on this path.
			/// </summary>
			public bool VerifyData(byte[] data, object hashAlgorithm, byte[] signature) {
			return VerifyCore(data, hashAlgorithm, signature, false, null, 0, true);
		}
		
		public bool VerifyWithOptions(byte[] data, object hashAlgorithm, byte[] signature, bool usePss, string maskHashName) {
			// −1 accepts any PSS salt length, while a non-negative saltLength in the next method
			// demands exactly that length.
			return VerifyCore(data, hashAlgorithm, signature, usePss, maskHashName, -1, true);
		}
		
		public bool VerifyWithSaltLength(byte[] data, object hashAlgorithm, byte[] signature, bool usePss, string maskHashName, int saltLength) {
			return VerifyCore(data, hashAlgorithm, signature, usePss, maskHashName, saltLength, true);
		}
		
		public bool VerifyCore(byte[] data, object hashAlgorithm, byte[] signature, bool usePss, string maskHashName, int saltLength, bool strict) {
			DigestBase hash = ResolveHash(hashAlgorithm);
			if (usePss) {
				return VerifyPss(hash.ComputeHash(data), hashAlgorithm, maskHashName, signature, saltLength);
			}
			return VerifyPkcs1(hash.ComputeHash(data), GetDigestInfoPrefix(hash), signature, strict);
		}
		
		/// <summary>
		/// hashName fills the mask hash slot too, but the non-PSS path does not read it.
		/// </summary>
		public bool VerifyByName(byte[] hash, string hashName, byte[] signature) {
			return VerifyByNameWithOptions(hash, hashName, signature, false, hashName, 0);
		}
		
		public bool VerifyByNameWithOptions(byte[] hash, string hashName, byte[] signature, bool usePss, string maskHashName, int saltLength) {
			return VerifyByNameCore(hash, hashName, signature, usePss, maskHashName, saltLength, true);
		}
		
		public bool VerifyByNameCore(byte[] hash, string hashName, byte[] signature, bool usePss, string maskHashName, int saltLength, bool strict) {
			if (usePss) {
				return VerifyPss(hash, hashName, maskHashName, signature, saltLength);
			}
			return VerifyPkcs1(hash, GetDigestInfoPrefix(hashName), signature, strict);
		}
		
		/// <summary>
		/// After this the encrypt, decrypt, sign and verify paths throw, and the next export
		/// generates a new key; currentKeySize is kept and sets that key's size.
		/// </summary>
		public void ClearKeys() {
			modulus = null;
			exponent = null;
			privateExponent = null;
			primeP = null;
			primeQ = null;
			inverseQ = null;
			exponentP = null;
			exponentQ = null;
		}
		
		/// <summary>
		/// Takes primeP from CryptoHelper.ComputeSquareRootRandom between 182·2^(n/2−8) and
		/// 2^(n/2)−1 for key size n, then draws half-size primeQ values, swapping so primeP holds
		/// the larger, until the product has exactly n bits. For n = 1024 the bounds are 182
		/// shifted left by 504 and 2^512−1. The byte length of D is not checked here.
		/// </summary>
		private void GenerateKeyPairFast() {
			exponent = new BigNumber("65537");
			SecureRandomSource random = new SecureRandomSource();
			BigNumber two = BigNumber.ValueOf(2);
			BigNumber lowerBound = BigNumber.ValueOf(182).ShiftLeft(((currentKeySize / 2) 
							- 8));
			BigNumber upperBound = two.Pow((currentKeySize / 2)).Subtract(BigNumber.One);
			primeP = CryptoHelper.ComputeSquareRootRandom(lowerBound, upperBound, BigNumber.Zero, BigNumber.One, random);
			BigNumber pMinusOne;
			BigNumber qMinusOne;
			BigNumber phi;
			do {
				primeQ = new BigNumber((currentKeySize / 2), 100, random);
				if ((primeP.CompareTo(primeQ) < 0)) {
					BigNumber swap = primeP;
					primeP = primeQ;
					primeQ = swap;
				}
				modulus = primeP.Multiply(primeQ);
			}
			while ((modulus.BitLength() != currentKeySize));
			pMinusOne = primeP.Subtract(BigNumber.One);
			qMinusOne = primeQ.Subtract(BigNumber.One);
			phi = pMinusOne.Multiply(qMinusOne);
			// D is e⁻¹ mod (P−1)(Q−1); DP and DQ are e⁻¹ mod P−1 and mod Q−1, which equal D
			// reduced by those moduli because each divides the product; InverseQ is Q⁻¹ mod P with
			// P the larger factor.
			privateExponent = exponent.ModInverse(phi);
			exponentP = exponent.ModInverse(pMinusOne);
			exponentQ = exponent.ModInverse(qMinusOne);
			inverseQ = primeQ.ModInverse(primeP);
		}
		
		/// <summary>
		/// Retries until the modulus has exactly currentKeySize bits and D fills currentKeySize/8
		/// bytes; each retry draws two new half-size values and recomputes every derived field. For
		/// 1024 bits, D must be 128 bytes long, so 1017 to 1024 bits.
		/// </summary>
		private void GenerateKeyPair() {
			exponent = new BigNumber("65537");
			SecureRandomSource random = new SecureRandomSource();
			BigNumber pMinusOne = default(BigNumber);
			BigNumber qMinusOne = default(BigNumber);
			BigNumber phi = default(BigNumber);
			while (true) {
				primeP = new BigNumber((currentKeySize / 2), 100, random);
				primeQ = new BigNumber((currentKeySize / 2), 100, random);
				if ((primeP.CompareTo(primeQ) < 0)) {
					BigNumber swap = primeP;
					primeP = primeQ;
					primeQ = swap;
				}
				modulus = primeP.Multiply(primeQ);
				if ((modulus.BitLength() 
							== currentKeySize)) {
					pMinusOne = primeP.Subtract(BigNumber.One);
					qMinusOne = primeQ.Subtract(BigNumber.One);
					phi = pMinusOne.Multiply(qMinusOne);
					privateExponent = exponent.ModInverse(phi);
					exponentP = exponent.ModInverse(pMinusOne);
					exponentQ = exponent.ModInverse(qMinusOne);
					inverseQ = primeQ.ModInverse(primeP);
					if ((((privateExponent.BitLength() + 7) / 8) 
								== (currentKeySize / 8))) {
						break;
					}
				}
			}
		}
		
		public override string GetName() {
			return "RSA-PKCS1-KeyEx";
		}
		
		public override string GetShortName() {
			return "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
		}
		
		public override string ShortName {
			get {
				return "RSA-PKCS1-KeyEx";
			}
		}
		
		public override string Name {
			get {
				return "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
			}
		}
		
		~RsaCipher2() {
			this.DisposeCore(false);
		}
		
		protected override void DisposeCore(bool disposing) {
		}
	}

		/// <summary>
		/// Block-buffered SHA-1: HashCore gathers input into 64-byte blocks and compresses each
		/// full one, HashFinal pads once and writes the five chaining words high byte first, and
		/// Reset restores the starting words and counters.
		/// </summary>
		sealed class Sha1Digest3 : DigestBase {
		private const int DigestLength = 20;
		private int bufferOffset;
			/// <summary>
			/// Bit count of all input, split into high and low 32-bit halves so Pad can write a
			/// 64-bit length.
			/// </summary>
			private uint bitCountHigh;
			private uint bitCountLow;
		/// <summary>
		/// Set once HashFinal has padded; later HashFinal calls return the same digest without
		/// padding again, until Reset clears it.
		/// </summary>
		private bool finalized;
		/// <summary>
		/// Only the first five entries are chaining words; CreateCopy copies all twenty.
		/// </summary>
		private uint[] state = new uint[20];
			private byte[] buffer = new byte[64];
			/// <summary>
			/// Eighty-word schedule rebuilt for every block by ProcessBlock.
			/// </summary>
			private uint[] words = new uint[80];

		private static uint[] RoundConstants = new uint[] {
							1518500249,
							1859775393,
							2400959708,
							3395469782};
		
		public Sha1Digest3() {
			HashSizeBits = 160;
			try {
				Reset();
			}
			catch (Exception) {
			}
		}
		
		/// <summary>
		/// Copies every piece of running state, so the copy can finish a hash from the same point
		/// without disturbing this instance.
		/// </summary>
		public object CreateCopy() {
			Sha1Digest3 copy = new Sha1Digest3();
			for (int i = 0; (i 
						< Sha1Digest3.DigestLength); i = (i + 1)) {
				copy.state[i] = state[i];
			}
			copy.bufferOffset = bufferOffset;
			for (int i = 0; (i < buffer.Length); i = (i + 1)) {
				copy.buffer[i] = buffer[i];
			}
			copy.bitCountHigh = bitCountHigh;
			copy.bitCountLow = bitCountLow;
			copy.finalized = finalized;
			for (int i = 0; (i < words.Length); i = (i + 1)) {
				copy.words[i] = words[i];
			}
			return copy;
		}
		
		public override void Reset() {
			bitCountLow = 0;
			bitCountHigh = 0;
			bufferOffset = 0;
			state[0] = 1732584193;
			state[1] = 4023233417;
			state[2] = 2562383102;
			state[3] = 271733878;
			state[4] = 3285377520;
			finalized = false;
		}
		
		/// <summary>
		/// Padding and the last block run only on the first call; buffer and counters are then
		/// wiped but state is kept, so the digest can be rebuilt. Byte i comes from word i/4, high
		/// byte first: byte 0 is bits 24..31 of state[0].
		/// </summary>
		protected override byte[] HashFinal() {
			int i;
			if (!finalized) {
				Pad();
				i = 0;
				while ((i < 64)) {
					buffer[i] = 0;
					i = (i + 1);
				}
				bitCountLow = 0;
				bitCountHigh = 0;
				finalized = true;
			}
			HashBytes = new byte[Sha1Digest3.DigestLength];
			i = 0;
			while ((i < Sha1Digest3.DigestLength)) {
				HashBytes[i] = ((byte)((state[(i >> 2)] 
									>> (8 * (3 - (i & 3))))));
				i = (i + 1);
			}
			return HashBytes;
		}
		
		/// <summary>
		/// Each pass copies at most the free part of the 64-byte buffer and compresses when it
		/// fills. The count adds chunk·8 bits to the low half and carries into the high half when
		/// the sum wraps below its old value.
		/// </summary>
		protected override void HashCore(byte[] data, int offset, int count) {
			if ((data == null)) {
				throw new ArgumentNullException("data");
			}
			while ((count > 0)) {
				int chunk = Math.Min(count, (64 - bufferOffset));
				System.Array.Copy(data, offset, buffer, bufferOffset, chunk);
				offset = (offset + chunk);
				count = (count - chunk);
				bufferOffset = (bufferOffset + chunk);
				uint newBitCount = (bitCountLow + ((uint)((chunk * 8))));
				if ((newBitCount < bitCountLow)) {
					bitCountHigh = (bitCountHigh + 1);
					if ((bitCountHigh == 0)) {
						break;
					}
				}
				bitCountLow = newBitCount;
				if ((bufferOffset == 64)) {
					ProcessBlock();
				}
			}
		}
		
			/// <summary>
			/// Loads sixteen big-endian words, expands them to eighty by rotating left one bit the
			/// XOR of words i−3, i−8, i−14 and i−16, runs eighty rounds in four groups of twenty
			/// with choose, parity, majority and parity functions and one constant per group, then
			/// adds the working values into state and empties the buffer.
			/// </summary>
			private void ProcessBlock() {
			int i = 0;
			while ((i < 16)) {
				words[i] = ((uint)(((buffer[(i * 4)] << 24) & 4278190080)));
				words[i] = (words[i] 
							| ((uint)((buffer[((i * 4) 
										+ 1)] << 16)) 
										& 16711680));
				words[i] = (words[i] 
							| ((uint)((buffer[((i * 4) 
										+ 2)] << 8)) 
										& 65280));
				words[i] = (words[i] 
							| (buffer[((i * 4) 
										+ 3)] & 255u));
				i = (i + 1);
			}
			i = 16;
			uint temp;
			while ((i < 80)) {
				temp = (((words[(i - 3)] ^ words[(i - 8)]) 
							^ words[(i - 14)]) 
							^ words[(i - 16)]);
				words[i] = ((temp << 1) | (temp >> 31));
				i = (i + 1);
			}
			uint valueA = state[0];
			uint valueB = state[1];
			uint valueC = state[2];
			uint valueD = state[3];
			uint valueE = state[4];
			i = 0;
			// The first group ends at DigestLength, which is twenty here, equal to the group size.
			while ((i < Sha1Digest3.DigestLength)) {
				temp = ((((((valueA << 5) | (valueA >> 27)) + ((valueB & valueC) 
									| (~(valueB) & valueD))) + valueE) 
									+ words[i]) + RoundConstants[0]);
				valueE = valueD;
				valueD = valueC;
				valueC = ((valueB << 30) | (valueB >> 2));
				valueB = valueA;
				valueA = temp;
				i = (i + 1);
			}
			i = Sha1Digest3.DigestLength;
			while ((i < 40)) {
				temp = ((((((valueA << 5) | (valueA >> 27)) + ((valueB ^ valueC) 
									^ valueD)) + valueE) 
									+ words[i]) + RoundConstants[1]);
				valueE = valueD;
				valueD = valueC;
				valueC = ((valueB << 30) | (valueB >> 2));
				valueB = valueA;
				valueA = temp;
				i = (i + 1);
			}
			i = 40;
			while ((i < 60)) {
				temp = ((((((valueA << 5) | (valueA >> 27)) + (((valueB & valueC) 
									| (valueB & valueD)) 
									| (valueC & valueD))) + valueE) 
									+ words[i]) + RoundConstants[2]);
				valueE = valueD;
				valueD = valueC;
				valueC = ((valueB << 30) | (valueB >> 2));
				valueB = valueA;
				valueA = temp;
				i = (i + 1);
			}
			i = 60;
			while ((i < 80)) {
				temp = ((((((valueA << 5) | (valueA >> 27)) + ((valueB ^ valueC) 
									^ valueD)) + valueE) 
									+ words[i]) + RoundConstants[3]);
				valueE = valueD;
				valueD = valueC;
				valueC = ((valueB << 30) | (valueB >> 2));
				valueB = valueA;
				valueA = temp;
				i = (i + 1);
			}
			state[0] = (state[0] + valueA);
			state[1] = (state[1] + valueB);
			state[2] = (state[2] + valueC);
			state[3] = (state[3] + valueD);
			state[4] = (state[4] + valueE);
			bufferOffset = 0;
		}
		
			/// <summary>
			/// Appends 0x80, zero fill and the 64-bit bit count in bytes 56..63. Above 55 buffered
			/// bytes the marker and count cannot both fit, so an extra block goes first: with 60
			/// bytes, 0x80 lands at 60, zeros at 61..63, that block is processed, and a second
			/// block of 56 zeros plus the count follows.
			/// </summary>
			private void Pad() {
			if ((bufferOffset > 55)) {
				buffer[bufferOffset++] = 128;
				while ((bufferOffset < 64)) {
					buffer[bufferOffset++] = 0;
				}
				ProcessBlock();
				while ((bufferOffset < 56)) {
					buffer[bufferOffset++] = 0;
				}
			}
			else {
				buffer[bufferOffset++] = 128;
				while ((bufferOffset < 56)) {
					buffer[bufferOffset++] = 0;
				}
			}
			buffer[56] = ((byte)((bitCountHigh >> 24)));
			buffer[57] = ((byte)((bitCountHigh >> 16)));
			buffer[58] = ((byte)((bitCountHigh >> 8)));
			buffer[59] = ((byte)(bitCountHigh));
			buffer[60] = ((byte)((bitCountLow >> 24)));
			buffer[61] = ((byte)((bitCountLow >> 16)));
			buffer[62] = ((byte)((bitCountLow >> 8)));
			buffer[63] = ((byte)(bitCountLow));
			ProcessBlock();
		}
	}

	/// <summary>
	/// Reuses the parent's block processing with its own eight starting words and a 224-bit
	/// reported size.
	/// </summary>
	sealed class Sha224Digest2 : Sha256Digest2 {
		public Sha224Digest2() {
			HashSizeBits = 224;
			try {
				Reset();
			}
			catch (Exception) {
			}
		}
		
		/// <summary>
		/// CopyTo fills a new Sha224Digest2, so the copy keeps this type rather than the parent's.
		/// </summary>
		public override object Copy() {
			Sha224Digest2 copy = new Sha224Digest2();
			CopyTo(copy);
			return copy;
		}
		
		/// <summary>
		/// base.Reset runs first so the parent clears counters and buffers; only the starting words
		/// are then replaced.
		/// </summary>
		public override void Reset() {
			base.Reset();
			state[0] = 3238371032;
			state[1] = 914150663;
			state[2] = 812702999;
			state[3] = 4144912697;
			state[4] = 4290775857;
			state[5] = 1750603025;
			state[6] = 1694076839;
			state[7] = 3204075428;
		}
	}
}
