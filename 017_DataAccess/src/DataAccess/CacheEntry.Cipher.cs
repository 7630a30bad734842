/*
 * Describes one symmetric cipher paired with a keyed hash, keeping its settings in a shared
 * TransformState descriptor. The constructors store the parameters and can register the instance
 * in ProviderTable under its id, and also in Entries when part of the id is zero.
 * InitializeAlgorithm must run before the key, IV, hash and transform members, because it creates
 * the algorithm and hash object they all use. The encrypt and decrypt transforms are created once
 * and cached, so EncryptData, DecryptData and TransformBlocks all reuse the same transform object
 * for each direction.
 */
using nsoftware.IPWorks;
using MelmeTro.Formatters;
using MelmeTro.core;
using System.Collections;
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed partial class CacheEntry
	{
		/// <summary>
		/// Chains to the next overload with register set to true, so the instance is always added
		/// to the lookup tables.
		/// </summary>
		public CacheEntry(string name, int id, int keySize, int blockSize, string algorithmName, int keyBits, int mode, int feedbackSize) : this(name, id, keySize, blockSize, algorithmName, keyBits, mode, feedbackSize, true)
		{
		}

		/// <summary>
		/// Chains to the full constructor with a count of 768.
		/// </summary>
		public CacheEntry(string name, int id, int keySize, int blockSize, string algorithmName, int keyBits, int mode, int feedbackSize, bool register) : this(name, id, keySize, blockSize, algorithmName, keyBits, mode, feedbackSize, 768, register)
		{
		}

		private NullFunction.TransformState Descriptor = new NullFunction.TransformState();

		/// <summary>
		/// Stores keyBits divided by 8 as the key byte count read by GetKeyBytes, so 256 gives 32;
		/// a value that is not a multiple of 8 is truncated, so 100 gives 12.
		/// </summary>
		public CacheEntry(string name, int id, int keySize, int blockSize, string algorithmName, int keyBits, int mode, int feedbackSize, int count, bool register)
		{
			this.Descriptor.password = name as string;
			this.Handle = id;
			this.Descriptor.keySize = keySize;
			this.Descriptor.blockSize = blockSize;
			this.Mode = mode;
			this.Descriptor.feedbackSize = feedbackSize;
			this.AlgorithmName = algorithmName;
			this.Descriptor.offset = keyBits / 8;
			this.Descriptor.count = count;
			if (register)
			{
				NetworkHelper.SetValue(CacheEntry.ProviderTable, id, this);
				// The mask keeps bits 16 through 23 of id, so 4865 is added to Entries while 65536
				// or higher values with those bits set are only added to ProviderTable.
				if ((id & 16711680) == 0)
				{
					ValueResultSet.AddElement<object, ArrayList>(CacheEntry.Entries, this, 852, 869);
				}
			}
		}

		public void InitializeAlgorithm()
		{
			// Throws a CryptographicException if no algorithm can be created for AlgorithmName.
			this.Descriptor.algorithm = (SymmetricAlgorithm)CryptoHelper.CreateSymmetricAlgorithm(this.AlgorithmName);
			if (this.Descriptor.algorithm == null)
			{
				throw new CryptographicException(ConditionNormalizer2.ConcatOrReplace<string, string, string>(StringResolver.DecodeString(15L, null, 994097450, 8), this.AlgorithmName, ConnectionOption.DecodeString(6, 1116059254, 4), 't', 30));
			}
			// Any algorithm other than AesCipher is switched to CBC with no padding, so the data
			// it is given must already be a whole number of blocks.
			if (!this.IsBlockMode())
			{
				CryptoHelper.SetCipherMode(this.Descriptor.algorithm, CipherMode.CBC);
				CryptoHelper.SetPaddingMode(this.Descriptor.algorithm, PaddingMode.None);
			}
			// The hash object is created after the cipher, and GetHashLength, SetHashKey and
			// ComputeHash all depend on it.
			this.Descriptor.mode = (KeyedHashAlgorithmBase)this.CreateHashAlgorithm();
		}

		public string GetAlgorithmName()
		{
			return this.AlgorithmName;
		}

		public int GetHashLength()
		{
			// Converts the hash size from bits to bytes, so a 256-bit hash gives 32.
			return CryptoHelper.GetHashSize(this.Descriptor.mode) / 8;
		}

		public int GetKeySizeBits()
		{
			int num = DaemonDataSourceFactory.GetBlockPadding<SymmetricAlgorithm>(this.Descriptor.algorithm, 426, 490);
			return num;
		}

		public int GetKeyBytes()
		{
			return this.Descriptor.offset;
		}

		public int GetIvSize()
		{
			int result;
			// Outside the text type the IV length equals the key byte count; otherwise it is 8 for
			// one specific algorithm name and 16 for every other name.
			if (!this.IsTextType())
			{
				result = this.GetKeyBytes();
			}
			else
			{
				if (SmpSessionTable.KeysEqual<string, string>(this.AlgorithmName, MIMEPart.DecodeString(null, 1, '\u0089', 278943619), 'Θ', '\u03f6'))
				{
					result = 8;
				}
				else
				{
					result = 16;
				}
			}
			return result;
		}

		public int GetBlockSizeBytes()
		{
			int result;
			// Handles 4865 and 4866 always report 12 bytes; every other handle divides the value
			// from GetKeySizeBits by 8.
			if (this.Handle == 4865 || this.Handle == 4866)
			{
				result = 12;
			}
			else
			{
				result = this.GetKeySizeBits() / 8;
			}
			return result;
		}

		public int GetFeedbackSize()
		{
			return this.Descriptor.keySize;
		}

		public string GetDisplayName()
		{
			string result;
			// Cases 1 and 2, cases 3 and 4, cases 5, 7 and 8, and cases 9 and 10 share a name; 6
			// and any other value give null.
			switch (this.GetFeedbackSize())
			{
			case 1:
				result = ECertMgr.DecodeString(9, 8, 675227305);
				break;
			case 2:
				result = ECertMgr.DecodeString(9, 8, 675227305);
				break;
			case 3:
				result = ReturnValueCommand.DecodeTableEntry(1079434988, 15, 0, 12L);
				break;
			case 4:
				result = ReturnValueCommand.DecodeTableEntry(1079434988, 15, 0, 12L);
				break;
			case 5:
				result = toitalic.DecodeString(991523899, 'Á', 8);
				break;
			case 6:
				result = null;
				break;
			case 7:
				result = toitalic.DecodeString(991523899, 'Á', 8);
				break;
			case 8:
				result = toitalic.DecodeString(991523899, 'Á', 8);
				break;
			case 9:
				result = ResponseParser.DecodeStringAlternate(5, 333552556, 'B');
				break;
			case 10:
				result = ResponseParser.DecodeStringAlternate(5, 333552556, 'B');
				break;
			default:
				result = null;
				break;
			}
			return result;
		}

		public void SetKeyMaterial(byte[] iv, byte[] key)
		{
			// A null or empty key leaves the current key in place, while the IV is always
			// replaced.
			if (key != null && key.Length > 0)
			{
				CryptoHelper.SetKey(this.Descriptor.algorithm, key);
			}
			CryptoHelper.SetIV(this.Descriptor.algorithm, iv);
		}

		public byte[] ExportKey()
		{
			return (byte[])CryptoHelper.GetKey(this.Descriptor.algorithm);
		}

		public void SetHashKey(byte[] key)
		{
			CryptoHelper.SetHmacKey((KeyedHashAlgorithm)this.Descriptor.mode, key);
			// The same array is kept so GetHashKey can return it later.
			this.Descriptor.salt = key as byte[];
		}

		public void SetIv(byte[] iv)
		{
			// Only stores the array in the descriptor; the algorithm's own IV is set solely
			// through SetKeyMaterial.
			this.Descriptor.buffer = (byte[])iv;
		}

		public byte[] GetIv()
		{
			return (byte[])this.Descriptor.buffer;
		}

		public int GetPaddingLength()
		{
			int result;
			// Only AesCipher gets 16 extra bytes; every other algorithm gets 0.
			if (this.IsBlockMode())
			{
				result = 16;
			}
			else
			{
				result = 0;
			}
			return result;
		}

		public byte[] GetHashKey()
		{
			return this.Descriptor.salt as byte[];
		}

		public bool IsStreamMode()
		{
			bool result = this.Descriptor.algorithm is TeaCipher2;
			return result;
		}

		public bool IsBlockMode()
		{
			bool result = this.Descriptor.algorithm is AesCipher;
			return result;
		}

		public ICryptoTransform CreateEncryptor()
		{
			ICryptoTransform result;
			// Built on the first call and then returned unchanged, so a later key change reaches
			// it only through TransformBlocks.
			if (this.Descriptor.transform == null)
			{
				this.Descriptor.transform = (ICryptoTransform)EncryptorFactory.CreateEncryptor<SymmetricAlgorithm>(this.Descriptor.algorithm, 'Ϫ', '\u0397');
			}
			result = (ICryptoTransform)this.Descriptor.transform;
			return result;
		}

		public ICryptoTransform GetDecryptor()
		{
			if (this.Encryptor == null)
			{
				this.Encryptor = ServiceForm.CreateDecryptor<SymmetricAlgorithm>(this.Descriptor.algorithm, '\u009C', 195);
			}
			return (ICryptoTransform)this.Encryptor;
		}

		public byte[] GetDefaultKey()
		{
			byte[] result;
			// A blockSize of 1 selects one pair of static arrays; any other value selects the
			// other pair.
			if (this.Descriptor.blockSize == 1)
			{
				result = CacheEntry.DefaultKey;
			}
			else
			{
				result = CacheEntry.DefaultIv;
			}
			return result;
		}

		public byte[] GetDefaultIv()
		{
			byte[] result;
			if (this.Descriptor.blockSize == 1)
			{
				result = CacheEntry.Opad48;
			}
			else
			{
				result = CacheEntry.CipherBytes;
			}
			return result;
		}

		public string GetCipherName()
		{
			string result;
			// Values 1 to 5 each map to a name and anything else gives null; GetMode returns this
			// same field.
			switch (this.Descriptor.blockSize)
			{
			case 1:
				result = ReturnValueCommand.DecodeTableEntry(1079458856, 31, 5, 6L);
				break;
			case 2:
				result = ReturnValueCommand.DecodeTableEntry(1079448486, 15, 5, 1L);
				break;
			case 3:
				result = ECertMgr.DecodeString(0, 8, 675225974);
				break;
			case 4:
				result = ResponseParser.DecodeStringAlternate(8, 333546381, '²');
				break;
			case 5:
				result = toitalic.DecodeString(991511229, 'S', 7);
				break;
			default:
				result = null;
				break;
			}
			return result;
		}

		public int GetMode()
		{
			return this.Descriptor.blockSize;
		}

		public byte[] ComputeHash(byte[] data)
		{
			return md5hash.ComputeHash<HashAlgorithm>(this.Descriptor.mode, data, 131, 211) as byte[];
		}

		public void TransformBlocks(byte[] key, byte[] iv, byte[] authData)
		{
			if (!this.IsBlockMode())
			{
				return;
			}
			// With no authData the cached encryptor is reinitialized with the value 128; otherwise
			// the cached decryptor is reinitialized with authData.
			if (authData == null || authData.Length <= 0)
			{
				((AesCipher.AesEncryptor)this.CreateEncryptor()).Reinitialize(key, iv, 128);
				return;
			}
			((AesCipher.AesDecryptor)this.GetDecryptor()).Reinitialize(key, iv, authData);
		}

		public byte[] EncryptData(byte[] data)
		{
			ICryptoTransform transform = this.CreateEncryptor();
			// Output is the input array itself, so TransformBlock overwrites the caller's data in
			// place.
			byte[] output = data;
			int num = transform.TransformBlock(data, 0, data.Length, output, 0);
			if (this.IsBlockMode())
			{
				// For AesCipher the final block is flushed with empty input, and the result is the
				// in-place bytes, the tail and the encryptor's output block joined together.
				byte[] tail = transform.TransformFinalBlock(DeferredResult.EmptyBytes, 0, 0);
				output = ResourceTables.ConcatBytes(output, tail, ((AesCipher.AesEncryptor)transform).GetOutputBlock());
			}
			return output;
		}

		public byte[] DecryptData(byte[] data)
		{
			ICryptoTransform transform = this.GetDecryptor();
			byte[] output = data;
			int num = transform.TransformBlock(data, 0, data.Length, output, 0);
			if (this.IsBlockMode())
			{
				byte[] tail = transform.TransformFinalBlock(DeferredResult.EmptyBytes, 0, 0);
				// Same flush as EncryptData, but only the tail is appended, with no extra output
				// block.
				output = ResourceTables.ConcatBytes(output, tail);
			}
			return output;
		}

		public int GetId()
		{
			return this.Handle;
		}

		public bool IsAeadMode()
		{
			// True only for keySize 9 or 10, the two values GetDisplayName maps to a single shared
			// name.
			bool result = this.Descriptor.keySize == 9 || this.Descriptor.keySize == 10;
			return result;
		}

		public bool IsValidKeySize()
		{
			// True only for keySize 1, 2, 4, 7 or 8; 3, 5, 6, 9 and 10 return false.
			bool result = this.Descriptor.keySize == 1 || this.Descriptor.keySize == 2 || this.Descriptor.keySize == 4 || this.Descriptor.keySize == 7 || this.Descriptor.keySize == 8;
			return result;
		}
	}
}
