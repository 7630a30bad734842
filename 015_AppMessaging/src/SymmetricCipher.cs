/*
 * Wraps a pluggable symmetric cipher engine (block, stream, TEA-family and AEAD) behind a settings
 * object that encrypts or decrypts byte arrays, memory buffers, files or caller-supplied streams.
 * Configuration arrives through typed setters or through ProcessProperty, and InitializeCipher
 * turns it into an engine plus an IStreamCodec on the first ProcessData call of each run.
 * ProcessData is incremental: it keeps a small state machine in state, buffers unprocessed bytes
 * in pendingBuffer, and finishes padding and auth tags only when final is true. ProcessFile drives
 * ProcessData chunk by chunk between OpenStreams and CloseStreams, reporting progress and messages
 * through the optional callback.
 */
using System;

namespace App.Messaging
{
	internal class SymmetricCipher : AuthenticatorSettings
	{
		/// <summary>
		/// Algorithm identifiers; InitializeAlgorithm switches on these numeric values, and
		/// IsStreamCipher treats 6 and 11 as stream ciphers.
		/// </summary>
		public const int AlgorithmAes = 0;

		public const int AlgorithmBlowfish = 1;

		public const int AlgorithmCast5 = 2;

		public const int AlgorithmDes = 3;

		public const int AlgorithmIdea = 4;

		public const int AlgorithmRc2 = 5;

		public const int AlgorithmRc4 = 6;

		public const int AlgorithmTea = 7;

		public const int Algorithm3Des = 8;

		public const int AlgorithmTwofish = 9;

		public const int AlgorithmRijndael = 10;

		public const int AlgorithmChaCha20 = 11;

		/// <summary>
		/// Cipher mode values; ApplyCipherMode also accepts 5, 6 and 7, and mode 6 together with
		/// algorithm 0 is what IsAesGcm treats as AES-GCM.
		/// </summary>
		public const int ModeEcb = 0;

		public const int ModeCbc = 1;

		public const int ModeCfb = 2;

		public const int ModeOfb = 3;

		public const int ModeCtr = 4;

		/// <summary>
		/// Padding values; ApplyPaddingMode maps only 0 through 4 onto the engine, and any other
		/// value reaches the engine as -1.
		/// </summary>
		public const int PaddingNone = 0;

		public const int PaddingPkcs7 = 1;

		public const int PaddingAnsiX923 = 2;

		public const int PaddingIso7816 = 3;

		public const int PaddingZeros = 4;

		public const int PaddingIsoIec = 5;

		public const int PaddingBitPadding = 6;

		public const int PaddingCustom = 7;

		protected internal const int TeaVariantXxtea = 0;

		protected internal const int TeaVariantXtea = 1;

		protected internal const int TeaVariantTea = 2;

		private const int FlagCleared = 0;

		private const int FlagSet = 1;

		/// <summary>
		/// Values of state: 0 means the next ProcessData call must initialize the cipher, 1 means
		/// IV bytes are still being collected from decryption input, 2 and 3 mean an encryptor or
		/// decryptor is active.
		/// </summary>
		private const int StateIdle = 0;

		private const int StateReadingIv = 1;

		private const int StateEncrypting = 2;

		private const int StateDecrypting = 3;

		private const int DefaultIterations = 10;

		private const int DefaultHmacIterations = 10000;

		private int algorithm;

		protected internal SymmetricAlgorithm cipherEngine;

		private int paddingMode;

		private int cipherMode;

		private ByteStream inputStream;

		private ByteStream outputStream;

		private IStreamCodec transform;

		/// <summary>
		/// Holds one of the 0 to 3 states described above; ResetProcessingState sets it to 0 so
		/// that the next ProcessData call re-runs InitializeCipher.
		/// </summary>
		private int state;

		/// <summary>
		/// Input size for progress percentages; -1 when the size could not be read, which makes
		/// AdvanceProgress report -1 as the percent.
		/// </summary>
		private long totalBytes;

		private long processedBytes;

		private bool overwrite;

		private bool outputEncoded;

		private long initialCounter;

		private int teaVariant;

		private int teaRounds;

		private int xteaAlgorithm;

		private int authTagLength;

		private bool chachaAead;

		private ICipherCallback callback;

		/// <summary>
		/// True when CloseStreams must close the stream; streams built internally are always owned,
		/// caller streams only when the matching closeXAfter flag is set.
		/// </summary>
		private bool ownsInput;

		private bool ownsOutput;

		private int blockSizeOverride;

		private int keySizeOverride;

		private bool ivIncluded;

		private bool authTagIncluded;

		/// <summary>
		/// -1 means no explicit count, so InitializeCipher picks 10, or 10000 for HMAC hash names.
		/// </summary>
		private int iterationCount;

		private bool finalized;

		private int ivLength;

		/// <summary>
		/// IV as supplied by the caller, derived from the password, or read from the front of the
		/// ciphertext.
		/// </summary>
		protected internal ByteBuffer2 ivInput = new ByteBuffer2();

		/// <summary>
		/// IV actually handed to the engine in the current run; InitializeCipher copies it from
		/// ivInput and may fill it itself when encrypting without one.
		/// </summary>
		protected internal ByteBuffer2 ivCurrent = new ByteBuffer2();

		private ByteBuffer2 keyBytes = new ByteBuffer2();

		private ByteBuffer2 inputBuffer = new ByteBuffer2();

		private ByteBuffer2 outputBuffer = new ByteBuffer2();

		private ByteBuffer2 inputFile = new ByteBuffer2();

		private ByteBuffer2 outputFile = new ByteBuffer2();

		private ByteBuffer2 keyPassword = new ByteBuffer2();

		/// <summary>
		/// Output gathered by one ProcessData call, including any leading IV and trailing auth tag.
		/// </summary>
		private BinaryBuffer resultBuffer = new BinaryBuffer();

		/// <summary>
		/// Bytes received but not yet transformed, held back so that the last block and any
		/// trailing auth tag reach the final step intact.
		/// </summary>
		private BinaryBuffer pendingBuffer = new BinaryBuffer();

		private ByteBuffer2 additionalAuthData = new ByteBuffer2();

		private ByteBuffer2 authTag = new ByteBuffer2();

		private ByteBuffer2 additionalAuthDataText = new ByteBuffer2();

		private ByteBuffer2 authTagText = new ByteBuffer2();

		/// <summary>
		/// Key used by the last GCM encryption, compared with the current key and IV to refuse
		/// reusing the same pair.
		/// </summary>
		private ByteBuffer2 lastKey = new ByteBuffer2();

		private bool closeInputAfter = true;

		private bool closeOutputAfter = true;

		private ByteBuffer2 keyPasswordAlgorithm = new ByteBuffer2();

		private ByteBuffer2 keyPasswordSalt = new ByteBuffer2();

		/// <summary>
		/// The callback is kept only if it implements ICipherCallback; otherwise progress and
		/// messages are dropped. Order matters: algorithm is stored before InitializeAlgorithm
		/// builds the engine, and ResetState runs afterwards to set processing defaults.
		/// </summary>
		public SymmetricCipher(object callback, object owner, int algorithm) : base(owner)
		{
			if (callback is ICipherCallback)
			{
				this.callback = (ICipherCallback)callback;
			}
			this.algorithm = algorithm;
			this.ivIncluded = false;
			this.authTagIncluded = false;
			this.finalized = false;
			this.chachaAead = false;
			this.blockSizeOverride = 0;
			this.keySizeOverride = 0;
			// Default nonce length in bytes, used by GetIvLength only for algorithm 11.
			this.ivLength = 12;
			this.SetKeyPasswordAlgorithm("MD5");
			this.InitializeAlgorithm();
			this.ResetState();
			this.SetPaddingMode(0);
		}

		public byte[] GetIv()
		{
			// Prefers the caller-supplied or derived IV; once ivInput is empty, returns the IV
			// last given to the engine.
			if (this.ivInput.GetLength() > 0)
			{
				return this.ivInput.GetBytes();
			}
			return this.ivCurrent.GetBytes();
		}

		public void SetIv(byte[] value)
		{
			// Changing the IV, key, input buffer or file paths sets state to 0, so the next
			// ProcessData call rebuilds the transform with the new values.
			this.ResetProcessingState();
			this.ivInput.SetBytes(value);
		}

		public byte[] GetKeyBytes()
		{
			return this.keyBytes.GetBytes();
		}

		public void SetKeyBytes(byte[] value)
		{
			this.ResetProcessingState();
			this.keyBytes.SetBytes(value);
		}

		public int GetIterationCount()
		{
			return this.iterationCount;
		}

		public void SetIterationCount(int value)
		{
			this.iterationCount = value;
		}

		public bool GetFinalized()
		{
			return this.finalized;
		}

		public void SetFinalized(bool value)
		{
			this.finalized = value;
		}

		public int GetCipherMode()
		{
			return this.cipherMode;
		}

		public void SetCipherMode(int value)
		{
			this.cipherMode = value;
		}

		public int GetPaddingMode()
		{
			return this.paddingMode;
		}

		public void SetPaddingMode(int value)
		{
			this.paddingMode = value;
		}

		public int GetBlockSize()
		{
			// A non-zero override wins; otherwise the engine's own block size in bits is reported.
			if (this.blockSizeOverride != 0)
			{
				return this.blockSizeOverride;
			}
			return this.GetDefaultBlockSize();
		}

		public void SetBlockSizeOverride(int value)
		{
			this.blockSizeOverride = value;
		}

		public void SetFeedbackSize(int value)
		{
			this.cipherEngine.FeedbackSize = value;
		}

		public int GetKeySize()
		{
			if (this.keySizeOverride != 0)
			{
				return this.keySizeOverride;
			}
			return this.GetEngineKeySize();
		}

		public void SetKeySizeOverride(int value)
		{
			this.keySizeOverride = value;
		}

		public int GetEngineKeySize()
		{
			// Translates the engine's CryptoException into error 108 so callers see one error
			// type.
			try
			{
				return CryptographyHelper.GetKeySize(this.cipherEngine);
			}
			catch (CryptoException)
			{
				throw new CodedException(108, "Key size is not valid for this algorithm.");
			}
		}

		public void ApplyKeySize(int value)
		{
			try
			{
				this.cipherEngine.KeySize = value;
			}
			catch (CryptoException)
			{
				throw new CodedException(108, "Key size is not valid for this algorithm.");
			}
		}

		public byte[] GetInputBuffer()
		{
			return this.inputBuffer.GetBytes();
		}

		public void SetInputBuffer(byte[] value)
		{
			this.ResetProcessingState();
			this.inputBuffer.SetBytes(value);
		}

		public byte[] GetOutputBuffer()
		{
			return this.outputBuffer.GetBytes();
		}

		public string GetInputFile()
		{
			return this.inputFile.GetText();
		}

		public void SetInputFile(string value)
		{
			this.ResetProcessingState();
			this.inputFile.SetText(value);
		}

		public string GetOutputFile()
		{
			return this.outputFile.GetText();
		}

		public void SetOutputFile(string value)
		{
			this.ResetProcessingState();
			this.outputFile.SetText(value);
		}

		public void SetAlgorithm(int value)
		{
			this.algorithm = value;
		}

		public int GetAlgorithm()
		{
			return this.algorithm;
		}

		public bool IsOutputEncoded()
		{
			return this.outputEncoded;
		}

		public void SetOutputEncoded(bool value)
		{
			this.outputEncoded = value;
		}

		public bool IsOverwrite()
		{
			return this.overwrite;
		}

		public void SetOverwrite(bool value)
		{
			this.overwrite = value;
		}

		public bool IsIvIncluded()
		{
			return this.ivIncluded;
		}

		public void SetIvIncluded(bool value)
		{
			this.ivIncluded = value;
		}

		public bool IsAuthTagIncluded()
		{
			return this.authTagIncluded;
		}

		public void SetAuthTagIncluded(bool value)
		{
			this.authTagIncluded = value;
		}

		public void SetAuthTagLength(int value)
		{
			this.authTagLength = value;
		}

		public int GetAuthTagLength()
		{
			return this.authTagLength;
		}

		public void SetKeyPassword(string value)
		{
			this.keyPassword.SetText(value);
		}

		public string GetKeyPassword()
		{
			return this.keyPassword.GetText();
		}

		public void SetTeaVariant(int value)
		{
			// Rebuilds cipherEngine for variants 0, 1 and 2; any other value is stored but leaves
			// the current engine in place.
			this.teaVariant = value;
			try
			{
				if (this.teaVariant == 0)
				{
					this.cipherEngine = CryptographyHelper.CreateSymmetricAlgorithm("xxtea");
				}
				else if (this.teaVariant == 1)
				{
					this.cipherEngine = CryptographyHelper.CreateSymmetricAlgorithm("xtea");
				}
				else if (this.teaVariant == 2)
				{
					this.cipherEngine = CryptographyHelper.CreateSymmetricAlgorithm("tea");
				}
			}
			catch (CryptoException ex)
			{
				throw new CodedException(101, ex.Message);
			}
		}

		public int GetTeaVariant()
		{
			return this.teaVariant;
		}

		public void SetTeaRounds(int value)
		{
			this.teaRounds = value;
			// Rounds are pushed only into TEA (2) and XTEA (1) engines; for variant 0 the value is
			// stored and used by nothing else here.
			if (this.teaVariant == 2)
			{
				((TeaAlgorithm)this.cipherEngine).SetRounds(this.teaRounds);
				return;
			}
			if (this.teaVariant == 1)
			{
				((IXteaCipher)this.cipherEngine).SetRounds(this.teaRounds);
			}
		}

		public void SetInitialCounter(long value)
		{
			this.initialCounter = value;
		}

		public long GetInitialCounter()
		{
			return this.initialCounter;
		}

		public void SetKeyPasswordAlgorithm(string value)
		{
			this.keyPasswordAlgorithm.SetText(value);
		}

		public virtual void SetAuthTag(byte[] value)
		{
			this.authTag.SetBytes(value);
		}

		public virtual byte[] GetAuthTag()
		{
			return this.authTag.GetBytes();
		}

		public void SetAuthTagText(string value)
		{
			// Clears the byte tag before SignatureHelpers.DecodeHexInto fills it, so leftover
			// bytes from an earlier tag do not remain.
			this.authTag.Clear();
			SignatureHelpers.DecodeHexInto(value, this.authTag);
		}

		public string GetAuthTagText()
		{
			// The hex text is computed lazily from the tag bytes only when no text is cached;
			// ResetState and the final AEAD encryption clear the cache.
			if (this.authTagText.GetLength() <= 0 && this.authTag.GetLength() > 0)
			{
				SignatureHelpers.ComputeHashBytes(this.authTag.GetBytes(), this.authTag.GetLength(), this.authTagText);
			}
			return this.authTagText.GetText();
		}

		public void SetAdditionalAuthDataText(string value)
		{
			this.additionalAuthDataText.SetText(value);
		}

		public string GetAdditionalAuthDataText()
		{
			if (this.additionalAuthDataText.GetLength() <= 0 && this.additionalAuthData.GetLength() > 0)
			{
				SignatureHelpers.ComputeHashBytes(this.additionalAuthData.GetBytes(), this.additionalAuthData.GetLength(), this.additionalAuthDataText);
			}
			return this.additionalAuthDataText.GetText();
		}

		public void SetAdditionalAuthData(byte[] value)
		{
			this.additionalAuthData.SetBytes(value);
		}

		public byte[] GetAdditionalAuthData()
		{
			return this.additionalAuthData.GetBytes();
		}

		public bool IsChachaAead()
		{
			return this.chachaAead;
		}

		public void SetChachaAead(bool value)
		{
			this.chachaAead = value;
		}

		public bool IsCloseInputAfter()
		{
			return this.closeInputAfter;
		}

		public void SetCloseInputAfter(bool value)
		{
			this.closeInputAfter = value;
		}

		public void EncryptFile()
		{
			this.ProcessFile(true);
		}

		public void DecryptFile()
		{
			this.ProcessFile(false);
		}

		public byte[] EncryptBytes(byte[] data, bool final)
		{
			// Whole-array convenience wrapper; for multi-part input call it repeatedly with final
			// false and finish with final true.
			return this.ProcessData(true, data, data.Length, final);
		}

		public byte[] DecryptBytes(byte[] data, bool final)
		{
			return this.ProcessData(false, data, data.Length, final);
		}

		public virtual void ResetSession()
		{
			this.ResetState();
		}

		public void SetInputStream(ByteStream value)
		{
			this.inputStream = value;
		}

		public void SetOutputStream(ByteStream value)
		{
			this.outputStream = value;
		}

		protected internal override string ProcessProperty(ConfigRequest request)
		{
			// Every branch returns a string for a get request and an empty string after a set;
			// names not matched here fall through to the base class.
			if (request.IsName("CloseInputStreamAfterProcessing"))
			{
				if (request.IsGet())
				{
					return this.closeInputAfter.ToString() ?? "";
				}
				this.closeInputAfter = request.GetBool();
			}
			else if (request.IsName("CloseOutputStreamAfterProcessing"))
			{
				if (request.IsGet())
				{
					return this.closeOutputAfter.ToString() ?? "";
				}
				this.closeOutputAfter = request.GetBool();
			}
			else if (request.IsName("BlockSize") && !this.IsStreamCipher())
			{
				if (request.IsGet())
				{
					return string.Concat(this.GetBlockSize());
				}
				this.SetBlockSizeOverride(request.GetInt());
			}
			else if (request.IsName("KeySize"))
			{
				if (request.IsGet())
				{
					return string.Concat(this.GetKeySize());
				}
				this.SetKeySizeOverride(request.GetInt());
			}
			else if (request.IsName("IncludeIV") && this.algorithm != 6)
			{
				if (request.IsGet())
				{
					return this.IsIvIncluded().ToString() ?? "";
				}
				this.SetIvIncluded(request.GetBool());
			}
			else if (request.IsName("IncludeAuthTag"))
			{
				if (request.IsGet())
				{
					return this.IsAuthTagIncluded().ToString() ?? "";
				}
				this.SetAuthTagIncluded(request.GetBool());
			}
			else if (request.IsName("TeaRounds"))
			{
				if (request.IsGet())
				{
					return string.Concat(this.teaRounds);
				}
				this.SetTeaRounds(request.GetInt());
			}
			else if (request.IsName("XTEAAlgorithm"))
			{
				if (request.IsGet())
				{
					return string.Concat(this.xteaAlgorithm);
				}
				this.xteaAlgorithm = request.GetInt();
			}
			else if (request.IsName("KeyPasswordAlgorithm"))
			{
				if (request.IsGet())
				{
					return this.keyPasswordAlgorithm.GetText() ?? "";
				}
				this.SetKeyPasswordAlgorithm(request.GetString());
			}
			else if (request.IsName("UseFIPSCompliantAPI"))
			{
				if (request.IsGet())
				{
					return base.ProcessProperty(request);
				}
				// The base setting is applied and the engine rebuilt only when the value changes,
				// so setting the current value leaves any configured engine untouched.
				if (AuthenticatorSettings.UseFipsCompliantApi != request.GetBool())
				{
					base.ProcessProperty(request);
					this.InitializeAlgorithm();
				}
			}
			else if (request.IsName("CipherMode"))
			{
				if (request.IsGet())
				{
					return string.Concat(this.GetCipherMode());
				}
				this.SetCipherMode(request.GetInt());
			}
			else if (request.IsName("KeyPasswordSalt"))
			{
				if (request.IsGet())
				{
					return this.keyPasswordSalt.GetText() ?? "";
				}
				this.keyPasswordSalt.SetText(request.GetString());
			}
			else if (request.IsName("DigestPasswordIterations") || request.IsName("KeyPasswordIterations"))
			{
				if (request.IsGet())
				{
					return string.Concat(this.iterationCount);
				}
				this.iterationCount = request.GetInt();
			}
			else if (request.IsName("AdditionalAuthData"))
			{
				if (request.IsGet())
				{
					return this.GetAdditionalAuthDataText();
				}
				this.SetAdditionalAuthDataText(request.GetString());
			}
			else if (request.IsName("AuthTag"))
			{
				if (request.IsGet())
				{
					return this.GetAuthTagText();
				}
				this.SetAuthTagText(request.GetString());
			}
			else if (request.IsName("AuthTagLength"))
			{
				if (request.IsGet())
				{
					return string.Concat(this.authTagLength);
				}
				this.authTagLength = request.GetInt();
			}
			else if (request.IsName("InitialCounter"))
			{
				if (request.IsGet())
				{
					return string.Concat(this.GetInitialCounter());
				}
				this.SetInitialCounter(request.GetLong());
			}
			else if (request.IsName("IVLength"))
			{
				if (request.IsGet())
				{
					return string.Concat(this.ivLength);
				}
				this.ivLength = request.GetInt();
			}
			else
			{
				if (!request.IsName("ChaChaAEAD"))
				{
					return base.ProcessProperty(request);
				}
				if (request.IsGet())
				{
					return this.chachaAead.ToString() ?? "";
				}
				this.chachaAead = request.GetBool();
			}
			return "";
		}

		/// <summary>
		/// Returns processing settings to defaults and closes owned streams. Algorithm, ivLength,
		/// chachaAead, size overrides, the closeXAfter flags and keyPasswordAlgorithm are kept.
		/// </summary>
		protected internal virtual void ResetState()
		{
			this.ResetProcessingState();
			this.inputBuffer.Clear();
			this.outputBuffer.Clear();
			this.inputFile.Clear();
			this.outputFile.Clear();
			this.resultBuffer.Clear();
			this.pendingBuffer.Clear();
			this.keyBytes.Clear();
			this.ivInput.Clear();
			this.ivCurrent.Clear();
			this.lastKey.Clear();
			this.keyPassword.Clear();
			this.keyPasswordSalt.Clear();
			this.additionalAuthData.Clear();
			this.authTag.Clear();
			this.additionalAuthDataText.Clear();
			this.authTagText.Clear();
			this.CloseStreams();
			this.totalBytes = 0L;
			this.processedBytes = 0L;
			// Defaults: 128-bit auth tag, 64 TEA rounds, and iterationCount -1 meaning that
			// InitializeCipher chooses the count.
			this.authTagLength = 128;
			this.overwrite = false;
			this.outputEncoded = false;
			this.paddingMode = 0;
			this.cipherMode = 0;
			this.initialCounter = 0L;
			this.xteaAlgorithm = 0;
			this.teaRounds = 64;
			this.teaVariant = 0;
			this.iterationCount = -1;
		}

		protected internal virtual void InitializeAlgorithm()
		{
			try
			{
				// Maps the algorithm identifier to an engine name for CryptographyHelper; TEA goes
				// through SetTeaVariant so the variant picks the engine, and unknown identifiers
				// raise 101.
				switch (this.algorithm)
				{
				case 0:
					this.cipherEngine = CryptographyHelper.CreateSymmetricAlgorithm("aes");
					break;
				case 3:
					this.cipherEngine = CryptographyHelper.CreateSymmetricAlgorithm("des");
					break;
				case 4:
					this.cipherEngine = CryptographyHelper.CreateSymmetricAlgorithm("idea");
					break;
				case 5:
					this.cipherEngine = CryptographyHelper.CreateSymmetricAlgorithm("rc2");
					break;
				case 6:
					this.cipherEngine = CryptographyHelper.CreateSymmetricAlgorithm("rc4");
					break;
				case 11:
					this.cipherEngine = CryptographyHelper.CreateSymmetricAlgorithm("chacha20");
					break;
				case 8:
					this.cipherEngine = CryptographyHelper.CreateSymmetricAlgorithm("3des");
					break;
				case 1:
					this.cipherEngine = CryptographyHelper.CreateSymmetricAlgorithm("blowfish");
					break;
				case 9:
					this.cipherEngine = CryptographyHelper.CreateSymmetricAlgorithm("twofish");
					break;
				case 2:
					this.cipherEngine = CryptographyHelper.CreateSymmetricAlgorithm("cast5");
					break;
				case 7:
					if (this.teaVariant == 0 || this.teaVariant == 1 || this.teaVariant == 2)
					{
						this.SetTeaVariant(this.teaVariant);
					}
					else
					{
						throw new CodedException(101, "Unsupported algorithm");
					}
					break;
				case 10:
					this.cipherEngine = CryptographyHelper.CreateSymmetricAlgorithm("Rijndael");
					break;
				default:
					throw new CodedException(101, "Unsupported algorithm");
				}
			}
			catch (CryptoException ex)
			{
				throw new CodedException(101, ex.Message);
			}
		}

		protected internal virtual void ApplyTeaSettings(bool encrypt)
		{
			if (this.algorithm == 7)
			{
				// XXTEA with a block size above 2048 bits is refused when padding is 0, 3 or 4.
				if (this.teaVariant == 0 && this.GetBlockSize() > 2048 && (this.GetPaddingMode() == 0 || this.GetPaddingMode() == 3 || this.GetPaddingMode() == 4))
				{
					throw new CodedException(119, "Invalid PaddingMode.");
				}
				// Re-applies the stored round count to the engine, which InitializeAlgorithm may
				// have rebuilt since rounds were set.
				this.SetTeaRounds(this.teaRounds);
				if (this.teaVariant == 1)
				{
					((IXteaCipher)this.cipherEngine).SetVariant(this.xteaAlgorithm);
				}
			}
		}

		private void OpenStreams()
		{
			this.totalBytes = (this.processedBytes = 0L);
			// Checked before any stream is opened: when output goes to a file, Overwrite is false
			// and SignatureHelpers.IsWellFormed accepts the path, error 111 is raised.
			if (this.outputStream == null && this.outputFile.GetLength() > 0 && !this.overwrite && SignatureHelpers.IsWellFormed(this.outputFile.GetText()))
			{
				throw new CodedException(111, "OutputFile already exists and Overwrite is False.");
			}
			this.ownsInput = (this.ownsOutput = false);
			bool fromFile = false;
			// With no caller stream, input comes from inputFile if set, otherwise from inputBuffer
			// in memory.
			if (this.inputStream == null)
			{
				this.ownsInput = true;
				if (this.inputFile.GetLength() > 0)
				{
					fromFile = true;
					try
					{
						this.inputStream = new FileInputStream(this.inputFile.GetText());
					}
					catch (System.IO.FileNotFoundException ex)
					{
						throw new CodedException(305, "An I/O exception has occurred: " + CodedException.GetMessage(ex));
					}
				}
				else
				{
					this.inputStream = new MemoryByteInputStream(this.inputBuffer.GetBytes());
				}
			}
			else
			{
				// Caller-supplied streams are closed afterwards only when
				// CloseInputStreamAfterProcessing is true.
				this.ownsInput = this.closeInputAfter;
			}
			try
			{
				if (fromFile)
				{
					this.totalBytes = SignatureHelpers.GetFileSize(this.inputFile.GetText());
				}
				else
				{
					this.totalBytes = this.inputStream.GetLength();
				}
			}
			catch (System.IO.IOException)
			{
				// An unreadable size does not stop processing; it only turns progress percentages
				// off.
				this.totalBytes = -1L;
			}
			if (this.outputStream == null)
			{
				this.ownsOutput = true;
				if (this.outputFile.GetLength() > 0)
				{
					try
					{
						this.outputStream = new FileOutputStream(this.outputFile.GetText());
					}
					catch (System.IO.FileNotFoundException ex)
					{
						throw new CodedException(306, "An I/O exception has occurred: " + CodedException.GetMessage(ex));
					}
				}
				else
				{
					this.outputStream = new MemoryOutputStream();
				}
			}
			else
			{
				this.ownsOutput = this.closeOutputAfter;
			}
		}

		private void CloseStreams()
		{
			try
			{
				if (this.ownsInput && this.inputStream != null)
				{
					this.inputStream.Close();
					this.inputStream = null;
				}
				if (this.ownsOutput && this.outputStream != null)
				{
					// Output written to memory is copied into outputBuffer before closing, which
					// is how GetOutputBuffer receives results.
					if (this.outputStream is MemoryOutputStream)
					{
						this.outputBuffer.SetBytes(((MemoryOutputStream)this.outputStream).ToArray());
					}
					this.outputStream.Close();
					this.outputStream = null;
				}
			}
			catch (System.IO.IOException)
			{
				throw new CodedException(304, "Error writing data.");
			}
		}

		/// <summary>
		/// Builds the transform for one run in a fixed order: compliance checks, engine selection
		/// for AEAD, mode and padding, size overrides, feedback size, then key, IV, AEAD parameters
		/// and finally the encryptor or decryptor.
		/// </summary>
		private void InitializeCipher(bool encrypt)
		{
			this.CheckFipsCompliance();
			this.ApplyTeaSettings(encrypt);
			bool isGcm = this.IsAesGcm();
			int aeadType = this.GetAeadType();
			// GetAeadType returns 2 for non-AEAD, so every other value means an AEAD engine.
			bool isAead = aeadType != 2;
			if (isAead)
			{
				if (isGcm)
				{
					try
					{
						this.cipherEngine = CryptographyHelper.CreateSymmetricAlgorithm("aes-gcm");
					}
					catch (CryptoException)
					{
					}
				}
				else
				{
					try
					{
						this.cipherEngine = AeadCipher2.CreateById(aeadType);
					}
					catch (CryptoException)
					{
					}
				}
			}
			this.ApplyCipherMode(this.cipherMode);
			this.ApplyPaddingMode(this.paddingMode);
			// Overrides are applied only when they differ from the engine default; the block size
			// override also resizes both IV buffers.
			if (this.HasKeySizeOverride())
			{
				this.ApplyKeySize(this.keySizeOverride);
			}
			if (this.HasBlockSizeOverride())
			{
				this.ApplyBlockSize(this.blockSizeOverride);
			}
			this.ApplyFeedbackSize();
			try
			{
				// Sizes in bytes, e.g. a 256-bit key gives keyLength 32 and a 128-bit block gives
				// a 16-byte IV, or 12 for AES-GCM.
				int keyLength = this.GetKeySize() / 8;
				int ivSize = this.GetIvLength(this.GetBlockSize());
				// A password replaces any caller key and IV: both are derived together from it and
				// written into keyBytes and ivInput.
				if (this.keyPassword.GetLength() > 0)
				{
					byte[] derivedKey = new byte[keyLength];
					byte[] derivedIv = new byte[ivSize];
					this.ValidateKeyPasswordAlgorithm();
					ByteBuffer2 hashName = new ByteBuffer2();
					hashName.SetText(this.keyPasswordAlgorithm.GetText());
					// Normalizes the hash name, e.g. "hmac-sha256" becomes "HMACSHA256", which
					// also decides the default iteration count below.
					hashName.Replace("-", "");
					hashName.Replace("_", "");
					hashName.ToUpper();
					int iterations = 0;
					if (this.iterationCount == -1)
					{
						iterations = 10;
						if (hashName.IndexOf("HMAC") >= 0)
						{
							iterations = 10000;
						}
					}
					else
					{
						iterations = this.iterationCount;
					}
					ByteBuffer2 salt = new ByteBuffer2();
					// The salt is decoded only when it has at least two characters and the first
					// two pass IsAlphanumeric; otherwise the deriver gets no salt.
					if (this.keyPasswordSalt.GetLength() >= 2 && SignatureHelpers.IsAlphanumeric(this.keyPasswordSalt.CharAt(0)) && SignatureHelpers.IsAlphanumeric(this.keyPasswordSalt.CharAt(1)))
					{
						salt.SetBytes(StringUtil2.Decode(8, this.keyPasswordSalt.GetBytes()));
					}
					PasswordKeyDeriver deriver = new PasswordKeyDeriver();
					if (salt.GetLength() > 0)
					{
						deriver.SetSalt(salt.GetBytes());
					}
					deriver.SetHashName(hashName.GetText());
					deriver.SetPassword(this.keyPassword.GetText());
					deriver.FillBytesWithIterations(iterations, derivedKey, derivedIv);
					this.ivInput.SetBytes(derivedIv);
					this.keyBytes.SetBytes(derivedKey);
				}
				// For GCM encryption, if the IV about to be used equals the last one used and the
				// key equals lastKey, error 129 stops the run.
				if (isGcm && encrypt && this.ivCurrent.ContentEquals(this.ivInput.GetBytes(), this.ivInput.GetLength()) && this.lastKey.ContentEquals(this.keyBytes.GetBytes(), this.keyBytes.GetLength()))
				{
					throw new CodedException(129, "Cannot reuse IV for AES GCM encryption.");
				}
				if (this.keyBytes.GetLength() <= 0)
				{
					throw new CodedException(102, "No Key specified.");
				}
				CryptographyHelper.SetKeyBytes(this.cipherEngine, this.keyBytes.GetBytes());
				this.ivCurrent.CopyFrom(this.ivInput);
				// Except for RC4 and cipher mode 1, an empty IV is an error when decrypting (103);
				// when encrypting, SignatureHelpers.AppendInt fills ivCurrent using ivSize.
				if (this.algorithm != 6 && this.GetCipherMode() != 1 && this.ivCurrent.GetLength() <= 0)
				{
					if (!encrypt)
					{
						throw new CodedException(103, "IV must be specified.");
					}
					SignatureHelpers.AppendInt(this.ivCurrent, ivSize);
				}
				if (this.ivCurrent.GetLength() > 0)
				{
					// AEAD engines take the IV through TrySetTag, and a false return becomes error
					// 123; other engines take it through the IV property.
					if (isAead)
					{
						if (!((AeadCipher2)this.cipherEngine).TrySetTag(this.ivCurrent.GetBytes()))
						{
							throw new CodedException(123, "Specified IV is not a valid size for this algorithm.");
						}
					}
					else
					{
						this.cipherEngine.IV = this.ivCurrent.GetBytes();
					}
				}
				if (isAead)
				{
					// Hex text, when present, takes priority and overwrites additionalAuthData;
					// non-hex text raises 127.
					if (this.additionalAuthDataText.GetLength() > 0)
					{
						if (!SignatureHelpers.IsHexString(this.additionalAuthDataText.GetText()))
						{
							throw new CodedException(127, "AdditionalAuthData must be hex encoded.");
						}
						this.additionalAuthData.Clear();
						SignatureHelpers.DecodeHexInto(this.additionalAuthDataText.GetText(), this.additionalAuthData);
					}
					((AeadCipher2)this.cipherEngine).SetNonce(this.additionalAuthData.GetBytes());
					if (encrypt)
					{
						if (isGcm)
						{
							// Records the key of this GCM encryption for the reuse check in the
							// next run.
							this.lastKey.SetText(this.keyBytes.GetText());
						}
					}
					else if (this.authTag.GetLength() > 0)
					{
						try
						{
							((AeadCipher2)this.cipherEngine).SetAssociatedData(this.authTag.GetBytes());
						}
						catch (CryptoException ex)
						{
							throw new CodedException(125, CodedException.GetMessage(ex));
						}
					}
					else if (!this.authTagIncluded)
					{
						throw new CodedException(126, "AuthTag must be specified.");
					}
					if (this.authTagLength > 0)
					{
						try
						{
							((AeadCipher2)this.cipherEngine).SetTagLength(this.authTagLength);
						}
						catch (CryptoException ex)
						{
							throw new CodedException(125, CodedException.GetMessage(ex));
						}
					}
				}
				if (!isAead)
				{
					// ChaCha20 without AEAD starts its counter at InitialCounter; with AEAD the
					// same is done below only when chachaAead is set.
					if (this.algorithm == 11)
					{
						((ModeCipher)this.cipherEngine).SetCounter(this.GetInitialCounter());
					}
					if (encrypt)
					{
						this.transform = this.cipherEngine.CreateEncryptor();
					}
					else
					{
						this.transform = this.cipherEngine.CreateDecryptor();
					}
				}
				else
				{
					if (this.chachaAead)
					{
						((AeadCipher)this.cipherEngine).SetCounter(this.GetInitialCounter());
					}
					if (encrypt)
					{
						this.transform = ((AeadCipher2)this.cipherEngine).CreateEncryptor();
					}
					else
					{
						this.transform = ((AeadCipher2)this.cipherEngine).CreateDecryptor();
					}
				}
			}
			catch (CryptoException ex)
			{
				throw new CodedException(ex);
			}
		}

		/// <summary>
		/// Incremental step shared by the byte and file APIs. Each call returns only the output
		/// produced by that call; the last block and any trailing tag stay in pendingBuffer until
		/// final is true.
		/// </summary>
		private byte[] ProcessData(bool encrypt, byte[] data, int length, bool final)
		{
			int offset = 0;
			int count = 0;
			int tagLength = this.authTagLength / 8;
			int written = 0;
			bool isGcm = this.IsAesGcm();
			bool isStream = this.IsStreamCipher();
			bool isAead = this.GetAeadType() != 2;
			this.resultBuffer.Clear();
			// Switching direction mid-run, or encrypting while an IV is being read, sends state
			// back to 0, which restarts with a fresh InitializeCipher.
			if (this.state == 2 || this.state == 3)
			{
				if (this.state != (encrypt ? 2 : 3))
				{
					this.state = 0;
				}
			}
			if (encrypt && this.state == 1)
			{
				this.state = 0;
			}
			int blockLength = this.GetBlockSize() / 8;
			int ivSize = this.GetIvLength(this.GetBlockSize());
			if (this.state == 0 || this.state == 1)
			{
				// When decrypting with the IV at the front of the data, IV bytes are gathered
				// across calls; e.g. with a 16-byte IV and 10-byte chunks, the first call stores
				// 10 and returns empty, the second takes 6 and processes its remaining 4 bytes.
				if (this.ivIncluded && !encrypt)
				{
					if (this.state == 0)
					{
						this.ivInput.Clear();
						this.state = 1;
					}
					offset = 0;
					while (this.ivInput.GetLength() < ivSize && offset < length)
					{
						this.ivInput.AppendByte(data[offset++]);
					}
					if (this.ivInput.GetLength() < ivSize)
					{
						return AuthenticatorSettings.EmptyBytes;
					}
					length -= offset;
					byte[] remaining = new byte[length];
					Platform.CopyBytes(data, offset, remaining, 0, length);
					data = remaining;
				}
				this.InitializeCipher(encrypt);
				this.pendingBuffer.Clear();
				// When encrypting with IncludeIV, the IV used is written ahead of the first
				// ciphertext.
				if (this.ivIncluded && encrypt)
				{
					this.resultBuffer.Write(this.ivCurrent.GetBytes(), this.ivCurrent.GetLength());
				}
				this.state = (encrypt ? 2 : 3);
			}
			this.pendingBuffer.Append(data, length);
			// With an embedded tag, the tag's length is kept back as well as one block, e.g. GCM
			// with a 16-byte tag, 16-byte blocks and 50 pending bytes gives ((50-16)/16-1)*16 = 16
			// bytes processed now.
			if (isGcm && !encrypt && this.authTagIncluded)
			{
				count = ((this.pendingBuffer.GetLength() - tagLength) / blockLength - 1) * blockLength;
			}
			else if (isAead && !encrypt && this.authTagIncluded)
			{
				count = ((this.pendingBuffer.GetLength() - this.authTagLength / 8) / blockLength - 1) * blockLength;
			}
			else if (isStream)
			{
				count = this.pendingBuffer.GetLength();
			}
			else
			{
				// Block ciphers always hold back at least one block for the final padding step,
				// e.g. 40 pending bytes with 16-byte blocks gives (2-1)*16 = 16; fewer than 32
				// bytes gives zero or a negative count and nothing is processed.
				count = (this.pendingBuffer.GetLength() / blockLength - 1) * blockLength;
			}
			if (count > 0)
			{
				try
				{
					byte[] output = new byte[count];
					written = this.transform.Transform(this.pendingBuffer.GetBytes(), 0, count, output, 0);
					this.resultBuffer.Append(output, written);
				}
				catch (System.Exception ex)
				{
					throw new CodedException(0, CodedException.GetMessage(ex));
				}
				this.pendingBuffer.Consume(count);
			}
			if (final)
			{
				count = this.pendingBuffer.GetLength();
				// The trailing tagLength bytes are split off and handed to the codec as its
				// buffer; input shorter than the tag raises 128.
				if (isAead && !encrypt && this.authTagIncluded)
				{
					if (count < tagLength)
					{
						throw new CodedException(128, "No AuthTag found!");
					}
					count -= tagLength;
					((IBufferedCodec)this.transform).SetBuffer(this.pendingBuffer.TakeFrom(count));
				}
				try
				{
					byte[] output = this.transform.Process(this.pendingBuffer.GetBytes(), 0, count);
					this.resultBuffer.Append(output, output.Length);
				}
				catch (System.Exception ex)
				{
					int code = CodedException.GetErrorCode(ex);
					// Error code 2001 from the final step is reported as 128, invalid cipher text.
					if (code == 2001)
					{
						throw new CodedException(128, "Invalid cipher text.");
					}
					throw new CodedException(code, CodedException.GetMessage(ex));
				}
				// The run ends here, so the next call reinitializes; for AEAD encryption the tag
				// is read from the codec afterwards, stored in authTag and appended to the output
				// when IncludeAuthTag is set.
				this.ResetProcessingState();
				if (isAead && encrypt)
				{
					this.authTag.Clear();
					this.authTagText.Clear();
					byte[] tag = ((IBufferedCodec)this.transform).GetBuffer();
					if (this.authTagIncluded)
					{
						this.resultBuffer.Append(tag);
					}
					this.authTag.Append(tag, tag.Length);
				}
			}
			return this.resultBuffer.GetBytes();
		}

		private void ProcessFile(bool encrypt)
		{
			// Reads the input in 256 KiB chunks.
			byte[] chunk = new byte[262144];
			int read = 0;
			ByteBuffer2 encoded = new ByteBuffer2();
			this.OpenStreams();
			try
			{
				do
				{
					read = this.inputStream.Read(chunk);
					if (read > 0)
					{
						// With encoded output, each encrypted piece passes through
						// SignatureHelpers.ComputeHashBytes before writing; when decrypting, each
						// input chunk passes through ComputeDigestRange before ProcessData.
						if (this.outputEncoded)
						{
							encoded.Clear();
							if (encrypt)
							{
								byte[] processed = this.ProcessData(encrypt, chunk, read, false);
								SignatureHelpers.ComputeHashBytes(processed, processed.Length, encoded);
								this.outputStream.Write(encoded.GetBytes(), 0, encoded.GetLength());
							}
							else
							{
								SignatureHelpers.ComputeDigestRange(chunk, 0, read, encoded);
								this.outputStream.Write(this.ProcessData(encrypt, encoded.GetBytes(), encoded.GetLength(), false));
							}
						}
						else
						{
							this.outputStream.Write(this.ProcessData(encrypt, chunk, read, false));
						}
					}
					// Progress counts raw input bytes read, not bytes written.
					this.AdvanceProgress(read);
				}
				while (read > 0);
				// Decryption that never reached state 3, such as empty input or input holding only
				// part of an IV, is refused with 112, except for RC4.
				if (read <= 0 && !encrypt && this.state != 3 && this.algorithm != 6)
				{
					throw new CodedException(112, "Input cannot be empty.");
				}
				// A final call with no data flushes the held-back bytes, padding and auth tag.
				chunk = this.ProcessData(encrypt, AuthenticatorSettings.EmptyBytes, 0, true);
				if (this.outputEncoded && encrypt)
				{
					encoded.Clear();
					SignatureHelpers.ComputeHashBytes(chunk, chunk.Length, encoded);
				}
				else
				{
					encoded.SetBytes(chunk);
				}
				this.outputStream.Write(encoded.GetBytes(), 0, encoded.GetLength());
			}
			catch (System.IO.IOException ex)
			{
				throw new CodedException(104, "An I/O exception has occurred: " + CodedException.GetMessage(ex));
			}
			finally
			{
				// Streams are closed even on failure, which also copies in-memory output into
				// outputBuffer.
				this.CloseStreams();
			}
		}

		private void ResetProcessingState()
		{
			this.state = 0;
		}

		/// <summary>
		/// Translates the public padding values to engine values: 0 to 2, 1 to 3, 2 to 1, 3 to 4, 4
		/// to 5.
		/// </summary>
		private void ApplyPaddingMode(int mode)
		{
			this.ResetProcessingState();
			int engineMode = -1;
			if (mode == 0)
			{
				engineMode = 2;
			}
			else if (mode == 1)
			{
				engineMode = 3;
			}
			else if (mode == 2)
			{
				engineMode = 1;
			}
			else if (mode == 3)
			{
				engineMode = 4;
			}
			else if (mode == 4)
			{
				engineMode = 5;
			}
			CryptographyHelper.SetPaddingMode(this.cipherEngine, (CacheLevel)engineMode);
		}

		private void ApplyCipherMode(int mode)
		{
			this.ResetProcessingState();
			int engineMode = 0;
			// Modes 5 and 7 share the engine values of 2 and 3 and differ only in
			// ApplyFeedbackSize; mode 6 leaves the engine mode unchanged.
			switch (mode)
			{
			case 0:
				engineMode = 1;
				break;
			case 1:
				engineMode = 2;
				break;
			case 2:
			case 5:
				engineMode = 3;
				break;
			case 3:
			case 7:
				engineMode = 4;
				break;
			case 4:
				engineMode = 5;
				break;
			case 6:
				return;
			default:
				throw new CodedException(101, "Invalid CipherMode.");
			}
			CryptographyHelper.SetInitialVector(this.cipherEngine, (CipherMode2)engineMode);
		}

		private void ValidateKeyPasswordAlgorithm()
		{
			ByteBuffer2 name = new ByteBuffer2();
			name.SetText(this.keyPasswordAlgorithm.GetText());
			name.ToLower();
			// Accepts names starting with "hmac" that contain one of the listed hashes, or exactly
			// "sha1", "md5" or "md2" after lowercasing; everything else raises 101.
			if (name.IndexOf("hmac") == 0)
			{
				if (name.IndexOf("ripemd160") >= 0 || name.IndexOf("sha1") >= 0 || name.IndexOf("md5") >= 0 || name.IndexOf("sha224") >= 0 || name.IndexOf("sha256") >= 0 || name.IndexOf("sha384") >= 0 || name.IndexOf("sha512") >= 0)
				{
					return;
				}
			}
			if (name.TextEquals("sha1") || name.TextEquals("md5") || name.TextEquals("md2"))
			{
				return;
			}
			throw new CodedException(101, "Invalid KeyPasswordAlgorithm.");
		}

		private int GetIvLength(int blockSize)
		{
			// AES-GCM always uses a 12-byte IV and ChaCha20 uses ivLength; all others use one
			// block, e.g. 128 bits gives 16 bytes.
			if (this.IsAesGcm())
			{
				return 12;
			}
			if (this.algorithm == 11)
			{
				return this.ivLength;
			}
			return blockSize / 8;
		}

		private bool IsAesGcm()
		{
			// GCM is recognized only as the combination of AES and cipher mode 6.
			return this.cipherMode == 6 && this.algorithm == 0;
		}

		private int GetAeadType()
		{
			// Returns 0 for AES-GCM, 1 for ChaCha20 with AEAD on, and 2 for no AEAD.
			if (this.IsAesGcm())
			{
				return 0;
			}
			if (this.algorithm == 11 && this.chachaAead)
			{
				return 1;
			}
			return 2;
		}

		private bool IsStreamCipher()
		{
			return this.algorithm == 6 || this.algorithm == 11;
		}

		private bool HasBlockSizeOverride()
		{
			return this.blockSizeOverride > 0 && this.blockSizeOverride != this.GetDefaultBlockSize();
		}

		private bool HasKeySizeOverride()
		{
			return this.keySizeOverride > 0 && this.keySizeOverride != this.GetEngineKeySize();
		}

		private int GetDefaultBlockSize()
		{
			return CryptographyHelper.GetBlockSize(this.cipherEngine);
		}

		private void ApplyBlockSize(int blockSize)
		{
			try
			{
				this.cipherEngine.BlockSize = blockSize;
			}
			catch (CryptoException)
			{
				throw new CodedException(107, "Block size is not valid for this algorithm.");
			}
			int ivSize = this.GetIvLength(blockSize);
			// A new block size changes the IV length, so both IV buffers are resized to match
			// before the feedback size follows the block size.
			this.ivInput.SetLength(ivSize);
			this.ivCurrent.SetLength(ivSize);
			this.SetFeedbackSize(blockSize);
		}

		private void ApplyFeedbackSize()
		{
			// Modes 5 and 7 use an 8-bit feedback size; modes 2 and 3 use a full block.
			if (this.cipherMode == 5 || this.cipherMode == 7)
			{
				this.SetFeedbackSize(8);
				return;
			}
			if (this.cipherMode == 2 || this.cipherMode == 3)
			{
				this.SetFeedbackSize(this.GetBlockSize());
			}
		}

		internal void CheckFipsCompliance()
		{
			// Applies only when the shared FIPS setting is on; then only AES is allowed, cipher
			// modes 2 and 4 are rejected, and a password may only use the listed hash names,
			// compared case-insensitively.
			if (!AuthenticatorSettings.UseFipsCompliantApi)
			{
				return;
			}
			if (this.algorithm != 0)
			{
				throw new CodedException(501, "This algorithm is not FIPS compliant.");
			}
			if (this.cipherMode == 4 || this.cipherMode == 2)
			{
				throw new CodedException(501, "CTS and OFB are not supported in FIPS compliant mode.");
			}
			if (this.keyPassword.GetLength() > 0 && !this.keyPasswordAlgorithm.TextEqualsIgnoreCase("HMAC-SHA1") && !this.keyPasswordAlgorithm.TextEqualsIgnoreCase("HMAC-SHA256") && !this.keyPasswordAlgorithm.TextEqualsIgnoreCase("HMAC-SHA384") && !this.keyPasswordAlgorithm.TextEqualsIgnoreCase("HMAC-SHA512") && !this.keyPasswordAlgorithm.TextEqualsIgnoreCase("SHA1"))
			{
				ByteBuffer2 message = new ByteBuffer2();
				message.AppendFormat("The KeyPasswordAlgorithm %s is not supported in FIPS compliant mode. The supported KeyPasswordAlgorithm are: ", new object[]
				{
					this.keyPasswordAlgorithm.GetText()
				});
				message.AppendText("SHA1, ");
				message.AppendText("HMAC-SHA1, HMAC-SHA256, HMAC-SHA384, and HMAC-SHA512.");
				throw new CodedException(501, message.GetText());
			}
		}

		/// <summary>
		/// Accumulates processed bytes and reports a percent capped at 100, e.g. 300 of 1200 bytes
		/// gives 25; when the total is unknown or zero, -1 is reported.
		/// </summary>
		public virtual void AdvanceProgress(long count)
		{
			if (count <= 0L)
			{
				return;
			}
			this.processedBytes += count;
			int percent = -1;
			if (this.totalBytes > 0L)
			{
				percent = (int)(this.processedBytes * 100L / this.totalBytes);
				if (percent > 100)
				{
					percent = 100;
				}
			}
			this.RaiseProgress(this.processedBytes, percent);
		}

		public override void ReportMessage(int code, string message)
		{
			// Messages and progress are forwarded only when the constructor received an
			// ICipherCallback.
			if (this.callback != null)
			{
				this.callback.OnMessage(code, message);
			}
		}

		public virtual void RaiseProgress(long processed, int percent)
		{
			if (this.callback != null)
			{
				this.callback.OnProgress(processed, percent);
			}
		}
	}
}
