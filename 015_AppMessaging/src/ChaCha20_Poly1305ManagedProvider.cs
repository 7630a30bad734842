/*
 * Implements the ChaCha20 stream cipher and ChaCha20-Poly1305 authenticated encryption on a
 * general cipher-transform framework. The algorithm classes hold the key size, the IV and a
 * starting block counter, and pass them to the transforms that CreateEncryptor and CreateDecryptor
 * build. ChaCha20Core builds the 16-word state and XORs keystream into buffers. The AEAD
 * transforms keep an AeadContext whose Phase moves from 0 to 1 to 2 as AeadHelper keys Poly1305
 * from the first keystream block, absorbs the AAD and then processes data; FinishTag writes or
 * checks the tag and returns Phase to 0. CipherTransformBase and its two subclasses send data
 * through mode- and padding-specific paths, unless SingleBlockMode sends it straight to the
 * transform's single step.
 */
using System;
using System.Linq;
namespace App.Messaging
{
	/// <summary>
	/// Holds a 256-bit key, a nonce and a starting block counter. The counter value current at
	/// CreateEncryptor or CreateDecryptor time is copied into the new transform, so SetCounter must
	/// be called before creating one for it to take effect.
	/// </summary>
	class ChaCha20Algorithm : SymmetricCipherBase
	{
		public void SetCounter(long value)
		{
			counter = value;
		}

		public long GetCounter()
		{
			return this.counter;
		}
		public override byte[] IV
		{
			get
			{
				return GetIV();
			}
			set
			{
				SetIV(value);
			}
		}
		/// <summary>
		/// Stores a copy, so later changes to the caller's array do not alter the nonce; GetIV, by
		/// contrast, returns the stored array itself.
		/// </summary>
		public override void SetIV(byte[] value)
		{
			this.iv = (byte[])value.Clone();
		}
		public override byte[] GetIV()
		{
			return this.iv;
		}
		/// <summary>
		/// keySize is 256 bits here, so this draws 32 random bytes.
		/// </summary>
		public override void GenerateKey()
		{
			this.SetKey(CryptoHelper.GenerateRandomBytes(this.keySize / 8));
		}
		/// <summary>
		/// A 12-byte nonce selects the SetupState layout where the counter fills word 12 and the
		/// nonce fills words 13 to 15.
		/// </summary>
		public override void GenerateIV()
		{
			this.SetIV(CryptoHelper.GenerateRandomBytes(12));
		}
		public override IBlockCodec CreateDecryptor(byte[] key, byte[] nonce)
		{
			return new ChaCha20DecryptTransform(key, nonce, this.cipherMode, this.paddingMode, counter);
		}
		public override IBlockCodec CreateEncryptor(byte[] key, byte[] nonce)
		{
			return new ChaCha20EncryptTransform(key, nonce, this.cipherMode, this.paddingMode, counter);
		}

		/// <summary>
		/// A block size of 512 bits matches the 64-byte keystream block of ChaCha20Core. Both
		/// transforms set SingleBlockMode, so the cipherMode and paddingMode assigned here never
		/// select a chaining or padding path for their data.
		/// </summary>
		public ChaCha20Algorithm()
		{
			this.legalKeySizes = new KeySizeRange[] { new KeySizeRange(256, 256, 0) };
			this.legalBlockSizes = new KeySizeRange[] { new KeySizeRange(512, 512, 0) };
			this.blockSize = 512;
			this.feedbackSize = 512;
			this.keySize = 256;
			this.cipherMode = ReportKind.Summary;
			this.paddingMode = ResultState.Pending;
		}
		/// <summary>
		/// Starting block counter handed to new transforms; defaults to 0.
		/// </summary>
		private long counter;
	}

	/// <summary>
	/// Encrypts by XORing keystream into each buffer passed through ProcessSingleBlock. position
	/// carries the offset within the current 64-byte keystream block across calls, so consecutive
	/// calls continue one keystream instead of restarting it.
	/// </summary>
	sealed class ChaCha20EncryptTransform : StreamTransformBase
	{
		internal ChaCha20EncryptTransform(byte[] key, byte[] nonce, ReportKind mode, ResultState padding, long counter)
		: base(nonce, 64, 64, mode, padding) 
		{
			ChaCha20Core.SetupState(this.state, key, nonce, counter);
			// SingleBlockMode makes Transform and ProcessBlock skip block rounding, chaining and
			// padding, so any length is accepted.
			this.SingleBlockMode = true;
			this.ReuseAllowed = true;
			this.MultiBlockAllowed = true;
		}
		protected override void ProcessKeystream()
		{
			// Example: after a 10-byte first call position is 10, and the next call uses keystream
			// bytes 10 to 63 before XorKeystream generates the next block.
			ChaCha20Core.XorKeystream(this.WorkBlock, this.state, this.work, this.keystream, this.position);
			this.position += this.WorkBlock.Length;
			// Keeps position in 0..63; for example 60 + 10 = 70 becomes 6, which matches where
			// XorKeystream stopped in the new block.
			this.position %= 64;
		}

		private int position;
		/// <summary>
		/// state is the 16-word ChaCha state whose word 12 XorKeystream advances; work is scratch
		/// space for the rounds; keystream holds the current 64-byte block.
		/// </summary>
		private uint[] state = new uint[16];
		private uint[] work = new uint[16];
		private byte[] keystream = new byte[64];
	}

	/// <summary>
	/// Runs the same keystream XOR as the encryptor, since XOR with the same keystream reverses
	/// itself. It derives from BlockTransformBase, but SingleBlockMode bypasses that class's
	/// chaining paths.
	/// </summary>
	sealed class ChaCha20DecryptTransform : BlockTransformBase
	{
		internal ChaCha20DecryptTransform(byte[] key, byte[] nonce, ReportKind mode, ResultState padding, long counter)
		: base(nonce, 64, 64, mode, padding)
		{
			ChaCha20Core.SetupState(this.state, key, nonce, counter);
			this.SingleBlockMode = true;
			this.ReuseAllowed = true;
			this.MultiBlockAllowed = true;
		}
		protected override void ProcessBlockCipher()
		{
			ChaCha20Core.XorKeystream(this.WorkBlock, this.state, this.work, this.keystream, this.position);
			this.position += this.WorkBlock.Length;
			// Uses the same position arithmetic as the encryptor, so splitting the data
			// differently across calls does not change the output.
			this.position %= 64;
		}

		private int position;
		private uint[] state = new uint[16];
		private uint[] work = new uint[16];
		private byte[] keystream = new byte[64];
	}
	/// <summary>
	/// Creates authenticated transforms. Each encryptor or decryptor receives its own copy of the
	/// nonce, the AAD, the tag length and the counter value current at creation.
	/// </summary>
	class ChaCha20Poly1305Algorithm : AeadAlgorithm
	{
		public override void GenerateKey()
		{
			this.SetKey(CryptoHelper.GenerateRandomBytes(this.keySize / 8));
		}

		public override void GenerateIV()
		{
			// 12 random bytes, so SetupState uses the layout with the counter followed by three
			// nonce words.
			SetIV(CryptoHelper.GenerateRandomBytes(12));
		}

		public void SetCounter(long value)
		{
			this.counter = value;
		}
		public long GetCounter()
		{
			return this.counter;
		}
		public override IBlockTransform CreateEncryptor(byte[] key, byte[] nonce, byte[] aad)
		{
			// The tag length in bits sets how many bytes the encryptor allocates for its tag.
			return new ChaCha20Poly1305Algorithm.AeadEncryptor(key, nonce, aad, this.GetTagLength(), this.counter);
		}
		public override IBlockTransform CreateDecryptor(byte[] key, byte[] nonce, byte[] aad, byte[] tag)
		{
			// The expected tag given here is checked in FinishTag when ProcessBlock runs;
			// WriteBlock can replace it before then.
			return new ChaCha20Poly1305Algorithm.AeadDecryptor(key, nonce, aad, tag, this.counter);
		}
		/// <summary>
		/// Encrypts and authenticates. ProcessBlock treats its input as a whole message and leaves
		/// the tag in context.Tag for ReadBlock, while Transform calls go through ProcessKeystream
		/// and extend the ciphertext without producing a tag.
		/// </summary>
		internal sealed class AeadEncryptor : StreamTransformBase, IBlockTransform, IBlockCodec, System.IDisposable
		{
			/// <summary>
			/// The new values take effect only when ProcessData next finds Phase other than 2, that
			/// is, on the first call or after FinishTag.
			/// </summary>
			public void SetParameters(byte[] nonce, byte[] aad, int tagBits)
			{
				this.nonce = nonce;
				this.aad = aad;
				this.tagBits = tagBits;
			}
			/// <summary>
			/// Called by ProcessSingleBlock with WorkBlock holding the input; ProcessData encrypts
			/// that array in place.
			/// </summary>
			protected override void ProcessKeystream()
			{
				this.WorkBlock = this.ProcessData(this.WorkBlock);
			}
			/// <summary>
			/// Starts a message on demand. When Phase is not 2, it rebuilds the ChaCha state from
			/// key, nonce and counter, keys Poly1305 from the first keystream block and absorbs the
			/// AAD before setting Phase to 2. The data is then encrypted in place, fed to the MAC,
			/// and the same array is returned.
			/// </summary>
			protected byte[] ProcessData(byte[] data)
			{
				if (this.context.Phase != 2)
				{
					// With a 12-byte nonce and counter 0, block 0 becomes the Poly1305 key and
					// message data starts at block 1, because XorKeystream advances word 12 after
					// each block.
					ChaCha20Core.SetupState(this.context.ChaChaState, this.key, this.nonce, this.counter);
					AeadHelper.InitPoly1305(this.context);
					AeadHelper.ProcessAad(this.context, this.aad);
					this.context.Phase = 2;
				}
				AeadHelper.ProcessData(this.context, data, true);
				return data;
			}
			/// <summary>
			/// Copies the slice so the caller's array is not overwritten, encrypts it, then
			/// finalizes the MAC. FinishTag resets Phase to 0, so a further ProcessBlock on this
			/// instance starts again from the same key, nonce and counter.
			/// </summary>
			protected byte[] EncryptSegment(byte[] data, int offset, int length)
			{
				if (offset + length > data.Length)
				{
					throw new System.Exception("Offset and length combination goes beyond bounds of array.");
				}
				byte[] segment = new byte[length];
				ArrayUtil.Copy(data, offset, segment, 0, length);
				byte[] result = this.ProcessData(segment);
				// tagBits / 8 bytes, which is 16 for 128 bits.
				byte[] tag = new byte[this.tagBits / 8];
				AeadHelper.FinishTag(this.context, tag, true);
				this.context.Tag = tag;
				return result;
			}
			public override byte[] ProcessBlock(byte[] data, int offset, int length)
			{
				return this.EncryptSegment(data, offset, length);
			}
			/// <summary>
			/// Returns the tag from the most recent ProcessBlock; it is null before the first one.
			/// </summary>
			public byte[] ReadBlock()
			{
				return this.context.Tag;
			}
			public void WriteBlock(byte[] block)
			{
			}
			/// <summary>
			/// The base is given 16-byte blocks and mode Summary, but SingleBlockMode and the
			/// overriding ProcessBlock route all data through ProcessData.
			/// </summary>
			internal AeadEncryptor(byte[] key, byte[] nonce, byte[] aad, int tagBits, long counter)
				: base(nonce, 16, 16, ReportKind.Summary, ResultState.Pending)
			{
				this.ReuseAllowed = true;
				this.MultiBlockAllowed = true;
				this.SingleBlockMode = true;
				this.nonce = nonce;
				this.key = key;
				this.aad = aad;
				this.tagBits = tagBits;
				this.counter = counter;
			}
			private byte[] nonce;
			private byte[] key;
			private byte[] aad;
			private long counter;
			private AeadContext context = new AeadContext();
			/// <summary>
			/// The initializer value is always replaced by the constructor's tagBits.
			/// </summary>
			private int tagBits = 128;
		}
		/// <summary>
		/// Verifies and decrypts. The MAC absorbs ciphertext before it is XORed back to plaintext,
		/// and ProcessBlock returns the plaintext only if FinishTag accepts the stored tag. On a
		/// mismatch the exception propagates and the decrypted copy is discarded.
		/// </summary>
		internal sealed class AeadDecryptor : BlockTransformBase, IBlockTransform, IBlockCodec, System.IDisposable
		{
			public void SetParameters(byte[] nonce, byte[] aad, byte[] tag)
			{
				this.nonce = nonce;
				this.aad = aad;
				this.tag = tag;
			}
			protected override void ProcessBlockCipher()
			{
				this.WorkBlock = this.ProcessData(this.WorkBlock);
			}
			protected byte[] ProcessData(byte[] data)
			{
				if (this.context.Phase != 2)
				{
					ChaCha20Core.SetupState(this.context.ChaChaState, this.key, this.nonce, this.counter);
					AeadHelper.InitPoly1305(this.context);
					AeadHelper.ProcessAad(this.context, this.aad);
					this.context.Phase = 2;
				}
				AeadHelper.ProcessData(this.context, data, false);
				return data;
			}
			protected byte[] DecryptSegment(byte[] data, int offset, int length)
			{
				if (offset + length > data.Length)
				{
					throw new System.Exception("Offset and length combination goes beyond bounds of array.");
				}
				byte[] segment = new byte[length];
				ArrayUtil.Copy(data, offset, segment, 0, length);
				byte[] result = this.ProcessData(segment);
				// Throws CipherException for a null or empty tag and MailException for a mismatch,
				// so result is returned only after the tag matches.
				AeadHelper.FinishTag(this.context, this.tag, false);
				return result;
			}
			public override byte[] ProcessBlock(byte[] data, int offset, int length)
			{
				return this.DecryptSegment(data, offset, length);
			}
			public byte[] ReadBlock()
			{
				return this.tag;
			}
			/// <summary>
			/// Sets the expected tag that the next DecryptSegment checks.
			/// </summary>
			public void WriteBlock(byte[] block)
			{
				this.tag = block;
			}
			internal AeadDecryptor(byte[] key, byte[] nonce, byte[] aad, byte[] tag, long counter)
				: base(nonce, 16, 16, ReportKind.Summary, ResultState.Pending)
			{
				this.ReuseAllowed = true;
				this.MultiBlockAllowed = true;
				this.SingleBlockMode = true;
				this.nonce = nonce;
				this.key = key;
				this.aad = aad;
				this.tag = tag;
				this.counter = counter;
				this.context.Tag = tag;
				// Phase 0 makes the first ProcessData run the full setup.
				this.context.Phase = 0;
			}
			private byte[] nonce;
			private byte[] key;
			private byte[] aad;
			private byte[] tag;
			private long counter;
			private AeadContext context = new AeadContext();
		}
		/// <summary>
		/// Any CipherException from SetTagLength is swallowed, leaving the base's current tag
		/// length in place if 128 is rejected.
		/// </summary>
		public ChaCha20Poly1305Algorithm()
		{
			this.legalBlockSizes = new KeySizeRange[] { new KeySizeRange(128, 128, 0) };
			this.legalKeySizes = new KeySizeRange[] { new KeySizeRange(256, 256, 0) };
			this.validTagLengths = new KeySizeRange[] { new KeySizeRange(128, 128, 64) };
			this.keySize = 256;
			this.blockSize = 128;
			this.feedbackSize = 128;
			try
			{
				this.SetTagLength(128);
			}
			catch (CipherException)
			{
			}
		}
		private long counter;
	}
	/// <summary>
	/// Static steps of one AEAD message, all acting on one AeadContext: InitPoly1305, ProcessAad,
	/// any number of ProcessData calls, then FinishTag. Phase enforces that order, because
	/// ProcessData and FinishTag throw unless the context has reached the data phase.
	/// </summary>
	sealed class AeadHelper : ChaCha20Poly1305Algorithm
	{
		public AeadHelper()
		{
		}
		/// <summary>
		/// Generates one keystream block into a temporary buffer and XORs it into
		/// context.Keystream. On a newly created context that buffer is all zero, so it then equals
		/// block 0 and is given to the MAC as its key. Word 12 of the state advances by one. A
		/// CipherException, such as counter overflow, is swallowed.
		/// </summary>
		internal static void InitPoly1305(AeadContext context)
		{
			try
			{
				ChaCha20Core.XorKeystream(context.Keystream, context.ChaChaState, context.ChaChaWork, new byte[64], 0);
				context.Mac.SetKey(context.Keystream);
				context.DataLength = 0;
				context.Phase = 0;
			}
			catch (CipherException)
			{
			}
		}

		/// <summary>
		/// aad must not be null, because its Length is read first. The AAD is zero-padded to a
		/// multiple of 16 bytes for the MAC: 5 bytes get 11 zero bytes, 32 bytes get none. The
		/// array is kept in context.Aad so FinishTag can encode its length.
		/// </summary>
		public static void ProcessAad(AeadContext context, byte[] aad)
		{
			int remainder = aad.Length % 16;
			context.Aad = aad;
			context.Mac.Update(aad, 0, aad.Length);
			if (remainder > 0)
			{
				byte[] padding = new byte[16 - remainder];
				context.Mac.Update(padding, 0, padding.Length);
			}
			context.Phase = 1;
		}

		/// <summary>
		/// The first call moves Phase from 1 to 2; any phase other than 2 then throws. DataLength
		/// adds up every call's length for the final length block.
		/// </summary>
		public static void ProcessData(AeadContext context, byte[] data, bool encrypt)
		{
			if (context.Phase == 1)
			{
				context.Phase = 2;
			}
			if (context.Phase != 2)
			{
				throw new CipherException("Invalid arguments.");
			}
			if (data == null)
			{
				data = new byte[0];
			}
			context.DataLength += (ulong)((long)data.Length);
			// Encrypting feeds the MAC after the XOR and decrypting feeds it before the XOR, so
			// the MAC covers ciphertext in both directions.
			if (encrypt)
			{
				// Offset 0 makes each call start a fresh 64-byte keystream block, so a 10-byte
				// call uses bytes 0 to 9 of one block and the next call begins with the following
				// block.
				ChaCha20Core.XorKeystream(data, context.ChaChaState, context.ChaChaWork, context.Keystream, 0);
				context.Mac.Update(data, 0, data.Length);
				return;
			}
			context.Mac.Update(data, 0, data.Length);
			ChaCha20Core.XorKeystream(data, context.ChaChaState, context.ChaChaWork, context.Keystream, 0);
		}

		/// <summary>
		/// Completes the MAC input with zero padding after the data, then the AAD length and the
		/// data length as 8-byte little-endian values. Example: 20 bytes of AAD and 70 of data give
		/// 6 as the remainder, so 10 padding bytes, followed by the values 20 and 70.
		/// </summary>
		public static void FinishTag(AeadContext context, byte[] tag, bool encrypt)
		{
			if (context.Phase != 2)
			{
				throw new CipherException("Invalid arguments");
			}
			byte[] lengthBytes = new byte[8];
			int remainder = (int)(context.DataLength % 16uL);
			if (remainder > 0)
			{
				byte[] padding = new byte[16 - remainder];
				context.Mac.Update(padding, 0, padding.Length);
			}
			AeadHelper.WriteUInt64LE(lengthBytes, (ulong)((long)context.Aad.Length));
			context.Mac.Update(lengthBytes, 0, lengthBytes.Length);
			AeadHelper.WriteUInt64LE(lengthBytes, context.DataLength);
			context.Mac.FinalBlock(lengthBytes, 0, lengthBytes.Length);
			if (encrypt)
			{
				// Copies GetKeySize()/8 bytes of the MAC output into the caller's tag array.
				ArrayUtil.Copy(context.Mac.GetTag(), 0, tag, 0, context.Mac.GetKeySize() / 8);
			}
			else
			{
				if (tag == null || tag.Length == 0)
				{
					throw new CipherException("tag not exists.");
				}
				// Compares the whole expected tag with the MAC output through
				// StringUtilities.AreEqual.
				if (!StringUtilities.AreEqual(tag, context.Mac.GetTag()))
				{
					throw new MailException(AeadHelper.IntegrityErrorCode, "Failed to decrypt: invalid cipher/tag.");
				}
			}
			// After this reset, ProcessData on this context throws until setup runs again, which
			// the transforms do when they find Phase other than 2.
			context.Phase = 0;
		}

		/// <summary>
		/// Writes the low 32 bits to bytes 0 to 3 and the high 32 bits to bytes 4 to 7, least
		/// significant byte first; for example 70 gives 46 00 00 00 00 00 00 00 in hexadecimal.
		/// </summary>
		private static void WriteUInt64LE(byte[] buffer, ulong value)
		{
			int high = (int)(value >> 32);
			if (buffer == null || buffer.Length < 8)
			{
				buffer = new byte[8];
			}
			for (int index = 0; index < 4; index++)
			{
				// The byte cast keeps only the low 8 bits after each shift of 0, 8, 16 or 24.
				buffer[index] = (byte)(value >> 8 * index);
			}
			for (int index = 0; index < 4; index++)
			{
				buffer[4 + index] = (byte)(high >> 8 * index);
			}
		}

		private static Poly1305Mac mac = new Poly1305Mac();
		/// <summary>
		/// Values of AeadContext.Phase: 0 after Poly1305 setup or a finished tag, 1 after the AAD,
		/// and 2 while data is processed.
		/// </summary>
		public const int StateIdle = 0;
		public const int StateAad = 1;
		public const int StateData = 2;
	}

	/// <summary>
	/// Per-message state shared by an AEAD transform and AeadHelper: phase, tag, AAD, running data
	/// length, ChaCha state and scratch words, current keystream block, and the MAC.
	/// </summary>
	sealed class AeadContext
	{
		public AeadContext()
		{
		}
		public int Phase;
		public byte[] Tag;
		public byte[] Aad;
		/// <summary>
		/// Total data bytes over all ProcessData calls; FinishTag pads by DataLength mod 16 and
		/// encodes its value.
		/// </summary>
		public ulong DataLength;
		public uint[] ChaChaState = new uint[16];
		public uint[] ChaChaWork = new uint[16];
		public byte[] Keystream = new byte[64];
		public Poly1305Mac Mac = new Poly1305Mac();
	}
	/// <summary>
	/// Static ChaCha20 steps: SetupState fills the 16-word state, XorKeystream applies keystream to
	/// a buffer, and ChaChaBlock runs the rounds.
	/// </summary>
	sealed class ChaCha20Core : ChaCha20Algorithm
	{
		public ChaCha20Core()
		{
		}
		/// <summary>
		/// Words 0 to 3 are the Sigma constants and words 4 to 11 are the key read as eight
		/// little-endian words, so the key needs at least 32 bytes. A 12-byte nonce puts the low 32
		/// bits of counter in word 12 and the nonce in words 13 to 15. An 8-byte nonce puts the
		/// counter's high half in word 12, its low half in word 13 and the nonce in words 14 and
		/// 15. Any other nonce length leaves words 12 to 15 unchanged.
		/// </summary>
		internal static void SetupState(uint[] state, byte[] key, byte[] nonce, long counter)
		{
			ArrayUtil.Copy(Sigma, 0, state, 0, 4);
			state[4] = ChaCha20Core.ReadUInt32LE(key, 0);
			state[5] = ChaCha20Core.ReadUInt32LE(key, 4);
			state[6] = ChaCha20Core.ReadUInt32LE(key, 8);
			state[7] = ChaCha20Core.ReadUInt32LE(key, 12);
			state[8] = ChaCha20Core.ReadUInt32LE(key, 16);
			state[9] = ChaCha20Core.ReadUInt32LE(key, 20);
			state[10] = ChaCha20Core.ReadUInt32LE(key, 24);
			state[11] = ChaCha20Core.ReadUInt32LE(key, 28);
			if (nonce.Length == 12)
			{
				// Example: counter 1 gives word 12 equal to 1; the upper 32 bits of counter are
				// dropped in this layout.
				state[12] = (uint)counter;
				state[13] = ChaCha20Core.ReadUInt32LE(nonce, 0);
				state[14] = ChaCha20Core.ReadUInt32LE(nonce, 4);
				state[15] = ChaCha20Core.ReadUInt32LE(nonce, 8);
				return;
			}
			if (nonce.Length == 8)
			{
				state[12] = (uint)((ulong)counter >> 32);
				state[13] = (uint)counter;
				state[14] = ChaCha20Core.ReadUInt32LE(nonce, 0);
				state[15] = ChaCha20Core.ReadUInt32LE(nonce, 4);
			}
		}
		/// <summary>
		/// XORs keystream into data in place. offset is the position within the 64-byte keystream
		/// block where data starts. A new block is generated whenever that position reaches 0;
		/// otherwise the bytes left in keystream are used. Example: offset 60 with 10 bytes uses
		/// keystream bytes 60 to 63, then a new block for the remaining 6.
		/// </summary>
		internal static void XorKeystream(byte[] data, uint[] state, uint[] work, byte[] keystream, int offset)
		{
			for (int index = 0; index < data.Length; index++)
			{
				int position = (index + offset) % 64;
				if (position == 0)
				{
					ChaCha20Core.ChaChaBlock(20, state, work, keystream);
					// Only word 12 advances after each block. If it wraps to 0 the call throws,
					// and only the bytes before this index have been XORed.
					uint nextCounter = ++state[12];
					if (nextCounter == 0u)
					{
						throw new CipherException("The ChaCha counter overflow.");
					}
				}
				data[index] = (byte)(keystream[position] ^ data[index]);
			}
		}
		/// <summary>
		/// Copies state into work, runs rounds/2 double rounds (10 for 20) of column and then
		/// diagonal quarter-rounds, and writes work plus the original state as 16 little-endian
		/// words into output. state itself is not changed here.
		/// </summary>
		protected static void ChaChaBlock(int rounds, uint[] state, uint[] work, byte[] output)
		{
			ArrayUtil.Copy(state, 0, work, 0, 16);
			for (int round = rounds; round > 0; round -= 2)
			{
				// Column quarter-round on words 0, 4, 8 and 12: add, XOR, then rotate by 16, 12, 8
				// and 7.
				work[0] += work[4];
				work[12] = ChaCha20Core.RotateLeft(work[12] ^ work[0], 16);
				work[8] += work[12];
				work[4] = ChaCha20Core.RotateLeft(work[4] ^ work[8], 12);
				work[0] += work[4];
				work[12] = ChaCha20Core.RotateLeft(work[12] ^ work[0], 8);
				work[8] += work[12];
				work[4] = ChaCha20Core.RotateLeft(work[4] ^ work[8], 7);
				work[1] += work[5];
				work[13] = ChaCha20Core.RotateLeft(work[13] ^ work[1], 16);
				work[9] += work[13];
				work[5] = ChaCha20Core.RotateLeft(work[5] ^ work[9], 12);
				work[1] += work[5];
				work[13] = ChaCha20Core.RotateLeft(work[13] ^ work[1], 8);
				work[9] += work[13];
				work[5] = ChaCha20Core.RotateLeft(work[5] ^ work[9], 7);
				work[2] += work[6];
				work[14] = ChaCha20Core.RotateLeft(work[14] ^ work[2], 16);
				work[10] += work[14];
				work[6] = ChaCha20Core.RotateLeft(work[6] ^ work[10], 12);
				work[2] += work[6];
				work[14] = ChaCha20Core.RotateLeft(work[14] ^ work[2], 8);
				work[10] += work[14];
				work[6] = ChaCha20Core.RotateLeft(work[6] ^ work[10], 7);
				work[3] += work[7];
				work[15] = ChaCha20Core.RotateLeft(work[15] ^ work[3], 16);
				work[11] += work[15];
				work[7] = ChaCha20Core.RotateLeft(work[7] ^ work[11], 12);
				work[3] += work[7];
				work[15] = ChaCha20Core.RotateLeft(work[15] ^ work[3], 8);
				work[11] += work[15];
				work[7] = ChaCha20Core.RotateLeft(work[7] ^ work[11], 7);
				// The diagonal quarter-rounds start here, beginning with words 0, 5, 10 and 15.
				work[0] += work[5];
				work[15] = ChaCha20Core.RotateLeft(work[15] ^ work[0], 16);
				work[10] += work[15];
				work[5] = ChaCha20Core.RotateLeft(work[5] ^ work[10], 12);
				work[0] += work[5];
				work[15] = ChaCha20Core.RotateLeft(work[15] ^ work[0], 8);
				work[10] += work[15];
				work[5] = ChaCha20Core.RotateLeft(work[5] ^ work[10], 7);
				work[1] += work[6];
				work[12] = ChaCha20Core.RotateLeft(work[12] ^ work[1], 16);
				work[11] += work[12];
				work[6] = ChaCha20Core.RotateLeft(work[6] ^ work[11], 12);
				work[1] += work[6];
				work[12] = ChaCha20Core.RotateLeft(work[12] ^ work[1], 8);
				work[11] += work[12];
				work[6] = ChaCha20Core.RotateLeft(work[6] ^ work[11], 7);
				work[2] += work[7];
				work[13] = ChaCha20Core.RotateLeft(work[13] ^ work[2], 16);
				work[8] += work[13];
				work[7] = ChaCha20Core.RotateLeft(work[7] ^ work[8], 12);
				work[2] += work[7];
				work[13] = ChaCha20Core.RotateLeft(work[13] ^ work[2], 8);
				work[8] += work[13];
				work[7] = ChaCha20Core.RotateLeft(work[7] ^ work[8], 7);
				work[3] += work[4];
				work[14] = ChaCha20Core.RotateLeft(work[14] ^ work[3], 16);
				work[9] += work[14];
				work[4] = ChaCha20Core.RotateLeft(work[4] ^ work[9], 12);
				work[3] += work[4];
				work[14] = ChaCha20Core.RotateLeft(work[14] ^ work[3], 8);
				work[9] += work[14];
				work[4] = ChaCha20Core.RotateLeft(work[4] ^ work[9], 7);
			}
			// Adds the input state back before output; uint addition wraps modulo 2^32.
			for (int index = 0; index < 16; index++)
			{
				ChaCha20Core.WriteUInt32LE(work[index] + state[index], output, index * 4);
			}
		}
		public static uint ReadUInt32LE(byte[] data, int offset)
		{
			// Example: bytes 01 02 03 04 at offset give 0x04030201; each mask keeps a byte in its
			// own 8-bit lane.
			return ((uint)data[offset] & 255u) | (uint)((uint)data[offset + 1] << 8 & 65280u) | (uint)((uint)data[offset + 2] << 16 & 16711680u) | (uint)((uint)data[offset + 3] << 24 & 4278190080u);
		}
		public static void WriteUInt32LE(uint value, byte[] buffer, int offset)
		{
			buffer[offset++] = (byte)value;
			buffer[offset++] = (byte)(value >> 8);
			buffer[offset++] = (byte)(value >> 16);
			buffer[offset++] = (byte)(value >> 24);
		}
		private static uint RotateLeft(uint value, int bits)
		{
			// C# masks a uint shift count to its low 5 bits, so value >> -bits shifts right by 32
			// - bits; for bits 7 that is 25.
			return value << bits | value >> -bits;
		}
		public const int Rounds = 20;
		public const int StateWords = 16;
		/// <summary>
		/// Four constant words that SetupState copies into state words 0 to 3.
		/// </summary>
		private static uint[] Sigma = new uint[]
		{
			1634760805u,
			857760878u,
			2036477234u,
			1797285236u
		};
	}
	/// <summary>
	/// Shared driver for the transforms. Transform and ProcessBlock check bounds, then either hand
	/// the data to ProcessSingleBlock when SingleBlockMode is set or dispatch on Mode to the
	/// chaining methods that subclasses implement. Iv, WorkBlock and PendingBuffer carry state
	/// between calls.
	/// </summary>
	abstract class CipherTransformBase : IBlockCodec, System.IDisposable
	{
		public abstract byte[] ProcessBlock(byte[] data, int offset, int length);
		protected abstract void ProcessEcb(byte[] data, int offset, int length, byte[] output, int outputOffset);
		protected abstract void ProcessCbc(byte[] data, int offset, int length, byte[] output, int outputOffset);
		protected abstract void ProcessOfb(byte[] data, int offset, int length, byte[] output, int outputOffset);
		protected abstract void ProcessCfb8(byte[] data, int offset, int length, byte[] output, int outputOffset);
		protected abstract void ProcessCfb(byte[] data, int offset, int length, byte[] output, int outputOffset);
		protected abstract void ProcessCfb8Feedback(byte[] data, int offset, int length, byte[] output, int outputOffset);
		protected abstract void ProcessSingleBlock(byte[] data, int offset, int length, byte[] output, int outputOffset);
		protected abstract byte[] ProcessCtsFinal(byte[] data, int offset, int length);
		protected ReportKind Mode = ReportKind.Detail;
		protected ResultState Padding = ResultState.Pending;
		protected bool SingleBlockMode;
		/// <summary>
		/// Selects the branch taken in the Totals and Errors modes; SetEncrypting changes it.
		/// </summary>
		protected bool IsEncrypting = true;
		protected CipherTransformBase(byte[] iv, int blockBytes, int outputBlockBytes, ReportKind mode, ResultState padding)
		{
			this.BlockBytes = blockBytes;
			this.OutputBlockBytes = outputBlockBytes;
			this.Mode = mode;
			this.Padding = padding;
			// The iv is cloned, so chaining updates to Iv never write into the caller's array.
			this.Iv = ((iv != null) ? ((byte[])iv.Clone()) : null);
			this.WorkBlock = new byte[this.BlockBytes];
			// PendingBuffer holds up to two blocks for the Warnings path.
			this.PendingBuffer = new byte[this.BlockBytes * 2];
			this.PendingLength = 0;
			this.IsEncrypting = true;
		}
		public virtual bool IsReusable()
		{
			return this.ReuseAllowed;
		}
		public virtual bool IsMultiBlock()
		{
			return this.MultiBlockAllowed;
		}
		public virtual int GetBlockBytes()
		{
			return this.BlockBytes;
		}
		public virtual int GetOutputBlockBytes()
		{
			return this.OutputBlockBytes;
		}
		public void SetEncrypting(bool encrypting)
		{
			this.IsEncrypting = encrypting;
		}
		public virtual bool CanReuseTransform
		{
			get
			{
				return this.IsReusable();
			}
		}
		public virtual bool CanTransformMultipleBlocks
		{
			get
			{
				return this.IsMultiBlock();
			}
		}
		public virtual int InputBlockSize
		{
			get
			{
				return this.GetBlockBytes();
			}
		}
		public virtual int OutputBlockSize
		{
			get
			{
				return this.GetOutputBlockBytes();
			}
		}
		/// <summary>
		/// Only sets the flag, so calls after the first do nothing further.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (this.disposed)
			{
				return;
			}
			this.disposed = true;
		}
		~CipherTransformBase()
		{
			this.Dispose(false);
		}
		public void Dispose()
		{
			this.Dispose(true);
		}
		/// <summary>
		/// Returns the number of bytes processed. In SingleBlockMode all length bytes are handled.
		/// Otherwise, modes other than Errors and Totals round length down to whole blocks: 37
		/// bytes with 16-byte blocks become 32, and the last 5 are not consumed.
		/// </summary>
		public int Transform(byte[] data, int offset, int length, byte[] output, int outputOffset)
		{
			if (offset + length > data.Length)
			{
				throw new System.Exception("Input offset and length combination goes beyond bounds of array.");
			}
			if (outputOffset + length > output.Length)
			{
				throw new System.Exception("Output offset and length combination goes beyond bounds of array.");
			}
			if (this.SingleBlockMode)
			{
				this.ProcessSingleBlock(data, offset, length, output, outputOffset);
				return length;
			}
			if (this.Mode != ReportKind.Errors && this.Mode != ReportKind.Totals)
			{
				length = length / this.BlockBytes * this.BlockBytes;
			}
			return this.ProcessByMode(data, offset, length, output, outputOffset);
		}
		/// <summary>
		/// Detail, Summary, Totals and Errors handle all length bytes and return length, with
		/// Totals and Errors choosing a method by IsEncrypting. Warnings buffers through
		/// ProcessFullBlocks and returns only what it wrote. A mode not listed writes nothing but
		/// still returns length.
		/// </summary>
		public int ProcessByMode(byte[] data, int offset, int length, byte[] output, int outputOffset)
		{
			if (this.Mode == ReportKind.Detail)
			{
				this.ProcessEcb(data, offset, length, output, outputOffset);
			}
			else if (this.Mode == ReportKind.Summary)
			{
				this.ProcessCbc(data, offset, length, output, outputOffset);
			}
			else if (this.Mode == ReportKind.Totals)
			{
				if (this.IsEncrypting)
				{
					this.ProcessOfb(data, offset, length, output, outputOffset);
				}
				else
				{
					this.ProcessCfb8(data, offset, length, output, outputOffset);
				}
			}
			else if (this.Mode == ReportKind.Errors)
			{
				if (this.IsEncrypting)
				{
					this.ProcessCfb(data, offset, length, output, outputOffset);
				}
				else
				{
					this.ProcessCfb8Feedback(data, offset, length, output, outputOffset);
				}
			}
			else if (this.Mode == ReportKind.Warnings)
			{
				return this.ProcessFullBlocks(data, offset, length, output, outputOffset);
			}
			return length;
		}
		/// <summary>
		/// Holds back the last one to two blocks of pending plus new input in PendingBuffer, so
		/// ProcessCtsFinal can handle the final pair, and sends everything before them through
		/// ProcessCbc. Example with 16-byte blocks and nothing pending: 40 new bytes give 16
		/// processed and 24 held; 30 new bytes give 0 processed and all 30 held.
		/// </summary>
		protected int ProcessFullBlocks(byte[] data, int offset, int length, byte[] output, int outputOffset)
		{
			int processed = 0;
			while (this.PendingLength + length - processed > 2 * this.BlockBytes)
			{
				processed += this.BlockBytes;
			}
			if (processed > 0)
			{
				byte[] combined = new byte[this.PendingLength + length];
				ArrayUtil.Copy(this.PendingBuffer, 0, combined, 0, this.PendingLength);
				ArrayUtil.Copy(data, offset, combined, this.PendingLength, length);
				this.ProcessCbc(combined, 0, processed, output, outputOffset);
				this.PendingLength = combined.Length - processed;
				ArrayUtil.Copy(combined, processed, this.PendingBuffer, 0, this.PendingLength);
			}
			else
			{
				// Reached only when pending plus new input is at most two blocks, so the bytes fit
				// in PendingBuffer.
				ArrayUtil.Copy(data, offset, this.PendingBuffer, this.PendingLength, length);
				this.PendingLength += length;
			}
			return processed;
		}
		protected bool ReuseAllowed;
		protected bool MultiBlockAllowed;
		protected int BlockBytes;
		protected int OutputBlockBytes;
		protected byte[] WorkBlock;
		protected byte[] Iv;
		/// <summary>
		/// Bytes currently held in PendingBuffer, at most 2 * BlockBytes.
		/// </summary>
		protected int PendingLength;
		private bool disposed;
		protected byte[] PendingBuffer;
	}
	/// <summary>
	/// Builds the chaining paths around ProcessKeystream, which transforms WorkBlock in place.
	/// Where a mode feeds a value back, it feeds back the output it produced. The encryptors in
	/// this file derive from this class.
	/// </summary>
	abstract class StreamTransformBase : CipherTransformBase
	{
		protected abstract void ProcessKeystream();
		protected StreamTransformBase(byte[] iv, int blockBytes, int outputBlockBytes, ReportKind mode, ResultState padding)
		: base(iv, blockBytes, outputBlockBytes, mode, padding)
		{
		}
		/// <summary>
		/// Transforms each block on its own. length must be a whole number of blocks, as Transform
		/// and ProcessBlock arrange, because full blocks are copied.
		/// </summary>
		protected override void ProcessEcb(byte[] data, int offset, int length, byte[] output, int outputOffset)
		{
			while (length > 0)
			{
				ArrayUtil.Copy(data, offset, this.WorkBlock, 0, this.BlockBytes);
				offset += this.BlockBytes;
				this.ProcessKeystream();
				ArrayUtil.Copy(this.WorkBlock, 0, output, outputOffset, this.BlockBytes);
				outputOffset += this.BlockBytes;
				length -= this.BlockBytes;
			}
		}
		/// <summary>
		/// Starts from Iv, XORs each input block into the previous result before transforming it,
		/// and saves the last result back into Iv so a later call continues the chain.
		/// </summary>
		protected override void ProcessCbc(byte[] data, int offset, int length, byte[] output, int outputOffset)
		{
			ArrayUtil.Copy(this.Iv, 0, this.WorkBlock, 0, this.BlockBytes);
			while (length > 0)
			{
				for (int index = 0; index < this.BlockBytes; index++)
				{
					this.WorkBlock[index] ^= data[offset++];
				}
				this.ProcessKeystream();
				ArrayUtil.Copy(this.WorkBlock, 0, output, outputOffset, this.BlockBytes);
				outputOffset += this.BlockBytes;
				length -= this.BlockBytes;
			}
			ArrayUtil.Copy(this.WorkBlock, 0, this.Iv, 0, this.BlockBytes);
		}
		/// <summary>
		/// Transforms WorkBlock repeatedly without mixing in input and XORs the result with the
		/// data, so the last block may be partial.
		/// </summary>
		protected override void ProcessOfb(byte[] data, int offset, int length, byte[] output, int outputOffset)
		{
			ArrayUtil.Copy(this.Iv, 0, this.WorkBlock, 0, this.BlockBytes);
			while (length > 0)
			{
				this.ProcessKeystream();
				int count = System.Math.Min(length, this.BlockBytes);
				for (int index = 0; index < count; index++)
				{
					output[outputOffset++] = (byte)(this.WorkBlock[index] ^ data[offset++]);
					length--;
				}
			}
			ArrayUtil.Copy(this.WorkBlock, 0, this.Iv, 0, this.BlockBytes);
		}
		/// <summary>
		/// Handles one byte per transformation. The output byte is the first transformed byte XORed
		/// with the input. The register then shifts left one byte from its value before the
		/// transformation and takes the transformed first byte as its new last byte.
		/// </summary>
		protected override void ProcessCfb8(byte[] data, int offset, int length, byte[] output, int outputOffset)
		{
			ArrayUtil.Copy(this.Iv, 0, this.WorkBlock, 0, this.BlockBytes);
			byte[] previous = new byte[this.BlockBytes];
			while (length > 0)
			{
				ArrayUtil.Copy(this.WorkBlock, 0, previous, 0, this.BlockBytes);
				this.ProcessKeystream();
				output[outputOffset++] = (byte)(this.WorkBlock[0] ^ data[offset++]);
				length--;
				this.WorkBlock[this.BlockBytes - 1] = this.WorkBlock[0];
				ArrayUtil.Copy(previous, 1, this.WorkBlock, 0, this.BlockBytes - 1);
			}
			ArrayUtil.Copy(this.WorkBlock, 0, this.Iv, 0, this.BlockBytes);
		}
		/// <summary>
		/// Works like ProcessCfb8, except that the byte shifted into the register is the output
		/// byte.
		/// </summary>
		protected override void ProcessCfb8Feedback(byte[] data, int offset, int length, byte[] output, int outputOffset)
		{
			ArrayUtil.Copy(this.Iv, 0, this.WorkBlock, 0, this.BlockBytes);
			byte[] previous = new byte[this.BlockBytes];
			while (length > 0)
			{
				ArrayUtil.Copy(this.WorkBlock, 0, previous, 0, this.BlockBytes);
				this.ProcessKeystream();
				byte value = (byte)(this.WorkBlock[0] ^ data[offset++]);
				this.WorkBlock[this.BlockBytes - 1] = value;
				output[outputOffset++] = value;
				length--;
				ArrayUtil.Copy(previous, 1, this.WorkBlock, 0, this.BlockBytes - 1);
			}
			ArrayUtil.Copy(this.WorkBlock, 0, this.Iv, 0, this.BlockBytes);
		}
		/// <summary>
		/// Each transformed block is XORed with the input, and the output bytes replace the
		/// register, so the next block is derived from the output.
		/// </summary>
		protected override void ProcessCfb(byte[] data, int offset, int length, byte[] output, int outputOffset)
		{
			ArrayUtil.Copy(this.Iv, 0, this.WorkBlock, 0, this.BlockBytes);
			while (length > 0)
			{
				this.ProcessKeystream();
				int count = System.Math.Min(length, this.BlockBytes);
				for (int index = 0; index < count; index++)
				{
					byte value = (byte)(this.WorkBlock[index] ^ data[offset++]);
					this.WorkBlock[index] = value;
					output[outputOffset++] = value;
					length--;
				}
			}
			ArrayUtil.Copy(this.WorkBlock, 0, this.Iv, 0, this.BlockBytes);
		}
		/// <summary>
		/// Resizes WorkBlock to length when needed, so ProcessKeystream sees exactly the caller's
		/// bytes; WorkBlock keeps that size afterwards.
		/// </summary>
		protected override void ProcessSingleBlock(byte[] data, int offset, int length, byte[] output, int outputOffset)
		{
			if (this.WorkBlock == null || this.WorkBlock.Length != length)
			{
				this.WorkBlock = new byte[length];
			}
			ArrayUtil.Copy(data, offset, this.WorkBlock, 0, length);
			this.ProcessKeystream();
			ArrayUtil.Copy(this.WorkBlock, 0, output, outputOffset, length);
		}
		/// <summary>
		/// Finishes a Warnings-mode message; after buffering, the held tail must be longer than one
		/// block. The first held block is processed, the partial second block is zero-filled and
		/// processed, and the output is the head, the whole second result, then the first result
		/// cut to the tail's length. Example: 16-byte blocks and 20 held bytes give 16 bytes of the
		/// second result followed by 4 of the first.
		/// </summary>
		protected override byte[] ProcessCtsFinal(byte[] data, int offset, int length)
		{
			byte[] head = new byte[length + this.PendingLength];
			int processed = this.ProcessFullBlocks(data, offset, length, head, 0);
			if (this.PendingLength <= this.BlockBytes)
			{
				throw new System.Exception("CTS require the plaintext to be longer than one block.");
			}
			byte[] firstBlock = new byte[this.BlockBytes];
			this.ProcessCbc(this.PendingBuffer, 0, this.BlockBytes, firstBlock, 0);
			// Zero-fills PendingBuffer beyond the held bytes so the second block is complete.
			for (int index = this.PendingLength; index < this.PendingBuffer.Length; index++)
			{
				this.PendingBuffer[index] = 0;
			}
			byte[] secondBlock = new byte[this.BlockBytes];
			this.ProcessCbc(this.PendingBuffer, this.BlockBytes, this.BlockBytes, secondBlock, 0);
			byte[] result = new byte[processed + this.PendingLength];
			ArrayUtil.Copy(head, 0, result, 0, processed);
			ArrayUtil.Copy(secondBlock, 0, result, processed, secondBlock.Length);
			ArrayUtil.Copy(firstBlock, 0, result, processed + secondBlock.Length, this.PendingLength - this.BlockBytes);
			return result;
		}
		/// <summary>
		/// Final-call path that returns a new array. Outside SingleBlockMode and Warnings, modes
		/// other than Errors and Totals need whole blocks: with Padding set to Pending a partial
		/// block throws, and any other Padding value appends padding.
		/// </summary>
		public override byte[] ProcessBlock(byte[] data, int offset, int length)
		{
			if (offset + length > data.Length)
			{
				throw new System.Exception("Offset and length combination goes beyond bounds of array.");
			}
			if (this.SingleBlockMode)
			{
				byte[] single = new byte[length];
				this.ProcessSingleBlock(data, offset, length, single, 0);
				return single;
			}
			if (this.Mode == ReportKind.Warnings)
			{
				return this.ProcessCtsFinal(data, offset, length);
			}
			int remainder = length % this.BlockBytes;
			if (this.Mode != ReportKind.Errors && this.Mode != ReportKind.Totals)
			{
				if (remainder > 0 && this.Padding == ResultState.Pending)
				{
					throw new System.Exception("Length is not a multiple of InputBlockSize and Padding is set to None.");
				}
				if (this.Padding != ResultState.Pending)
				{
					// padCount runs from 1 to BlockBytes, so a length already on a block boundary
					// gets a whole extra block. Example: 21 bytes with 16-byte blocks give
					// remainder 5 and padCount 11, so 32 bytes are processed.
					int padCount = this.BlockBytes - remainder;
					if (padCount > 0)
					{
						byte[] padded = new byte[length + padCount];
						ArrayUtil.Copy(data, offset, padded, 0, length);
						byte padValue = 0;
						// Ready fills every pad byte with padCount; Done writes zeros except a
						// final padCount; Failed writes random bytes except a final padCount;
						// Active writes zeros throughout.
						switch (this.Padding)
						{
							case ResultState.Ready:
							case ResultState.Done:
							case ResultState.Failed:
								padValue = (byte)padCount;
								break;
							case ResultState.Active:
								padValue = 0;
								break;
						}
						byte[] randomBytes = CryptoHelper.GenerateRandomBytes(this.BlockBytes);
						for (int index = length; index < length + padCount; index++)
						{
							byte value = padValue;
							if (index < length + padCount - 1)
							{
								if (this.Padding == ResultState.Done)
								{
									value = 0;
								}
								if (this.Padding == ResultState.Failed)
								{
									value = randomBytes[index % this.BlockBytes];
								}
							}
							padded[index] = value;
						}
						data = padded;
						offset = 0;
						length += padCount;
					}
				}
			}
			byte[] result = new byte[length];
			this.ProcessByMode(data, offset, length, result, 0);
			return result;
		}
	}
	/// <summary>
	/// Builds the same chaining paths around ProcessBlockCipher, but feedback comes from the input
	/// bytes instead of the output. The decryptors in this file derive from this class.
	/// </summary>
	abstract class BlockTransformBase : CipherTransformBase
	{
		protected abstract void ProcessBlockCipher();
		protected BlockTransformBase(byte[] iv, int blockBytes, int outputBlockBytes, ReportKind mode, ResultState padding)
		: base(iv, blockBytes, outputBlockBytes, mode, padding) 
		{
		}
		protected override void ProcessEcb(byte[] data, int offset, int length, byte[] output, int outputOffset)
		{
			while (length > 0)
			{
				ArrayUtil.Copy(data, offset, this.WorkBlock, 0, this.BlockBytes);
				offset += this.BlockBytes;
				this.ProcessBlockCipher();
				ArrayUtil.Copy(this.WorkBlock, 0, output, outputOffset, this.BlockBytes);
				outputOffset += this.BlockBytes;
				length -= this.BlockBytes;
			}
		}
		/// <summary>
		/// Transforms each input block, XORs the result with Iv, then sets Iv to that input block,
		/// so Iv always holds the last input block for the next call.
		/// </summary>
		protected override void ProcessCbc(byte[] data, int offset, int length, byte[] output, int outputOffset)
		{
			while (length > 0)
			{
				ArrayUtil.Copy(data, offset, this.WorkBlock, 0, this.BlockBytes);
				this.ProcessBlockCipher();
				for (int index = 0; index < this.BlockBytes; index++)
				{
					this.WorkBlock[index] ^= this.Iv[index];
					this.Iv[index] = data[offset++];
				}
				ArrayUtil.Copy(this.WorkBlock, 0, output, outputOffset, this.BlockBytes);
				outputOffset += this.BlockBytes;
				length -= this.BlockBytes;
			}
		}
		protected override void ProcessOfb(byte[] data, int offset, int length, byte[] output, int outputOffset)
		{
			ArrayUtil.Copy(this.Iv, 0, this.WorkBlock, 0, this.BlockBytes);
			while (length > 0)
			{
				this.ProcessBlockCipher();
				int count = System.Math.Min(length, this.BlockBytes);
				for (int index = 0; index < count; index++)
				{
					output[outputOffset++] = (byte)(this.WorkBlock[index] ^ data[offset++]);
					length--;
				}
			}
			ArrayUtil.Copy(this.WorkBlock, 0, this.Iv, 0, this.BlockBytes);
		}
		protected override void ProcessCfb8(byte[] data, int offset, int length, byte[] output, int outputOffset)
		{
			ArrayUtil.Copy(this.Iv, 0, this.WorkBlock, 0, this.BlockBytes);
			byte[] previous = new byte[this.BlockBytes];
			while (length > 0)
			{
				ArrayUtil.Copy(this.WorkBlock, 0, previous, 0, this.BlockBytes);
				this.ProcessBlockCipher();
				output[outputOffset++] = (byte)(this.WorkBlock[0] ^ data[offset++]);
				length--;
				this.WorkBlock[this.BlockBytes - 1] = this.WorkBlock[0];
				ArrayUtil.Copy(previous, 1, this.WorkBlock, 0, this.BlockBytes - 1);
			}
			ArrayUtil.Copy(this.WorkBlock, 0, this.Iv, 0, this.BlockBytes);
		}
		/// <summary>
		/// The byte shifted into the register is the input byte, not the output.
		/// </summary>
		protected override void ProcessCfb8Feedback(byte[] data, int offset, int length, byte[] output, int outputOffset)
		{
			ArrayUtil.Copy(this.Iv, 0, this.WorkBlock, 0, this.BlockBytes);
			byte[] previous = new byte[this.BlockBytes];
			while (length > 0)
			{
				ArrayUtil.Copy(this.WorkBlock, 0, previous, 0, this.BlockBytes);
				this.ProcessBlockCipher();
				byte value = (byte)(this.WorkBlock[0] ^ data[offset]);
				this.WorkBlock[this.BlockBytes - 1] = data[offset++];
				output[outputOffset++] = value;
				length--;
				ArrayUtil.Copy(previous, 1, this.WorkBlock, 0, this.BlockBytes - 1);
			}
			ArrayUtil.Copy(this.WorkBlock, 0, this.Iv, 0, this.BlockBytes);
		}
		/// <summary>
		/// The register takes the input bytes, while the XOR results go to output.
		/// </summary>
		protected override void ProcessCfb(byte[] data, int offset, int length, byte[] output, int outputOffset)
		{
			ArrayUtil.Copy(this.Iv, 0, this.WorkBlock, 0, this.BlockBytes);
			while (length > 0)
			{
				this.ProcessBlockCipher();
				int count = System.Math.Min(length, this.BlockBytes);
				for (int index = 0; index < count; index++)
				{
					byte value = (byte)(this.WorkBlock[index] ^ data[offset]);
					this.WorkBlock[index] = data[offset++];
					output[outputOffset++] = value;
					length--;
				}
			}
			ArrayUtil.Copy(this.WorkBlock, 0, this.Iv, 0, this.BlockBytes);
		}
		protected override void ProcessSingleBlock(byte[] data, int offset, int length, byte[] output, int outputOffset)
		{
			if (this.WorkBlock == null || this.WorkBlock.Length != length)
			{
				this.WorkBlock = new byte[length];
			}
			ArrayUtil.Copy(data, offset, this.WorkBlock, 0, length);
			this.ProcessBlockCipher();
			ArrayUtil.Copy(this.WorkBlock, 0, output, outputOffset, length);
		}
		/// <summary>
		/// Iv temporarily becomes the held tail beyond the first block, zero-padded, while the
		/// first held block is processed. The original Iv is then restored, and a block rebuilt
		/// from that tail plus the end of the first result is processed. Output is the head, the
		/// second result, then the first result cut to the tail length.
		/// </summary>
		protected override byte[] ProcessCtsFinal(byte[] data, int offset, int length)
		{
			byte[] head = new byte[length + this.PendingLength];
			int processed = this.ProcessFullBlocks(data, offset, length, head, 0);
			if (this.PendingLength <= this.BlockBytes)
			{
				throw new System.Exception("CTS require the cipher text to be longer than one block.");
			}
			byte[] savedIv = new byte[this.BlockBytes];
			ArrayUtil.Copy(this.Iv, 0, savedIv, 0, this.BlockBytes);
			ArrayUtil.Copy(this.PendingBuffer, this.BlockBytes, this.Iv, 0, this.PendingLength - this.BlockBytes);
			for (int index = this.PendingLength - this.BlockBytes; index < this.BlockBytes; index++)
			{
				this.Iv[index] = 0;
			}
			byte[] firstPlain = new byte[this.BlockBytes];
			this.ProcessCbc(this.PendingBuffer, 0, this.BlockBytes, firstPlain, 0);
			ArrayUtil.Copy(savedIv, 0, this.Iv, 0, this.BlockBytes);
			byte[] rebuilt = new byte[this.BlockBytes];
			ArrayUtil.Copy(this.PendingBuffer, this.BlockBytes, rebuilt, 0, this.PendingLength - this.BlockBytes);
			// Example: with 16-byte blocks and 20 held bytes, rebuilt takes the 4 tail bytes and
			// then bytes 4 to 15 of firstPlain.
			ArrayUtil.Copy(firstPlain, this.PendingLength - this.BlockBytes, rebuilt, this.PendingLength - this.BlockBytes, 2 * this.BlockBytes - this.PendingLength);
			byte[] secondPlain = new byte[this.BlockBytes];
			this.ProcessCbc(rebuilt, 0, this.BlockBytes, secondPlain, 0);
			byte[] result = new byte[processed + this.PendingLength];
			ArrayUtil.Copy(head, 0, result, 0, processed);
			ArrayUtil.Copy(secondPlain, 0, result, processed, secondPlain.Length);
			ArrayUtil.Copy(firstPlain, 0, result, processed + secondPlain.Length, this.PendingLength - this.BlockBytes);
			return result;
		}
		/// <summary>
		/// Processes whole blocks, then strips padding according to Padding. Ready, Done and Failed
		/// read only the last byte as the count, and Active counts trailing zero bytes. Example: a
		/// last byte of 11 removes 11 bytes; a count larger than the result throws.
		/// </summary>
		public override byte[] ProcessBlock(byte[] data, int offset, int length)
		{
			if (offset + length > data.Length)
			{
				throw new System.Exception("Offset and length combination goes beyond bounds of array.");
			}
			if (this.SingleBlockMode)
			{
				byte[] single = new byte[length];
				this.ProcessSingleBlock(data, offset, length, single, 0);
				return single;
			}
			if (this.Mode == ReportKind.Warnings)
			{
				return this.ProcessCtsFinal(data, offset, length);
			}
			if (this.Mode != ReportKind.Errors && this.Mode != ReportKind.Totals && length % this.BlockBytes != 0)
			{
				throw new System.Exception("Length must be a multiple of InputBlockSize.");
			}
			byte[] result = new byte[length];
			this.ProcessByMode(data, offset, length, result, 0);
			if (this.Mode != ReportKind.Errors && this.Mode != ReportKind.Totals)
			{
				int padCount = 0;
				switch (this.Padding)
				{
					case ResultState.Ready:
					case ResultState.Done:
					case ResultState.Failed:
						padCount = (int)result[result.Length - 1];
						break;
					case ResultState.Active:
						// The length check stops the count at the start of the array, so an
						// all-zero result is stripped completely.
						while (result.Length > padCount && result[result.Length - (1 + padCount)] == 0)
						{
							padCount++;
						}
						break;
				}
				if (padCount > result.Length)
				{
					throw new CipherException("Invalid padding. This may be an indication that the key is incorrect.");
				}
				if (padCount > 0)
				{
					byte[] unpadded = new byte[result.Length - padCount];
					ArrayUtil.Copy(result, 0, unpadded, 0, unpadded.Length);
					result = unpadded;
				}
			}
			return result;
		}
	}
	sealed class CipherErrorCodes
	{
		public CipherErrorCodes()
		{
		}
		/// <summary>
		/// Error codes in one consecutive range starting at 2800.
		/// </summary>
		internal const int ErrorInvalidKey = 2800;
		internal const int ErrorInvalidNonce = 2801;
		internal const int ErrorInvalidTag = 2802;
		internal const int ErrorInvalidData = 2803;
	}
	/// <summary>
	/// Thrown in this file for ChaCha counter overflow, AEAD phase errors and a missing tag.
	/// </summary>
	sealed class CipherException : System.Exception
	{
		public CipherException()
		{
		}
		public CipherException(string message)
			: base(message)
		{
		}
	}
}
