/*
 * Static helpers that create algorithms through the shared default CryptoProvider and wrap common
 * operations on the objects it returns. A symmetric name is first matched against
 * AlgorithmPattern, and only the captured algorithm name reaches the provider. Hash, keyed hash,
 * random generator and asymmetric names go to the provider directly. Signing and public-key
 * encryption pick RSA or DSA from the runtime type of the key object, import the key into a fresh
 * algorithm object and call it. Every random fill passes through ReplaceZeroBytes, so the bytes it
 * writes are nonzero; the other helpers cover key sizes, big-number byte forms, candidate search,
 * DER checks and block-wise streaming through a transform.
 */
using System;
using System.Resources;
using System.Security.Cryptography;
using System.Text;

namespace App.Messaging
{
	internal sealed class CryptoHelper
	{
		/// <summary>
		/// Shifts as unsigned, so zeros enter from the left: UnsignedShiftInt(-8, 1) reads -8 as
		/// 0xFFFFFFF8 and returns 0x7FFFFFFC (2147483644), where an arithmetic shift would give -4.
		/// </summary>
		public static int UnsignedShiftInt(int e, int i) { return ((int)(((uint)e) >> i)); }
		public static long UnsignedShiftLong(long e, int i) { return (long)(((ulong)e) >> i); }
		public static void SetBlockMode(SymmetricCipher2 e, ReportKind i) { e.Mode = i; }
		public static ReportKind GetBlockMode(SymmetricCipher2 e) { return e.Mode; }
		public static void SetPadding(SymmetricCipher2 e, ResultState i) { e.Padding = i; }
		public static ResultState GetPadding(SymmetricCipher2 e) { return e.Padding; }
		/// <summary>
		/// A SymmetricCipherBase receives the IV through its own SetIV method rather than the IV
		/// property setter; any other cipher gets the property.
		/// </summary>
		public static void SetIV(SymmetricCipher2 e, byte[] i) {
			if (e is SymmetricCipherBase)
			{
				((SymmetricCipherBase)e).SetIV(i);
				return;
			}
			e.IV = i;
		}
		public static byte[] GetIV(SymmetricCipher2 e) { return e.IV; }
		/// <summary>
		/// Same dispatch as SetIV: a SymmetricCipherBase takes the key through SetKey, and any
		/// other cipher through the Key property.
		/// </summary>
		public static void SetKey(SymmetricCipher2 e, byte[] i) {
			if (e is SymmetricCipherBase)
			{
				((SymmetricCipherBase)e).SetKey(i);
			}
			else
			{
				e.Key = i;
			}
		}
		public static byte[] GetKey(SymmetricCipher2 e) { return e.Key; }
		public static void SetKeySize(SymmetricCipher2 e, int i) { e.KeySize = i; }
		public static int GetKeySize(SymmetricCipher2 e) { return e.KeySize; }
		public static int GetBlockSize(SymmetricCipher2 e) { return e.BlockSize; }
		public static int GetFeedbackSize(SymmetricCipher2 e) { return e.FeedbackSize; }
		public static void SetAsymmetricKeySize(AsymmetricCipher e, int i) { e.KeySize = i; }
		public static int GetAsymmetricKeySize(AsymmetricCipher e) { return e.KeySize; }
		public static int GetOutputBlockSize(IBlockCodec e) { return e.OutputBlockSize; }
		public static int GetInputBlockSize(IBlockCodec e) { return e.InputBlockSize; }
		public static void SetKeyedHashKey(KeyedHashBase e, byte[] i) { e.Capacity = i; }
		public static byte[] GetKeyedHashKey(KeyedHashBase e) { return e.Capacity; }
		/// <summary>
		/// Ordinal comparison that ignores case, so the result does not depend on the current
		/// culture.
		/// </summary>
		public static bool EqualsIgnoreCase(string e, string i) { return (String.Compare(e, i, StringComparison.OrdinalIgnoreCase) == 0); }
		/// <summary>
		/// Type.GetType with an assembly-qualified name returns null when the type cannot be
		/// loaded, so callers get null rather than an exception.
		/// </summary>
		public static System.Type GetAesProviderType() { return Type.GetType("System.Security.Cryptography.AesCryptoServiceProvider, System.Core, Version=3.5.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"); }
		/// <summary>
		/// Only group 1 of the pattern, the algorithm alternation, reaches the provider, so
		/// "aes256-cbc" is passed on as "aes". A name the pattern does not match throws
		/// CipherException before any provider is asked.
		/// </summary>
		public static SymmetricCipher2 CreateSymmetricAlgorithm(string e)
		{
			RegexMatchCursor i = AlgorithmPattern.Matches(e);
			if (i.HasAnyMatch())
			{
				return CryptoProvider.GetDefaultProvider().CreateSymmetric(i.GetGroupValue(1));
			}
			throw new CipherException("Symmetric algorithm \"" + e + "\" is not supported.");
		}
		/// <summary>
		/// Same as CreateSymmetricAlgorithm, but the provider comes from CreateProviderForMode,
		/// which returns a new DefaultCryptoProvider whatever the flag.
		/// </summary>
		public static SymmetricCipher2 CreateSymmetricAlgorithmForMode(string e, bool i)
		{
			RegexMatchCursor l = AlgorithmPattern.Matches(e);
			if (l.HasAnyMatch())
			{
				return CryptoProvider.CreateProviderForMode(i).CreateSymmetric(l.GetGroupValue(1));
			}
			throw new CipherException("Symmetric algorithm \"" + e + "\" is not supported.");
		}
		public static System.Security.Cryptography.RandomNumberGenerator CreateRandomGenerator(string e) { return CryptoProvider.GetDefaultProvider().CreateRandomGenerator(e); }
		/// <summary>
		/// Swallows CipherException and returns null when the default provider has no generator of
		/// that name; other exceptions still propagate.
		/// </summary>
		public static System.Security.Cryptography.RandomNumberGenerator TryCreateRandomGenerator(string e)
		{
			System.Security.Cryptography.RandomNumberGenerator i = null;
			try
			{
				i = CryptoProvider.GetDefaultProvider().CreateRandomGenerator(e);
			}
			catch (CipherException)
			{
			}
			return i;
		}
		public static DigestBase CreateHashAlgorithm(string e) { return CryptoProvider.GetDefaultProvider().CreateHash(e); }
		public static DigestBase CreateTlsHashAlgorithm(string e) { return CryptoProvider.GetDefaultProvider().CreateTlsHash(e); }
		public static int GetHashSizeBits(DigestBase e) { return e.GetHashSize(); }
		public static byte[] GetHash(DigestBase e) { return e.GetHashValue(); }
		public static byte[] GetHashResult(DigestBase e) { return e.GetHashValue(); }
		/// <summary>
		/// Each call creates a new hash object from the provider, so no hashing state carries over
		/// between calls.
		/// </summary>
		public static byte[] ComputeHashRange(string e, byte[] i, int l, int n) { return CreateHashAlgorithm(e).ComputeHash(i, l, n); }
		public static byte[] ComputeHash(string e, byte[] i) { return ComputeHashRange(e, i, 0, i.Length); }
		public static KeyedHashBase CreateKeyedHashAlgorithm(string e) { return CryptoProvider.GetDefaultProvider().CreateKeyedHash(e); }
		public static KeyedHashBase CreateKeyedHashAlgorithmForMode(string e, bool i) { return CryptoProvider.CreateProviderForMode(i).CreateKeyedHash(e); }
		public static AsymmetricCipher CreateAsymmetricAlgorithm(string e) { return CryptoProvider.GetDefaultProvider().CreateAsymmetric(e); }
		public static byte[] GenerateRandomBytes(int e) { byte[] i = new byte[e]; FillRandomBytesRange(i, 0, e); return i; }
		public static byte[] GetRandomBytes(System.Security.Cryptography.RandomNumberGenerator e, int i) { byte[] l = new byte[i]; FillRandomRange(e, l, 0, i); return l; }
		public static void FillRandomBytes(byte[] e) { FillRandomBytesRange(e, 0, e.Length); }
		public static void FillRandomBytesWith(System.Security.Cryptography.RandomNumberGenerator e, byte[] i) { FillRandomRange(e, i, 0, i.Length); }
		/// <summary>
		/// Asks for "RNG", which DefaultCryptoProvider matches as "rng" after lowercasing.
		/// </summary>
		public static void FillRandomBytesRange(byte[] e, int i, int l) { FillRandomRange(TryCreateRandomGenerator("RNG"), e, i, l); }
		/// <summary>
		/// n is clamped to the room left after offset l: for a 10-byte array with offset 6 and n 8,
		/// only 4 bytes are generated and copied. The bytes are drawn into a scratch array and
		/// cleared of zeros before the copy.
		/// </summary>
		public static void FillRandomRange(System.Security.Cryptography.RandomNumberGenerator e, byte[] i, int l, int n)
		{
			n = System.Math.Min(n, i.Length - l);
			byte[] o = new byte[n];
			e.GetBytes(o);
			ReplaceZeroBytes(e, o);
			ArrayUtil.Copy(o, 0, i, l, n);
		}
		/// <summary>
		/// Replaces every zero byte in i with a nonzero byte from the same generator. Each pass
		/// draws a buffer three times the number of zeros still left, for example 6 bytes for 2
		/// zeros, and hands its nonzero bytes to the zeros in order. n is not reset between passes,
		/// so a new pass resumes at the first zero still unfilled, and the loop ends only when no
		/// zero remains.
		/// </summary>
		private static void ReplaceZeroBytes(System.Security.Cryptography.RandomNumberGenerator e, byte[] i)
		{
			int l = 0;
			for (int z = 0; z < i.Length; z++)
			{
				if (i[z] == 0)
				{
					l++;
				}
			}
			int n = 0;
			int o = 0;
			while (l > 0)
			{
				byte[] ae = new byte[l * 3];
				e.GetBytes(ae);
				o = 0;
				for (; n < i.Length; n++)
				{
					if (i[n] == 0)
					{
						// o starts again at 0 for each new buffer, so no random byte fills two
						// slots within one buffer.
						for (; o < ae.Length; o++)
						{
							if (ae[o] != 0)
							{
								i[n] = ae[o++];
								l--;
								break;
							}
						}
						// Ends this pass when the buffer ran out of nonzero bytes before the
						// current zero was filled, or when every zero is done; in the first case
						// the outer loop draws a new buffer sized for the zeros left.
						if (i[n] == 0 || l <= 0)
						{
							break;
						}
					}
				}
			}
		}
		/// <summary>
		/// Hashes the data with the named algorithm, then signs that hash and passes the same name
		/// to the signer as the hash identifier.
		/// </summary>
		public static byte[] SignData(object e, byte[] i, string l)
		{
			byte[] n = CreateHashAlgorithm(l).ComputeHash(i);
			return ComputeSignatureNoPadding(e, n, l);
		}
		public static byte[] ComputeSignatureNoPadding(object e, byte[] i, string l) { return ComputeSignatureWithFlag(e, i, l, false); }
		public static byte[] ComputeSignatureWithFlag(object e, byte[] i, string l, bool n) { return ComputeSignatureCore(e, i, l, n, l, -1); }
		/// <summary>
		/// The key's runtime type picks the signer. RSAParameters go to a new RsaCipher2 with the
		/// flag, the name o and the value z forwarded; DsaParameters go to a new DsaAlgorithm that
		/// receives only the hash and its name. Any other key throws CipherException.
		/// </summary>
		public static byte[] ComputeSignatureCore(object e, byte[] i, string l, bool n, string o, int z)
		{
			if (e is System.Security.Cryptography.RSAParameters)
			{
				RsaCipher2 ae = (RsaCipher2)CreateAsymmetricAlgorithm("RSA");
				ae.ImportKeyParameters((System.Security.Cryptography.RSAParameters)e);
				return ae.SignHashWithOptions(i, l, n, o, z);
			}
			if (e is DsaParameters)
			{
				DsaAlgorithm ag = (DsaAlgorithm)CreateAsymmetricAlgorithm("DSA");
				ag.ImportParameters((DsaParameters)e);
				return ag.SignHash(i, l);
			}
			throw new CipherException("Cannot use \"" + e + "\" algorithm for data signing.");
		}
		/// <summary>
		/// Hashes l, then checks signature i against that hash; a CipherException raised while
		/// hashing or verifying yields false instead of propagating.
		/// </summary>
		public static bool VerifySignatureSafe(object e, byte[] i, byte[] l, string n)
		{
			try
			{
				byte[] o = CreateHashAlgorithm(n).ComputeHash(l);
				return VerifySignature(e, i, o, n);
			}
			catch (CipherException)
			{
			}
			return false;
		}
		public static bool VerifySignature(object e, byte[] i, byte[] l, string n) { return VerifySignatureCore(e, i, l, n, false, n, -1); }
		/// <summary>
		/// Any key that is not RSAParameters is cast to DsaParameters and verified with DSA. Only
		/// CipherException becomes false; any other exception propagates.
		/// </summary>
		public static bool VerifySignatureCore(object e, byte[] i, byte[] l, string n, bool o, string z, int ae)
		{
			try
			{
				if (e is System.Security.Cryptography.RSAParameters)
				{
					RsaCipher2 ak = (RsaCipher2)CreateAsymmetricAlgorithm("RSA");
					ak.ImportKeyParameters((System.Security.Cryptography.RSAParameters)e);
					return ak.VerifyByNameWithOptions(l, n, i, o, z, ae);
				}
				DsaAlgorithm al = (DsaAlgorithm)CreateAsymmetricAlgorithm("DSA");
				al.ImportParameters((DsaParameters)e);
				return al.VerifyHash(l, n, i);
			}
			catch (CipherException)
			{
			}
			return false;
		}
		/// <summary>
		/// Only RSA keys can encrypt. A DsaParameters key only changes the algorithm name in the
		/// thrown message, and any other object is reported as UNKNOWN.
		/// </summary>
		public static byte[] EncryptPublicKey(object e, byte[] i, bool l)
		{
			string n = "UNKNOWN";
			if (e is System.Security.Cryptography.RSAParameters)
			{
				n = "RSA";
				RsaCipher2 o = (RsaCipher2)CreateAsymmetricAlgorithm(n);
				o.ImportKeyParameters((System.Security.Cryptography.RSAParameters)e);
				return o.Encrypt(i, l);
			}
			if (e is DsaParameters)
			{
				n = "DSA";
			}
			throw new CipherException("Algorithm \"" + n + "\" cannot be used to for public-key data encryption.");
		}
		/// <summary>
		/// Decryption counterpart of EncryptPublicKey, with the same RSA-only rule and the same
		/// error naming.
		/// </summary>
		public static byte[] DecryptPublicKey(object e, byte[] i, bool l)
		{
			string n = "UNKNOWN";
			if (e is System.Security.Cryptography.RSAParameters)
			{
				n = "RSA";
				RsaCipher2 o = (RsaCipher2)CreateAsymmetricAlgorithm(n);
				o.ImportKeyParameters((System.Security.Cryptography.RSAParameters)e);
				return o.Decrypt(i, l);
			}
			if (e is DsaParameters)
			{
				n = "DSA";
			}
			throw new CipherException("Algorithm \"" + n + "\" cannot be used to for public-key data decryption.");
		}
		public static byte[] ToUnsignedBytes(BigNumber e) { return StripLeadingZero(e.ToByteArray()); }
		/// <summary>
		/// Removes at most one leading zero byte: {0x00, 0x80, 0x01} becomes {0x80, 0x01}, and an
		/// array without a leading zero comes back unchanged. The array must not be empty, because
		/// e[0] is read first.
		/// </summary>
		public static byte[] StripLeadingZero(byte[] e)
		{
			if (e[0] == 0)
			{
				byte[] i = new byte[e.Length - 1];
				ArrayUtil.Copy(e, 1, i, 0, i.Length);
				e = i;
			}
			return e;
		}
		public static byte[] ToSignedBytes(BigNumber e) { return PrependZeroIfNegative(e.ToByteArray()); }
		/// <summary>
		/// Prepends one zero byte when the first byte has its high bit set, so that bit no longer
		/// leads the array: {0x80, 0x01} becomes {0x00, 0x80, 0x01}, while {0x7F} is returned as
		/// is.
		/// </summary>
		public static byte[] PrependZeroIfNegative(byte[] e)
		{
			if (e[0] > 127)
			{
				byte[] i = new byte[e.Length + 1];
				ArrayUtil.Copy(e, 0, i, 1, e.Length);
				i[0] = 0;
				e = i;
			}
			return e;
		}
		public static int GetKeySizeMin(KeySizeRange e) { return e.MinSize; }
		public static int GetKeySizeMax(KeySizeRange e) { return e.MaxSize; }
		public static int GetKeySizeStep(KeySizeRange e) { return e.SkipSize; }
		/// <summary>
		/// A size passes if any range contains it on that range's step grid: with min 128, max 256
		/// and step 64, the sizes 128, 192 and 256 pass and 160 fails. A step of zero allows only
		/// the minimum, and an empty array returns false.
		/// </summary>
		public static bool IsValidKeySize(KeySizeRange[] e, int i)
		{
			for (int l = 0; l < e.Length; l++)
			{
				KeySizeRange n = e[l];
				if ((i >= GetKeySizeMin(n)) && (i <= GetKeySizeMax(n)) && (GetKeySizeStep(n) == 0 ? i == GetKeySizeMin(n) : (i - GetKeySizeMin(n)) % GetKeySizeStep(n) == 0))
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Always throws. The message merges the ranges into the smallest minimum, the largest
		/// maximum and the first nonzero step found, with zero marking each value as not yet set.
		/// </summary>
		public static void ThrowInvalidKeySize(KeySizeRange[] e)
		{
			int i = 0;
			int l = 0;
			int n = 0;
			for (int o = 0; o < e.Length; o++)
			{
				KeySizeRange z = e[o];
				if ((i == 0) || (GetKeySizeMin(z) < i))
				{
					i = GetKeySizeMin(z);
				}
				if ((l == 0) || (GetKeySizeMax(z) > l))
				{
					l = GetKeySizeMax(z);
				}
				if (n == 0)
				{
					n = GetKeySizeStep(z);
				}
			}
			throw new CipherException("Invalid key size: must be a multiple of " + n + " bits between " + i + " and " + l + ".");
		}
		/// <summary>
		/// Streams input through the transform and returns the total number of bytes written. The
		/// last chunk of input is always held back in z so that ProcessBlock can finish it, for
		/// example to apply or remove padding. The read buffer holds 1000 blocks of the transform's
		/// input block size.
		/// </summary>
		public static int CopyTransform(IBlockCodec e, ByteStream2 i, ByteStream2 l)
		{
			int n = GetInputBlockSize(e);
			byte[] o = new byte[n * 1000];
			byte[] z = new byte[n];
			bool ae = false;
			int ag;
			int ak = 0;
			int al = 0;
			int an = 0;
			int ao = z.Length;
			// Trace with n 8: a first read of 20 bytes holds bytes 16 to 19 in z and transforms
			// the first 16. A second read of 10 bytes tops z up to 8 bytes, transforms it and
			// holds back the other 6. At end of input, ProcessBlock finishes those 6.
			while ((ag = i.Read(o, ak, o.Length - ak)) > 0)
			{
				int ap = ak + ag;
				ak = 0;
				// A short held block, such as 4 of 8 bytes, is completed from the start of the new
				// data. If the read brought no more than that, the loop reads again with the block
				// still pending.
				if (ae)
				{
					//Copy current block to output.
					if (ao < n)
					{
						int au = System.Math.Min(ap, n - ao);
						ArrayUtil.Copy(o, 0, z, ao, au);
						ap -= au;
						ao += au;
						if (ap == 0)
						{
							continue;
						}
						else
						{
							ak = au;
						}
					}
					an = e.Transform(z, 0, ao, z, 0);
					l.Write(z, 0, an);
					al += an;
					ae = false;
				}
				//If last block do not use it as input: it can be smaller than the required block size.
				ao = ap % n;
				// A whole number of blocks was read, so the last full block is held back instead
				// of a partial one; for 16 bytes with n 8, bytes 8 to 15 go into z.
				if (ao == 0)
				{
					ao = System.Math.Min(ap, z.Length);
				}
				ArrayUtil.Copy(o, ak + ap - ao, z, 0, ao);
				ap -= ao;
				ae = true;
				an = e.Transform(o, ak, ap, o, 0);
				l.Write(o, 0, an);
				al += an;
				//Move remaining data to the beginning of the input buffer.
				ArrayUtil.Copy(o, ak + ap - an, o, 0, ap - an);
				// ak records how many bytes stay at the front of o for the next Read to append
				// after; it is zero when Transform wrote every byte it was given.
				ak = ap - an;
			}
			//This is the last block: use it (even if it is a padding block).
			if (ae)
			{
				byte[] aw = e.ProcessBlock(z, 0, ao);
				l.Write(aw, 0, aw.Length);
				al += aw.Length;
			}
			return al;
		}
		/// <summary>
		/// Searches [e, i] for a value tied to l and n and returns null when none turns up. If the
		/// gcd of l and n is not 1, the search ends at once: the gcd is returned only if it lies in
		/// [e, i], so l 6, n 4 and the range [1, 10] give 2.
		/// </summary>
		private static BigNumber SearchCandidate(BigNumber e, BigNumber i, BigNumber l, BigNumber n)
		{
			BigNumber o = l.Gcd(n);
			BigNumber z = BigNumber.ValueOf(2L);
			if (!o.Equals(BigNumber.One))
			{
				if ((e.CompareTo(o) <= 0) && (o.CompareTo(i) <= 0))
				{
					return o;
				}
				return null;
			}
			// An odd n is doubled before searching again; for an odd l, (1 - l) * n is even, so l
			// is kept, for example l 3, n 5 become l 3, n 10.
			if (n.TestBit(0))
			{
				return SearchCandidate(e, i, BigNumber.One.Subtract(l).Multiply(n).Mod(z).Add(l), n.Multiply(z));
			}
			// Moves e up to a value in line with l modulo n: with l 3, n 10, e 25 and a residue of
			// 8, e becomes 33. A start past i means nothing fits.
			e = l.Subtract(e).Mod(n).Add(e);
			if (e.CompareTo(i) == 1)
			{
				return null;
			}
			SieveCandidateGenerator ae = new SieveCandidateGenerator(e, i, n);
			e = ae.Next();
			while (e != null)
			{
				// Candidates must pass IsProbablePrime(20) before they are returned.
				if (e.IsProbablePrime(20))
				{
					return e;
				}
				else
				{
					e = ae.Next();
				}
			}
			return null;
		}
		/// <summary>
		/// Picks a random start in [e, i] and searches a window above it whose width is n times the
		/// bit length of i, capped at i, until SearchCandidate returns something. For e 100, i 1000
		/// and n 6, the bit length of 10 gives a window from the start to the start plus 60.
		/// </summary>
		public static BigNumber ComputeSquareRootRandom(BigNumber e, BigNumber i, BigNumber l, BigNumber n, Random o)
		{
			BigNumber z;
			int ae = 0;
			do
			{
				// Only the 16th attempt also searches from e itself. A null there means the range
				// holds nothing, and null is returned. A found z is returned only when a second
				// search starting at z finds nothing; otherwise the random attempts continue.
				if (++ae == 16)
				{
					z = SearchCandidate(e, i, l, n);
					if (z != null)
					{
						if (SearchCandidate(z, i, l, n) == null)
						{
							return z;
						}
					}
					else
					{
						return null;
					}
				}
				BigNumber ag = i.Subtract(e);
				// Redraws until the value fits within ag = i - e, so adding e keeps the start
				// inside [e, i].
				do
				{
					z = new BigNumber(ag.BitLength(), o);
				}
				while (z.CompareTo(ag) > 0);
				z = z.Add(e);
				BigNumber ak = z.Add(n.Multiply(BigNumber.ValueOf(i.BitLength())));
				if (ak.CompareTo(i) > 0)
				{
					ak = i;
				}
				z = SearchCandidate(z, ak, l, n);
			}
			while (z == null);
			return z;
		}
		/// <summary>
		/// Checks the outline of a DER SEQUENCE (tag 0x30) holding two INTEGERs (tag 0x02), reading
		/// each length as a single byte. Input that is null or shorter than 6 bytes fails. For
		/// example, 30 06 02 01 05 02 01 07 passes: after the first integer's single content byte,
		/// the index sits on the second 0x02 tag, and that integer's length of 1 ends inside the 8
		/// bytes.
		/// </summary>
		public static bool IsValidDerSequence(byte[] e)
		{
			if ((e == null) || (e.Length < 6))
			{
				return false;
			}
			int i = 0;
			if (e[i++] != 0x30)
			{
				return false;
			}
			if ((i + (e[i++] & 0xff)) > e.Length)
			{
				return false;
			}
			if (e[i++] != 0x02)
			{
				return false;
			}
			// Skips the first integer's length byte and its content, landing on the next tag.
			i += (e[i] & 0xff) + 1;
			if (i >= e.Length)
			{
				return false;
			}
			if (e[i++] != 0x02)
			{
				return false;
			}
			return (i + (e[i] & 0xff)) < e.Length;
		}
		/// <summary>
		/// Group 1 captures the algorithm name. The later parts match optional suffixes, such as an
		/// AES key length or a -cbc/-ecb mode, which the create methods do not pass on.
		/// </summary>
		private static RegexPattern AlgorithmPattern = new RegexPattern("((?:3|triple)?des|aes-gcm$|aes|rijndael|rc2|cast5|cast128|(?:blow|two)fish|rc4|chacha20|idea|arcfour|(?:xx|x)?tea)((?<=aes)128|192|256)?((?<=arcfour)[128|256])?(?:(?<=(?:3|triple)des)-ede)?(?:-(cbc|ecb))?", 4);
	}
}
