using System;
using System.Security.Cryptography;

namespace DataAccess
{
	/// <summary>Base class for custom HMAC algorithms</summary>
	internal abstract class SecureKeyedHashBase : KeyedHashAlgorithm
	{
		private bool hashing;

		private HashAlgorithm innerHash;

		private string hashName;

		private byte[] innerPad;

		private int bufferCount;

		private int blockSize;

		/// <summary>
		/// The context holds the outer hash (Hasher), the outer key pad (Key) and the block buffer
		/// (Digest).
		/// </summary>
		private DaemonEventHandler.HashContext context;

		/// <summary>Creates an instance that uses the named hash algorithm.</summary>
		/// <param name="strName">The name of the underlying hash algorithm.</param>
		/// <param name="rgbKey">A secret key.</param>
		protected SecureKeyedHashBase(string strName, byte[] rgbKey)
		{
			context = new DaemonEventHandler.HashContext();
			hashing = false;
			innerHash = null;
			context.Hasher = null;
			context.Digest = null;
			bufferCount = 0;
			// Default block size, replaced by PrepareKeyBlocks before any pad is allocated.
			blockSize = 64;
			// Order matters: pads need blockSize, and BuildKeyPads needs innerHash to shorten long
			// keys, so the key is set last.
			PrepareKeyBlocks(strName);
			InitializeHashSize(strName);
			BuildKeyPads(rgbKey);
		}

		/// <summary>Chooses the block size for the named hash algorithm and allocates the key pads.</summary>
		/// <param name="strName">The name of the underlying hash algorithm.</param>
		public void PrepareKeyBlocks(string strName)
		{
			// Maps the algorithm name to its block size, compared without case; an unknown name
			// throws before any pad or hash is created.
			if (StringDecoder.EqualsIgnoreCase(strName, ReturnValueCommand.DecodeTableEntry(1079448482, 3, 1, 0L))
				|| StringDecoder.EqualsIgnoreCase(strName, DaemonDataSourceFactory.ResolveName('\u0019', 0, 1485170894, typeof(CryptoFactory)))
				|| StringDecoder.EqualsIgnoreCase(strName, nsoftware.IPWorks.ECertMgr.Ⴍ(2, 1, 675225983)))
			{
				blockSize = 64;
			}
			else if (StringDecoder.EqualsIgnoreCase(strName, ResponseParser.DecodeStringAlternate(0, 333546373, '%'))
				|| StringDecoder.EqualsIgnoreCase(strName, MelmeTro.Formatters.toitalic.Ⴃ(991511227, '\r', 1)))
			{
				blockSize = 128;
			}
			else if (StringDecoder.EqualsIgnoreCase(strName, ReturnValueCommand.DecodeTableEntry(1079458856, 28, 5, 10L))
				|| StringDecoder.EqualsIgnoreCase(strName, StringResolver.DecodeString(1L, null, 994126763, 4)))
			{
				blockSize = 64;
			}
			else
			{
				throw new CryptographicException(ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.core.ConnectionOption.DecodeString(10, 1116052701, 1), strName, MelmeTro.core.ConnectionOption.DecodeString(5, 1116039899, 4), 'Y', 51));
			}
			// Both pads are exactly one block long, for example 64 bytes or 128 bytes.
			innerPad = new byte[blockSize];
			context.Key = new byte[blockSize];
		}

		/// <summary>Creates the inner and outer hash algorithms and sets the hash size.</summary>
		/// <param name="strName">The name of the underlying hash algorithm.</param>
		public void InitializeHashSize(string strName)
		{
			hashName = strName;
			innerHash = CreateHashAlgorithm(hashName);
			context.Hasher = CreateHashAlgorithm(hashName);
			// A fresh pair of hashes means no data has been absorbed yet.
			hashing = false;
			HashSizeValue = CryptoHelpers.GetHashSize(context.Hasher);
			// HashSizeValue is in bits, so a 160-bit hash gives a 20-byte result.
			HashValue = new byte[HashSizeValue / 8];
		}

		/// <summary>Returns the hash algorithm used for keying. A derived class may override
		/// this to return its own managed instance.</summary>
		/// <param name="strHashName">The hash algorithm name.</param>
		/// <returns>The hash algorithm is used for keying.</returns>
		protected virtual HashAlgorithm CreateHashAlgorithm(string strHashName)
		{
			return CryptoHelpers.CreateHash(strHashName) as HashAlgorithm;
		}

		/// <summary>The key to use for the hash algorithm.</summary>
		public override byte[] Key
		{
			get
			{
				return base.Key;
			}
			set
			{
				BuildKeyPads(value);
			}
		}

		/// <summary>Sets the key and builds the inner and outer key pads.</summary>
		/// <param name="value">A byte array that represents the secret key.</param>
		public void BuildKeyPads(byte[] value)
		{
			// Changing the key mid-stream would mix two keys into one result, so it is refused
			// until Initialize or HashFinal resets the state.
			if (hashing)
			{
				throw new CryptographicException(nsoftware.IPWorks.ECertMgr.Ⴍ(3, 3, 675225819));
			}
			// A null key is treated as an empty key, so both pads become the bare pad constants.
			if (value == null)
			{
				KeyValue = new byte[0];
			}
			else if (value.Length <= blockSize)
			{
				KeyValue = (byte[])BlockEncoder.Combine<Array>(value, 776, 842);
			}
			else
			{
				// A key longer than one block is first hashed with the inner algorithm, so its
				// digest becomes the key.
				KeyValue = MelmeTro.Formatters.md5hash.ComputeHash<HashAlgorithm>(innerHash, value, 840, 792);
			}
			// Clears any earlier key so that a shorter new key leaves zero bytes, not stale bytes,
			// in the tail of each pad.
			for (int i = 0; i < blockSize; i++)
			{
				innerPad[i] = context.Key[i] = 0;
			}
			Buffer.BlockCopy(KeyValue, 0, innerPad, 0, KeyValue.Length);
			Buffer.BlockCopy(KeyValue, 0, context.Key, 0, KeyValue.Length);
			// XOR with 0x36 gives the inner pad and with 0x5C the outer pad. For a 20-byte key in
			// a 64-byte block, bytes 20 to 63 become exactly 0x36 and 0x5C.
			for (int i = 0; i < blockSize; i++)
			{
				innerPad[i] ^= 54;
				context.Key[i] ^= 92;
			}
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		/// <summary>Resets the hash algorithm to its initial state.</summary>
		public override void Initialize()
		{
			// Drops any partial block, so the next HashCore starts again with the inner pad.
			hashing = false;
			bufferCount = 0;
			MelmeTro.Formatters.toupper.InitializeHash<HashAlgorithm>(innerHash, 712, '\u02CC');
			context.Hasher.Initialize();
		}

		/// <summary>Routes data written to the HMAC instance to the managed hashing
		/// algorithm for computing the hash.</summary>
		/// <param name="rgb">the buffer</param>
		/// <param name="ib">the index</param>
		/// <param name="cb">the count</param>
		protected override void HashCore(byte[] rgb, int ib, int cb)
		{
			// On the first data after a reset, the inner hash is restarted and fed the inner pad
			// before any message bytes.
			if (!hashing)
			{
				MelmeTro.Formatters.toupper.InitializeHash<HashAlgorithm>(innerHash, 631, '\u0273');
				PushPatternMocker.TransformHashBlock<HashAlgorithm>(innerHash, innerPad, 0, blockSize, innerPad, 0, '\u0274', 586);
				context.Digest = new byte[blockSize];
				hashing = true;
			}
			int done = 0;
			while (done < cb)
			{
				// Data is staged in a one-block buffer, and each full block is pushed into the
				// inner hash.
				int count = TableBuilder.ComputeSlot(context.Digest.Length - bufferCount, cb - done, 933, '\u03C4');
				Buffer.BlockCopy(rgb, ib + done, context.Digest, bufferCount, count);
				bufferCount += count;
				done += count;
				if (bufferCount == context.Digest.Length)
				{
					PushPatternMocker.TransformHashBlock<HashAlgorithm>(innerHash, context.Digest, 0, context.Digest.Length, context.Digest, 0, 'M', 115);
					bufferCount = 0;
				}
			}
		}

		/// <summary>Finalizes the computation of the hash.</summary>
		/// <returns>The HMAC computation result.</returns>
		protected override byte[] HashFinal()
		{
			// Flushes the partly filled block, which may be empty, then finishes the inner hash.
			execmodel.VariableRange.ComputeHashBytes<HashAlgorithm>(innerHash, context.Digest, 0, bufferCount, 818, 813);
			bufferCount = 0;
			hashing = false;
			byte[] innerDigest = (byte[])CryptoHelpers.ComputeHashBytes(innerHash);
			// Outer hash = H(outer pad || inner digest), computed on a hash separate from the
			// inner one.
			MelmeTro.Formatters.toupper.InitializeHash<HashAlgorithm>(context.Hasher, 233, '\u00ED');
			PushPatternMocker.TransformHashBlock<HashAlgorithm>(context.Hasher, context.Key, 0, blockSize, context.Key, 0, '\u0200', 574);
			execmodel.VariableRange.ComputeHashBytes<HashAlgorithm>(context.Hasher, innerDigest, 0, innerDigest.Length, 866, 893);
			// Copies HashSizeValue / 8 bytes, the full digest of the named hash.
			Array.Copy((byte[])CryptoHelpers.ComputeHashBytes(context.Hasher), 0, HashValue, 0, HashSizeValue / 8);
			return HashValue;
		}
	}
}
