/*
 * Provides an abstract block cipher that opens a native algorithm provider when constructed,
 * imports its key into a native key handle each time key bytes are set, and hands out encryptor
 * and decryptor transforms. Both transforms wrap a BufferedCipherTransform, which owns a native
 * cipher context and a tag buffer sized from a provider property, and passes data to
 * NativeCrypto.EncryptData or DecryptData with the owner's key handle. Set the key before creating
 * transforms, because they read the IV, key and key bits from the owner at construction. When the
 * pending bit is set, trailing bytes that do not fill a whole block are held back and prepended to
 * the next call; TransformFinalBlock clears that bit so the last call processes everything.
 * Dispose destroys the key handles before closing the provider.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess
{
internal abstract class AesCipherBase : BlockCipher
{
	/// <summary>
	/// Set to 0, 1 and 2 by the static constructor; FlagPending is used as a bit in the cipher
	/// context's ReservedCount.
	/// </summary>
	internal static int FlagNone;
	internal static int FlagPending;
	internal static int FlagComplete;
	public static string KeyLabel;

	/// <summary>
	/// Provider handle: opened in the constructor, read by ImportKeyBlob and by
	/// BufferedCipherTransform.Initialize, and closed in Dispose.
	/// </summary>
	protected nint NativeHandle;
	/// <summary>
	/// Unmanaged buffer whose length comes from a provider property; it is passed to ImportKey and
	/// freed in DestroyKeyHandles.
	/// </summary>
	private nint keyObject;
	/// <summary>
	/// Holds the imported key handle, which BufferedCipherTransform.ProcessData reads through
	/// state.Owner.
	/// </summary>
	private ChunkMessage.HandleHolder keyHandle;

	/// <summary>
	/// Returns base IsEnabled; both transforms pass the result to SetReusable.
	/// </summary>
	public bool GetSaltLength()
	{
		bool enabled;
		enabled = base.IsEnabled;
		return enabled;
	}

	public void SetFlag(bool value)
	{
		base.IsEnabled = value;
	}

	public AesCipherBase()
	{
		keyHandle = new ChunkMessage.HandleHolder();
		NativeHandle = IntPtr.Zero;
		nint emptyHandle;
		emptyHandle = IntPtr.Zero;
		keyHandle.Handle = emptyHandle;
		keyObject = IntPtr.Zero;
		base.Identifier = NativeCrypto.ConstText05;
		base.IsEnabled = false;
		// The block size is fixed at 128 bits, LegalKeySizesValue allows 128, 192 and 256 bits,
		// and LegalKeySizes lists 96 to 128 bits in steps of 8.
		LegalBlockSizesValue = (new System.Security.Cryptography.KeySizes[] { new System.Security.Cryptography.KeySizes(128, 128, 0) });
		LegalKeySizesValue = (new System.Security.Cryptography.KeySizes[] { new System.Security.Cryptography.KeySizes(128, 256, 64) });
		LegalKeySizes = (new System.Security.Cryptography.KeySizes[] { new System.Security.Cryptography.KeySizes(96, 128, 8) });
		BlockSizeValue = 128;
		KeySizeValue = 128;
		FeedbackSizeValue = 128;
		// If 96 key bits is rejected, the CryptographicException is discarded and construction
		// continues with KeySizeValue at 128.
		try
		{
			SetKeyBits(96);
		}
		catch (CryptographicException)
		{
		}

		int status;
		status = NativeCrypto.OpenAlgorithmProvider(out NativeHandle, DaemonDataSourceFactory.ResolveName('\u008f', 5, 1485172982, typeof(AesCipher3.CbcDecryptor)), KeyLabel, 0);
		bool opened;
		// Status 0 means the provider opened; any other status throws, and NativeHandle is left as
		// the call set it.
		opened = (status == 0);
		if ( ! opened)
		{
			throw new AppException(MelmeTro.Formatters.toitalic.DecodeString(991501977, '\u008e', 4));
		}
	}

	/// <summary>
	/// Compares Identifier with ConstText02. The result decides whether TransformBlock processes
	/// any data and whether Initialize sets the pending bit.
	/// </summary>
	public bool GetIterationCount()
	{
		bool matches;
		matches = LineDecodingStream.TryMatch<string, string>(base.Identifier, NativeCrypto.ConstText02, 976, 1016);
		return matches;
	}

	/// <summary>
	/// The arguments are ignored; the transform reads the IV, key and sizes from this instance.
	/// </summary>
	public override ICryptoStreamTransform CreateEncryptorCore(byte[] key, byte[] iv, byte[] extra)
	{
		AesCipherBase.EncryptorTransform transform;
		transform = new AesCipherBase.EncryptorTransform(this);
		return transform;
	}

	public override ICryptoStreamTransform CreateDecryptorCore(byte[] key, byte[] iv, byte[] extra, byte[] feedback)
	{
		return new AesCipherBase.DecryptorTransform(this);
	}

	public override void GenerateKey()
	{
		// KeySizeValue is in bits, so 128 gives 16 random bytes; going through SetKeyBytes
		// re-imports the native key.
		SetKeyBytes(CryptoHelpers.CreateRandomBytes(KeySizeValue / 8));
	}

	public override void SetKeyBytes(byte[] key)
	{
		// The base stores the key first, because ImportKeyBlob reads it back through GetKeyValue.
		base.SetKeyBytes(key);
		ImportKeyBlob();
	}

	/// <summary>
	/// Each handle is released only when it is non-zero and is then zeroed, so a repeated call
	/// skips handles already cleared.
	/// </summary>
	private void DestroyKeyHandles()
	{
		if (ScriptBuilder.HandlesDiffer(keyObject, IntPtr.Zero, 207, '\u00ae'))
		{
			MelmeTro.Formatters.tobool.FreeMemory(keyObject, 197, 164);
			keyObject = IntPtr.Zero;
		}

		if (ScriptBuilder.HandlesDiffer(keyHandle.Handle, IntPtr.Zero, 102, '\u0007'))
		{
			NativeCrypto.DestroyKey(keyHandle.Handle);
			keyHandle.Handle = IntPtr.Zero;
		}
	}

	/// <summary>
	/// The disposing flag is not examined; key handles go before the provider handle in both paths.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		DestroyKeyHandles();
		if (ScriptBuilder.HandlesDiffer(NativeHandle, IntPtr.Zero, 88, '9'))
		{
			NativeCrypto.CloseAlgorithmProvider(NativeHandle, 0);
			NativeHandle = IntPtr.Zero;
		}
	}

	/// <summary>
	/// Builds the key blob as the magic bytes, a 4-byte version field, a 4-byte key length, then
	/// the key. With magic length M and a 16-byte key, the blob is M + 4 + 4 + 16 bytes.
	/// </summary>
	private void ImportKeyBlob()
	{
		byte[] objectLengthBytes;
		objectLengthBytes = (byte[])NativeCrypto.GetPropertyValue(NativeHandle, NativeCrypto.ConstText11);
		int objectLength;
		// The property value is read as an Int32 from offset 0.
		objectLength = MelmeTro.Formatters.isleap.ReadInt32(objectLengthBytes, 0, '\u0349', '\u0321');
		// Earlier handles are destroyed first, so setting a new key replaces the old native key
		// object.
		DestroyKeyHandles();
		keyObject = ProxyFormula.AllocUnmanaged(objectLength, 445, 487);
		int versionSize = 4;
		int lengthSize = 4;
		byte[] blob;
		blob = new byte[NativeCrypto.BlobMagic3.Length + versionSize + lengthSize + MelmeTro.core.SQLBrokerPrivilegeInfo.GetKeyValue<System.Security.Cryptography.SymmetricAlgorithm>(this, '\u02df', 658).Length];
		int offset;
		offset = 0;
		NetworkUtilities.CopyBytes(NativeCrypto.BlobMagic3, 0, blob, offset, NativeCrypto.BlobMagic3.Length);
		offset += NativeCrypto.BlobMagic3.Length;
		// Only the first byte of the version field is written; the other three stay zero from the
		// new array.
		blob[offset] = 1;
		offset += versionSize;
		byte[] keyLengthBytes;
		keyLengthBytes = (byte[])BinaryCollationFunction.IntToBytes(MelmeTro.core.SQLBrokerPrivilegeInfo.GetKeyValue<System.Security.Cryptography.SymmetricAlgorithm>(this, '\u0155', 280).Length, '\u01cf', 498);
		NetworkUtilities.CopyBytes(keyLengthBytes, 0, blob, offset, lengthSize);
		offset += lengthSize;
		NetworkUtilities.CopyBytes(MelmeTro.core.SQLBrokerPrivilegeInfo.GetKeyValue<System.Security.Cryptography.SymmetricAlgorithm>(this, '\u034d', 768), 0, blob, offset, MelmeTro.core.SQLBrokerPrivilegeInfo.GetKeyValue<System.Security.Cryptography.SymmetricAlgorithm>(this, '^', 19).Length);
		uint result;
		result = NativeCrypto.ImportKey(NativeHandle, IntPtr.Zero, NativeCrypto.QueryResultSetToken, out keyHandle.Handle, keyObject, objectLength, blob, blob.Length, 0u);

		bool imported;
		imported = (result == 0u);
		// Any nonzero result throws, with the result formatted into the message.
		if ( ! imported)
		{
			throw new AppException(string.Format(ResponseParser.DecodeStringFromTable(4, 851931128, '\u0092'), result));
		}
	}

	static AesCipherBase()
	{
		QueryNormalizer2.RegisterResourceResolver();
		FlagNone = 0;
		FlagPending = 1;
		FlagComplete = 2;
		KeyLabel = MelmeTro.core.ConnectionOption.DecodeString(1, 1116069593, 5);
	}

	internal sealed class BufferedCipherTransform : ICryptoStreamTransform, ICryptoTransform, IDisposable
	{
		/// <summary>
		/// Native context that is rebuilt by Initialize and released by Dispose or the finalizer.
		/// </summary>
		private NativeCrypto.CipherContext context;
		/// <summary>
		/// Sized to the tag length that Initialize reads from the provider; passed to every
		/// EncryptData and DecryptData call.
		/// </summary>
		private byte[] tagBuffer;
		private bool encrypting;
		/// <summary>
		/// Set by TransformFinalBlock so later final calls return an empty array; ProcessSegment
		/// clears it.
		/// </summary>
		private bool finalized;
		/// <summary>
		/// When true, remainder buffering is skipped, the pending bit is not set, and empty input
		/// returns without a native call.
		/// </summary>
		private bool reusable;
		private MelmeTro.Formatters.str.TransformState state;

		public void SetReusable(bool value)
		{
			reusable = value;
		}

		public BufferedCipherTransform(AesCipherBase owner, bool encrypt)
		{
			// The owner, direction and reusable flag are set before Initialize runs, because
			// Initialize reads state.Owner and reusable.
			state.Owner = null;
			encrypting = false;
			finalized = false;
			state.Remainder = null;
			reusable = false;
			state.Owner = owner;
			encrypting = encrypt;

			if (encrypt)
			{
				// Encryption passes EmptyBytes as the third argument, so Initialize substitutes a
				// zero-filled buffer of tag length; decryption passes owner.GetExtraKey().
				Initialize(Sha512Trunc224Algorithm.GetInitializationVector<System.Security.Cryptography.SymmetricAlgorithm>(owner, 911, 977), owner.GetKey(), DataChannelBase.EmptyBytes, owner.GetKeyBits());
			}
			else
			{
				Initialize(Sha512Trunc224Algorithm.GetInitializationVector<System.Security.Cryptography.SymmetricAlgorithm>(owner, 345, 263), owner.GetKey(), owner.GetExtraKey(), owner.GetKeyBits());
			}
		}

		private void Initialize(byte[] value, byte[] iv, byte[] feedback, int keyBits)
		{
			try
			{
				byte[] tagLengths;
				tagLengths = (byte[])NativeCrypto.GetPropertyValue(state.Owner.NativeHandle, NativeCrypto.ConstText06);
				byte[] maxLengthBytes;
				// Bytes 4 to 7 of the property value are read as an Int32, so that value must be
				// at least 8 bytes long.
				maxLengthBytes = new byte[] { tagLengths[4], tagLengths[5], tagLengths[6], tagLengths[7] };
				int tagLength;
				tagLength = MelmeTro.Formatters.isleap.ReadInt32(maxLengthBytes, 0, '\u03ec', '\u0384');
				tagBuffer = new byte[tagLength];

				if (feedback == null || feedback.Length == 0)
				{
					feedback = new byte[tagLength];
				}

				// Any previous context is disposed before the new one is built, so calling
				// ProcessSegment again does not keep the old context.
				context.Dispose();
				context = new NativeCrypto.CipherContext(value, iv, feedback);
				// The pending bit is set only when GetIterationCount is true and the transform is
				// not reusable.
				if (state.Owner.GetIterationCount() && !reusable)
				{
					context.ReservedCount |= AesCipherBase.FlagPending;
				}
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		public byte[] GetOutput()
		{
			byte[] output;
			// Copies DataLength bytes out of the context's native DataBuffer.
			output = new byte[context.DataLength];
			NativeBinaryBuffer.CopyFromNative(context.DataBuffer, output, 0, context.DataLength, 718, 764);
			return output;
		}

		public void SetInput(byte[] input)
		{
			context.ReplaceBuffer(input);
		}

		public bool CanReuseTransform
		{
			get
			{
				bool result;
				result = false;
				return result;
			}
		}

		public bool CanTransformMultipleBlocks
		{
			get
			{
				bool result;
				result = true;
				return result;
			}
		}

		public int InputBlockSize
		{
			get
			{
				// GetBlockPadding is treated as bits; ProcessData divides it by 8.
				int blockSize = DaemonDataSourceFactory.GetBlockPadding<System.Security.Cryptography.SymmetricAlgorithm>(state.Owner, 539, 603);
				return blockSize;
			}
		}

		public int OutputBlockSize
		{
			get
			{
				int blockSize = DaemonDataSourceFactory.GetBlockPadding<System.Security.Cryptography.SymmetricAlgorithm>(state.Owner, 59, 123);
				return blockSize;
			}
		}

		public int TransformBlock(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset)
		{
			int written;

			// When GetIterationCount is false, nothing is written and 0 is returned. Otherwise the
			// output array must have room for processed.Length bytes at outputOffset.
			if (state.Owner.GetIterationCount())
			{
				byte[] processed = ProcessData(input, inputOffset, inputCount);
				ByteArrayBridge.CopyArray<System.Array, System.Array>(processed, 0, output, outputOffset, processed.Length, 822, 881);
				written = processed.Length;
			}
			else
			{
				written = 0;
			}
			return written;
		}

		public byte[] TransformFinalBlock(byte[] input, int inputOffset, int inputCount)
		{
			object result;

			if (finalized)
			{
				result = DataChannelBase.EmptyBytes;
				return (byte[])result;
			}

			// The constructor sets Identifier to ConstText05, so this check applies by default. It
			// requires GetKeyBits()/8 to equal the length of the context output; for example, 96
			// bits needs 12 bytes, or error 2001 is thrown.
			if (MelmeTro.core.j2cs.CoreStream.AreEqual<string, string>(((BlockCipher)state.Owner).Identifier, NativeCrypto.ConstText05, 863, 835))
			{
				string message = MelmeTro.core.MIMEPart.DecodeString(null, 8, '\0', 278921222) as string;
				if (state.Owner.GetKeyBits() / 8 != this.GetOutput().Length)
				{
					throw new AppException(2001, message);
				}
			}

			finalized = true;
			// Clearing the pending bit before processing makes the final call pass every byte,
			// including any held-back remainder.
			context.ReservedCount &= ~AesCipherBase.FlagPending;
			result = ProcessData(input, inputOffset, inputCount);
			return (byte[])result;
		}

		private byte[] ProcessData(byte[] input, int offset, int count)
		{
			object buffer;
			object result = null;

			// For example, a 5-byte remainder plus 20 new bytes gives a 25-byte input. With the
			// pending bit set and 128-bit blocks, 25 % 16 = 9, so 16 bytes are processed and 9 are
			// kept as the new remainder.
			if (!reusable && state.Remainder != null && state.Remainder.Length > 0)
			{
				byte[] combined;
				combined = new byte[state.Remainder.Length + count];
				NetworkUtilities.CopyBytes(state.Remainder, 0, combined, 0, state.Remainder.Length);
				NetworkUtilities.CopyBytes(input, offset, combined, state.Remainder.Length, count);
				state.Remainder = null;
				input = combined;
				offset = 0;
				count = input.Length;
			}

			buffer = null;
			try
			{
				buffer = input;
				if ((context.ReservedCount & AesCipherBase.FlagPending) == AesCipherBase.FlagPending)
				{
					int remainder = count % (DaemonDataSourceFactory.GetBlockPadding<System.Security.Cryptography.SymmetricAlgorithm>(state.Owner, 499, 435) / 8);
					if (remainder > 0)
					{
						count -= remainder;
						state.Remainder = (byte[])StringDecoder.SliceBytes((byte[])buffer, offset + count, remainder);
					}
				}

				// A separate exactly-sized buffer is made only when the input has an offset or is
				// being trimmed.
				if (offset > 0 || count != input.Length)
				{
					buffer = new byte[count];
					ByteArrayBridge.CopyArray<System.Array, System.Array>(input, offset, buffer as byte[], 0, ((byte[])buffer).Length, 671, 728);
				}

				if (reusable && count == 0)
				{
					result = DataChannelBase.EmptyBytes;
				}
				else if (encrypting)
				{
					result = NativeCrypto.EncryptData(state.Owner.keyHandle.Handle, buffer as byte[], tagBuffer, ref context);
				}
				else
				{
					result = NativeCrypto.DecryptData(state.Owner.keyHandle.Handle, buffer as byte[], tagBuffer, ref context);
				}
			}
			finally
			{
				// Only a temporary copy is wiped; the caller's input array is left untouched.
				if ((byte[])buffer != input)
				{
					EvdeFen.Functions.LDWEEK.ClearBytes<System.Array>((byte[])buffer, 0, ((byte[])buffer).Length, 562, 526);
				}
			}
			return (byte[])result;
		}

		~BufferedCipherTransform()
		{
			ReleaseContext(false);
		}

		/// <summary>
		/// Dispose also passes this to QueryParser3.Release after releasing the context.
		/// </summary>
		public void Dispose()
		{
			ReleaseContext(true);
			QueryParser3.Release<object>(this, 165, 131);
		}

		private void ReleaseContext(bool disposing)
		{
			context.Dispose();
		}

		/// <summary>
		/// Clears finalized, rebuilds the context for the new values, and then sets the owner's key
		/// bits.
		/// </summary>
		public void ProcessSegment(byte[] value, byte[] iv, byte[] feedback, int keyBits)
		{
			finalized = false;
			Initialize(value, iv, feedback, keyBits);
			state.Owner.SetKeyBits(keyBits);
		}

		static BufferedCipherTransform()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}

	internal sealed class EncryptorTransform : BlockCipherTransform, ICryptoStreamTransform, ICryptoTransform, IDisposable
	{
		private AesCipherBase.BufferedCipherTransform transform = null;

		/// <summary>
		/// The base receives the owner's IV, block padding twice, CBC mode, no padding and the
		/// block size.
		/// </summary>
		public EncryptorTransform(AesCipherBase owner) : base(Sha512Trunc224Algorithm.GetInitializationVector<System.Security.Cryptography.SymmetricAlgorithm>(owner, 247, 169), DaemonDataSourceFactory.GetBlockPadding<System.Security.Cryptography.SymmetricAlgorithm>(owner, 653, 717), DaemonDataSourceFactory.GetBlockPadding<System.Security.Cryptography.SymmetricAlgorithm>(owner, 740, 676), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.None, MelmeTro.Formatters.toalphanum.GetBlockSize<System.Security.Cryptography.SymmetricAlgorithm>(owner, 839, 780))
		{
			transform = new AesCipherBase.BufferedCipherTransform(owner, true);
			FinalBlockPending = true;
			// SetReusable runs after the inner constructor has already called Initialize, so a
			// pending bit set there stays until the context is rebuilt.
			transform.SetReusable(owner.GetSaltLength());
		}

		public override void ResetState(byte[] key, byte[] iv, int keyBits)
		{
			transform.ProcessSegment(key, iv, DataChannelBase.EmptyBytes, keyBits);
		}

		protected override void EncryptBlock()
		{
			// Transforms InputBuffer in place; the returned byte count is not used.
			transform.TransformBlock(InputBuffer, 0, InputBuffer.Length, InputBuffer, 0);
		}

		public override byte[] TransformFinalBlock(byte[] input, int inputOffset, int inputCount)
		{
			object result;
			result = transform.TransformFinalBlock(input, inputOffset, inputCount);
			return result as byte[];
		}

		public byte[] GetOutput()
		{
			object output;
			output = transform.GetOutput();
			return (byte[])output;
		}

		/// <summary>
		/// The encryptor ignores this call, while the decryptor forwards its input to the context.
		/// </summary>
		public void SetInput(byte[] input)
		{
		}

		static EncryptorTransform()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}

	private sealed class DecryptorTransform : ModeTransformBase, ICryptoStreamTransform, ICryptoTransform, IDisposable
	{
		private AesCipherBase.BufferedCipherTransform transform = null;

		/// <summary>
		/// Mirrors EncryptorTransform with the same base arguments, but creates a decrypting inner
		/// transform.
		/// </summary>
		public DecryptorTransform(AesCipherBase owner) : base(Sha512Trunc224Algorithm.GetInitializationVector<System.Security.Cryptography.SymmetricAlgorithm>(owner, 696, 742), DaemonDataSourceFactory.GetBlockPadding<System.Security.Cryptography.SymmetricAlgorithm>(owner, 795, 859), DaemonDataSourceFactory.GetBlockPadding<System.Security.Cryptography.SymmetricAlgorithm>(owner, 26, 90), System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.None, MelmeTro.Formatters.toalphanum.GetBlockSize<System.Security.Cryptography.SymmetricAlgorithm>(owner, 844, 775))
		{
			this.transform = new AesCipherBase.BufferedCipherTransform(owner, false);
			FinalBlockPending = true;
			this.transform.SetReusable(owner.GetSaltLength());
		}

		/// <summary>
		/// Unlike the encryptor's ResetState, this forwards the caller's feedback bytes, so a
		/// non-empty value replaces the zero-filled default.
		/// </summary>
		public override void ApplyIv(byte[] key, byte[] iv, byte[] feedback, int keyBits)
		{
			transform.ProcessSegment(key, iv, feedback, keyBits);
		}

		protected override void ProcessBlock()
		{
			transform.TransformBlock(InputBuffer, 0, InputBuffer.Length, InputBuffer, 0);
		}

		public override byte[] TransformFinalBlock(byte[] input, int inputOffset, int inputCount)
		{
			object result;
			result = transform.TransformFinalBlock(input, inputOffset, inputCount);
			return result as byte[];
		}

		public byte[] GetOutput()
		{
			return transform.GetOutput();
		}

		public void SetInput(byte[] input)
		{
			transform.SetInput(input);
		}

		static DecryptorTransform()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}

}
