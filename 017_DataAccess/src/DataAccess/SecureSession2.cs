	/*
	 * Wraps an elliptic-curve key store so callers can hash input, sign or verify the hash,
	 * encrypt or decrypt a payload, and derive a shared secret between a private key and a
	 * recipient key. Input to hashing comes from a caller-supplied Output stream, a file path in
	 * inputFile, or the bytes in inputData, in that order of preference. Sign and Decrypt load
	 * privateKey (or its certificate), Verify loads signerKey, and Encrypt and ExecuteQuery use
	 * recipientKey. The key store's provider mode selects the curve: mode 0, 1 and 2 mean 256, 384
	 * and 521 bits. LoadPrivateKey, LoadSignerKey, ApplyCurveName and SetKeyBits all set that
	 * mode, and ApplyCurve reapplies curveName and keyBits after the store is cleared. ReadValue
	 * exposes the settings by name: a query with no separator reads a value, and any other query
	 * writes one.
	 */
	using System;
	using System.IO;
	using System.Windows.Forms;
	using System.Configuration.Install;
	using System.ServiceProcess;
	using System.Management;
	using System.Security;
	using System.Security.Cryptography;
	using System.Data;

namespace DataAccess{
	/// <summary>
	/// Sealed, internal session built on DataChannelBase. Several of the base buffers
	/// (HeaderBuffer, TrailerBuffer, ChunkBuffer, OutputBuffer) double as storage for key-agreement
	/// inputs.
	/// </summary>
	internal sealed class SecureSession2
		: DataChannelBase
	{
		/// <summary>
		/// Holds the signature that Sign produces or that Verify checks. When hashEncoded is set,
		/// the signature is kept in its encoded text form.
		/// </summary>
		private ByteBuffer6 signatureData;
		/// <summary>
		/// Input stream for hashing. When a caller sets it, the stream is closed after hashing only
		/// if closeInputStream is true. Streams that OpenInput creates itself are always closed by
		/// CloseInput.
		/// </summary>
		protected internal
		ByteStream Output;
		private ByteBuffer6 inputFile;
		private ConnectionDescriptor privateCertificate;
		private ConnectionDescriptor signerCertificate;
		private ByteBuffer6 primaryLabel;
		/// <summary>
		/// Requested curve size in bits, where 0 means none was requested. ApplyCurve reapplies it
		/// after the key store is cleared, and the Load methods refresh it from the loaded key.
		/// </summary>
		private int keyBits;
		private ByteBuffer6 exportBuffer;
		private ByteBuffer6 importPart1;
		private ByteBuffer6 importPart4;
		private ByteBuffer6 extraData1;
		private ByteBuffer6 extraData2;
		private int feedbackSize;
		private int keySize;
		/// <summary>
		/// Holds the currently loaded key together with the provider mode that encodes the curve.
		/// ReadValue replaces it with a fresh store when the base CachedValue setting changes.
		/// </summary>
		private NCryptKeyStore keyStore;
		private nsoftware.core.IEccEvents events;
		private DualBufferStream privateKey;
		private DualBufferStream signerKey;
		private DualBufferStream recipientKey;
		private ByteBuffer6 hashValue;
		private ByteBuffer6 sharedSecret;
		private ByteBuffer6 inputData;
		private ByteBuffer6 outputData;
		private ByteBuffer6 primaryKeyMaterial;
		private ByteBuffer6 sharedData;
		private ByteBuffer6 alternateKeyMaterial;
		private ByteBuffer6 curveName;
		private ByteBuffer6 initVector;
		/// <summary>
		/// Decided anew by each OpenInput call, and read by CloseInput to know whether to close and
		/// drop Output.
		/// </summary>
		private bool closeInput;
		private bool closeInputStream;
		/// <summary>
		/// When true, the hash and the signature travel as encoded text instead of raw bytes, both
		/// in PrepareHash and in Sign/Verify.
		/// </summary>
		private bool hashEncoded;
		private bool padSignature;
		/// <summary>
		/// Selects the derivation path in ExecuteQuery. Mode 13 imports a five-part blob, mode 12
		/// uses the alternate material and label, and any other value uses the primary pair.
		/// Initialize resets it to 1.
		/// </summary>
		private int mode;
		/// <summary>
		/// Index into GetHashAlgorithmName, from 0 to 9, with any other value falling to the
		/// default name. Initialize resets it to 2.
		/// </summary>
		private int hashAlgorithm;
		private int blockSize;
		private int keyLength;
		/// <summary>
		/// Size of the current hash input, or -1 when it could not be measured. Together with
		/// bytesProcessed it drives AdvanceProgress.
		/// </summary>
		private long totalBytes;
		private long bytesProcessed;
		/// <summary>
		/// Allocates every buffer before Initialize runs, because Initialize clears them. The event
		/// sink is kept only if it implements the ECC events interface; otherwise events stays null
		/// and FireError/FireProgress do nothing.
		/// </summary>
		public SecureSession2(object eventSink, object owner) : base(owner)
		{
			this.privateKey = new DualBufferStream();
			this.signerKey = new DualBufferStream();
			this.recipientKey = new DualBufferStream();
			this.signatureData = new ByteBuffer6();
			this.hashValue = new ByteBuffer6();
			this.sharedSecret = new ByteBuffer6();
			this.events = null;
			this.Output = null;
			this.inputFile = new ByteBuffer6();
			this.inputData = new ByteBuffer6();
			this.outputData = new ByteBuffer6();
			this.privateCertificate = null;
			this.signerCertificate = null;
			this.closeInput = false;
			this.closeInputStream = true;
			this.primaryKeyMaterial = new ByteBuffer6();
			this.primaryLabel = new ByteBuffer6();
			this.sharedData = new ByteBuffer6();
			this.alternateKeyMaterial = new ByteBuffer6();
			this.HeaderBuffer = new ByteBuffer6();
			this.curveName = new ByteBuffer6();
			this.exportBuffer = new ByteBuffer6();
			this.importPart1 = new ByteBuffer6();
			this.TrailerBuffer = new ByteBuffer6();
			this.ChunkBuffer = new ByteBuffer6();
			this.importPart4 = new ByteBuffer6();
			this.OutputBuffer = new ByteBuffer6();
			this.extraData1 = new ByteBuffer6();
			this.extraData2 = new ByteBuffer6();
			this.initVector = new ByteBuffer6();
			if (eventSink is nsoftware.core.IEccEvents)
			{
				this.events = (nsoftware.core.IEccEvents)eventSink;
			}
			this.primaryLabel.Clear();
			this.primaryKeyMaterial.Clear();
			this.sharedData.Clear();
			this.HeaderBuffer.Clear();
			this.alternateKeyMaterial.Clear();
			this.curveName.Clear();
			this.importPart1.Clear();
			this.TrailerBuffer.Clear();
			this.ChunkBuffer.Clear();
			this.importPart4.Clear();
			this.OutputBuffer.Clear();
			this.keyBits = 0;
			this.padSignature = true;
			// The key store must exist before Initialize, since Initialize calls
			// keyStore.ClearBuffers.
			this.keyStore = CreateKeyStore();
			this.Initialize();
		}
		public byte[] ReadBytes()
		{
			byte[] bytes = this.signatureData.GetBytes();
			return bytes;
		}
		public void WriteBytes(byte[] value)
		{
			this.signatureData.SetBytes(value);
		}
		/// <summary>
		/// Returns the secret that ExecuteQuery stored last.
		/// </summary>
		public byte[] ReadStaging()
		{
			byte[] bytes = this.sharedSecret.GetBytes();
			return bytes;
		}
		/// <summary>
		/// Despite the name, this sets the hash algorithm index used by ComputeHash.
		/// </summary>
		public void SetLength(int value)
		{
			this.hashAlgorithm = value;
		}
		/// <summary>
		/// Clearing hashValue means an empty input with no other source makes PrepareHash throw
		/// code 113, instead of reusing a stale hash.
		/// </summary>
		public void SendChunk(byte[] value)
		{
			this.hashValue.Clear();
			this.inputData.SetBytes(value);
		}
		/// <summary>
		/// Clears target, then writes the encoded form of the last Encrypt or Decrypt result into
		/// it.
		/// </summary>
		public void FlushBuffer(ByteBuffer6 target)
		{
			target.Clear();
			RecordWriter6.WriteEncodedBytes(this.outputData.GetBytes(), this.outputData.GetLength(), target);
		}
		/// <summary>
		/// Sets the key store provider mode, i.e. the curve index that GetKeyBits maps to bits.
		/// </summary>
		public void SetTimeout(int value)
		{
			this.keyStore.SetProviderMode(value);
		}
		public int GetSequence()
		{
			int providerMode = this.keyStore.GetProviderMode();
			return providerMode;
		}
		public void SetFlag(bool value)
		{
			this.hashEncoded = value;
		}
		public void SetMode(int value)
		{
			this.mode = value;
		}
		public void WriteText(string value)
		{
			this.StoreText(value, this.sharedData);
		}
		/// <summary>
		/// Returns sharedData in encoded text form, built in a fresh buffer so sharedData itself is
		/// not changed.
		/// </summary>
		public string ReadText()
		{
			ByteBuffer6 encoded = new ByteBuffer6();
			RecordWriter6.WriteEncodedBytes(this.sharedData.GetBytes(), this.sharedData.GetLength(), encoded);
			return encoded.GetText();
		}
		/// <summary>
		/// Loads key text into the key store and copies the result into the key streams. The store
		/// is reloaded only when the text passes the same two-leading-alphanumerics test as
		/// StoreText; it is cleared and the curve reapplied before the bytes are split into the
		/// key.
		/// </summary>
		public void SetServerName(string keyText)
		{
			ByteBuffer6 decoded = new ByteBuffer6();
			decoded.SetText(keyText);
			if (decoded.GetLength() >= 2 && RecordWriter6.IsAlphaNumeric(decoded.CharAt(0)) && RecordWriter6.IsAlphaNumeric(decoded.CharAt(1)))
			{
				decoded.Clear();
				RecordWriter6.WriteEncodedString(keyText, decoded);
				this.keyStore.ClearBuffers();
				this.ApplyCurve();
				this.keyStore.SplitCiphertext(decoded.GetBytes());
			}
			try
			{
				// A snapshot with a non-empty Header is treated as a private key and goes to
				// privateKey. Otherwise the same public snapshot becomes both signerKey and
				// recipientKey. The snapshot is taken even when the text did not pass the test, so
				// it reflects whatever the store already held.
				CipherTransform2 snapshot = (CipherTransform2)this.keyStore.CreateSnapshot(true);
				if (snapshot.Header != null && snapshot.Header.Length > 0)
				{
					this.privateKey.RestoreState(snapshot);
				}
				else
				{
					this.signerKey.RestoreState(snapshot);
					this.recipientKey.RestoreState(snapshot);
				}
			}
			catch (CryptographicException ex)
			{
				throw new AppException(ex);
			}
		}
		/// <summary>
		/// Both flags pass straight to ExportPayload. The payload is encoded into exportBuffer,
		/// which is returned as text and kept until the next export.
		/// </summary>
		public string ExportKeyText(bool firstOption, bool secondOption)
		{
			ByteBuffer6 exported = new ByteBuffer6();
			this.exportBuffer.Clear();
			exported.SetBytes(this.keyStore.ExportPayload(firstOption, secondOption));
			RecordWriter6.WriteEncodedBytes(exported.GetBytes(), exported.GetLength(), this.exportBuffer);
			return this.exportBuffer.GetText();
		}
		public void SetAlternateLabelText(string value)
		{
			this.StoreText(value, this.HeaderBuffer);
		}
		/// <summary>
		/// Maps provider mode to curve bits; for example, mode 1 gives 384, and any mode outside
		/// 0–2 gives 0.
		/// </summary>
		public int GetKeyBits()
		{
			int bits;
			if (this.GetSequence() == 0)
			{
				bits = 256;
			}
			else if (this.GetSequence() == 1)
			{
				bits = 384;
			}
			else if (this.GetSequence() == 2)
			{
				bits = 521;
			}
			else
			{
				bits = 0;
			}
			return bits;
		}
		/// <summary>
		/// Accepts only 256, 384, 521 and 520, with 520 treated as 521; anything else throws code
		/// 108 before the mode changes. Clearing curveName makes this bit setting the one that
		/// ApplyCurve keeps.
		/// </summary>
		public void SetKeyBits(int bits)
		{
			if (bits == 256)
			{
				this.SetTimeout(0);
			}
			else if (bits == 384)
			{
				this.SetTimeout(1);
			}
			else if (bits == 521 || bits == 520)
			{
				this.SetTimeout(2);
			}
			else
			{
				throw new AppException(108, nsoftware.IPWorks.ECertMgr.DecodeString(12, 5, 675234804));
			}
			this.curveName.Clear();
		}
		/// <summary>
		/// The five import parts feed ImportKeyBlob in ExecuteQuery mode 13, in this order. Parts
		/// 2, 3 and 5 live in the base class buffers TrailerBuffer, ChunkBuffer and OutputBuffer.
		/// </summary>
		public void SetImportPart1Bytes(byte[] value)
		{
			this.importPart1.SetBytes(value);
		}
		public void SetImportPart1Text(string value)
		{
			this.StoreText(value, this.importPart1);
		}
		public void SetImportPart2Bytes(byte[] value)
		{
			this.TrailerBuffer.SetBytes(value);
		}
		public void SetImportPart2Text(string value)
		{
			this.StoreText(value, this.TrailerBuffer);
		}
		public void SetImportPart3Bytes(byte[] value)
		{
			this.ChunkBuffer.SetBytes(value);
		}
		public void SetImportPart3Text(string value)
		{
			this.StoreText(value, this.ChunkBuffer);
		}
		public void SetImportPart4Bytes(byte[] value)
		{
			this.importPart4.SetBytes(value);
		}
		public void SetImportPart4Text(string value)
		{
			this.StoreText(value, this.importPart4);
		}
		public void SetImportPart5Bytes(byte[] value)
		{
			this.OutputBuffer.SetBytes(value);
		}
		public void SetImportPart5Text(string value)
		{
			this.StoreText(value, this.OutputBuffer);
		}
		public void SetExtraData1Text(string value)
		{
			this.StoreText(value, this.extraData1);
		}
		public void SetExtraData2Text(string value)
		{
			this.StoreText(value, this.extraData2);
		}
		public void SetInitVectorText(string value)
		{
			this.StoreText(value, this.initVector);
		}
		/// <summary>
		/// Feedback, block and key sizes and key length are only stored here. Encrypt and Decrypt
		/// push them into the key store before transforming.
		/// </summary>
		public void SetFeedbackSize(int value)
		{
			this.feedbackSize = value;
		}
		public int GetFeedbackSize()
		{
			int value = this.feedbackSize;
			return value;
		}
		public void SetBlockSize(int value)
		{
			this.blockSize = value;
		}
		public int GetBlockSize()
		{
			int value = this.blockSize;
			return value;
		}
		public void SetKeySize(int value)
		{
			this.keySize = value;
		}
		public int GetKeySize()
		{
			int value = this.keySize;
			return value;
		}
		public void SetKeyLength(int value)
		{
			this.keyLength = value;
		}
		public int GetKeyLength()
		{
			int value = this.keyLength;
			return value;
		}
		public DualBufferStream GetPrivateKey()
		{
			return this.privateKey;
		}
		/// <summary>
		/// These setters replace the stream objects themselves rather than copying their contents.
		/// </summary>
		public void SetPrivateKey(DualBufferStream value)
		{
			this.privateKey = value;
		}
		public void SetSignerKey(DualBufferStream value)
		{
			this.signerKey = value;
		}
		public void SetRecipientKey(DualBufferStream value)
		{
			this.recipientKey = value;
		}
		public void SetTransformFlag(bool value)
		{
			this.keyStore.SetTransformFlag(value);
		}
		/// <summary>
		/// Looks up a setting by name. When the query has no separator it returns the current
		/// value; otherwise it applies the value and falls through to the common return at the end.
		/// Entries guarded by !HasNoSeparator are write-only, so a read of them misses every branch
		/// and reaches base.ReadValue. Three entries instead require HasNoSeparator and run
		/// Encrypt, Decrypt, or return the encoded output.
		/// </summary>
		protected internal override string ReadValue(QueryParser query)
		{
			if (query.ContainsValue(ResponseParser.DecodeStringFromTable(5, 851902774, 'û')))
			{
				if (query.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(this.closeInputStream, '\u0302', 833);
				}
				this.closeInputStream = query.ValidateTokens();
			}
			else if (query.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(6, 1116071891, 3)))
			{
				if (query.HasNoSeparator())
				{
					return this.GetCurveText() ?? ResponseParser.DecodeStringAlternate(4, 333513046, '/');
				}
				// The text is stored first, then applied. ApplyCurveName sets the provider mode
				// and keyBits, and throws code 120 for an unknown name.
				this.curveName.SetText(query.GetSourceValue());
				this.ApplyCurveName(this.curveName.GetText());
			}
			else if (query.ContainsValue(MelmeTro.core.MIMEPart.DecodeString(null, 5, '¼', 279023641)))
			{
				if (query.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(this.GetKeyBits(), '˃', 640);
				}
				// SetKeyBits validates first, so an invalid count throws before keyBits is
				// overwritten.
				this.SetKeyBits(query.GetCharCount());
				this.keyBits = query.GetCharCount();
			}
			else if (query.ContainsValue(ReturnValueCommand.DecodeTableEntry(1079315336, 13, 7, 4L)))
			{
				if (query.HasNoSeparator())
				{
					return this.primaryKeyMaterial.GetText() ?? ResponseParser.DecodeStringAlternate(0, 333513042, '\u0092');
				}
				this.primaryKeyMaterial.SetText(query.GetSourceValue());
			}
			else if (query.ContainsValue(DaemonDataSourceFactory.ResolveName('(', 4, 1485153964, typeof(ResetState))))
			{
				if (query.HasNoSeparator())
				{
					return this.primaryLabel.GetText() ?? ResponseParser.DecodeStringAlternate(8, 333513050, 'á');
				}
				this.primaryLabel.SetText(query.GetSourceValue());
			}
			else if (query.ContainsValue(DaemonDataSourceFactory.ResolveName('´', 7, 1485153944, typeof(nsoftware.IPWorksSSH.IESSHReverseTunnelEvents))))
			{
				if (query.HasNoSeparator())
				{
					return this.alternateKeyMaterial.GetText() ?? ResponseParser.DecodeStringAlternate(5, 333513047, 'y');
				}
				this.alternateKeyMaterial.SetText(query.GetSourceValue());
			}
			else if (query.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(7, 1116041409, 7)))
			{
				if (query.HasNoSeparator())
				{
					return this.ReadText() ?? ResponseParser.DecodeStringAlternate(4, 333513046, '4');
				}
				this.WriteText(query.GetSourceText());
			}
			else if (query.ContainsValue(MelmeTro.Formatters.toitalic.DecodeString(991509318, 'Ø', 7)) && !query.HasNoSeparator())
			{
				this.SetAlternateLabelText(query.GetSourceText());
			}
			else if (query.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(10, 1116041415, 1)) && !query.HasNoSeparator())
			{
				this.WriteText(query.GetSourceText());
			}
			else if (query.ContainsValue(ResponseParser.DecodeStringAlternate(7, 333562583, '¸')))
			{
				// This entry and the next read the exported key with the second export flag false
				// or true. Writing either one loads the given key text through SetServerName.
				if (query.HasNoSeparator())
				{
					return this.ExportKeyText(false, false) ?? ResponseParser.DecodeStringAlternate(5, 333513047, '%');
				}
				this.SetServerName(query.GetSourceText());
			}
			else if (query.ContainsValue(ResponseParser.DecodeStringAlternate(1, 333562563, '¹')))
			{
				if (query.HasNoSeparator())
				{
					return this.ExportKeyText(false, true) ?? ResponseParser.DecodeStringAlternate(0, 333513042, '?');
				}
				this.SetServerName(query.GetSourceText());
			}
			else if (query.ContainsValue(MelmeTro.core.MIMEPart.DecodeString(null, 2, '\u001F', 278982623)))
			{
				if (query.HasNoSeparator())
				{
					return base.ReadValue(query);
				}
				// Only when the base cached flag actually changes is the base updated and the key
				// store recreated. Any key, provider mode or flags set on the old store are not
				// carried over.
				if (DataChannelBase.CachedValue != query.ValidateTokens())
				{
					base.ReadValue(query);
					this.keyStore = CreateKeyStore();
				}
			}
			else if (query.ContainsValue(ResponseParser.DecodeStringFromTable(7, 851902466, 'ß')) && !query.HasNoSeparator())
			{
				this.SetImportPart1Text(query.GetSourceText());
			}
			else if (query.ContainsValue(ReturnValueCommand.DecodeTableEntry(1079315449, 5, 3, 0L)) && !query.HasNoSeparator())
			{
				this.SetImportPart2Text(query.GetSourceText());
			}
			else if (query.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.dxColname), 1, 1094150901)) && !query.HasNoSeparator())
			{
				this.SetImportPart3Text(query.GetSourceText());
			}
			else if (query.ContainsValue(MelmeTro.Formatters.toitalic.DecodeString(991509339, '\0', 0)) && !query.HasNoSeparator())
			{
				this.SetImportPart4Text(query.GetSourceText());
			}
			else if (query.ContainsValue(StringResolver.DecodeString(2L, null, 994107670, 4)) && !query.HasNoSeparator())
			{
				this.SetImportPart5Text(query.GetSourceText());
			}
			else if (query.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(RowSetWriter), 6, 1094167394)))
			{
				if (query.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(this.Flags, '˲', 689);
				}
				// The parsed token is inverted before it reaches the key store, and the base class
				// then handles the same query as well.
				this.SetTransformFlag(!query.ValidateTokens());
				base.ReadValue(query);
			}
			else if (query.ContainsValue(nsoftware.IPWorks.ECertMgr.DecodeString(0, 0, 675234797)))
			{
				if (query.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(this.padSignature, 'ί', 1004);
				}
				this.padSignature = query.ValidateTokens();
			}
			else if (query.HasNoSeparator() && query.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(BufferedStreamFilter), 4, 1094150883)))
			{
				this.FinishWrite();
			}
			else if (query.HasNoSeparator() && query.ContainsValue(DaemonDataSourceFactory.ResolveName('\u0004', 8, 1485154006, typeof(nsoftware.IPWorks.DefaultEWebDAVEvents))))
			{
				this.DisposeStreams();
			}
			else if (query.HasNoSeparator() && query.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.core.IEzcryptEvents), 7, 1094150810)))
			{
				// Returns the last Encrypt/Decrypt result in encoded text form.
				ByteBuffer6 encoded = new ByteBuffer6();
				this.FlushBuffer(encoded);
				return encoded.GetText();
			}
			else if (!query.HasNoSeparator() && query.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(ResultType), 5, 1094150786)))
			{
				this.SetExtraData1Text(query.GetSourceText());
			}
			else if (!query.HasNoSeparator() && query.ContainsValue(StringResolver.DecodeString(5L, null, 994107653, 4)))
			{
				this.SetExtraData2Text(query.GetSourceText());
			}
			else if (!query.HasNoSeparator() && query.ContainsValue(StringResolver.DecodeString(6L, null, 994084385, 8)))
			{
				this.SetInitVectorText(query.GetSourceText());
			}
			else if (!query.HasNoSeparator() && query.ContainsValue(MelmeTro.core.MIMEPart.DecodeString(null, 8, '¡', 279023815)))
			{
				this.keyStore.SetUseMachineKey(query.ValidateTokens());
			}
			else if (query.ContainsValue(ReturnValueCommand.DecodeTableEntry(1079315424, 20, 7, 8L)))
			{
				if (query.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(this.GetFeedbackSize(), 'ͳ', 816);
				}
				this.SetFeedbackSize(query.GetCharCount());
			}
			else if (query.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(CompositeWriter), 5, 1094150832)))
			{
				if (query.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(this.GetBlockSize(), '\u008D', 206);
				}
				this.SetBlockSize(query.GetCharCount());
			}
			else if (query.ContainsValue(MelmeTro.Formatters.toitalic.DecodeString(991509359, '\u0012', 6)))
			{
				if (query.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(this.GetKeySize(), '\'', 100);
				}
				this.SetKeySize(query.GetCharCount());
			}
			else if (query.ContainsValue(StringResolver.DecodeString(6L, null, 994107690, 6)))
			{
				if (query.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(this.GetKeyLength(), 'Ϭ', 943);
				}
				this.SetKeyLength(query.GetCharCount());
			}
			else
			{
				return base.ReadValue(query);
			}
			// Common result returned after any successful write.
			return ResponseParser.DecodeStringAlternate(2, 333513040, 'Ó');
		}
		/// <summary>
		/// Clears the key store and reapplies the selected curve. It then copies the store's full
		/// key state (CreateSnapshot(true)) into privateKey. Crypto failures surface as
		/// AppException.
		/// </summary>
		public void Shutdown()
		{
			this.keyStore.ClearBuffers();
			this.ApplyCurve();
			try
			{
				CipherTransform2 snapshot = (CipherTransform2)this.keyStore.CreateSnapshot(true);
				this.privateKey.RestoreState(snapshot);
			}
			catch (CryptographicException ex)
			{
				throw new AppException(ex);
			}
		}
		/// <summary>
		/// Signs: PrepareHash must run first so hashValue reflects the current input before Sign
		/// reads it.
		/// </summary>
		public void CloseAll()
		{
			this.PrepareHash();
			this.Sign();
		}
		/// <summary>
		/// Verifies: hashes the current input (or uses the preset hash), then checks signatureData
		/// against it with the signer key.
		/// </summary>
		public bool IsReady()
		{
			this.PrepareHash();
			bool valid = this.Verify();
			return valid;
		}
		public void FinishWrite()
		{
			this.Encrypt();
		}
		public void DisposeStreams()
		{
			this.Decrypt();
		}
		/// <summary>
		/// Derives a shared secret from the loaded private key and the recipient's public key,
		/// storing the byte result in sharedSecret. LoadPrivateKey runs first so the key store
		/// holds the private key and its curve mode before the recipient key is built.
		/// </summary>
		public void ExecuteQuery()
		{
			this.EnsureAllowed(false);
			CipherTransform2 key = new CipherTransform2();
			this.LoadPrivateKey();
			if (this.recipientKey.HasRemaining())
			{
				throw new AppException(102, ReturnValueCommand.DecodeTableEntry(1079315472, 26, 6, 11L));
			}
			key.Trailer = this.recipientKey.GetSecondaryBytes();
			key.Digest = this.recipientKey.GetAuxBytes();
			// Position carries the recipient's curve mode, the same value the Load methods pass to
			// SetTimeout.
			key.Position = this.recipientKey.GetOsMajorVersion();
			object secret = null;
			try
			{
				if (this.mode == 13)
				{
					secret = this.keyStore.ImportKeyBlob(key, ResponseParser.DecodeStringAlternate(4, 333513046, '\u0019'), this.importPart1.GetBytes(), this.TrailerBuffer.GetBytes(), this.ChunkBuffer.GetBytes(), this.importPart4.GetBytes(), this.OutputBuffer.GetBytes());
				}
				else
				{
					// Mode 12 takes material from alternateKeyMaterial and its label from
					// HeaderBuffer, while every other mode uses primaryKeyMaterial and
					// primaryLabel. sharedData is passed in both cases.
					secret = this.keyStore.WrapKey(key, this.mode, this.mode == 12 ? this.alternateKeyMaterial.GetBytes() : this.primaryKeyMaterial.GetBytes(), this.mode == 12 ? this.HeaderBuffer.GetBytes() : this.primaryLabel.GetBytes(), this.sharedData.GetBytes());
				}
			}
			catch (CryptographicException ex)
			{
				throw new AppException(ex);
			}
			this.sharedSecret.SetBytes((byte[])secret);
		}
		/// <summary>
		/// Any failure while building the certificate key, whatever its type, is replaced by code
		/// 121, and the original exception is dropped.
		/// </summary>
		public static CipherTransform2 LoadCertificateKey(ConnectionDescriptor certificate)
		{
			try
			{
				return (CipherTransform2)KeyExporter.BuildCertificateData(certificate);
			}
			catch (Exception)
			{
				throw new AppException(121, MelmeTro.core.ConnectionOption.DecodeString(7, 1116071762, 7));
			}
		}
		/// <summary>
		/// Resets per-operation state: hash, signature, secret, input and the key streams' headers.
		/// Curve settings, key material, import parts and padSignature are left as they are. At
		/// construction closeInput is false, so CloseInput closes nothing there.
		/// </summary>
		protected internal void Initialize()
		{
			this.keyStore.ClearBuffers();
			this.privateKey.GetHeaderSeparator();
			this.signerKey.GetHeaderSeparator();
			this.recipientKey.GetHeaderSeparator();
			this.hashValue.Clear();
			this.signatureData.Clear();
			this.sharedSecret.Clear();
			this.inputData.Clear();
			this.inputFile.Clear();
			this.CloseInput();
			this.mode = 1;
			this.hashAlgorithm = 2;
			this.totalBytes = 0L;
			this.bytesProcessed = 0L;
			this.hashEncoded = false;
			this.keySize = 0;
			this.feedbackSize = 0;
			this.blockSize = 0;
			this.keyLength = 0;
		}
		/// <summary>
		/// Uses the certificate when one is set and privateKey.HasRemaining() is true, and the
		/// stream state otherwise. The curve mode is set from whichever source is used before the
		/// store is restored. keyBits is then refreshed, so a later ApplyCurve keeps this key's
		/// curve.
		/// </summary>
		private void LoadPrivateKey()
		{
			bool hasCertificate = this.privateCertificate != null;
			if (!hasCertificate && this.privateKey.HasBuffered())
			{
				throw new AppException(102, ResponseParser.DecodeStringFromTable(0, 851902701, '§'));
			}
			CipherTransform2 key = new CipherTransform2();
			if (hasCertificate && this.privateKey.HasRemaining())
			{
				key = LoadCertificateKey(this.privateCertificate);
				this.SetTimeout(key.Position);
			}
			else
			{
				this.privateKey.CaptureState(ref key);
				this.SetTimeout(this.privateKey.GetOsMajorVersion());
			}
			try
			{
				this.keyStore.RestoreSnapshot(key);
			}
			catch (CryptographicException ex)
			{
				throw new AppException(ex);
			}
			this.keyBits = this.GetKeyBits();
		}
		/// <summary>
		/// Chooses the recipient stream, the signer certificate, or the signer stream, in that
		/// order. Verify passes false, so it takes the certificate or the signer stream.
		/// </summary>
		private void LoadSignerKey(bool useRecipientKey)
		{
			bool hasCertificate = this.signerCertificate != null;
			if (useRecipientKey)
			{
				if (this.recipientKey.HasRemaining())
				{
					throw new AppException(102, DaemonDataSourceFactory.ResolveName('\u0018', 1, 1485154001, typeof(SqlDbFactory.QueryModifier)));
				}
			}
			else if (!hasCertificate && this.signerKey.HasRemaining())
			{
				throw new AppException(102, MelmeTro.Formatters.toitalic.DecodeString(991509435, 'B', 3));
			}
			CipherTransform2 key = new CipherTransform2();
			if (useRecipientKey)
			{
				this.recipientKey.CaptureState(ref key);
				this.SetTimeout(this.recipientKey.GetOsMajorVersion());
			}
			else if (hasCertificate && this.signerKey.HasRemaining())
			{
				key = LoadCertificateKey(this.signerCertificate);
				this.SetTimeout(key.Position);
			}
			else
			{
				this.signerKey.CaptureState(ref key);
				this.SetTimeout(this.signerKey.GetOsMajorVersion());
			}
			try
			{
				this.keyStore.RestoreSnapshot(key);
			}
			catch (CryptographicException ex)
			{
				throw new AppException(ex);
			}
			this.keyBits = this.GetKeyBits();
		}
		private void PrepareHash()
		{
			// Any input source forces a fresh hash. With none, a hash set earlier is reused, and
			// an empty one throws code 113.
			if (this.inputFile.GetLength() > 0 || this.inputData.GetLength() > 0 || this.Output != null)
			{
				this.ComputeHash(this.hashValue);
				// The encoded form replaces the raw hash, and Sign/Verify convert it back through
				// WriteEncodedString.
				if (this.hashEncoded)
				{
					ByteBuffer6 encoded = new ByteBuffer6();
					RecordWriter6.WriteEncodedBytes(this.hashValue.GetBytes(), this.hashValue.GetLength(), encoded);
					this.hashValue.SetBytes(encoded.GetBytes(), encoded.GetLength());
				}
			}
			else if (this.hashValue.GetLength() <= 0)
			{
				throw new AppException(113, nsoftware.IPWorks.ECertMgr.DecodeString(4, 8, 675234692));
			}
		}
		/// <summary>
		/// Picks the input source in order: a caller stream, then a file path, then inputData. A
		/// missing file becomes code 305.
		/// </summary>
		private void OpenInput()
		{
			this.bytesProcessed = this.totalBytes = 0L;
			this.closeInput = false;
			bool fromFile = false;
			if (this.Output != null)
			{
				this.closeInput = this.closeInputStream;
			}
			else
			{
				this.closeInput = true;
				if (this.inputFile.GetLength() > 0)
				{
					fromFile = true;
					try
					{
						this.Output = new FileBuffer(this.inputFile.GetText());
					}
					catch (FileNotFoundException ex)
					{
						throw new AppException(305, QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.MIMEPart.DecodeString(null, 5, 'µ', 279023683), AppException.GetMessage(ex), 326, 336));
					}
				}
				else
				{
					this.Output = new MemoryWrapper(this.inputData.GetBytes());
				}
			}
			try
			{
				if (fromFile)
				{
					this.totalBytes = RecordWriter6.GetFileSize(this.inputFile.GetText());
				}
				else
				{
					this.totalBytes = this.Output.Available();
				}
			}
			catch (IOException)
			{
				// A size of -1 makes AdvanceProgress report -1 percent instead of dividing by an
				// unknown total.
				this.totalBytes = -1L;
			}
		}
		/// <summary>
		/// Drops Output after closing, so the next OpenInput builds a new source. A close failure
		/// becomes code 304.
		/// </summary>
		private void CloseInput()
		{
			try
			{
				if (this.closeInput && this.Output != null)
				{
					this.Output.CloseStream();
					this.Output = null;
				}
			}
			catch (IOException)
			{
				throw new AppException(304, ResponseParser.DecodeStringAlternate(6, 333562472, '<'));
			}
		}
		private void ComputeHash(ByteBuffer6 target)
		{
			string algorithmName = this.GetHashAlgorithmName(this.hashAlgorithm);
			// Reads input in 256 KiB (262144-byte) chunks, reporting progress after each one.
			byte[] buffer = new byte[262144];
			int count = 0;
			this.OpenInput();
			try
			{
				try
				{
					HashAlgorithm hash = CryptoHelpers.CreateHash(algorithmName) as HashAlgorithm;
					count = this.Output.Read(buffer);
					while (count > 0)
					{
						RecordWriter6.ComputeHashInto(hash, buffer, count, false, target);
						this.AdvanceProgress(count);
						count = this.Output.Read(buffer);
					}
					// A final call with an empty buffer and the true flag completes the hash into
					// target.
					RecordWriter6.ComputeHashInto(hash, DataChannelBase.EmptyBytes, 0, true, target);
				}
				catch (IOException ex)
				{
					throw new AppException(104, QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.MIMEPart.DecodeString(null, 8, '\u0013', 279023694), AppException.GetMessage(ex), 931, 949));
				}
				catch (CryptographicException ex)
				{
					throw new AppException(106, AppException.GetMessage(ex));
				}
			}
			finally
			{
				// Runs even when hashing fails, so an input that OpenInput opened is not left
				// open.
				this.CloseInput();
			}
		}
		private void Sign()
		{
			ByteBuffer6 hash = new ByteBuffer6();
			// Cleared before the key loads, so a failure leaves no stale signature behind.
			this.signatureData.Clear();
			this.LoadPrivateKey();
			// The pad setting is applied to the store right before signing, so ReadValue changes
			// take effect on the next Sign.
			this.keyStore.SetShouldPad(this.padSignature);
			if (this.hashEncoded)
			{
				RecordWriter6.WriteEncodedString(this.hashValue.GetText(), hash);
			}
			else
			{
				hash.SetBytes(this.hashValue.GetBytes(), this.hashValue.GetLength());
			}
			try
			{
				if (this.hashEncoded)
				{
					ByteBuffer6 signature = new ByteBuffer6();
					signature.SetBytes(this.keyStore.ProtectData(hash.GetBytes()));
					RecordWriter6.WriteEncodedBytes(signature.GetBytes(), signature.GetLength(), this.signatureData);
				}
				else
				{
					this.signatureData.SetBytes(this.keyStore.ProtectData(hash.GetBytes()));
				}
			}
			catch (CryptographicException ex)
			{
				throw new AppException(ex);
			}
		}
		private bool Verify()
		{
			ByteBuffer6 hash = new ByteBuffer6();
			ByteBuffer6 signature = new ByteBuffer6();
			this.LoadSignerKey(false);
			// Verification needs a signature; an empty one throws code 124 after the signer key
			// has loaded.
			if (this.signatureData.GetLength() <= 0)
			{
				throw new AppException(124, MelmeTro.Formatters.toitalic.DecodeString(991509480, '¡', 3));
			}
			if (this.hashEncoded)
			{
				RecordWriter6.WriteEncodedString(this.hashValue.GetText(), hash);
				RecordWriter6.WriteEncodedString(this.signatureData.GetText(), signature);
			}
			else
			{
				hash.SetBytes(this.hashValue.GetBytes(), this.hashValue.GetLength());
				signature.SetBytes(this.signatureData.GetBytes(), this.signatureData.GetLength());
			}
			bool valid;
			try
			{
				valid = this.keyStore.VerifySignature(hash.GetBytes(), signature.GetBytes());
			}
			catch (CryptographicException ex)
			{
				throw new AppException(ex);
			}
			return valid;
		}
		/// <summary>
		/// Encrypts inputData for the recipient key. The size, extra data and IV settings are
		/// pushed after RestoreSnapshot, then the result goes to outputData.
		/// </summary>
		private void Encrypt()
		{
			this.EnsureAllowed(false);
			if (this.recipientKey.HasRemaining())
			{
				throw new AppException(102, ReturnValueCommand.DecodeTableEntry(1079315474, 6, 4, 4L));
			}
			CipherTransform2 key = new CipherTransform2();
			this.recipientKey.CaptureState(ref key);
			try
			{
				this.keyStore.RestoreSnapshot(key);
				this.keyStore.SetFeedbackSize(this.feedbackSize);
				this.keyStore.SetKeySize(this.keySize);
				this.keyStore.SetBlockSize(this.blockSize);
				this.keyStore.SetKeyLength(this.keyLength);
				this.keyStore.SetExtraData1(this.extraData1.GetBytes());
				this.keyStore.SetExtraData2(this.extraData2.GetBytes());
				this.keyStore.SetInitVector(this.initVector.GetBytes());
				object result = this.keyStore.TransformPayload(this.inputData.GetBytes());
				this.outputData.SetBytes((byte[])result);
			}
			catch (CryptographicException ex)
			{
				throw new AppException(ex);
			}
		}
		/// <summary>
		/// Decrypts inputData with the private key (or its certificate), using the same key-store
		/// settings as Encrypt.
		/// </summary>
		private void Decrypt()
		{
			this.EnsureAllowed(false);
			this.LoadPrivateKey();
			try
			{
				this.keyStore.SetFeedbackSize(this.feedbackSize);
				this.keyStore.SetKeySize(this.keySize);
				this.keyStore.SetBlockSize(this.blockSize);
				this.keyStore.SetKeyLength(this.keyLength);
				this.keyStore.SetExtraData1(this.extraData1.GetBytes());
				this.keyStore.SetExtraData2(this.extraData2.GetBytes());
				this.keyStore.SetInitVector(this.initVector.GetBytes());
				object result = this.keyStore.SignAndAppend(this.inputData.GetBytes());
				this.outputData.SetBytes(result as byte[]);
			}
			catch (CryptographicException ex)
			{
				throw new AppException(ex);
			}
		}
		/// <summary>
		/// Turns the hashAlgorithm index into the name passed to CryptoHelpers.CreateHash. Indexes
		/// 0–9 each have a name, and others use the default.
		/// </summary>
		private string GetHashAlgorithmName(int algorithm)
		{
			switch (algorithm)
			{
			case 0:
				return ReturnValueCommand.DecodeTableEntry(1079448481, 11, 2, 7L);
			case 1:
				return DaemonDataSourceFactory.ResolveName('\u008A', 7, 1485170889, typeof(DecimalHolder));
			case 2:
				return ResponseParser.DecodeStringAlternate(1, 333546372, '"');
			case 3:
				return nsoftware.IPWorks.ECertMgr.DecodeString(4, 0, 675225982);
			case 4:
				return MelmeTro.Formatters.toitalic.DecodeString(991511225, '\u0083', 3);
			case 5:
				return TDS.Core.TDS_Token.DecodeCachedString(typeof(BatchResultSet.BatchCursor), 4, 1094129460);
			case 6:
				return ResponseParser.DecodeStringFromTable(3, 851929435, 's');
			case 7:
				return ReturnValueCommand.DecodeTableEntry(1079458859, 12, 6, 2L);
			case 8:
				return ReturnValueCommand.DecodeTableEntry(1079442563, 29, 2, 6L);
			case 9:
				return StringResolver.DecodeString(15L, null, 994126764, 3);
			default:
				return ResponseParser.DecodeStringAlternate(6, 333513044, '\u0012');
			}
		}
		/// <summary>
		/// Order matters. A curve name sets keyBits, and SetKeyBits then clears curveName. For
		/// example, a name for mode 1 gives mode 1 and keyBits 384, SetKeyBits(384) sets mode 1
		/// again, and curveName ends up empty.
		/// </summary>
		private void ApplyCurve()
		{
			if (this.curveName.GetLength() > 0)
			{
				this.ApplyCurveName(this.curveName.GetText());
			}
			if (this.keyBits > 0)
			{
				this.SetKeyBits(this.keyBits);
			}
		}
		/// <summary>
		/// Null or zero-length names are ignored. A known name sets both the provider mode and
		/// keyBits, and any other name throws code 120.
		/// </summary>
		private void ApplyCurveName(string name)
		{
			if (name != null && this.GetValueLength(name) > 0)
			{
				ByteBuffer6 value = new ByteBuffer6();
				value.SetText(name);
				if (value.EqualsText(nsoftware.IPWorks.ECertMgr.DecodeString(10, 7, 675223291)))
				{
					this.SetTimeout(0);
					this.keyBits = 256;
				}
				else if (value.EqualsText(StringResolver.DecodeString(1L, null, 994092487, 4)))
				{
					this.SetTimeout(1);
					this.keyBits = 384;
				}
				else if (value.EqualsText(nsoftware.IPWorks.ECertMgr.DecodeString(14, 8, 675221588)))
				{
					this.SetTimeout(2);
					this.keyBits = 521;
				}
				else
				{
					throw new AppException(120, StringResolver.DecodeString(4L, null, 994107687, 4));
				}
			}
		}
		/// <summary>
		/// Reverse of ApplyCurveName: it names the curve for modes 0–2, with a fallback string for
		/// other modes.
		/// </summary>
		private string GetCurveText()
		{
			int providerMode = this.GetSequence();
			if (providerMode == 0)
			{
				return nsoftware.IPWorks.ECertMgr.DecodeString(3, 6, 675223290);
			}
			if (providerMode == 1)
			{
				return StringResolver.DecodeString(8L, null, 994092480, 3);
			}
			if (providerMode == 2)
			{
				return nsoftware.IPWorks.ECertMgr.DecodeString(3, 4, 675221592);
			}
			return ResponseParser.DecodeStringAlternate(1, 333513043, 'ä');
		}
		/// <summary>
		/// Stores value as text, unless its first two characters are alphanumeric. In that case the
		/// buffer is rebuilt from value through WriteEncodedString, so text such as "ab…" takes the
		/// converted form.
		/// </summary>
		private void StoreText(string value, ByteBuffer6 target)
		{
			target.SetText(value);
			if (target.GetLength() >= 2 && RecordWriter6.IsAlphaNumeric(target.CharAt(0)) && RecordWriter6.IsAlphaNumeric(target.CharAt(1)))
			{
				target.Clear();
				RecordWriter6.WriteEncodedString(value, target);
			}
		}
		/// <summary>
		/// All callers pass false, so this throws code 101 whenever the base CachedValue is true.
		/// </summary>
		private void EnsureAllowed(bool allowAlways)
		{
			if (!allowAlways && DataChannelBase.CachedValue)
			{
				throw new AppException(101, TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.dxMemInit), 3, 1094150821));
			}
		}
		private static NCryptKeyStore CreateKeyStore()
		{
			NCryptKeyStore store = (NCryptKeyStore)RecordWriter6.LoadAsymmetricKey(MelmeTro.core.MIMEPart.DecodeString(null, 3, '0', 278923527));
			// New stores start with the transform flag on; ReadValue can later set it to the
			// inverse of the parsed token.
			store.SetTransformFlag(true);
			return store;
		}
		/// <summary>
		/// Accumulates bytes read and reports a percentage capped at 100. For example, 300 bytes of
		/// a 200-byte total gives 150, reported as 100. An unknown or zero total reports -1.
		/// </summary>
		public void AdvanceProgress(long count)
		{
			if (count > 0L)
			{
				this.bytesProcessed += count;
				int percent = -1;
				if (this.totalBytes > 0L)
				{
					percent = (int)(this.bytesProcessed * 100L / this.totalBytes);
					if (percent > 100)
					{
						percent = 100;
					}
				}
				this.FireProgress(this.bytesProcessed, percent);
			}
		}
		/// <summary>
		/// Forwards errors only when an event sink was supplied to the constructor.
		/// </summary>
		public override void FireError(int code, string description)
		{
			if (this.events != null)
			{
				this.events.FireError(code, description);
			}
		}
		public void FireProgress(long bytesProcessed, int percentProcessed)
		{
			if (this.events != null)
			{
				this.events.FireProgress(bytesProcessed, percentProcessed);
			}
		}
		/// <summary>
		/// Registers the resource resolver once, before any instance is created.
		/// </summary>
		static SecureSession2()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
