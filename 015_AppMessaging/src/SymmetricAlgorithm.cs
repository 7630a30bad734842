/*
 * Holds the key, IV, size and mode settings shared by the cipher classes and hands out encryptor
 * and decryptor codecs. Subclass constructors fill the legal size tables and defaults, and
 * subclasses supply key and IV generation and codec creation. The setters check sizes against
 * those tables before storing anything. Create turns a name into a concrete algorithm object.
 */
using System;
   
namespace App.Messaging {
	internal abstract class SymmetricAlgorithm : IDisposable {
		protected int keySize;
		protected int blockSize;
		protected int feedbackSize;

        protected byte[] iv;
		protected byte[] key;

		/// <summary>
		/// Set by subclass constructors; both size checks read Length on these tables, so they must
		/// be non-null before any size setter runs.
		/// </summary>
		protected KeySizes[] legalBlockSizes;
		protected KeySizes[] legalKeySizes;

		protected CacheLevel padding;
		protected CipherMode2 mode;

		public abstract void GenerateKey();
		public abstract void GenerateIV();

		public abstract IStreamCodec CreateEncryptor(byte[] rgbKey, byte[] rgbIV);
		public abstract IStreamCodec CreateDecryptor(byte[] rgbKey, byte[] rgbIV);

		public virtual int GetKeySize() {
			return this.keySize;
		}

		/// <summary>
		/// The check throws before the assignment, so an invalid size leaves the old value in
		/// place.
		/// </summary>
		public virtual void SetKeySize(int size) {
			if (!this.IsValidKeySize(size)) {
				throw new CryptoException("Key size is not valid for this algorithm.");
			}
			this.keySize = size;
		}

		public virtual int GetBlockSize() {
			return this.blockSize;
		}

		public virtual void SetBlockSize(int size) {
			if (!this.IsValidBlockSize(size)) {
				throw new CryptoException("Block size is not valid for this algorithm.");
			}
			this.blockSize = size;
		}

		public virtual int GetFeedbackSize() {
			return this.feedbackSize;
		}

		public virtual void SetFeedbackSize(int size) {
			this.feedbackSize = size;
		}

		public virtual byte[] GetIV() {
			return this.iv;
		}

		/// <summary>
		/// Feedback size follows the IV length in bits, e.g. a 16-byte IV gives 128; the copy keeps
		/// later changes to the caller's array out of the stored IV.
		/// </summary>
		public virtual void SetIV(byte[] value) {
			this.SetFeedbackSize((value.Length * 8));
            this.iv = (byte[])value.Clone();
		}

		/// <summary>
		/// Returns the stored array itself, so a caller who writes to it changes the key in use.
		/// </summary>
		public virtual byte[] GetKey() {
			return this.key;
		}

		/// <summary>
		/// The virtual SetKeySize runs first, so a length outside the legal sizes throws and the
		/// old key stays.
		/// </summary>
		public virtual void SetKey(byte[] value) {
			this.SetKeySize((value.Length * 8));
            this.key = (byte[])value.Clone();
		}

		public virtual KeySizes[] GetLegalBlockSizes() {
			return this.legalBlockSizes;
		}

		public virtual KeySizes[] GetLegalKeySizes() {
			return this.legalKeySizes;
		}

		/// <summary>
		/// Not virtual itself, but it routes through the virtual getter and setter, so subclass
		/// overrides still apply.
		/// </summary>
		public int KeySize {
			get { return GetKeySize(); }
			set { this.SetKeySize(value); }
		}

		public virtual int BlockSize {
			get { return GetBlockSize(); }
			set { this.SetBlockSize(value); }
		}

		public virtual int FeedbackSize {
			get { return GetFeedbackSize(); }
			set { this.SetFeedbackSize(value); }
		}

		public virtual byte[] IV {
			get { return GetIV(); }
			set { this.SetIV(value); }
		}

		public virtual byte[] Key {
			get { return GetKey(); }
			set { this.SetKey(value); }
		}

		public virtual KeySizes[] LegalBlockSizes {
			get { return GetLegalBlockSizes(); }
		}

		public virtual KeySizes[] LegalKeySizes {
			get { return GetLegalKeySizes(); }
		}

		public virtual CipherMode2 Mode {
			get { return this.mode; }
			set { this.mode = value; }
		}

		public virtual CacheLevel Padding {
			get { return this.padding; }
			set { this.padding = value; }
		}

		private bool disposed;

		/// <summary>
		/// Only records disposal; Clear, Dispose and the finalizer all end here, and later calls
		/// change nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			if (!this.disposed) {
				this.disposed = true;
			}
		}

		~SymmetricAlgorithm() {
			Dispose(false);
		}

		public void Clear() {
			this.Dispose(true);
		}

		public void Dispose() {
			this.Dispose(true);
		}

		/// <summary>
		/// Unlike CreateDecryptor(), this first fills a null key or IV through the subclass
		/// generators, then passes the stored fields.
		/// </summary>
		public virtual IStreamCodec CreateEncryptor() {
			if (this.key == null) {
				this.GenerateKey();
			}
			if (this.iv == null) {
                this.GenerateIV();
			}
			return this.CreateEncryptor(this.key, this.iv);
		}

		/// <summary>
		/// Generates nothing: a null key or IV reaches the subclass unchanged.
		/// </summary>
		public virtual IStreamCodec CreateDecryptor() {
			return this.CreateDecryptor(this.key, this.iv);
		}

		public static SymmetricAlgorithm CreateDefault() {
			return Create("Rijndael");
		}

		/// <summary>
		/// Matching is exact and case-sensitive, so "aes" falls through to the exception; a null
		/// name throws NullReferenceException at the first Equals.
		/// </summary>
		public static SymmetricAlgorithm Create(string name) {
			if( name.Equals("AES") || name.Equals("Rijndael"))
				return new AesAlgorithm3();
			if( name.Equals("DES"))
				return new DesAlgorithm2();
			if( name.Equals("3DES") || name.Equals("TripleDES"))
				return new TripleDesCore2();
			if( name.Equals("CAST5") || name.Equals("CAST-128"))
				return new Cast5Algorithm2();
			if( name.Equals("BLOWFISH"))
				return new BlowfishAlgorithm4();
			if( name.Equals("TWOFISH"))
				return new TwofishCore();
			if( name.Equals("IDEA"))
				return new IdeaAlgorithm();
			if( name.Equals("RC4"))
				return new Rc4Transform();
			throw new CryptoException("Cryptographic algorithm " + name + " is not supported.");
		}

		/// <summary>
		/// Each range is walked from MinSize in SkipSize steps and ends when a step lands on
		/// MaxSize. For 128 to 192 step 64, a size of 192 matches on the second step, while 160
		/// fails: 128 misses, then 192 misses and ends the range.
		/// </summary>
		public bool IsValidKeySize(int size) {
			for (int i = 0; i < this.legalKeySizes.Length; i++) {
				KeySizes algo = this.legalKeySizes[i];
                for (int j = algo.MinSize; ; j += algo.SkipSize) {
                    if (j == size)
                        return true;
                    if (j == algo.MaxSize)
                        break;
				}
			}
			return false;
		}

		private bool IsValidBlockSize(int size) {
			// Unlike the key check, this stops on passing the maximum, and a step of 0 checks only
			// the minimum.
			return CryptographyHelper.IsKeySizeValid(this.legalBlockSizes, size);
		}
	}
}
