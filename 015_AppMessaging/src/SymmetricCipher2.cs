/*
 * Holds the settings shared by symmetric ciphers (key, IV, key, block and feedback sizes, mode and
 * padding) and leaves key generation and codec creation to subclasses. Key and block sizes are
 * checked against legal size ranges that subclasses fill in. SetKey derives the key size from the
 * array, so the two cannot disagree. Create maps an exact algorithm name to a concrete subclass,
 * and CreateEncryptorWithDefaults generates any key or IV still missing before building an
 * encryptor; disposal only records a flag.
 */
using System;

namespace App.Messaging
{
	internal abstract class SymmetricCipher2 : System.IDisposable
	{
		protected int keySize;

		protected int blockSize;

		protected int feedbackSize;

		protected byte[] iv;

		protected byte[] key;

		protected KeySizeRange[] legalBlockSizes;

		protected KeySizeRange[] legalKeySizes;

		protected ReportKind cipherMode;

		protected ResultState paddingMode;

		private bool disposed;

		public abstract void GenerateKey();

		public abstract void GenerateIV();

		public abstract IBlockCodec CreateEncryptor(byte[] key, byte[] iv);

		public abstract IBlockCodec CreateDecryptor(byte[] key, byte[] iv);

		public virtual int GetKeySize()
		{
			return this.keySize;
		}

		public virtual void SetKeySize(int size)
		{
			if (!this.IsValidKeySize(size))
			{
				throw new CipherException("Key size is not valid for this algorithm.");
			}
			this.keySize = size;
		}

		public virtual int GetBlockSize()
		{
			return this.blockSize;
		}

		public virtual void SetBlockSize(int size)
		{
			if (!this.IsValidBlockSize(size))
			{
				throw new CipherException("Block size is not valid for this algorithm.");
			}
			this.blockSize = size;
		}

		public virtual int GetFeedbackSize()
		{
			return this.feedbackSize;
		}

		public virtual void SetFeedbackSize(int size)
		{
			this.feedbackSize = size;
		}

		public virtual byte[] GetIV()
		{
			// Returns the stored array itself, so a caller's edits change this.iv directly.
			return this.iv;
		}

		public virtual void SetIV(byte[] value)
		{
			// The feedback size follows the IV length in bits without validation; cloning keeps
			// later edits to the caller's array out of the stored IV.
			this.SetFeedbackSize(value.Length * 8);
			this.iv = (byte[])value.Clone();
		}

		public virtual byte[] GetKey()
		{
			return this.key;
		}

		public virtual void SetKey(byte[] value)
		{
			// Validation runs first, so an invalid length throws and the previous key stays.
			this.SetKeySize(value.Length * 8);
			this.key = (byte[])value.Clone();
		}

		public virtual KeySizeRange[] GetLegalBlockSizes()
		{
			return this.legalBlockSizes;
		}

		public virtual KeySizeRange[] GetLegalKeySizes()
		{
			return this.legalKeySizes;
		}

		public int KeySize
		{
			get
			{
				return this.GetKeySize();
			}
			set
			{
				this.SetKeySize(value);
			}
		}

		public virtual int BlockSize
		{
			get
			{
				return this.GetBlockSize();
			}
			set
			{
				this.SetBlockSize(value);
			}
		}

		public virtual int FeedbackSize
		{
			get
			{
				return this.GetFeedbackSize();
			}
			set
			{
				this.SetFeedbackSize(value);
			}
		}

		public virtual byte[] IV
		{
			get
			{
				return this.GetIV();
			}
			set
			{
				this.SetIV(value);
			}
		}

		public virtual byte[] Key
		{
			get
			{
				return this.GetKey();
			}
			set
			{
				this.SetKey(value);
			}
		}

		public virtual KeySizeRange[] LegalBlockSizes
		{
			get
			{
				return this.GetLegalBlockSizes();
			}
		}

		public virtual KeySizeRange[] LegalKeySizes
		{
			get
			{
				return this.GetLegalKeySizes();
			}
		}

		public virtual ReportKind Mode
		{
			get
			{
				return this.cipherMode;
			}
			set
			{
				this.cipherMode = value;
			}
		}

		public virtual ResultState Padding
		{
			get
			{
				return this.paddingMode;
			}
			set
			{
				this.paddingMode = value;
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			// Repeated calls return at once; setting the flag is the only effect.
			if (this.disposed)
			{
				return;
			}
			this.disposed = true;
		}

		~SymmetricCipher2()
		{
			this.Dispose(false);
		}

		public void Clear()
		{
			this.Dispose(true);
		}

		public void Dispose()
		{
			this.Dispose(true);
		}

		public virtual IBlockCodec CreateEncryptorWithDefaults()
		{
			// The key is generated before the IV, and only values that are still null get
			// generated.
			if (this.key == null)
			{
				this.GenerateKey();
			}
			if (this.iv == null)
			{
				this.GenerateIV();
			}
			return this.CreateEncryptor(this.key, this.iv);
		}

		public virtual IBlockCodec CreateDecryptorUnchecked()
		{
			// Nothing is generated here: a null key or IV is passed on unchanged.
			return this.CreateDecryptor(this.key, this.iv);
		}

		public static SymmetricCipher2 CreateRijndael()
		{
			return SymmetricCipher2.Create("Rijndael");
		}

		public static SymmetricCipher2 Create(string name)
		{
			// Names match exactly and case-sensitively, so "aes" reaches the exception.
			if (name.Equals("AES") || name.Equals("Rijndael"))
			{
				return new AesAlgorithm2();
			}
			if (name.Equals("DES"))
			{
				return new DesAlgorithm();
			}
			if (name.Equals("3DES") || name.Equals("TripleDES"))
			{
				return new TripleDesCore();
			}
			if (name.Equals("CAST5") || name.Equals("CAST-128"))
			{
				return new Cast5Algorithm();
			}
			if (name.Equals("BLOWFISH"))
			{
				return new BlowfishAlgorithm2();
			}
			if (name.Equals("TWOFISH"))
			{
				return new TwofishAlgorithm2();
			}
			if (name.Equals("IDEA"))
			{
				return new IdeaCore();
			}
			if (name.Equals("RC4"))
			{
				return new StreamXorHelper();
			}
			throw new CipherException("Cryptographic algorithm " + name + " is not supported.");
		}

		public bool IsValidKeySize(int size)
		{
			for (int i = 0; i < this.legalKeySizes.Length; i++)
			{
				KeySizeRange range = this.legalKeySizes[i];
				// Walks min, min+skip, and so on, stopping only when max is reached exactly: a
				// 128..256 range with skip 64 accepts 128, 192 and 256 but not 160. An empty range
				// list gives false.
				int candidate = range.GetMinSize();
				while (true)
				{
					if (candidate == size)
					{
						return true;
					}
					if (candidate == range.GetMaxSize())
					{
						break;
					}
					candidate += range.GetSkipSize();
				}
			}
			return false;
		}

		private bool IsValidBlockSize(int size)
		{
			for (int i = 0; i < this.legalBlockSizes.Length; i++)
			{
				KeySizeRange range = this.legalBlockSizes[i];
				int candidate = range.GetMinSize();
				while (true)
				{
					if (candidate == size)
					{
						return true;
					}
					// The walk stops once it reaches or passes max.
					if (candidate >= range.GetMaxSize())
					{
						break;
					}
					candidate += range.GetSkipSize();
				}
			}
			return false;
		}

		/// <summary>
		/// Subclasses must set legalKeySizes and legalBlockSizes before any size setter runs, since
		/// the checks iterate over them.
		/// </summary>
		protected SymmetricCipher2()
		{
		}
	}
}
