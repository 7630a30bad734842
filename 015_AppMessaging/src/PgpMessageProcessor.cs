/*
 * Drives OpenPGP-style message encoding and decoding for one caller. Properties and named config
 * requests fill the key lists, algorithm names, file names and flags, and each Mode method hands
 * an operation code to RunOperation. RunOperation opens the input and output streams and then
 * picks one of two paths: a buffered path (EncodeInMemory, DecodeInMemory, ProcessPackets) or a
 * streaming path (EncodeStream, DecodeStream, ReadPacketStream). It then closes the streams and
 * resets the operation code, even on failure. Both paths share the key lists, the
 * selected-algorithm buffers, the signatureVerified and messageDecrypted flags and the progress
 * counters. Logging, passphrase requests, recipient and signature reports, errors and progress all
 * leave through the callbacks object, and only when the owner implements IPgpCallbacks.
 */
using System;

#nullable disable

namespace App.Messaging
{
	internal sealed class PgpMessageProcessor : CertificatePacketBase, IPgpObserver, IPgpSettings
	{
		/// <summary>
		/// Operation codes held in operation. The Mode methods and RunOperation use the same
		/// numbers as literals, so 0 means idle and any other value means an operation is running.
		/// </summary>
		private const int OperationNone = 0;

		private const int OperationPrepare = 1;

		private const int OperationEncrypt = 2;

		private const int OperationSign = 3;

		private const int OperationEncryptSign = 4;

		private const int OperationDecrypt = 5;

		private const int OperationVerify = 6;

		private const int OperationDecryptVerify = 7;

		private const int OperationDecryptRecursive = 8;

		/// <summary>
		/// Packet-grouping states. ReadPacketStream's packetState uses these values (1 encrypted, 2
		/// signed, 3 compressed, 4 literal, 5 one-pass), and ProcessPackets uses 1 to 4 the same
		/// way.
		/// </summary>
		private const int StateNone = 0;

		private const int StateEncrypted = 1;

		private const int StateSigned = 2;

		private const int StateCompressed = 3;

		private const int StateLiteral = 4;

		private const int StateOnePassSignature = 5;

		/// <summary>
		/// Signature outcomes as set in VerifySignaturePacket and interpreted by
		/// ReportSignatureStatus; only 0 sets signatureVerified.
		/// </summary>
		private const int SignatureValid = 0;

		private const int SignatureInvalid = 1;

		private const int SignatureKeyNotFound = 2;

		/// <summary>
		/// Progress directions passed to FireProgress: ReportBytes sends 0, ReportReadProgress 1
		/// and ReportWriteProgress 2.
		/// </summary>
		private const int ProgressData = 0;

		private const int ProgressRead = 1;

		private const int ProgressWrite = 2;

		/// <summary>
		/// Bits of autoSelectFlags as decoded by ApplyAutoSelectFlags. For example, a value of 5
		/// turns on compression and hash selection but leaves the encryption algorithm as
		/// configured.
		/// </summary>
		private const int AutoSelectCompressionFlag = 1;

		private const int AutoSelectEncryptionFlag = 2;

		private const int AutoSelectHashFlag = 4;

		/// <summary>
		/// Keys used for signing and searched for decryption keys; every entry is cast to
		/// PgpKeyEditor wherever it is read.
		/// </summary>
		private ObjectList secretKeys = new ObjectList();

		/// <summary>
		/// Recipient keys for encryption; SelectAlgorithms and CreateSessionKeyPackets use only
		/// entries that have a public or a secret key.
		/// </summary>
		private ObjectList encryptionKeys = new ObjectList();

		/// <summary>
		/// Keys searched by FindVerificationKey when checking signatures.
		/// </summary>
		private ObjectList publicKeys = new ObjectList();

		/// <summary>
		/// Armor headers. DecodeStream and DecodeInMemory refill this list from the incoming armor,
		/// and CopyHeaders copies it into outgoing armor.
		/// </summary>
		private ObjectList headers = new ObjectList();

		private bool detachedSignature = false;

		private bool clearSignature = false;

		private ByteBuffer2 hashAlgorithm = new ByteBuffer2();

		private ByteBuffer2 passphrase = new ByteBuffer2();

		private ByteBuffer2 encryptionAlgorithm = new ByteBuffer2();

		private ByteBuffer2 compressionMethod = new ByteBuffer2();

		private ByteBuffer2 inputMessage = new ByteBuffer2();

		private ByteBuffer2 outputMessage = new ByteBuffer2();

		private ByteBuffer2 inputFile = new ByteBuffer2();

		private ByteBuffer2 outputFile = new ByteBuffer2();

		private bool asciiArmor = false;

		private bool overwrite = false;

		private bool closeInput = false;

		private bool closeOutput = false;

		private ByteStream inputStream = null;

		private ByteStream outputStream = null;

		private bool closeInputStreamAfterProcess = true;

		private bool closeOutputStreamAfterProcess = true;

		/// <summary>
		/// Holds either detached signature bytes or a path. The decode methods load the file when
		/// PgpHelper.IsNetworkPath accepts the text, and reset this buffer once it has been used.
		/// </summary>
		private ByteBuffer2 detachedSignatureData = new ByteBuffer2();

		/// <summary>
		/// Log threshold: LogInfo needs at least 1, LogVerbose and packet dumps need 2, and
		/// LogDebug and full packet text need 3.
		/// </summary>
		private int logLevel = 1;

		/// <summary>
		/// When true, VerifySignaturePacket throws on a missing key or a failed check instead of
		/// only reporting the status.
		/// </summary>
		private bool requireValidSignature = true;

		private bool requireEncryption = false;

		private bool requireSignature = false;

		private ByteBuffer2 publicKeyringFile = new ByteBuffer2();

		private ByteBuffer2 secretKeyringFile = new ByteBuffer2();

		/// <summary>
		/// Set by ReportSignatureStatus on a valid signature and by the decrypt methods after
		/// decryption. Both flags are cleared at the start of each decode and read by
		/// CheckRequirements.
		/// </summary>
		private bool signatureVerified = false;

		private bool messageDecrypted = false;

		/// <summary>
		/// Nonzero while RunOperation is running; a second Mode call during that time fails with
		/// error 129.
		/// </summary>
		private int operation = 0;

		private int compressionLevel = 4;

		private bool useMemoryMode = false;

		/// <summary>
		/// Input size taken from the input stream's Available() when streams open, or -1 when that
		/// call throws; UpdateProgress gives no percentage unless this is positive.
		/// </summary>
		private long totalBytes = 0L;

		private long processedBytes = 0L;

		/// <summary>
		/// Minimum number of bytes gathered in pendingBytes before ReportProgressIfDue fires; 0
		/// makes every report fire.
		/// </summary>
		private int progressThreshold = 0;

		private long pendingBytes = 0L;

		private bool autoSelectDsaHash = true;

		/// <summary>
		/// Raw flag value as last set; the three bool fields below hold its decoded bits.
		/// </summary>
		private int autoSelectFlags = 0;

		private bool autoSelectCompression = false;

		private bool autoSelectEncryption = false;

		private bool autoSelectHash = false;

		/// <summary>
		/// Algorithm names chosen by SelectAlgorithms for the current encode. When non-empty they
		/// take precedence over the configured names in the Effective getters and in
		/// GetSignatureAlgorithm.
		/// </summary>
		private ByteBuffer2 selectedHashAlgorithm = new ByteBuffer2();

		private ByteBuffer2 selectedEncryptionAlgorithm = new ByteBuffer2();

		private ByteBuffer2 selectedCompressionMethod = new ByteBuffer2();

		/// <summary>
		/// Archive helper for PGPZip: OpenStreams packs pgpZipDir before encoding, and CloseStreams
		/// unpacks into it after decoding.
		/// </summary>
		private PacketOutputForwarder zipArchive;

		private bool readFromProgressEvent = false;

		private bool writeToProgressEvent = false;

		private bool readFinished = false;

		/// <summary>
		/// Directory for PGPZip handling; leaving it empty turns off both the packing and the
		/// unpacking.
		/// </summary>
		private ByteBuffer2 pgpZipDir = new ByteBuffer2();

		private bool allowEmptyInput = false;

		private bool splitHeaders = true;

		/// <summary>
		/// Whether literal data is itself decoded as a packet stream; RunOperation and the decode
		/// methods set it from recursiveDecryptMode.
		/// </summary>
		private bool recursiveDecode = false;

		/// <summary>
		/// Literal file name: used for outgoing literal packets when set, and overwritten with the
		/// name from each decoded literal.
		/// </summary>
		private ByteBuffer2 literalFileName = new ByteBuffer2();

		/// <summary>
		/// Set only when the owner implements IPgpCallbacks; every Fire method and LogMessage does
		/// nothing while it is null.
		/// </summary>
		private IPgpCallbacks callbacks = null;

		/// <summary>
		/// 0 lets the decode methods turn recursive decoding on from a version header, 1 forces it
		/// on and 2 forces it off.
		/// </summary>
		private int recursiveDecryptMode = 0;

		private bool allowOldPacketType = false;

		/// <summary>
		/// Chooses the integrity-protected encrypted packet on encode. SelectAlgorithms clears it
		/// for old-style recipient keys, and only ResetState sets it back.
		/// </summary>
		private bool useIntegrityProtection = true;

		/// <summary>
		/// The owner becomes the callback target only if it implements IPgpCallbacks, and the same
		/// owner and settings go to the PGPZip helper. ResetState then sets every per-message
		/// default. Most fields assigned just before it are ones ResetState leaves alone, so they
		/// keep these values until changed through setters or config requests.
		/// </summary>
		public PgpMessageProcessor(object owner, object settings)
			: base(settings)
		{
			if (owner is IPgpCallbacks)
			{
				callbacks = (IPgpCallbacks)owner;
			}
			zipArchive = new PacketOutputForwarder(owner, settings);
			useMemoryMode = false;
			allowOldPacketType = false;
			recursiveDecode = false;
			requireEncryption = false;
			requireSignature = false;
			recursiveDecryptMode = 0;
			progressThreshold = 0;
			pendingBytes = 0L;
			ResetState();
		}

		public bool GetAsciiArmor()
		{
			return asciiArmor;
		}

		public void SetAsciiArmor(bool value)
		{
			asciiArmor = value;
		}

		public bool GetClearSignature()
		{
			return clearSignature;
		}

		public void SetClearSignature(bool value)
		{
			clearSignature = value;
		}

		/// <summary>
		/// Returns the compression method picked by SelectAlgorithms when one was picked, otherwise
		/// the configured one.
		/// </summary>
		public string GetEffectiveCompressionMethod()
		{
			if (selectedCompressionMethod.CountBytes() > 0)
			{
				return selectedCompressionMethod.GetText();
			}
			return GetCompressionMethod();
		}

		public string GetCompressionMethod()
		{
			return compressionMethod.GetText();
		}

		public void SetCompressionMethod(string value)
		{
			compressionMethod.SetText(value);
		}

		public bool GetDetachedSignature()
		{
			return detachedSignature;
		}

		public void SetDetachedSignature(bool value)
		{
			detachedSignature = value;
		}

		/// <summary>
		/// A non-empty passphrase makes CreateSessionKeyPackets use a symmetric session-key packet
		/// instead of recipient keys, and lets decryption try symmetric session-key packets.
		/// </summary>
		public string GetPassphrase()
		{
			return passphrase.GetText();
		}

		public void SetPassphrase(string value)
		{
			passphrase.SetText(value);
		}

		/// <summary>
		/// Returns the auto-selected cipher name when SelectAlgorithms stored one, otherwise the
		/// configured name.
		/// </summary>
		public string GetEffectiveEncryptionAlgorithm()
		{
			if (selectedEncryptionAlgorithm.CountBytes() > 0)
			{
				return selectedEncryptionAlgorithm.GetText();
			}
			return GetEncryptionAlgorithm();
		}

		public string GetEncryptionAlgorithm()
		{
			return encryptionAlgorithm.GetText();
		}

		public void SetEncryptionAlgorithm(string value)
		{
			encryptionAlgorithm.SetText(value);
		}

		public bool GetOverwrite()
		{
			return overwrite;
		}

		public void SetOverwrite(bool value)
		{
			overwrite = value;
		}

		/// <summary>
		/// Stores the flags and decodes them at once, so the three auto-select bools always match
		/// the last value set.
		/// </summary>
		public void SetAutoSelectFlags(int value)
		{
			autoSelectFlags = value;
			ApplyAutoSelectFlags(autoSelectFlags);
		}

		public int GetAutoSelectFlags()
		{
			return autoSelectFlags;
		}

		public bool GetAllowOldPacketType()
		{
			return allowOldPacketType;
		}

		public void SetAllowOldPacketType(bool value)
		{
			allowOldPacketType = value;
		}

		public bool GetRequireEncryption()
		{
			return requireEncryption;
		}

		public void SetRequireEncryption(bool value)
		{
			requireEncryption = value;
		}

		public bool GetRequireSignature()
		{
			return requireSignature;
		}

		public void SetRequireSignature(bool value)
		{
			requireSignature = value;
		}

		/// <summary>
		/// Returns the field itself rather than a new list, so changes made through it affect the
		/// next operation; the other list getters below behave the same way.
		/// </summary>
		public ObjectList GetSecretKeys()
		{
			return secretKeys;
		}

		public ObjectList GetHeaders()
		{
			return headers;
		}

		public ObjectList GetEncryptionKeys()
		{
			return encryptionKeys;
		}

		public ObjectList GetPublicKeys()
		{
			return publicKeys;
		}

		public byte[] GetInputBytes()
		{
			return inputMessage.GetBuffer();
		}

		/// <summary>
		/// Appends to what the input buffer already holds rather than replacing it; only
		/// ResetState, reached through ModePrepare, empties it.
		/// </summary>
		public void SetInputBytes(byte[] value)
		{
			inputMessage.Append(value);
		}

		public byte[] GetOutputBytes()
		{
			return outputMessage.GetBuffer();
		}

		/// <summary>
		/// Also appends. CloseStreams appends memory output here as well, so output from several
		/// runs builds up unless ModePrepare is called between them.
		/// </summary>
		public void SetOutputBytes(byte[] value)
		{
			outputMessage.Append(value);
		}

		public string GetInputFileName()
		{
			return inputFile.GetText();
		}

		public void SetInputFileName(string value)
		{
			inputFile.SetText(value);
		}

		public string GetOutputFileName()
		{
			return outputFile.GetText();
		}

		public void SetOutputFileName(string value)
		{
			outputFile.SetText(value);
		}

		/// <summary>
		/// Returns the configured hash algorithm text; GetSignatureAlgorithm and SelectAlgorithms
		/// read it under this name.
		/// </summary>
		public string GetCompressionAlgorithm()
		{
			return hashAlgorithm.GetText();
		}

		public void SetHashAlgorithm(string value)
		{
			hashAlgorithm.SetText(value);
		}

		/// <summary>
		/// Hash name used for signing: the auto-selected one when SelectAlgorithms set one,
		/// otherwise the configured hash algorithm.
		/// </summary>
		public string GetSignatureAlgorithm()
		{
			if (selectedHashAlgorithm.CountBytes() > 0)
			{
				return selectedHashAlgorithm.GetText();
			}
			return GetCompressionAlgorithm();
		}

		/// <summary>
		/// First keeps the value as text. The buffer is emptied and refilled from
		/// PgpHelper.AppendSaltFromString(value) only when all three hold: the text has at least
		/// two characters, its first two pass PgpHelper.IsAlphanumeric, and PgpHelper.IsNetworkPath
		/// rejects it. Otherwise the text is kept as is. The decode methods then read it as a file
		/// when IsNetworkPath accepts it, or use it as raw bytes.
		/// </summary>
		public void AddDetachedSignatureData(string value)
		{
			detachedSignatureData.SetText(value);
			if (detachedSignatureData.CountBytes() >= 2 && PgpHelper.IsAlphanumeric(detachedSignatureData.CharAt(0)) && PgpHelper.IsAlphanumeric(detachedSignatureData.CharAt(1)) && !PgpHelper.IsNetworkPath(detachedSignatureData.GetText()))
			{
				detachedSignatureData.Reset();
				PgpHelper.AppendSaltFromString(value, detachedSignatureData);
			}
		}

		public int GetLogLevel()
		{
			return logLevel;
		}

		public void SetLogLevel(int value)
		{
			logLevel = value;
		}

		/// <summary>
		/// Each Mode method only passes its code to RunOperation: decrypt 5, decrypt and verify 7,
		/// encrypt 2, prepare 1, sign 3, encrypt and sign 4, verify 6, and 8, which the decode
		/// methods run with recipientInfoOnly set.
		/// </summary>
		public void ModeDecrypt()
		{
			RunOperation(5);
		}

		public void ModeDecryptVerify()
		{
			RunOperation(7);
		}

		public void ModeEncrypt()
		{
			RunOperation(2);
		}

		public void ModeDecryptRecursive()
		{
			RunOperation(8);
		}

		public void ModePrepare()
		{
			RunOperation(1);
		}

		/// <summary>
		/// A caller-supplied stream takes precedence over files and the in-memory buffers in
		/// OpenStreams. Whether it is closed afterwards follows the matching Close...AfterProcess
		/// setting, and CloseStreams sets the field to null only when it closes the stream.
		/// </summary>
		public void SetInputStream(ByteStream stream)
		{
			inputStream = stream;
		}

		public void SetOutputStream(ByteStream stream)
		{
			outputStream = stream;
		}

		public void ModeSign()
		{
			RunOperation(3);
		}

		public void ModeEncryptSign()
		{
			RunOperation(4);
		}

		/// <summary>
		/// Runs operation 6, which the decode methods treat as verify without decrypt.
		/// </summary>
		public void ModeDecryptSign()
		{
			RunOperation(6);
		}

		public string GetConfigString(ConfigRequest request)
		{
			return GetConfigValue(request);
		}

		/// <summary>
		/// Handles named settings. A read request returns the current value as text; a write
		/// request stores the raw, int or bool value and returns an empty string. Names not matched
		/// here go to the base class. For KeyIdLength, any value other than 8 is stored as 4, so
		/// writing 16 yields 4. OutputString reads and writes the passphrase, and both DSA names
		/// share one flag.
		/// </summary>
		protected internal override string GetConfigValue(ConfigRequest request)
		{
			// DetachedSignatureData can only be written here; a read with that name matches
			// nothing below and is passed to the base class.
			if (request.IsNamed("DetachedSignatureData") && !request.IsRead())
			{
				AddDetachedSignatureData(request.GetRawValue());
			}
			else if (request.IsNamed("VersionHeader"))
			{
				if (request.IsRead())
				{
					return PgpHelper.GetBanner();
				}
				PgpHelper.AppendText(request.GetRawValue());
			}
			else if (request.IsNamed("KeyIdLength"))
			{
				if (request.IsRead())
				{
					return string.Concat(new object[1] { PgpHelper.SizeFactor });
				}
				PgpHelper.SizeFactor = ((request.GetInt() == 8) ? 8 : 4);
			}
			else if (request.IsNamed("CloseInputStreamAfterProcess"))
			{
				if (request.IsRead())
				{
					return closeInputStreamAfterProcess.ToString() ?? "";
				}
				closeInputStreamAfterProcess = request.GetBool();
			}
			else if (request.IsNamed("CloseOutputStreamAfterProcess"))
			{
				if (request.IsRead())
				{
					return closeOutputStreamAfterProcess.ToString() ?? "";
				}
				closeOutputStreamAfterProcess = request.GetBool();
			}
			else if (request.IsNamed("RequireValidSignature"))
			{
				if (request.IsRead())
				{
					return requireValidSignature.ToString() ?? "";
				}
				requireValidSignature = request.GetBool();
			}
			else if (request.IsNamed("OutputString"))
			{
				if (request.IsRead())
				{
					return GetPassphrase();
				}
				SetPassphrase(request.GetRawValue());
			}
			else if (request.IsNamed("LogLevel"))
			{
				if (request.IsRead())
				{
					return string.Concat(new object[1] { logLevel });
				}
				logLevel = request.GetInt();
			}
			else if (request.IsNamed("CompressionLevel"))
			{
				if (request.IsRead())
				{
					return string.Concat(new object[1] { compressionLevel });
				}
				compressionLevel = request.GetInt();
			}
			else if (request.IsNamed("UseMemoryMode"))
			{
				if (request.IsRead())
				{
					return useMemoryMode.ToString() ?? "";
				}
				useMemoryMode = request.GetBool();
			}
			else if (request.IsNamed("PublicKeyringFile"))
			{
				if (request.IsRead())
				{
					return publicKeyringFile.GetText();
				}
				publicKeyringFile.SetText(request.GetRawValue());
			}
			else if (request.IsNamed("SecretKeyringFile"))
			{
				if (request.IsRead())
				{
					return secretKeyringFile.GetText();
				}
				secretKeyringFile.SetText(request.GetRawValue());
			}
			else if (request.IsNamed("AutoSelectDSASignatureHashAlgorithm") || request.IsNamed("EnsureValidDSASignatureHashAlgorithm"))
			{
				if (request.IsRead())
				{
					return autoSelectDsaHash.ToString() ?? "";
				}
				autoSelectDsaHash = request.GetBool();
			}
			else if (request.IsNamed("PGPZipDir"))
			{
				if (request.IsRead())
				{
					return pgpZipDir.GetText();
				}
				pgpZipDir.SetText(request.GetRawValue());
			}
			else if (request.IsNamed("ReadFromProgressEvent"))
			{
				if (request.IsRead())
				{
					return readFromProgressEvent.ToString() ?? "";
				}
				readFromProgressEvent = request.GetBool();
			}
			else if (request.IsNamed("WriteToProgressEvent"))
			{
				if (request.IsRead())
				{
					return writeToProgressEvent.ToString() ?? "";
				}
				writeToProgressEvent = request.GetBool();
			}
			else if (request.IsNamed("ProgressEventThreshold"))
			{
				if (request.IsRead())
				{
					return string.Concat(new object[1] { progressThreshold });
				}
				progressThreshold = request.GetInt();
			}
			else if (request.IsNamed("AllowEmptyInput"))
			{
				if (request.IsRead())
				{
					return allowEmptyInput.ToString() ?? "";
				}
				allowEmptyInput = request.GetBool();
			}
			else if (request.IsNamed("UseFipsCompliantAlgorithms"))
			{
				if (request.IsRead())
				{
					return PgpHelper.IsFipsMode().ToString() ?? "";
				}
				// FIPS mode lives in PgpHelper, so this setting is not held in this instance.
				PgpHelper.SetFipsMode(request.GetBool());
			}
			else if (request.IsNamed("RecursiveDecryptMode"))
			{
				if (request.IsRead())
				{
					return string.Concat(new object[1] { recursiveDecryptMode });
				}
				recursiveDecryptMode = request.GetInt();
			}
			else if (request.IsNamed("SplitHeaders"))
			{
				if (request.IsRead())
				{
					return splitHeaders.ToString() ?? "";
				}
				splitHeaders = request.GetBool();
			}
			else if (request.IsNamed("AllowOldPacketType"))
			{
				if (request.IsRead())
				{
					return GetAllowOldPacketType().ToString() ?? "";
				}
				SetAllowOldPacketType(request.GetBool());
			}
			else if (request.IsNamed("RequireEncryption"))
			{
				if (request.IsRead())
				{
					return GetRequireEncryption().ToString() ?? "";
				}
				SetRequireEncryption(request.GetBool());
			}
			else if (request.IsNamed("RequireSignature"))
			{
				if (request.IsRead())
				{
					return GetRequireSignature().ToString() ?? "";
				}
				SetRequireSignature(request.GetBool());
			}
			else
			{
				// Filename returns as soon as it is handled; any name still unmatched falls
				// through to the base class.
				if (request.IsNamed("Filename"))
				{
					if (request.IsRead())
					{
						return literalFileName.GetText() ?? "";
					}
					literalFileName.SetText(request.GetRawValue());
					return "";
				}
				return base.GetConfigValue(request);
			}
			return "";
		}

		/// <summary>
		/// Runs one operation end to end. Operations other than 0 and 1 get their streams opened
		/// first and closed in finally, so file handles are released even when encoding or decoding
		/// throws. A CodedException is reported through ReportError before the streams close and is
		/// rethrown afterwards; other exception types pass through without ReportError. operation
		/// returns to 0 in every case, so the next Mode call can start.
		/// </summary>
		private void RunOperation(int newOperation)
		{
			// Guards against starting an operation while one is running, such as a Mode call made
			// from a callback during a run.
			if (operation != 0)
			{
				throw new CodedException(129, PgpHelper.GetPgpPacketError(129));
			}
			CodedException error = null;
			try
			{
				operation = newOperation;
				if (operation != 0 && operation != 1)
				{
					OpenStreams();
				}
				switch (operation)
				{
				case 0:
				case 1:
					// Prepare only restores defaults and touches no streams.
					ResetState();
					break;
				case 2:
				case 3:
				case 4:
					LogInfo("Starting PGP message encoding");
					// Auto-selection must run before encoding because the encoders read the
					// Effective getters and GetSignatureAlgorithm.
					SelectAlgorithms();
					if (useMemoryMode)
					{
						EncodeInMemory();
					}
					else
					{
						EncodeStream();
					}
					LogInfo("Finished PGP message encoding");
					break;
				case 5:
				case 6:
				case 7:
				case 8:
					LogInfo("Starting PGP message decoding");
					// Modes 1 and 2 decide here; with 0 the value is left for DecodeStream or
					// DecodeInMemory to derive from the armor headers.
					if (recursiveDecryptMode == 2)
					{
						recursiveDecode = false;
					}
					else if (recursiveDecryptMode == 1)
					{
						recursiveDecode = true;
					}
					// Cleared before each decode so that CheckRequirements judges only this
					// message.
					signatureVerified = false;
					messageDecrypted = false;
					if (useMemoryMode)
					{
						DecodeInMemory();
					}
					else
					{
						DecodeStream();
					}
					// Runs only after a decode that did not throw; its own errors still pass
					// through the catch below and get reported.
					CheckRequirements(operation);
					LogInfo("Finished PGP message decoding");
					break;
				}
			}
			catch (CodedException ex)
			{
				error = ex;
			}
			finally
			{
				if (error != null)
				{
					ReportError(error.GetCode(), error.GetText());
				}
				if (operation != 0 && operation != 1)
				{
					CloseStreams();
				}
				operation = 0;
			}
			if (error != null)
			{
				throw error;
			}
		}

		/// <summary>
		/// Restores per-message defaults: SHA256, AES128 and zip, empty buffers and key lists,
		/// default keyring names and log level 1. It leaves several fields alone: inputStream,
		/// outputStream, the stream-closing options, useMemoryMode, recursiveDecryptMode,
		/// progressThreshold, the two require flags, allowOldPacketType and detachedSignatureData.
		/// </summary>
		private void ResetState()
		{
			operation = 0;
			detachedSignature = false;
			clearSignature = false;
			hashAlgorithm.SetText("SHA256");
			passphrase.Reset();
			encryptionAlgorithm.SetText("AES128");
			compressionMethod.SetText("zip");
			inputMessage.Reset();
			outputMessage.Reset();
			inputFile.Reset();
			outputFile.Reset();
			publicKeyringFile.SetText("pubring.gpg");
			secretKeyringFile.SetText("secring.gpg");
			selectedHashAlgorithm.Reset();
			selectedEncryptionAlgorithm.Reset();
			selectedCompressionMethod.Reset();
			pgpZipDir.Reset();
			zipArchive.GetSymlinkAction();
			literalFileName.Reset();
			asciiArmor = false;
			overwrite = false;
			encryptionKeys.Clear();
			secretKeys.Clear();
			publicKeys.Clear();
			headers.Clear();
			closeInput = false;
			closeOutput = false;
			logLevel = 1;
			requireValidSignature = true;
			compressionLevel = 4;
			totalBytes = 0L;
			processedBytes = 0L;
			pendingBytes = 0L;
			autoSelectDsaHash = true;
			autoSelectFlags = 0;
			autoSelectCompression = false;
			autoSelectEncryption = false;
			autoSelectHash = false;
			readFromProgressEvent = false;
			writeToProgressEvent = false;
			readFinished = false;
			allowEmptyInput = false;
			splitHeaders = true;
			useIntegrityProtection = true;
			signatureVerified = false;
			messageDecrypted = false;
		}

		/// <summary>
		/// Prepares inputStream and outputStream for an encode or decode, after restarting the
		/// progress counters. For encoding with pgpZipDir set, the directory is packed first into
		/// inputFile or into inputMessage, so the input chosen next reads the archive. Input is
		/// chosen in this order: progress-event reader, caller stream, file, then inputMessage;
		/// output follows the same order with outputFile and a memory stream. closeInput and
		/// closeOutput record ownership: streams made here are always closed, caller streams only
		/// if their Close...AfterProcess setting is true.
		/// </summary>
		private void OpenStreams()
		{
			ByteBuffer2 message = new ByteBuffer2();
			totalBytes = (processedBytes = 0L);
			pendingBytes = 0L;
			readFinished = false;
			// The overwrite check applies only when output goes to outputFile (no progress-event
			// writer, no caller stream), and rests on PgpHelper.IsNetworkPath for that path.
			if (!writeToProgressEvent && outputStream == null && outputFile.CountBytes() > 0 && !overwrite && PgpHelper.IsNetworkPath(outputFile.GetText()))
			{
				throw new CodedException(135, "OutputFile already exists and Overwrite is False.");
			}
			if (pgpZipDir.CountBytes() > 0 && (operation == 2 || operation == 3 || operation == 4))
			{
				if (inputFile.CountBytes() > 0 && !overwrite && PgpHelper.IsNetworkPath(inputFile.GetText()))
				{
					throw new CodedException(135, "PGPZip temp file already exists and Overwrite is False.");
				}
				zipArchive.GetSymlinkAction();
				zipArchive.c(overwrite);
				message.SetText("Starting to compress PGPZip files \"");
				message.AppendString(pgpZipDir.GetText());
				message.AppendString("\" to ");
				if (inputFile.CountBytes() > 0)
				{
					zipArchive.ob(inputFile.GetText());
					message.AppendString("\"");
					message.AppendString(inputFile.GetText());
					message.AppendString("\"");
				}
				else
				{
					// The archive is written into inputMessage after clearing it, so the
					// MemoryByteInputStream created below reads only the archive bytes when no
					// other input source is set.
					inputMessage.Reset();
					zipArchive.SetOutput(inputMessage);
					message.AppendString("memory");
				}
				LogInfo(message.GetText());
				zipArchive.F(pgpZipDir.GetText());
				zipArchive.Save();
				LogInfo("Finished compressing PGPZip files");
			}
			closeInput = (closeOutput = false);
			if (readFromProgressEvent)
			{
				LogVerbose("Starting to read data from Progress event");
				inputStream = new ArmorInputStream(this);
				closeInput = true;
			}
			else if (inputStream == null)
			{
				if (inputFile.CountBytes() > 0)
				{
					try
					{
						LogInfo("Starting to read data from \"" + inputFile.GetText() + "\"");
						inputStream = new FileInputStream(inputFile.GetText());
					}
					catch (System.IO.FileNotFoundException ex)
					{
						throw new CodedException(115, "An I/O exception has occurred: " + CodedException.GetMessage(ex));
					}
				}
				else
				{
					LogVerbose("Starting to read data from InputMessage property");
					inputStream = new MemoryByteInputStream(inputMessage.GetBuffer());
				}
				closeInput = true;
			}
			else
			{
				LogVerbose("Starting to read data from InputStream property");
				// A caller stream keeps the caller's choice about closing.
				closeInput = closeInputStreamAfterProcess;
			}
			try
			{
				// Available() may throw for some stream kinds; -1 then marks the size as unknown
				// for UpdateProgress.
				totalBytes = inputStream.Available();
			}
			catch (System.Exception)
			{
				totalBytes = -1L;
			}
			if (writeToProgressEvent)
			{
				LogVerbose("Starting to write data to Progress event");
				outputStream = new ArmorOutputStream(this);
				closeOutput = true;
			}
			else if (outputStream == null)
			{
				if (outputFile.CountBytes() > 0)
				{
					try
					{
						LogInfo("Starting to write data to \"" + outputFile.GetText() + "\"");
						outputStream = new FileOutputStream(outputFile.GetText());
					}
					catch (System.IO.FileNotFoundException ex2)
					{
						throw new CodedException(116, "An I/O exception has occurred: " + CodedException.GetMessage(ex2));
					}
				}
				else
				{
					LogVerbose("Starting to write data to OutputMessage property");
					outputStream = new MemoryOutputStream();
				}
				closeOutput = true;
			}
			else
			{
				LogVerbose("Starting to write data to OutputStream property");
				closeOutput = closeOutputStreamAfterProcess;
			}
		}

		/// <summary>
		/// Logs, closes the streams this run owns and then, for decode operations 5 to 7 with
		/// pgpZipDir set, extracts the archive that was just written. Operation 8 never extracts.
		/// Memory output is copied into outputMessage before the stream closes, so the result stays
		/// reachable through GetOutputBytes.
		/// </summary>
		private void CloseStreams()
		{
			ByteBuffer2 message = new ByteBuffer2();
			if (inputFile.CountBytes() > 0)
			{
				message.SetText("Finished reading data from file \"");
				message.AppendString(inputFile.GetText());
				message.AppendString("\"");
				LogInfo(message.GetText());
			}
			else
			{
				LogVerbose("Finished reading data");
			}
			if (outputFile.CountBytes() > 0)
			{
				message.SetText("Finished writing data to file \"");
				message.AppendString(outputFile.GetText());
				message.AppendString("\"");
				LogInfo(message.GetText());
			}
			else
			{
				LogVerbose("Finished writing data");
			}
			try
			{
				// Streams set to null here are rebuilt by the next OpenStreams; caller streams
				// that are not closed stay assigned for the next run.
				if (closeInput && inputStream != null)
				{
					LogDebug("Closing input stream");
					inputStream.Close();
					inputStream = null;
				}
				if (closeOutput && outputStream != null)
				{
					LogDebug("Closing output stream");
					if (outputStream is MemoryOutputStream)
					{
						outputMessage.Append(((MemoryOutputStream)outputStream).ToArray());
					}
					outputStream.Close();
					outputStream = null;
				}
			}
			catch (System.IO.IOException)
			{
				throw new CodedException(116, "Error writing data.");
			}
			// Extraction runs after the output stream is closed, reading either the output file or
			// the bytes just copied into outputMessage.
			if (pgpZipDir.CountBytes() > 0 && (operation == 5 || operation == 6 || operation == 7))
			{
				zipArchive.GetSymlinkAction();
				zipArchive.c(overwrite);
				zipArchive.N(pgpZipDir.GetText());
				message.SetText("Starting to extract PGPZip files from ");
				if (outputFile.CountBytes() > 0)
				{
					zipArchive.ob(outputFile.GetText());
					message.AppendString("\"");
					message.AppendString(outputFile.GetText());
					message.AppendString("\"");
				}
				else
				{
					zipArchive.LoadFromBytes(outputMessage.GetBuffer());
					message.AppendString("memory");
				}
				message.AppendString(" to \"");
				message.AppendString(pgpZipDir.GetText());
				message.AppendString("\"");
				// If zipArchive.Open throws a CodedException, extraction is skipped without an
				// error and without the log lines.
				bool opened = false;
				try
				{
					zipArchive.Open();
					opened = true;
				}
				catch (CodedException)
				{
				}
				if (opened)
				{
					LogInfo(message.GetText());
					zipArchive.y();
					LogInfo("Finished extracting PGPZip files");
				}
			}
		}

		/// <summary>
		/// Copies the configured names into the selected buffers, then refines them from the keys.
		/// For signing, each secret key is scanned: hash auto-selection takes the first byte of
		/// WriteUserIdList; compression auto-selection takes the first byte of
		/// WriteFingerprintInfo, only when not encrypting; and DSA hash selection lets
		/// PgpHelper.SelectHashAlgorithm adjust the hash from key description and creation time.
		/// For encryption, recipient keys supply cipher and compression ids the same way. Later
		/// keys overwrite earlier choices, so the last qualifying key decides.
		/// </summary>
		private void SelectAlgorithms()
		{
			selectedHashAlgorithm.AppendBuffer(hashAlgorithm);
			selectedCompressionMethod.AppendBuffer(compressionMethod);
			selectedEncryptionAlgorithm.AppendBuffer(encryptionAlgorithm);
			ByteBuffer2 buffer = new ByteBuffer2();
			byte compression = PgpHelper.ParseCompressionAlgorithm(GetCompressionMethod());
			bool sign = operation == 3 || operation == 4;
			bool encrypt = operation == 2 || operation == 4;
			// An encryption name that parses to 0 turns encryption off, so recipient keys are not
			// scanned at all.
			if (encrypt && PgpHelper.ParseSymmetricAlgorithm(GetEncryptionAlgorithm()) == 0)
			{
				encrypt = false;
			}
			if (sign && (autoSelectDsaHash || autoSelectHash || autoSelectCompression))
			{
				byte hash = 0;
				ObjectList keys = secretKeys;
				for (int i = 0; i < keys.Size(); i++)
				{
					PgpKeyEditor key = (PgpKeyEditor)keys.Get(i);
					if (!key.HasSecretKey())
					{
						continue;
					}
					if (autoSelectHash)
					{
						buffer.Reset();
						key.WriteUserIdList(buffer);
						hash = (byte)buffer.CharAt(0);
					}
					// When encrypting, compression is taken from the recipient loop instead, so a
					// recipient's preference wins over a signer's.
					if (!encrypt && autoSelectCompression)
					{
						buffer.Reset();
						key.WriteFingerprintInfo(buffer);
						compression = (byte)buffer.CharAt(0);
					}
					if (autoSelectDsaHash)
					{
						// A hash of 0 means nothing was picked yet, so the configured hash name is
						// parsed as the starting value.
						if (hash == 0)
						{
							hash = PgpHelper.ParseHashAlgorithm(GetCompressionAlgorithm());
						}
						hash = PgpHelper.SelectHashAlgorithm(key.GetKeyDescription(), key.GetKeyCreationTime(), hash);
					}
				}
				// The selected hash is stored only when a hash choice is active; if no secret key
				// qualified, hash is still 0 and the name GetHashName gives for 0 is stored.
				if (autoSelectDsaHash || autoSelectHash)
				{
					selectedHashAlgorithm.SetText(PgpHelper.GetHashName(hash));
					buffer.SetText("Automatically selected signature hash algorithm: \"");
					buffer.AppendString(selectedHashAlgorithm.GetText());
					buffer.AppendString("\"");
					LogInfo(buffer.GetText());
				}
			}
			if (encrypt)
			{
				byte cipher = 0;
				ObjectList keys = encryptionKeys;
				for (int j = 0; j < keys.Size(); j++)
				{
					PgpKeyEditor key = (PgpKeyEditor)keys.Get(j);
					if (key.HasPublicKey() || key.HasSecretKey())
					{
						if (autoSelectEncryption)
						{
							buffer.Reset();
							key.WriteCertifications(buffer);
							cipher = (byte)buffer.CharAt(0);
						}
						if (autoSelectCompression)
						{
							buffer.Reset();
							key.WriteFingerprintInfo(buffer);
							compression = (byte)buffer.CharAt(0);
						}
						// When old packet types are allowed, one recipient with no subkeys
						// switches the whole message to the encrypted packet without integrity
						// protection, even if other recipients have subkeys.
						if (allowOldPacketType && key.GetSubkeyCount() == 0)
						{
							useIntegrityProtection = false;
						}
					}
				}
				if (autoSelectEncryption)
				{
					selectedEncryptionAlgorithm.SetText(PgpHelper.GetSymmetricName(cipher));
					buffer.SetText("Automatically selected encryption algorithm: \"");
					buffer.AppendString(selectedEncryptionAlgorithm.GetText());
					buffer.AppendString("\"");
					LogInfo(buffer.GetText());
				}
			}
			// If no key supplied a compression id, compression still holds the value parsed from
			// the configured method.
			if (autoSelectCompression)
			{
				selectedCompressionMethod.SetText(PgpHelper.GetCompressionName(compression));
				buffer.SetText("Automatically selected compression method: \"");
				buffer.AppendString(selectedCompressionMethod.GetText());
				buffer.AppendString("\"");
				LogInfo(buffer.GetText());
			}
		}

		/// <summary>
		/// Streaming decode. A detached signature (operations 6 and 7 with signature data) is
		/// verified against the input as the input is copied to output, and no packets are read
		/// from the input. Otherwise the armor reader starts on inputStream and reports progress
		/// through this object. Its headers are copied into headers, a clear-signed block (kind 6)
		/// is verified line by line, and all other content goes to ReadPacketStream. Block kind 99
		/// is the value EncodeStream uses for unarmored output, and no headers are taken for it.
		/// </summary>
		private void DecodeStream()
		{
			bool detached = false;
			bool clearSigned = false;
			ArmoredStream armor = new ArmoredStream();
			headers.Clear();
			if (detachedSignatureData != null && detachedSignatureData.CountBytes() > 0 && (operation == 6 || operation == 7))
			{
				detached = true;
				LogInfo("Detached signature specified.");
				if (PgpHelper.IsNetworkPath(detachedSignatureData.GetText()))
				{
					ByteBuffer2 message = new ByteBuffer2();
					message.SetText("Read deatched signature data from: \"");
					message.AppendText(detachedSignatureData.GetText(), detachedSignatureData.CountBytes());
					message.AppendString("\"");
					LogInfo(message.GetText());
					message.Reset();
					PgpHelper.ReadFileInto(detachedSignatureData.GetText(), message);
					detachedSignatureData.AppendBuffer(message);
				}
				LogVerbose("Checking if detached signature is ASCII armored or not");
				// Only the first byte is tested, which is why the non-empty check above must come
				// first.
				if (PgpHelper.IsOldFormatHeader(detachedSignatureData.GetBuffer()[0]))
				{
					LogVerbose("Detached signature is ASCII armored, starting to decode");
					armor.ParseArmor(detachedSignatureData, false);
					LogVerbose("ASCII armored decoding complete");
					// An armored detached signature must be a signature block (kind 5); anything
					// else is error 119.
					if (armor.GetBlockKind() != 5)
					{
						throw new CodedException(119, "Not a signature message.");
					}
					VerifyDetachedSignature(armor.GetPayload(), armor.GetPayloadLength());
				}
				else
				{
					LogVerbose("Detached signature is not ASCII armored");
					VerifyDetachedSignature(detachedSignatureData.GetBuffer(), detachedSignatureData.CountBytes());
				}
				detachedSignatureData.Reset();
			}
			else
			{
				armor.SetProgress((IPgpObserver)this);
				armor.BeginRead(inputStream, allowEmptyInput);
			}
			if (armor.GetBlockKind() != 99)
			{
				LogVerbose("Starting to read message headers");
				for (int i = 0; i < armor.HeaderCount(); i++)
				{
					headers.Add(new CertificateEntry2(armor.GetHeaderKey(i), armor.GetHeaderValue(i)));
				}
				LogVerbose("Finished reading message headers");
			}
			// With mode 0 the choice is remade for each message: any header value containing "PGP
			// Command Line" turns recursive decoding on, and otherwise it is off.
			if (recursiveDecryptMode == 0)
			{
				recursiveDecode = false;
				int headerCount = armor.HeaderCount();
				for (int j = 0; j < headerCount; j++)
				{
					ByteBuffer2 headerValue = new ByteBuffer2();
					headerValue.SetText(armor.GetHeaderValue(j));
					if (headerValue.IndexOf("PGP Command Line") >= 0)
					{
						recursiveDecode = true;
						LogVerbose("Found special version header, will recursive decode the message.");
						break;
					}
				}
			}
			if (!detached && armor.GetBlockKind() != 99)
			{
				LogVerbose("Message is ASCII armored, starting to decode");
				if (armor.GetBlockKind() == 6)
				{
					clearSigned = true;
					VerifyClearSignedStream(armor);
				}
				else if (armor.GetBlockKind() == 5)
				{
					LogInfo("Warning: Not a signed message.");
				}
			}
			if (!detached && !clearSigned)
			{
				ProcessorState state = new ProcessorState();
				LogInfo("Starting to read packets");
				// The operation code becomes three switches: 8 reports recipients only, 5 and 7
				// decrypt, 6 and 7 verify.
				ReadPacketStream((IPacketSource)armor, operation == 8, operation == 5 || operation == 7, operation == 6 || operation == 7, state);
				LogInfo("Finished reading packets");
			}
		}

		/// <summary>
		/// Reads packets one at a time from source into packets and acts on the newest one.
		/// packetState is taken from the first packet that arrives while it is 0 and then stays
		/// set. Tags 1, 3, 9 and 18 mean encrypted, 2 signed, 4 one-pass, 8 compressed and 11
		/// literal, while 10 is a marker that is skipped. Compressed and decrypted content recurse
		/// into this method with the same state. A hash started by a one-pass packet outside a
		/// compressed packet therefore also covers the literal inside it.
		/// </summary>
		private void ReadPacketStream(IPacketSource source, bool recipientInfoOnly, bool decrypt, bool verify, ProcessorState state)
		{
			int packetState = 0;
			ObjectList packets = new ObjectList();
			ObjectList pendingSignatures = new ObjectList();
			// Copy buffer of 131072 bytes (128 KiB) for literal data.
			byte[] buffer = new byte[131072];
			int count = 0;
			while (true)
			{
				count = packets.Size();
				LogVerbose("Reading next packet");
				PacketCodec.ReadPackets(source, packets);
				// When ReadPackets adds nothing, the source is exhausted and the loop ends.
				if (packets.Size() <= count)
				{
					LogVerbose("No more packets");
					break;
				}
				int index = count;
				PgpPacket packet = (PgpPacket)packets.Get(index);
				LogPacket(packet);
				if (packetState == 0)
				{
					// Unknown tags fail with 123 only while no state is chosen; once a state is
					// set, unexpected tags are passed over by the switch below.
					if (packet.GetTag() == 1 || packet.GetTag() == 3 || packet.GetTag() == 9 || packet.GetTag() == 18)
					{
						packetState = 1;
						LogInfo("Found encrypted packet");
					}
					else if (packet.GetTag() == 2)
					{
						packetState = 2;
						LogInfo("Found signed packet");
					}
					else if (packet.GetTag() == 4)
					{
						packetState = 5;
						LogInfo("Found one-pass signature packet");
					}
					else if (packet.GetTag() == 8)
					{
						packetState = 3;
						LogInfo("Found compressed packet");
					}
					else if (packet.GetTag() == 11)
					{
						packetState = 4;
						LogInfo("Found literal packet");
					}
					else if (packet.GetTag() == 10)
					{
						LogInfo("Skip marker packet");
					}
					else
					{
						throw new CodedException(123, "Unknown PGP message type");
					}
				}
				switch (packetState)
				{
				case 1:
				{
					ByteBuffer2 keyId = new ByteBuffer2();
					// Session-key packets only report their recipient here; the key search happens
					// in DecryptStreamPacket, which scans every packet read so far.
					if (packet.GetTag() == 1)
					{
						EncryptedSessionKeyPacket sessionKeyPacket = (EncryptedSessionKeyPacket)packet;
						keyId.Reset();
						PgpHelper.AppendSaltString(sessionKeyPacket.GetKeyId(), 8, keyId);
						ReportRecipient(keyId.GetText(), PgpHelper.GetPublicKeyName(sessionKeyPacket.IsSubpacket()));
						break;
					}
					if (packet.GetTag() != 9 && packet.GetTag() != 18)
					{
						break;
					}
					// Recipient listing stops at the first encrypted data packet, after every
					// session-key packet before it has been reported.
					if (recipientInfoOnly)
					{
						return;
					}
					DecryptStreamPacket(packet, packets, recipientInfoOnly, decrypt, verify, state);
					break;
				}
				case 2:
				case 4:
					if (packet.GetTag() == 11)
					{
						LogInfo("Starting to output message");
						LiteralDataPacket literal = (LiteralDataPacket)packet;
						// The literal content is first tried as a nested packet stream with fresh
						// state; if that throws, MarkDirty is called on the literal. Either way,
						// the loop below then copies the literal's bytes to output.
						if (recursiveDecode)
						{
							try
							{
								LogInfo("trying to recursive decode.");
								ProcessorState nestedState = new ProcessorState();
								ReadPacketStream((IPacketSource)literal, recipientInfoOnly, decrypt, verify, nestedState);
							}
							catch (System.Exception)
							{
								LogInfo("Rrecursive decode fail, rolling back.");
								literal.MarkDirty();
							}
						}
						try
						{
							int read;
							do
							{
								read = literal.ReadBytes(buffer, 131072);
								if (read <= 0)
								{
									continue;
								}
								if (verify)
								{
									// When state.Keys.F() returns zero or less, seven hashes from
									// PgpConstants.PreferredCiphers are added to state.Keys, with
									// their ids in state.Buffer, keeping both in step for
									// VerifyWithHashes.
									if (state.Keys.F() <= 0)
									{
										for (int i = 0; i < 7; i++)
										{
											state.Buffer.AppendByte(PgpConstants.PreferredCiphers[i]);
											HashAlgorithmBase defaultHash = PgpHelper.CreateHashAlgorithm(PgpConstants.PreferredCiphers[i]);
											state.Keys.Add(defaultHash);
										}
									}
									try
									{
										for (int k = 0; k < state.Keys.F(); k++)
										{
											PgpHelper.HashRange((HashAlgorithmBase)state.Keys.s(k), buffer, 0, read);
										}
									}
									catch (CryptoException cryptoError)
									{
										throw new CodedException(cryptoError);
									}
								}
								// Each block is hashed before it is written, and it is written
								// whether or not verification is on.
								outputStream.Write(buffer, 0, read);
							}
							while (read >= 0);
						}
						catch (System.IO.IOException ioError)
						{
							throw new CodedException(ioError, 116, "Error writing data.");
						}
						literalFileName.SetText(literal.GetFileName());
						LogInfo("Finished outputting message");
						// Signatures queued before the literal are checked here, after all its
						// data has been hashed. Only the first pending one is verified, and then
						// all pending entries are dropped.
						int pendingIndex = 0;
						while (pendingIndex < pendingSignatures.Size())
						{
							LogInfo("Starting to verify message");
							SignaturePacket pendingSignature = (SignaturePacket)pendingSignatures.Get(pendingIndex);
							VerifyWithHashes(pendingSignature, state.Buffer, state.Keys);
							LogInfo("Finished verifying message");
							pendingSignatures.Clear();
							break;
						}
						break;
					}
					if (packet.GetTag() != 2)
					{
						break;
					}
					if (verify)
					{
						// state.Mode counts open one-pass packets. With none open, a signature
						// before the literal is queued and a hash for its id is started, so the
						// literal gets hashed. With one open, the signature closes it and is
						// verified now.
						if (state.Mode <= 0)
						{
							int hashId = ((SignaturePacket)packet).B();
							pendingSignatures.Add(packet);
							state.Buffer.AppendByte((byte)(hashId & 0xFF));
							HashAlgorithmBase signatureHash = PgpHelper.CreateHashAlgorithm(hashId);
							state.Keys.Add(signatureHash);
							break;
						}
						LogInfo("Starting to verify message");
						state.Mode--;
						SignaturePacket signature = (SignaturePacket)packet;
						VerifyWithHashes(signature, state.Buffer, state.Keys);
						LogInfo("Finished verifying message");
					}
					else
					{
						// Without verification a signature is reported as error 119 through
						// ReportError, and processing goes on.
						ReportError(119, "A signature was detected, but not verified.");
					}
					break;
				case 3:
					if (packet.GetTag() != 8)
					{
						break;
					}
					LogInfo("Starting to decompress message");
					// The compressed packet is read as a packet source, sharing state so hashes
					// stay open across the boundary.
					ReadPacketStream((IPacketSource)(CompressedDataPacket)packet, recipientInfoOnly, decrypt, verify, state);
					LogInfo("Finished decompressing message");
					break;
				case 5:
					LogInfo("Found One-pass signature, starting to compute hash");
					if (verify)
					{
						// A one-pass packet opens a hash keyed by onePass.GetTag(). packetState
						// returns to 0, so the next packet picks the state again.
						state.Mode++;
						OnePassSignaturePacket onePass = (OnePassSignaturePacket)packet;
						state.Buffer.AppendByte((byte)(onePass.GetTag() & 0xFF));
						HashAlgorithmBase onePassHash = PgpHelper.CreateHashAlgorithm(onePass.GetTag());
						state.Keys.Add(onePassHash);
					}
					packetState = 0;
					break;
				}
			}
			// A one-pass packet without a closing signature, or a queued signature never followed
			// by a literal, is rejected with 134.
			if (state.Mode > 0 || pendingSignatures.Size() > 0)
			{
				throw new CodedException(134, "Unsupported signature structure.");
			}
		}

		/// <summary>
		/// Finds a session key among the packets read so far, decrypts encryptedPacket in place and
		/// continues the packet loop on its plaintext. The first pass checks only direct secret
		/// keys and, when a passphrase is set, symmetric session-key packets. The second pass runs
		/// only if the first found nothing and also searches key rings reached through wildcard
		/// entries. Both loops stop once sessionKey is non-empty, so the first success wins.
		/// </summary>
		private void DecryptStreamPacket(PgpPacket encryptedPacket, ObjectList packets, bool recipientInfoOnly, bool decrypt, bool verify, ProcessorState state)
		{
			ByteBuffer2 keyId = new ByteBuffer2();
			ByteBuffer2 sessionKey = new ByteBuffer2();
			byte algorithm = 0;
			for (int i = 0; i < packets.Size() && sessionKey.CountBytes() <= 0; i++)
			{
				PgpPacket packet = (PgpPacket)packets.Get(i);
				if (packet.GetTag() == 1)
				{
					EncryptedSessionKeyPacket sessionKeyPacket = (EncryptedSessionKeyPacket)packet;
					keyId.Reset();
					PgpHelper.AppendSaltString(sessionKeyPacket.GetKeyId(), 8, keyId);
					PgpKeyEditor key = FindDecryptionKey(keyId.GetText(), false);
					if (key != null)
					{
						// The key gets this object as passphrase provider before
						// AddRevocationSignature runs, and the session key is then read back from
						// the packet.
						key.SetPassphraseProvider(this);
						key.AddRevocationSignature(sessionKeyPacket);
						sessionKey.SetFromStart(sessionKeyPacket.GetSessionKey(), sessionKeyPacket.GetSessionKeyLength());
						algorithm = sessionKeyPacket.GetSymmetricAlgorithm();
					}
				}
				else if (packet.GetTag() == 3 && !PgpHelper.IsNullOrEmpty(GetPassphrase()))
				{
					SymmetricKeyEncryptedSessionKeyPacket symmetricPacket = (SymmetricKeyEncryptedSessionKeyPacket)packet;
					symmetricPacket.DecryptSessionKey(GetPassphrase(), sessionKey);
					algorithm = symmetricPacket.GetSymmetricAlgorithm();
				}
			}
			ByteBuffer2 message = new ByteBuffer2();
			message.SetText("Symmetric algorithm is: ");
			message.AppendString(PgpHelper.GetSymmetricName(algorithm));
			LogInfo(message.GetText());
			for (int j = 0; j < packets.Size() && sessionKey.CountBytes() <= 0; j++)
			{
				PgpPacket packet = (PgpPacket)packets.Get(j);
				if (packet.GetTag() != 1)
				{
					continue;
				}
				EncryptedSessionKeyPacket sessionKeyPacket = (EncryptedSessionKeyPacket)packet;
				keyId.Reset();
				PgpHelper.AppendSaltString(sessionKeyPacket.GetKeyId(), 8, keyId);
				PgpKeyEditor key = FindDecryptionKey(keyId.GetText(), true);
				if (key != null)
				{
					key.SetPassphraseProvider(this);
					key.AddRevocationSignature(sessionKeyPacket);
					sessionKey.SetFromStart(sessionKeyPacket.GetSessionKey(), sessionKeyPacket.GetSessionKeyLength());
					algorithm = sessionKeyPacket.GetSymmetricAlgorithm();
				}
			}
			if (sessionKey.CountBytes() <= 0)
			{
				throw new CodedException(130, "The required decryption key was not specified.");
			}
			// The symmetric id must be among the first 8 entries of PgpConstants.PreferredHashes;
			// otherwise error 125 names the algorithm.
			if (!PgpHelper.ContainsByte(PgpConstants.PreferredHashes, 8, algorithm))
			{
				ByteBuffer2 error = new ByteBuffer2();
				error.SetText("Unsupported symmetric algorithm: ");
				error.AppendString(PgpHelper.GetSymmetricName(algorithm));
				error.AppendString(".");
				throw new CodedException(125, error.GetText());
			}
			LogVerbose("Decrypted packets:");
			if (encryptedPacket.GetTag() == 9)
			{
				SymmetricallyEncryptedPacket encrypted = (SymmetricallyEncryptedPacket)encryptedPacket;
				encrypted.Decrypt(sessionKey.GetBuffer(), sessionKey.CountBytes(), algorithm);
				ReadPacketStream((IPacketSource)encrypted, recipientInfoOnly, decrypt, verify, state);
			}
			else if (encryptedPacket.GetTag() == 18)
			{
				SymmetricallyEncryptedIntegrityPacket protectedPacket = (SymmetricallyEncryptedIntegrityPacket)encryptedPacket;
				protectedPacket.Decrypt(sessionKey.GetBuffer(), sessionKey.CountBytes(), algorithm);
				ReadPacketStream((IPacketSource)protectedPacket, recipientInfoOnly, decrypt, verify, state);
				// Integrity is checked only after the nested packets have been fully read, so
				// output may already have been written when this check throws.
				protectedPacket.VerifyIntegrity();
			}
			messageDecrypted = true;
		}

		/// <summary>
		/// Verifies a clear-signed armor block while copying its text to output. Hashes come from
		/// the armor's hash header, or seven defaults when that header is empty. Each block of text
		/// is split into complete lines for hashing, and the unfinished last line is carried in
		/// remainder to the next block. The final remainder is normalized and hashed at the end.
		/// The signature part is then read and parsed, and each signature packet is matched to a
		/// hash by id.
		/// </summary>
		private void VerifyClearSignedStream(ArmoredStream armor)
		{
			ByteBuffer2 message = new ByteBuffer2();
			ByteBuffer2 hashNames = new ByteBuffer2();
			hashNames.SetText(armor.GetHash());
			ObjectList hashes = new ObjectList();
			ByteBuffer2 hashIds = new ByteBuffer2();
			if (hashNames.CountBytes() > 0)
			{
				// Splits a comma list. For "SHA256, SHA1" (12 characters), the first pass finds
				// the comma at 6, takes "SHA256" and sets end to 7. The second pass finds no
				// comma, takes 7 to 12, trims it to "SHA1" and sets end to 13, so the loop stops.
				int end = 0;
				ByteBuffer2 hashName = new ByteBuffer2();
				int start;
				do
				{
					start = end;
					end = hashNames.IndexOf(",", start);
					end = ((end < 0) ? hashNames.CountBytes() : end);
					hashName.SetText(hashNames.GetTextFrom(start), end - start);
					hashName.Trim();
					hashIds.AppendByte(PgpHelper.ParseHashAlgorithm(hashName.GetText()));
					HashAlgorithmBase namedHash = PgpHelper.CreateHashAlgorithm(PgpHelper.ParseHashAlgorithm(hashName.GetText()));
					hashes.Add(namedHash);
					end++;
				}
				while (end <= hashNames.CountBytes());
			}
			else
			{
				for (int i = 0; i < 7; i++)
				{
					hashIds.AppendByte(PgpConstants.PreferredCiphers[i]);
					HashAlgorithmBase defaultHash = PgpHelper.CreateHashAlgorithm(PgpConstants.PreferredCiphers[i]);
					hashes.Add(defaultHash);
				}
			}
			byte[] buffer = new byte[131072];
			ByteBuffer2 lines = new ByteBuffer2();
			ByteBuffer2 remainder = new ByteBuffer2();
			int read = 0;
			do
			{
				try
				{
					read = armor.ReadBlock(buffer, 131072, true);
					if (read > 0)
					{
						lines.Reset();
						PgpHelper.SplitLines(buffer, read, false, lines, remainder);
						for (int j = 0; j < hashes.Size(); j++)
						{
							PgpHelper.HashRange((HashAlgorithmBase)hashes.Get(j), lines.GetBuffer(), 0, lines.CountBytes());
						}
						// The raw block goes to output, not the split lines that were hashed.
						outputStream.Write(buffer, 0, read);
					}
					else
					{
						// A read of 0 or less hashes whatever remainder holds after normalizing
						// its line endings.
						ByteBuffer2 tail = new ByteBuffer2();
						PgpHelper.NormalizeLineEndings(remainder, tail);
						if (tail.CountBytes() > 0)
						{
							for (int k = 0; k < hashes.Size(); k++)
							{
								PgpHelper.HashBytes((HashAlgorithmBase)hashes.Get(k), tail.GetBuffer(), tail.CountBytes());
							}
						}
					}
				}
				catch (System.IO.IOException ex)
				{
					throw new CodedException(ex, 116, "Error writing data.");
				}
				catch (CryptoException ex2)
				{
					throw new CodedException(ex2);
				}
			}
			while (read >= 0);
			ByteBuffer2 signatureData = new ByteBuffer2();
			do
			{
				// The second read pass, with the flag false, collects the signature part of the
				// armor block.
				read = armor.ReadBlock(buffer, 131072, false);
				if (read > 0)
				{
					signatureData.SetFromStart(buffer, read);
				}
			}
			while (read >= 0);
			ObjectList packets = new ObjectList();
			PacketCodec.ParseFrom(packets, signatureData.GetBuffer(), signatureData.CountBytes());
			message.SetText("Packets in clear signature: count = ");
			message.AppendNumber(packets.Size());
			LogVerbose(message.GetText());
			LogPackets(packets);
			for (int m = 0; m < packets.Size(); m++)
			{
				PgpPacket packet = (PgpPacket)packets.Get(m);
				if (packet.GetTag() == 2)
				{
					SignaturePacket signature = (SignaturePacket)packet;
					VerifyWithHashes(signature, hashIds, hashes);
				}
			}
		}

		/// <summary>
		/// Formats Hx() with PgpHelper.AppendSaltString at length 8 and reports the id, then looks
		/// for a public key. status stays 2 if none is found; otherwise key.VerifySignature makes
		/// it 0 or 1. With requireValidSignature set, statuses 2 and 1 throw errors 114 and 119
		/// before any status is reported.
		/// </summary>
		private void VerifySignaturePacket(SignaturePacket signature, HashAlgorithmBase hash)
		{
			ByteBuffer2 keyId = new ByteBuffer2();
			PgpHelper.AppendSaltString(signature.Hx(), 8, keyId);
			ReportSignatureInfo(keyId.GetText(), PgpHelper.GetHashName(signature.B()), PgpHelper.GetPublicKeyName(signature.IsCritical()));
			int status = 2;
			PgpKeyEditor key = null;
			key = FindVerificationKey(keyId.GetText());
			if (key != null)
			{
				status = ((!key.VerifySignature(signature, keyId.GetText(), hash)) ? 1 : 0);
			}
			if (requireValidSignature)
			{
				if (status == 2)
				{
					throw new CodedException(114, "The required signer key could not be found.");
				}
				if (status == 1)
				{
					throw new CodedException(119, "The signature could not be verified.");
				}
			}
			ReportSignatureStatus(keyId.GetText(), status);
		}

		/// <summary>
		/// Parses the detached signature packets and starts one hash per signature packet, then
		/// streams the whole input through every hash while copying it to output. Afterwards the
		/// hashes are paired with signature packets in the same order, so the k-th signature uses
		/// the k-th hash. Empty input fails with 141 unless allowEmptyInput is set.
		/// </summary>
		private void VerifyDetachedSignature(byte[] data, int length)
		{
			ObjectList packets = new ObjectList();
			ByteBuffer2 message = new ByteBuffer2();
			PacketCodec.ParseFrom(packets, data, length);
			message.SetText("Packets in detached signature: count = ");
			message.AppendNumber(packets.Size());
			LogVerbose(message.GetText());
			LogPackets(packets);
			ObjectList hashes = new ObjectList();
			for (int i = 0; i < packets.Size(); i++)
			{
				PgpPacket packet = (PgpPacket)packets.Get(i);
				if (packet.GetTag() == 2)
				{
					HashAlgorithmBase hash = PgpHelper.CreateHashAlgorithm(((SignaturePacket)packet).B());
					hashes.Add(hash);
				}
			}
			try
			{
				byte[] buffer = new byte[131072];
				bool hasData = false;
				int read = 0;
				while ((read = inputStream.ReadOrMinusOne(buffer)) > 0)
				{
					if (!hasData)
					{
						hasData = true;
					}
					for (int j = 0; j < hashes.Size(); j++)
					{
						PgpHelper.HashRange((HashAlgorithmBase)hashes.Get(j), buffer, 0, read);
					}
					outputStream.Write(buffer, 0, read);
					ReportBytes(read);
				}
				if (!allowEmptyInput && !hasData)
				{
					throw new CodedException(141, PgpHelper.GetPgpPacketError(141));
				}
			}
			catch (System.IO.IOException ex)
			{
				throw new CodedException(115, "An I/O exception has occurred: " + CodedException.GetMessage(ex));
			}
			catch (CryptoException ex2)
			{
				throw new CodedException(ex2);
			}
			int hashIndex = 0;
			for (int k = 0; k < packets.Size(); k++)
			{
				PgpPacket packet = (PgpPacket)packets.Get(k);
				if (packet.GetTag() == 2)
				{
					SignaturePacket signature = (SignaturePacket)packet;
					HashAlgorithmBase hash = (HashAlgorithmBase)hashes.Get(hashIndex++);
					VerifySignaturePacket(signature, hash);
				}
			}
		}

		/// <summary>
		/// Buffered decode. data is loaded with the whole message, or with the detached signature
		/// data for operations 6 and 7. Armored data, detected by testing the first byte with
		/// IsOldFormatHeader, is unwrapped and its headers kept. Clear-signed blocks and armored
		/// detached signatures are verified and end the method. Otherwise the packets are parsed
		/// and passed to ProcessPackets with the same three switches as the streaming path.
		/// </summary>
		private void DecodeInMemory()
		{
			ByteBuffer2 data = new ByteBuffer2();
			bool detached = false;
			ObjectList packets;
			if (detachedSignatureData != null && detachedSignatureData.CountBytes() > 0 && (operation == 6 || operation == 7))
			{
				detached = true;
				LogInfo("Detached signature specified, starting to verify detached signature");
				if (PgpHelper.IsNetworkPath(detachedSignatureData.GetText()))
				{
					ByteBuffer2 message = new ByteBuffer2();
					message.SetText("Read deatched signature data from: \"");
					message.AppendText(detachedSignatureData.GetText(), detachedSignatureData.CountBytes());
					message.AppendString("\"");
					LogInfo(message.GetText());
					message.Reset();
					PgpHelper.ReadFileInto(detachedSignatureData.GetText(), message);
					detachedSignatureData.AppendBuffer(message);
				}
				data.AppendBuffer(detachedSignatureData);
				detachedSignatureData.Reset();
			}
			else
			{
				ReadAll(inputStream, data);
				if (!allowEmptyInput && data.CountBytes() <= 0)
				{
					throw new CodedException(141, PgpHelper.GetPgpPacketError(141));
				}
			}
			// Empty data ends the decode without output.
			if (data.CountBytes() <= 0)
			{
				return;
			}
			headers.Clear();
			if (PgpHelper.IsOldFormatHeader(data.GetBuffer()[0]))
			{
				ArmoredStream armor = new ArmoredStream();
				LogInfo("Message is ASCII armored, starting to decode ASCII armor");
				armor.ParseArmor(data, false);
				// From here on data holds the armor payload, not the armored text.
				data.SetFromStart(armor.GetPayload(), armor.GetPayloadLength());
				for (int i = 0; i < armor.HeaderCount(); i++)
				{
					headers.Add(new CertificateEntry2(armor.GetHeaderKey(i), armor.GetHeaderValue(i)));
				}
				if (armor.GetBlockKind() == 6)
				{
					VerifyClearSigned(armor.GetCleartext(), armor.GetPayload(), armor.GetPayloadLength());
					return;
				}
				if (armor.GetBlockKind() == 5)
				{
					if (detached)
					{
						VerifyDetachedSignature(armor.GetPayload(), armor.GetPayloadLength());
						return;
					}
					LogInfo("Warning: Not a signed message.");
				}
				if (recursiveDecryptMode == 0)
				{
					recursiveDecode = false;
					int headerCount = armor.HeaderCount();
					for (int j = 0; j < headerCount; j++)
					{
						ByteBuffer2 headerValue = new ByteBuffer2();
						headerValue.SetText(armor.GetHeaderValue(j));
						if (headerValue.IndexOf("PGP Command Line") >= 0)
						{
							recursiveDecode = true;
							LogVerbose("Found special Version header, will recursive decode the message.");
							break;
						}
					}
				}
			}
			else if (detached)
			{
				// Unarmored detached data is verified against the input here, and is then still
				// parsed and passed to ProcessPackets below.
				VerifyDetachedSignature(data.GetBuffer(), data.CountBytes());
			}
			packets = new ObjectList();
			PacketCodec.ParseFrom(packets, data.GetBuffer(), data.CountBytes());
			LogInfo("Starting to decode packets");
			LogPackets(packets);
			ProcessPackets(packets, operation == 8, operation == 5 || operation == 7, operation == 6 || operation == 7);
			LogInfo("Finished decoding packets");
		}

		/// <summary>
		/// Walks a packet list that it edits in place, with i running one step past the end so a
		/// null sentinel can close an open group. State 0 classifies a packet and steps i back, so
		/// the new state handles the same packet. Each other state replaces packets with their
		/// contents (decrypted, decompressed) or removes verified signatures. It then returns to 0
		/// and steps back, so the new content is examined from the same place.
		/// </summary>
		private void ProcessPackets(ObjectList packets, bool recipientInfoOnly, bool decrypt, bool verify)
		{
			if (packets == null || packets.Size() <= 0)
			{
				return;
			}
			int packetState = 0;
			int start = 0;
			ByteBuffer2 message = new ByteBuffer2();
			for (int i = 0; i <= packets.Size(); i++)
			{
				PgpPacket packet = ((i < packets.Size()) ? ((PgpPacket)packets.Get(i)) : null);
				switch (packetState)
				{
				case 0:
					if (packet == null)
					{
						return;
					}
					// Unlike the streaming path, one-pass (4) and signature (2) packets share
					// state 2 here.
					if (packet.GetTag() == 1 || packet.GetTag() == 3 || packet.GetTag() == 9 || packet.GetTag() == 18)
					{
						packetState = 1;
						LogInfo("Found encrypted packet");
					}
					else if (packet.GetTag() == 2 || packet.GetTag() == 4)
					{
						packetState = 2;
						LogInfo("Found signed packet");
					}
					else if (packet.GetTag() == 8)
					{
						packetState = 3;
						LogInfo("Found compressed packet");
					}
					else if (packet.GetTag() == 11)
					{
						packetState = 4;
						LogInfo("Found literal packet");
					}
					else if (packet.GetTag() == 10)
					{
						LogInfo("Skip marker packet");
					}
					else
					{
						throw new CodedException(123, "Unknown PGP message type");
					}
					if (packetState != 0)
					{
						start = i;
						i--;
					}
					break;
				// Consecutive encrypted packets stay in one group, which ends at the first other
				// packet or at the sentinel.
				case 1:
					if (packet != null && (packet.GetTag() == 1 || packet.GetTag() == 3 || packet.GetTag() == 9 || packet.GetTag() == 18))
					{
						break;
					}
					if (recipientInfoOnly || decrypt)
					{
						ObjectList decrypted = new ObjectList();
						LogInfo("Starting to decrypt message");
						// The group is [start, i). After the removal loop, i equals start, so the
						// decrypted packets go where the group was. With neither switch set, the
						// group stays in the list, and only the state resets. The packet after the
						// group is examined next.
						DecryptPackets(packets, start, i, recipientInfoOnly, decrypted);
						for (; i > start; i--)
						{
							packets.RemoveAt(start);
						}
						for (int j = 0; j < decrypted.Size(); j++)
						{
							packets.Insert(decrypted.Get(j), i + j);
						}
						LogInfo("Finished decrypting message");
					}
					packetState = 0;
					i--;
					break;
				case 2:
					if (packet == null)
					{
						break;
					}
					LogInfo("Starting to verify message");
					if (packet.GetTag() == 4)
					{
						if (verify)
						{
							LiteralDataPacket signedLiteral = null;
							int depth = 0;
							// Scans forward for the signature that closes this one-pass packet,
							// counting nested one-pass packets. For [OPS, OPS, LIT, SIG, SIG] at
							// i=0, depth goes 1, 2, stays at the literal, then drops to 1 and to 0
							// at index 4. The outer pair is verified, indexes 4 and 0 are removed,
							// and the inner OPS is examined next.
							int end = i;
							for (; end < packets.Size(); end++)
							{
								PgpPacket nested = (PgpPacket)packets.Get(end);
								if (nested.GetTag() == 4)
								{
									depth++;
								}
								else if (nested.GetTag() == 11)
								{
									signedLiteral = (LiteralDataPacket)nested;
								}
								else if (nested.GetTag() == 2)
								{
									depth--;
									if (depth == 0)
									{
										break;
									}
								}
							}
							// A structure with no literal, or with no closing signature before the
							// end, is rejected with 134.
							if (signedLiteral == null || end >= packets.Size())
							{
								throw new CodedException(134, "Unsupported signature structure.");
							}
							VerifyLiteral((SignaturePacket)packets.Get(end), signedLiteral);
							packets.RemoveAt(end);
							packets.RemoveAt(i);
							packetState = 0;
							i--;
						}
					}
					else if (packet.GetTag() == 2)
					{
						if (verify)
						{
							// A signature directly followed by a literal is verified against it
							// and removed, leaving the literal to be examined next; any other
							// follower leaves the state at 2.
							if (i + 1 < packets.Size())
							{
								PgpPacket next = (PgpPacket)packets.Get(i + 1);
								if (next.GetTag() == 11)
								{
									LiteralDataPacket literalAfterSignature = (LiteralDataPacket)next;
									VerifyLiteral((SignaturePacket)packet, literalAfterSignature);
									packets.RemoveAt(i);
									packetState = 0;
									i--;
								}
							}
						}
						else
						{
							ReportError(119, "A signature was detected, but not verified.");
						}
					}
					LogInfo("Finished verifying message");
					break;
				case 3:
				{
					if (packet == null || packet.GetTag() != 8)
					{
						break;
					}
					ObjectList decompressed = new ObjectList();
					ByteBuffer2 data = new ByteBuffer2();
					LogInfo("Starting to decompress message");
					((CompressedDataPacket)packet).Decompress(data);
					PacketCodec.ParseFrom(decompressed, data.GetBuffer(), data.CountBytes());
					message.SetText("Decompressed packets: count = ");
					message.AppendNumber(decompressed.Size());
					LogVerbose(message.GetText());
					LogPackets(decompressed);
					// The compressed packet is replaced by its parsed children at the same index,
					// and i steps back so the first child is examined next.
					packets.RemoveAt(i);
					for (int k = 0; k < decompressed.Size(); k++)
					{
						packets.Insert(decompressed.Get(k), i + k);
					}
					packetState = 0;
					i--;
					LogInfo("Finished decompressing message");
					break;
				}
				case 4:
					if (packet != null && packet.GetTag() == 11)
					{
						LogInfo("Starting to output message");
						LiteralDataPacket literal = (LiteralDataPacket)packet;
						// If the literal's data parses and processes as packets, the break skips
						// writing the literal itself; an exception falls back to writing it
						// unchanged.
						if (recursiveDecode)
						{
							try
							{
								LogInfo("trying to recursive decode.");
								ObjectList nestedPackets = new ObjectList();
								PacketCodec.ParseFrom(nestedPackets, literal.GetData(), literal.GetDataLength());
								LogInfo("Starting to decode packets");
								LogPackets(packets);
								ProcessPackets(nestedPackets, recipientInfoOnly, decrypt, verify);
								break;
							}
							catch (System.Exception)
							{
								LogInfo("Rrecursive decode finished.");
							}
						}
						try
						{
							outputStream.Write(literal.GetData(), 0, literal.GetDataLength());
						}
						catch (System.IO.IOException ex)
						{
							throw new CodedException(ex, 116, "Error writing data.");
						}
						literalFileName.SetText(literal.GetFileName());
						LogInfo("Finished outputing message");
					}
					break;
				}
			}
		}

		/// <summary>
		/// hashIds and hashes are parallel lists: byte i of hashIds is the id of hash i. The first
		/// index whose id equals signature.B() is used. Because i runs up to CountBytes, a miss
		/// ends in error 119 rather than a read past the end.
		/// </summary>
		private void VerifyWithHashes(SignaturePacket signature, ByteBuffer2 hashIds, ObjectList hashes)
		{
			for (int i = 0; i <= hashIds.CountBytes(); i++)
			{
				if (i >= hashIds.CountBytes())
				{
					throw new CodedException(119, "Cannot find hash value.");
				}
				if (signature.B() == (hashIds.CharAt(i) & 0xFF))
				{
					HashAlgorithmBase hash = PgpHelper.UnwrapHash((HashAlgorithmBase)hashes.Get(i));
					VerifySignaturePacket(signature, hash);
					break;
				}
			}
		}

		/// <summary>
		/// Hashes the whole literal data with a new hash for the signature's id and verifies it;
		/// the buffered path uses this because the literal is fully in memory.
		/// </summary>
		private void VerifyLiteral(SignaturePacket signature, LiteralDataPacket literal)
		{
			HashAlgorithmBase hash = PgpHelper.CreateHashAlgorithm(signature.B());
			try
			{
				PgpHelper.HashBytes(hash, literal.GetData(), literal.GetDataLength());
			}
			catch (CryptoException ex)
			{
				throw new CodedException(ex);
			}
			VerifySignaturePacket(signature, hash);
		}

		/// <summary>
		/// Writes the cleartext to output, then rebuilds a literal packet from it with normalized
		/// line endings and format 116, so each signature packet can be checked by VerifyLiteral.
		/// </summary>
		private void VerifyClearSigned(string cleartext, byte[] signatureData, int signatureLength)
		{
			ByteBuffer2 text = new ByteBuffer2();
			ByteBuffer2 message = new ByteBuffer2();
			PgpHelper.AppendParsedBytes(text, cleartext);
			try
			{
				outputStream.Write(text.GetBuffer(), 0, text.CountBytes());
			}
			catch (System.IO.IOException ex)
			{
				throw new CodedException(ex, 116, "Error writing data.");
			}
			ObjectList packets = new ObjectList();
			PacketCodec.ParseFrom(packets, signatureData, signatureLength);
			message.SetText("Packets in clear signature: count = ");
			message.AppendNumber(packets.Size());
			LogVerbose(message.GetText());
			LogPackets(packets);
			ByteBuffer2 normalized = new ByteBuffer2();
			LiteralDataPacket literal = new LiteralDataPacket();
			PgpHelper.NormalizeLineEndings(text, normalized);
			literal.SetData(normalized.GetBuffer(), normalized.CountBytes());
			literal.SetFormat(116);
			for (int i = 0; i < packets.Size(); i++)
			{
				PgpPacket packet = (PgpPacket)packets.Get(i);
				if (packet.GetTag() == 2)
				{
					SignaturePacket signaturePacket = (SignaturePacket)packet;
					VerifyLiteral(signaturePacket, literal);
				}
			}
		}

		/// <summary>
		/// Buffered counterpart of DecryptStreamPacket for packets[start, end). It reports every
		/// recipient and stops there for recipient listing. Otherwise it finds a session key with
		/// the same two passes, decrypts each data packet in the range and parses each plaintext
		/// into decrypted. Session-key packets produce no plaintext and add nothing.
		/// </summary>
		private void DecryptPackets(ObjectList packets, int start, int end, bool recipientInfoOnly, ObjectList decrypted)
		{
			ByteBuffer2 keyId = new ByteBuffer2();
			for (int i = start; i < end; i++)
			{
				PgpPacket packet = (PgpPacket)packets.Get(i);
				if (packet.GetTag() == 1)
				{
					EncryptedSessionKeyPacket sessionKeyPacket = (EncryptedSessionKeyPacket)packet;
					keyId.Reset();
					PgpHelper.AppendSaltString(sessionKeyPacket.GetKeyId(), 8, keyId);
					ReportRecipient(keyId.GetText(), PgpHelper.GetPublicKeyName(sessionKeyPacket.IsSubpacket()));
				}
			}
			if (recipientInfoOnly)
			{
				return;
			}
			ByteBuffer2 sessionKey = new ByteBuffer2();
			byte algorithm = 0;
			for (int i = start; sessionKey.CountBytes() <= 0 && i < end; i++)
			{
				PgpPacket packet = (PgpPacket)packets.Get(i);
				if (packet.GetTag() == 1)
				{
					EncryptedSessionKeyPacket sessionKeyPacket = (EncryptedSessionKeyPacket)packet;
					keyId.Reset();
					PgpHelper.AppendSaltString(sessionKeyPacket.GetKeyId(), 8, keyId);
					PgpKeyEditor key = null;
					key = FindDecryptionKey(keyId.GetText(), false);
					if (key != null)
					{
						key.SetPassphraseProvider(this);
						key.AddRevocationSignature(sessionKeyPacket);
						sessionKey.SetFromStart(sessionKeyPacket.GetSessionKey(), sessionKeyPacket.GetSessionKeyLength());
						algorithm = sessionKeyPacket.GetSymmetricAlgorithm();
					}
				}
				else if (packet.GetTag() == 3 && !PgpHelper.IsNullOrEmpty(GetPassphrase()))
				{
					SymmetricKeyEncryptedSessionKeyPacket symmetricPacket = (SymmetricKeyEncryptedSessionKeyPacket)packet;
					symmetricPacket.DecryptSessionKey(GetPassphrase(), sessionKey);
					algorithm = symmetricPacket.GetSymmetricAlgorithm();
				}
			}
			ByteBuffer2 message = new ByteBuffer2();
			message.SetText("Symmetric algorithm is: ");
			message.AppendString(PgpHelper.GetSymmetricName(algorithm));
			LogInfo(message.GetText());
			for (int i = start; sessionKey.CountBytes() <= 0 && i < end; i++)
			{
				PgpPacket packet = (PgpPacket)packets.Get(i);
				if (packet.GetTag() != 1)
				{
					continue;
				}
				EncryptedSessionKeyPacket sessionKeyPacket = (EncryptedSessionKeyPacket)packet;
				keyId.Reset();
				PgpHelper.AppendSaltString(sessionKeyPacket.GetKeyId(), 8, keyId);
				PgpKeyEditor key = FindDecryptionKey(keyId.GetText(), true);
				if (key != null)
				{
					key.SetPassphraseProvider(this);
					key.AddRevocationSignature(sessionKeyPacket);
					sessionKey.SetFromStart(sessionKeyPacket.GetSessionKey(), sessionKeyPacket.GetSessionKeyLength());
					algorithm = sessionKeyPacket.GetSymmetricAlgorithm();
				}
			}
			if (sessionKey.CountBytes() <= 0)
			{
				throw new CodedException(130, "The required decryption key was not specified.");
			}
			if (!PgpHelper.ContainsByte(PgpConstants.PreferredHashes, 8, algorithm))
			{
				ByteBuffer2 error = new ByteBuffer2();
				error.SetText("Unsupported symmetric algorithm: ");
				error.AppendString(PgpHelper.GetSymmetricName(algorithm));
				error.AppendString(".");
				throw new CodedException(125, error.GetText());
			}
			LogVerbose("Decrypted packets:");
			ByteBuffer2 plain = new ByteBuffer2();
			for (int i = start; i < end; i++)
			{
				PgpPacket packet = (PgpPacket)packets.Get(i);
				plain.Reset();
				if (packet.GetTag() == 9)
				{
					((SymmetricallyEncryptedPacket)packet).DecryptTo(sessionKey.GetBuffer(), sessionKey.CountBytes(), algorithm, plain);
				}
				else if (packet.GetTag() == 18)
				{
					SymmetricallyEncryptedIntegrityPacket protectedPacket = (SymmetricallyEncryptedIntegrityPacket)packet;
					protectedPacket.DecryptTo(sessionKey.GetBuffer(), sessionKey.CountBytes(), algorithm, plain);
					// Integrity is checked after DecryptTo has produced the full plaintext and
					// before that plaintext is parsed.
					protectedPacket.VerifyIntegrity();
				}
				if (plain.CountBytes() > 0)
				{
					PacketCodec.ParseFrom(decrypted, plain.GetBuffer(), plain.CountBytes());
				}
			}
			messageDecrypted = true;
			LogPackets(decrypted);
		}

		/// <summary>
		/// Streaming encode; clear signing goes to WriteClearSignedStream, and detached signing
		/// falls back to EncodeInMemory. Otherwise a chain of sinks is built from the outside in:
		/// the armor writer (block kind 0 armored, 99 raw), the encrypted packet, then the
		/// compressed packet. The literal writes into the innermost one, so input is compressed,
		/// encrypted, then armored. One-pass packets enter that sink before the literal and
		/// signature packets after it. The signing hash covers the raw input bytes.
		/// </summary>
		private void EncodeStream()
		{
			bool sign = operation == 3 || operation == 4;
			if (sign && clearSignature)
			{
				LogInfo("Clear signature selected, encryption and compression will be ignored");
				WriteClearSignedStream();
				return;
			}
			if (sign && detachedSignature)
			{
				EncodeInMemory();
				return;
			}
			ArmoredStream armor = new ArmoredStream();
			CopyHeaders(armor);
			armor.SetWrapHeaders(splitHeaders);
			armor.SetBlockKind(GetAsciiArmor() ? 0 : 99);
			armor.BeginWrite(outputStream);
			// Compression follows the effective method; a name that parses to 0 means no
			// compressed layer.
			bool compress = PgpHelper.ParseCompressionAlgorithm(GetEffectiveCompressionMethod()) != 0;
			bool encrypt = operation == 2 || operation == 4;
			if (encrypt && PgpHelper.ParseSymmetricAlgorithm(GetEncryptionAlgorithm()) == 0)
			{
				encrypt = false;
			}
			IPacketSink sink = armor;
			ByteBuffer2 message = new ByteBuffer2();
			SymmetricallyEncryptedPacket encryptedPacket = new SymmetricallyEncryptedPacket();
			SymmetricallyEncryptedIntegrityPacket protectedPacket = new SymmetricallyEncryptedIntegrityPacket();
			CompressedDataPacket compressedPacket = new CompressedDataPacket();
			if (encrypt)
			{
				message.SetText("Starting to encrypt, encryption algorithm is ");
				message.AppendString(GetEffectiveEncryptionAlgorithm());
				LogInfo(message.GetText());
				if (useIntegrityProtection)
				{
					protectedPacket.SetOutput(sink);
					// Session-key packets go to the outer sink before the encrypted packet becomes
					// the sink, so they come before the encrypted data in the output.
					WriteSessionKeys(sink, protectedPacket);
					sink = protectedPacket;
				}
				else
				{
					encryptedPacket.SetOutput(sink);
					WriteSessionKeys(sink, encryptedPacket);
					sink = encryptedPacket;
				}
			}
			if (compress)
			{
				message.SetText("Starting to compress, compression algorithm is ");
				message.AppendString(GetEffectiveCompressionMethod());
				LogInfo(message.GetText());
				compressedPacket.SetOutput(sink);
				compressedPacket.SetCompressionLevel(compressionLevel);
				compressedPacket.SetAlgorithm(PgpHelper.ParseCompressionAlgorithm(GetEffectiveCompressionMethod()));
				LogPacket(compressedPacket);
				sink = compressedPacket;
			}
			ObjectList keys = secretKeys;
			HashAlgorithmBase hash = null;
			if (sign)
			{
				message.SetText("Starting one pass signature, signing algorithm is ");
				message.AppendString(GetSignatureAlgorithm());
				LogInfo(message.GetText());
				byte hashId = PgpHelper.ParseHashAlgorithm(GetSignatureAlgorithm());
				// The hash id must be among the first 7 entries of PgpConstants.PreferredCiphers;
				// otherwise error 126.
				if (!PgpHelper.ContainsByte(PgpConstants.PreferredCiphers, 7, hashId))
				{
					ByteBuffer2 error = new ByteBuffer2();
					error.SetText("Unsupported signing algorithm: ");
					error.AppendString(GetSignatureAlgorithm());
					error.AppendString(".");
					throw new CodedException(126, error.GetText());
				}
				ByteBuffer2 encoded = new ByteBuffer2();
				ObjectList onePassPackets = new ObjectList();
				hash = PgpHelper.CreateHashAlgorithm(hashId);
				CreateSignaturePackets(hash, keys, onePassPackets, true, false);
				LogPackets(onePassPackets);
				PacketCodec.EncodePackets(onePassPackets, encoded);
				sink.GP(encoded.GetBuffer(), encoded.CountBytes());
			}
			LogInfo("Starting to write PGPLiteralDataPacket");
			LiteralDataPacket literal = new LiteralDataPacket();
			// The literal's file name comes from literalFileName, or else from the input file
			// name, which is then also stored in literalFileName.
			if (literalFileName.CountBytes() > 0)
			{
				literal.SetFileName(literalFileName.GetText());
			}
			else if (inputFile.CountBytes() > 0)
			{
				PgpHelper.AppendFileName(inputFile.GetText(), literalFileName);
				literal.SetFileName(literalFileName.GetText());
			}
			literal.SetOutput(sink);
			LogPacket(literal);
			int read = 0;
			byte[] buffer = new byte[131072];
			bool hasData = false;
			do
			{
				try
				{
					read = inputStream.ReadOrMinusOne(buffer, 0, 131072);
				}
				catch (System.IO.IOException ex)
				{
					throw new CodedException(115, "An I/O exception has occurred: " + CodedException.GetMessage(ex));
				}
				if (read > 0)
				{
					if (!hasData)
					{
						hasData = true;
					}
					literal.WriteBytes(buffer, read);
					if (sign)
					{
						try
						{
							PgpHelper.HashBytes(hash, buffer, read);
						}
						catch (CryptoException ex2)
						{
							throw new CodedException(ex2);
						}
					}
				}
				// Called for every read, including the final negative one; ReportBytes ignores
				// counts of 0 or less.
				ReportBytes(read);
			}
			while (read >= 0);
			if (!allowEmptyInput && !hasData)
			{
				throw new CodedException(141, PgpHelper.GetPgpPacketError(141));
			}
			literal.Finish(false);
			LogInfo("Finished writing PGPLiteralDataPacket");
			if (sign)
			{
				message.SetText("Starting signing, signing algorithm is ");
				message.AppendString(GetSignatureAlgorithm());
				LogInfo(message.GetText());
				ByteBuffer2 encoded = new ByteBuffer2();
				ObjectList signaturePackets = new ObjectList();
				CreateSignaturePackets(hash, keys, signaturePackets, false, true);
				LogPackets(signaturePackets);
				PacketCodec.EncodePackets(signaturePackets, encoded);
				sink.GP(encoded.GetBuffer(), encoded.CountBytes());
				LogInfo("Finished signing");
			}
			// oq(true) is called on the innermost sink only, after the signature packets have been
			// written.
			sink.oq(true);
			if (compress)
			{
				LogInfo("Finished compressing data");
			}
			if (encrypt)
			{
				LogInfo("Finished encrypting data");
			}
		}

		/// <summary>
		/// Does nothing when the effective algorithm parses to 0. Otherwise it checks the algorithm
		/// against the first 8 entries of PgpConstants.PreferredHashes (error 125), builds the
		/// session-key packets and writes them to sink. It then hands the same session key to
		/// packet. packet is cast according to useIntegrityProtection, so the caller must pass the
		/// matching type.
		/// </summary>
		private void WriteSessionKeys(IPacketSink sink, StreamPacket packet)
		{
			byte algorithm = PgpHelper.ParseSymmetricAlgorithm(GetEffectiveEncryptionAlgorithm());
			if (algorithm != 0)
			{
				if (!PgpHelper.ContainsByte(PgpConstants.PreferredHashes, 8, algorithm))
				{
					ByteBuffer2 error = new ByteBuffer2();
					error.SetText("Unsupported symmetric algorithm: ");
					error.AppendString(GetEffectiveEncryptionAlgorithm());
					error.AppendString(".");
					throw new CodedException(125, error.GetText());
				}
				ByteBuffer2 sessionKey = new ByteBuffer2();
				ObjectList sessionKeyPackets = new ObjectList();
				CreateSessionKeyPackets(sessionKeyPackets, sessionKey);
				LogPackets(sessionKeyPackets);
				ByteBuffer2 encoded = new ByteBuffer2();
				PacketCodec.EncodePackets(sessionKeyPackets, encoded);
				sink.GP(encoded.GetBuffer(), encoded.CountBytes());
				if (useIntegrityProtection)
				{
					((SymmetricallyEncryptedIntegrityPacket)packet).InitializeCipher(sessionKey.GetBuffer(), sessionKey.CountBytes(), algorithm);
				}
				else
				{
					((SymmetricallyEncryptedPacket)packet).Encrypt(sessionKey.GetBuffer(), sessionKey.CountBytes(), algorithm);
				}
			}
		}

		/// <summary>
		/// Writes a clear-signed armor block (kind 6) with the signature hash named in its header.
		/// Each input block is written as is. The hash sees the block after AppendCrLf, split into
		/// complete lines. The unfinished line is kept in remainder across blocks and hashed,
		/// normalized, at the end. Signature packets for all secret keys are appended through the
		/// armor writer, which Close(true) finishes.
		/// </summary>
		private void WriteClearSignedStream()
		{
			byte hashId = PgpHelper.ParseHashAlgorithm(GetSignatureAlgorithm());
			if (!PgpHelper.ContainsByte(PgpConstants.PreferredCiphers, 7, hashId))
			{
				ByteBuffer2 error = new ByteBuffer2();
				error.SetText("Unsupported signing algorithm: ");
				error.AppendString(GetSignatureAlgorithm());
				error.AppendString(".");
				throw new CodedException(126, error.GetText());
			}
			ArmoredStream armor = new ArmoredStream();
			CopyHeaders(armor);
			armor.SetBlockKind(6);
			armor.SetHash(GetSignatureAlgorithm());
			HashAlgorithmBase hash = PgpHelper.CreateHashAlgorithm(hashId);
			armor.BeginWrite(outputStream);
			LogInfo("Starting to write message");
			int read = 0;
			byte[] buffer = new byte[131072];
			bool hasData = false;
			ByteBuffer2 lines = new ByteBuffer2();
			ByteBuffer2 withLineEndings = new ByteBuffer2();
			ByteBuffer2 remainder = new ByteBuffer2();
			do
			{
				try
				{
					read = inputStream.ReadOrMinusOne(buffer, 0, 131072);
				}
				catch (System.IO.IOException ex)
				{
					throw new CodedException(115, "An I/O exception has occurred: " + CodedException.GetMessage(ex));
				}
				if (read > 0)
				{
					if (!hasData)
					{
						hasData = true;
					}
					armor.WriteBlock(buffer, read, true);
					try
					{
						lines.Reset();
						withLineEndings.Reset();
						PgpHelper.AppendCrLf(buffer, read, withLineEndings);
						PgpHelper.SplitLines(withLineEndings.GetBuffer(), withLineEndings.CountBytes(), false, lines, remainder);
						PgpHelper.HashBytes(hash, lines.GetBuffer(), lines.CountBytes());
					}
					catch (CryptoException ex2)
					{
						throw new CodedException(ex2);
					}
				}
				else
				{
					ByteBuffer2 tail = new ByteBuffer2();
					withLineEndings.Reset();
					PgpHelper.AppendCrLf(remainder.GetBuffer(), remainder.CountBytes(), withLineEndings);
					PgpHelper.NormalizeLineEndings(withLineEndings, tail);
					if (tail.CountBytes() > 0)
					{
						try
						{
							PgpHelper.HashBytes(hash, tail.GetBuffer(), tail.CountBytes());
						}
						catch (CryptoException ex3)
						{
							throw new CodedException(ex3);
						}
					}
				}
				ReportBytes(read);
			}
			while (read >= 0);
			// Emptiness is judged after the whole input was read, so the armor header has already
			// been written when error 141 is thrown.
			if (!allowEmptyInput && !hasData)
			{
				throw new CodedException(141, PgpHelper.GetPgpPacketError(141));
			}
			LogInfo("Finished writing message");
			ByteBuffer2 message = new ByteBuffer2();
			message.SetText("Starting signing, signing algorithm is ");
			message.AppendString(GetSignatureAlgorithm());
			LogInfo(message.GetText());
			ObjectList keys = secretKeys;
			ObjectList signaturePackets = new ObjectList();
			CreateSignaturePackets(hash, keys, signaturePackets, false, true);
			LogInfo("Finished signing");
			ByteBuffer2 encoded = new ByteBuffer2();
			PacketCodec.EncodePackets(signaturePackets, encoded);
			armor.WriteBytes(encoded.GetBuffer(), encoded.CountBytes());
			armor.Close(true);
		}

		/// <summary>
		/// Makes either one-pass packets or signature packets for every key that has a secret key;
		/// asking for neither returns at once, and asking for both throws. Before each new one-pass
		/// packet is added, every one already in output gets SetNested(true). With three signers,
		/// the first two end up nested and the last one does not. Error 120 follows if no key has a
		/// secret key.
		/// </summary>
		private void CreateSignaturePackets(HashAlgorithmBase hash, ObjectList keys, ObjectList output, bool onePass, bool signature)
		{
			if (!onePass && !signature)
			{
				return;
			}
			if (onePass & signature)
			{
				throw new CodedException(AuthenticatorSettings.b, "Should not happen!");
			}
			byte hashId = PgpHelper.ParseHashAlgorithm(GetSignatureAlgorithm());
			int signerCount = 0;
			for (int i = 0; i < keys.Size(); i++)
			{
				PgpKeyEditor key = (PgpKeyEditor)keys.Get(i);
				if (!key.HasSecretKey())
				{
					continue;
				}
				signerCount++;
				if (onePass)
				{
					for (int j = 0; j < output.Size(); j++)
					{
						PgpPacket packet = (PgpPacket)output.Get(j);
						if (packet.GetTag() == 4)
						{
							((OnePassSignaturePacket)packet).SetNested(true);
						}
					}
					OnePassSignaturePacket onePassPacket = new OnePassSignaturePacket();
					key.SetSecretKeyProtection(hashId, onePassPacket);
					output.Add(onePassPacket);
				}
				if (signature)
				{
					SignaturePacket signaturePacket = new SignaturePacket();
					HashAlgorithmBase keyHash = PgpHelper.UnwrapHash(hash);
					key.SetPassphraseProvider(this);
					key.SignUserId(keyHash, hashId, signaturePacket);
					output.Add(signaturePacket);
				}
			}
			if (signerCount == 0)
			{
				throw new CodedException(120, "A signing key was not specified.");
			}
		}

		/// <summary>
		/// Buffered encode: reads all input, wraps it in a literal packet and signs it with
		/// SignLiteral. It then compresses and encrypts the packet list as whole byte blocks, each
		/// layer replacing the list with one packet. Clear signing and detached signing branch off
		/// first. The detached branch is chosen by detachedSignature alone and ignores compression
		/// and encryption. The final list is encoded, armored as block kind 5 (detached) or 0 when
		/// ASCII armor is on, and written in one call.
		/// </summary>
		private void EncodeInMemory()
		{
			bool sign = operation == 3 || operation == 4;
			if (sign && clearSignature)
			{
				LogInfo("Clear signature selected, encryption and compression will be ignored");
				WriteClearSignedInMemory();
				return;
			}
			ObjectList packets = new ObjectList();
			if (detachedSignature)
			{
				LogInfo("Detached signature selected, encryption and compression will be ignored");
				CreateDetachedSignatures(packets);
			}
			else
			{
				bool compress = PgpHelper.ParseCompressionAlgorithm(GetEffectiveCompressionMethod()) != 0;
				bool encrypt = operation == 2 || operation == 4;
				if (encrypt && PgpHelper.ParseSymmetricAlgorithm(GetEncryptionAlgorithm()) == 0)
				{
					encrypt = false;
				}
				LiteralDataPacket literal = new LiteralDataPacket();
				ByteBuffer2 data = new ByteBuffer2();
				LogInfo("Starting to build PGPLiteralDataPacket");
				ReadAll(inputStream, data);
				if (!allowEmptyInput && data.CountBytes() <= 0)
				{
					throw new CodedException(141, PgpHelper.GetPgpPacketError(141));
				}
				if (literalFileName.CountBytes() > 0)
				{
					literal.SetFileName(literalFileName.GetText());
				}
				else if (inputFile.CountBytes() > 0)
				{
					PgpHelper.AppendFileName(inputFile.GetText(), literalFileName);
					literal.SetFileName(literalFileName.GetText());
				}
				literal.SetData(data.GetBuffer(), data.CountBytes());
				LogPacket(literal);
				LogInfo("Finished building PGPLiteralDataPacket");
				ByteBuffer2 message = new ByteBuffer2();
				if (sign)
				{
					message.SetText("Starting signing, signing algorithm is ");
					message.AppendString(GetSignatureAlgorithm());
					LogInfo(message.GetText());
					packets.Clear();
					SignLiteral(literal, packets);
					LogPackets(packets);
					LogInfo("Finished signing");
				}
				else
				{
					// Without signing, the list holds just the literal.
					packets.Add(literal);
				}
				if (compress)
				{
					message.SetText("Starting to compress, compression algorithm is ");
					message.AppendString(GetEffectiveCompressionMethod());
					LogInfo(message.GetText());
					CompressedDataPacket compressedPacket = new CompressedDataPacket();
					ByteBuffer2 encoded = new ByteBuffer2();
					compressedPacket.SetCompressionLevel(compressionLevel);
					compressedPacket.SetAlgorithm(PgpHelper.ParseCompressionAlgorithm(GetEffectiveCompressionMethod()));
					PacketCodec.EncodePackets(packets, encoded);
					// Compress takes the encoded bytes of the whole current list, so a signed list
					// becomes one compressed packet holding the one-pass, literal and signature
					// packets.
					compressedPacket.Compress(encoded.GetBuffer(), encoded.CountBytes());
					packets.Clear();
					packets.Add(compressedPacket);
					LogPackets(packets);
					LogInfo("Finished compressing data");
				}
				if (encrypt)
				{
					message.SetText("Starting to encrypt, encryption algorithm is ");
					message.AppendString(GetEffectiveEncryptionAlgorithm());
					LogInfo(message.GetText());
					EncryptPackets(packets);
					LogPackets(packets);
					LogInfo("Finished encrypting data");
				}
			}
			LogInfo("Starting to write output");
			LogPackets(packets);
			ByteBuffer2 output = new ByteBuffer2();
			PacketCodec.EncodePackets(packets, output);
			packets.Clear();
			if (GetAsciiArmor())
			{
				ArmoredStream armor = new ArmoredStream();
				CopyHeaders(armor);
				armor.SetWrapHeaders(splitHeaders);
				armor.SetBlockKind(detachedSignature ? 5 : 0);
				armor.AppendPayload(output.GetBuffer(), output.CountBytes());
				output.Reset();
				armor.FormatArmor(output);
			}
			try
			{
				outputStream.Write(output.GetBuffer(), 0, output.CountBytes());
			}
			catch (System.IO.IOException ex)
			{
				ByteBuffer2 error = new ByteBuffer2();
				error.SetText("An I/O exception has occurred: ");
				error.AppendString(CodedException.GetMessage(ex));
				throw new CodedException(116, error.GetText());
			}
			LogInfo("Finished writing output");
		}

		/// <summary>
		/// Adds each stored header whose key is not yet on the armor writer; for duplicate keys the
		/// first stored value wins, and later ones are dropped.
		/// </summary>
		private void CopyHeaders(ArmoredStream armor)
		{
			for (int i = 0; i < headers.Size(); i++)
			{
				string key = null;
				string value = null;
				CertificateEntry2 header = (CertificateEntry2)headers.Get(i);
				key = header.GetName();
				value = header.GetValue();
				if (armor.IndexOfHeaderKey(key) < 0)
				{
					int count = armor.HeaderCount();
					armor.ResizeHeaders(count + 1);
					armor.SetHeaderKey(count, key);
					armor.SetHeaderValue(count, value);
				}
			}
		}

		/// <summary>
		/// hashes and signerFlags are indexed by key position, with null and 0 for keys that lack a
		/// secret key, so hashes.Get(k) in the final loop lines up with keys.Get(k). For keys
		/// [public only, secret] they hold [null, H] and [0, 1]. All input is hashed but not copied
		/// to output; only signature packets are added.
		/// </summary>
		private void CreateDetachedSignatures(ObjectList output)
		{
			byte hashId = PgpHelper.ParseHashAlgorithm(GetSignatureAlgorithm());
			if (!PgpHelper.ContainsByte(PgpConstants.PreferredCiphers, 7, hashId))
			{
				ByteBuffer2 error = new ByteBuffer2();
				error.SetText("Unsupported signing algorithm: ");
				error.AppendString(GetSignatureAlgorithm());
				error.AppendString(".");
				throw new CodedException(126, error.GetText());
			}
			ObjectList keys = secretKeys;
			int signerCount = 0;
			ObjectList hashes = new ObjectList();
			ByteBuffer2 signerFlags = new ByteBuffer2();
			for (int i = 0; i < keys.Size(); i++)
			{
				if (((PgpKeyEditor)keys.Get(i)).HasSecretKey())
				{
					HashAlgorithmBase hash = PgpHelper.CreateHashAlgorithm(hashId);
					signerFlags.AppendByte(1);
					hashes.Add(hash);
					signerCount++;
				}
				else
				{
					hashes.Add(null);
					signerFlags.AppendByte(0);
				}
			}
			if (signerCount == 0)
			{
				throw new CodedException(120, "A signing key was not specified.");
			}
			try
			{
				byte[] buffer = new byte[131072];
				bool hasData = false;
				int read = 0;
				while ((read = inputStream.ReadOrMinusOne(buffer)) > 0)
				{
					if (!hasData)
					{
						hasData = true;
					}
					for (int j = 0; j < hashes.Size(); j++)
					{
						if (signerFlags.CharAt(j) != 0 && hashes.Get(j) != null)
						{
							PgpHelper.HashRange((HashAlgorithmBase)hashes.Get(j), buffer, 0, read);
						}
					}
					ReportBytes(read);
				}
				if (!allowEmptyInput && !hasData)
				{
					throw new CodedException(141, PgpHelper.GetPgpPacketError(141));
				}
			}
			catch (System.IO.IOException ex)
			{
				throw new CodedException(115, "An I/O exception has occurred: " + CodedException.GetMessage(ex));
			}
			catch (CryptoException ex2)
			{
				throw new CodedException(ex2);
			}
			for (int k = 0; k < keys.Size(); k++)
			{
				PgpKeyEditor key = (PgpKeyEditor)keys.Get(k);
				if (key.HasSecretKey())
				{
					SignaturePacket signaturePacket = new SignaturePacket();
					key.SetPassphraseProvider(this);
					key.SignUserId((HashAlgorithmBase)hashes.Get(k), hashId, signaturePacket);
					output.Add(signaturePacket);
				}
			}
		}

		/// <summary>
		/// Buffered clear signing. The signature covers the input after AppendCrLf and line-ending
		/// normalization, while the armor's cleartext is built from the unmodified input with
		/// AppendEncoded. Only the signature packets from SignLiteral are kept; the one-pass and
		/// literal packets it also produces are dropped.
		/// </summary>
		private void WriteClearSignedInMemory()
		{
			ByteBuffer2 data = new ByteBuffer2();
			ByteBuffer2 normalized = new ByteBuffer2();
			ByteBuffer2 work = new ByteBuffer2();
			LiteralDataPacket literal = new LiteralDataPacket();
			ReadAll(inputStream, data);
			PgpHelper.AppendCrLf(data.GetBuffer(), data.CountBytes(), work);
			PgpHelper.NormalizeLineEndings(work, normalized);
			// Emptiness is judged after normalization.
			if (!allowEmptyInput && normalized.CountBytes() <= 0)
			{
				throw new CodedException(141, PgpHelper.GetPgpPacketError(141));
			}
			literal.SetData(normalized.GetBuffer(), normalized.CountBytes());
			literal.SetFormat(116);
			ObjectList signaturePackets = new ObjectList();
			ObjectList signedPackets = new ObjectList();
			SignLiteral(literal, signedPackets);
			for (int i = 0; i < signedPackets.Size(); i++)
			{
				PgpPacket packet = (PgpPacket)signedPackets.Get(i);
				if (packet.GetTag() == 2)
				{
					signaturePackets.Add(packet);
				}
			}
			ArmoredStream armor = new ArmoredStream();
			ByteBuffer2 cleartext = new ByteBuffer2();
			ByteBuffer2 output = new ByteBuffer2();
			CopyHeaders(armor);
			armor.SetBlockKind(6);
			PgpHelper.AppendEncoded(cleartext, data.GetBuffer(), 0, data.CountBytes());
			armor.SetCleartext(cleartext.GetText());
			armor.SetHash(GetSignatureAlgorithm());
			work.Reset();
			PacketCodec.EncodePackets(signaturePackets, work);
			armor.AppendPayload(work.GetBuffer(), work.CountBytes());
			armor.FormatArmor(output);
			try
			{
				outputStream.Write(output.GetBuffer(), 0, output.CountBytes());
			}
			catch (System.IO.IOException ex)
			{
				ByteBuffer2 error = new ByteBuffer2();
				error.SetText("An I/O exception has occurred: ");
				error.AppendString(CodedException.GetMessage(ex));
				throw new CodedException(ex, 116, error.GetText());
			}
		}

		/// <summary>
		/// Builds [one-pass..., literal, signature...] around the literal, one pair per secret key,
		/// each signature made from a fresh hash of the full literal data. Each new pair goes
		/// around the literal, so for signers A then B the list becomes [OPS_A, LIT, SIG_A]. It
		/// then becomes [OPS_A, OPS_B, LIT, SIG_B, SIG_A], with OPS_A marked nested. This
		/// inner-to-outer pairing matches the depth scan in ProcessPackets.
		/// </summary>
		private void SignLiteral(LiteralDataPacket literal, ObjectList output)
		{
			byte hashId = PgpHelper.ParseHashAlgorithm(GetSignatureAlgorithm());
			if (!PgpHelper.ContainsByte(PgpConstants.PreferredCiphers, 7, hashId))
			{
				ByteBuffer2 error = new ByteBuffer2();
				error.SetText("Unsupported signing algorithm: ");
				error.AppendString(GetSignatureAlgorithm());
				error.AppendString(".");
				throw new CodedException(126, error.GetText());
			}
			ObjectList keys = secretKeys;
			int signerCount = 0;
			output.Add(literal);
			for (int i = 0; i < keys.Size(); i++)
			{
				PgpKeyEditor key = (PgpKeyEditor)keys.Get(i);
				if (!key.HasSecretKey())
				{
					continue;
				}
				OnePassSignaturePacket onePassPacket = new OnePassSignaturePacket();
				key.SetSecretKeyProtection(hashId, onePassPacket);
				HashAlgorithmBase hash = PgpHelper.CreateHashAlgorithm(hashId);
				try
				{
					PgpHelper.HashBytes(hash, literal.GetData(), literal.GetDataLength());
				}
				catch (CryptoException ex)
				{
					throw new CodedException(ex);
				}
				SignaturePacket signaturePacket = new SignaturePacket();
				key.SetPassphraseProvider(this);
				key.SignUserId(hash, hashId, signaturePacket);
				signerCount++;
				for (int j = 0; j < output.Size(); j++)
				{
					PgpPacket packet = (PgpPacket)output.Get(j);
					if (packet.GetTag() == 4)
					{
						((OnePassSignaturePacket)packet).SetNested(true);
					}
					else if (packet.GetTag() == 11)
					{
						output.Insert(signaturePacket, j + 1);
						output.Insert(onePassPacket, j);
						break;
					}
				}
			}
			if (signerCount == 0)
			{
				throw new CodedException(120, "A signing key was not specified.");
			}
		}

		/// <summary>
		/// Replaces the whole list with session-key packets followed by one encrypted packet that
		/// holds the encoded former list. The integrity-protected type is used when
		/// useIntegrityProtection is set. An algorithm that parses to 0 leaves the list unchanged,
		/// and ids outside the first 8 PreferredHashes entries fail with 125.
		/// </summary>
		private void EncryptPackets(ObjectList packets)
		{
			byte algorithm = PgpHelper.ParseSymmetricAlgorithm(GetEffectiveEncryptionAlgorithm());
			if (algorithm != 0)
			{
				if (!PgpHelper.ContainsByte(PgpConstants.PreferredHashes, 8, algorithm))
				{
					ByteBuffer2 error = new ByteBuffer2();
					error.SetText("Unsupported symmetric algorithm: ");
					error.AppendString(GetEffectiveEncryptionAlgorithm());
					error.AppendString(".");
					throw new CodedException(125, error.GetText());
				}
				ByteBuffer2 plain = new ByteBuffer2();
				PacketCodec.EncodePackets(packets, plain);
				packets.Clear();
				ByteBuffer2 sessionKey = new ByteBuffer2();
				CreateSessionKeyPackets(packets, sessionKey);
				if (useIntegrityProtection)
				{
					SymmetricallyEncryptedIntegrityPacket protectedPacket = new SymmetricallyEncryptedIntegrityPacket();
					protectedPacket.EncryptData(sessionKey.GetBuffer(), sessionKey.CountBytes(), algorithm, plain.GetBuffer(), plain.CountBytes());
					packets.Add(protectedPacket);
				}
				else
				{
					SymmetricallyEncryptedPacket encryptedPacket = new SymmetricallyEncryptedPacket();
					encryptedPacket.EncryptData(sessionKey.GetBuffer(), sessionKey.CountBytes(), algorithm, plain.GetBuffer(), plain.CountBytes());
					packets.Add(encryptedPacket);
				}
			}
		}

		/// <summary>
		/// With a passphrase, one symmetric session-key packet is made, its DecryptSessionKey call
		/// is given the passphrase and sessionKey, and recipient keys are not used. Otherwise a
		/// random key of GetKeySizeBits/8 bytes is made, for example 16 bytes for a 128-bit cipher.
		/// One session-key packet carrying that key is added for each key that has a public or
		/// secret key; with none, error 123.
		/// </summary>
		private void CreateSessionKeyPackets(ObjectList packets, ByteBuffer2 sessionKey)
		{
			byte algorithm = PgpHelper.ParseSymmetricAlgorithm(GetEffectiveEncryptionAlgorithm());
			if (!PgpHelper.IsNullOrEmpty(GetPassphrase()))
			{
				SymmetricKeyEncryptedSessionKeyPacket symmetricPacket = new SymmetricKeyEncryptedSessionKeyPacket();
				symmetricPacket.SetSymmetricAlgorithm(algorithm);
				symmetricPacket.DecryptSessionKey(GetPassphrase(), sessionKey);
				packets.Add(symmetricPacket);
				return;
			}
			int keyLength = PgpHelper.GetKeySizeBits(algorithm) / 8;
			sessionKey.Reset();
			PgpHelper.AppendRandomBytes(sessionKey, keyLength);
			ObjectList keys = encryptionKeys;
			int recipientCount = 0;
			for (int i = 0; i < keys.Size(); i++)
			{
				PgpKeyEditor key = (PgpKeyEditor)keys.Get(i);
				if (key.HasPublicKey() || key.HasSecretKey())
				{
					recipientCount++;
					EncryptedSessionKeyPacket sessionKeyPacket = new EncryptedSessionKeyPacket();
					sessionKeyPacket.SetSymmetricAlgorithm(algorithm);
					sessionKeyPacket.SetSessionKey(sessionKey.GetBuffer(), sessionKey.CountBytes());
					key.AddPublicKeyRevocation(sessionKeyPacket);
					packets.Add(sessionKeyPacket);
				}
			}
			if (recipientCount == 0)
			{
				throw new CodedException(123, "An encryption key was not specified.");
			}
		}

		/// <summary>
		/// Two passes over publicKeys. The first looks for a key for which
		/// HasRevocationCertificate(keyId) is true and a public key is available. The second
		/// searches, by id, the key ring of each entry whose query user id is exactly "*". The
		/// first match in either pass wins; null leads to status 2 in VerifySignaturePacket.
		/// </summary>
		private PgpKeyEditor FindVerificationKey(string keyId)
		{
			ObjectList keys = publicKeys;
			for (int i = 0; i < keys.Size(); i++)
			{
				PgpKeyEditor key = (PgpKeyEditor)keys.Get(i);
				if (key.HasRevocationCertificate(keyId) && key.GetOrCreatePublicKey() != null)
				{
					return key;
				}
			}
			ByteBuffer2 userId = new ByteBuffer2();
			for (int j = 0; j < keys.Size(); j++)
			{
				PgpKeyEditor key = (PgpKeyEditor)keys.Get(j);
				userId.SetText(key.GetQueryUserId());
				if (userId.TextEquals("*"))
				{
					key = key.FindKeyRingByUserId(keyId);
					if (key != null && key.GetOrCreatePublicKey() != null)
					{
						return key;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Same two-pass search over secretKeys, but requiring a secret key. The key-ring pass runs
		/// only when searchKeyRings is true, which lets the decrypt methods save the wider search
		/// for their second pass.
		/// </summary>
		private PgpKeyEditor FindDecryptionKey(string keyId, bool searchKeyRings)
		{
			ObjectList keys = secretKeys;
			for (int i = 0; i < keys.Size(); i++)
			{
				PgpKeyEditor key = (PgpKeyEditor)keys.Get(i);
				if (key.HasRevocationCertificate(keyId) && key.HasSecretKey())
				{
					return key;
				}
			}
			if (!searchKeyRings)
			{
				return null;
			}
			ByteBuffer2 userId = new ByteBuffer2();
			for (int j = 0; j < keys.Size(); j++)
			{
				PgpKeyEditor key = (PgpKeyEditor)keys.Get(j);
				userId.SetText(key.GetQueryUserId());
				if (userId.TextEquals("*"))
				{
					key = key.FindKeyRingByUserId(keyId);
					if (key != null && key.HasSecretKey())
					{
						return key;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// The log helpers pass messages to LogMessage only at or above their level: info 1,
		/// verbose 2, debug 3.
		/// </summary>
		private void LogInfo(string message)
		{
			if (logLevel >= 1)
			{
				LogMessage(message);
			}
		}

		private void LogVerbose(string message)
		{
			if (logLevel >= 2)
			{
				LogMessage(message);
			}
		}

		private void LogDebug(string message)
		{
			if (logLevel >= 3)
			{
				LogMessage(message);
			}
		}

		/// <summary>
		/// Packet dumps appear from level 2, with full detail from level 3.
		/// </summary>
		private void LogPackets(ObjectList packets)
		{
			if (logLevel >= 2)
			{
				ByteBuffer2 message = new ByteBuffer2();
				PgpPacket.WriteAllPackets(message, packets, logLevel >= 3);
				LogMessage(message.GetText());
			}
		}

		private void LogPacket(PgpPacket packet)
		{
			if (logLevel >= 2)
			{
				LogMessage((logLevel >= 3) ? packet.ToString() : packet.GetSummary());
			}
		}

		/// <summary>
		/// Adds bytes to the running total and returns the percentage capped at 100, or -1 when the
		/// size is unknown. With 50 of 200 bytes done it returns 25. An input that grows past its
		/// first Available() value stays at 100.
		/// </summary>
		private int UpdateProgress(long bytes)
		{
			processedBytes += bytes;
			int percent = -1;
			if (totalBytes > 0)
			{
				percent = (int)(processedBytes * 100 / totalBytes);
				if (percent > 100)
				{
					percent = 100;
				}
			}
			return percent;
		}

		private void ApplyAutoSelectFlags(int flags)
		{
			autoSelectCompression = (flags & 1) == 1;
			autoSelectEncryption = (flags & 2) == 2;
			autoSelectHash = (flags & 4) == 4;
		}

		/// <summary>
		/// Operation 8 is never checked. A decrypt (5 or 7) with requireEncryption fails with 143
		/// if nothing was decrypted. A verify (6 or 7) with requireSignature fails with 142 if no
		/// signature was found valid.
		/// </summary>
		private void CheckRequirements(int mode)
		{
			if ((mode == 5 || mode == 7) && requireEncryption && !messageDecrypted)
			{
				throw new CodedException(143, "The message is not encrypted.");
			}
			if ((mode == 6 || mode == 7) && requireSignature && !signatureVerified)
			{
				throw new CodedException(142, "The message is not signed.");
			}
		}

		/// <summary>
		/// Passphrase requests that arrive through the base class go to RequestPassphrase.
		/// </summary>
		public override void WriteCertificate(string keyUser, string keyId, string[] passphrases)
		{
			RequestPassphrase(keyUser, keyId, passphrases);
		}

		/// <summary>
		/// Used when input comes from progress events. It fires a read-direction progress event,
		/// then moves whatever inputMessage holds into target and empties it. Nothing happens once
		/// readFinished is set, and it throws if ReadFromProgressEvent is off.
		/// </summary>
		public void ReportReadProgress(ByteBuffer2 target)
		{
			if (!readFinished)
			{
				if (!readFromProgressEvent)
				{
					throw new CodedException(AuthenticatorSettings.b, "ReadFromProgressEvent is false, should not happen");
				}
				bool[] finished = new bool[1] { readFinished };
				int percent = UpdateProgress(0L);
				FireProgress(processedBytes, percent, 1, finished);
				target.AppendBuffer(inputMessage);
				inputMessage.Reset();
			}
		}

		/// <summary>
		/// Stores the chunk in outputMessage and fires a write-direction event when due; an empty
		/// chunk counts as finished and forces the event. outputMessage is cleared only after an
		/// event has fired.
		/// </summary>
		public void ReportWriteProgress(ByteBuffer2 data)
		{
			if (!writeToProgressEvent)
			{
				throw new CodedException(AuthenticatorSettings.b, "WriteToProgressEvent is false, should not happen");
			}
			outputMessage.SetFromStart(data.GetBuffer(), data.CountBytes());
			bool[] finished = new bool[1] { data.CountBytes() <= 0 };
			int percent = UpdateProgress(0L);
			if (ReportProgressIfDue(outputMessage.CountBytes(), processedBytes, percent, 2, finished))
			{
				outputMessage.Reset();
			}
		}

		/// <summary>
		/// Reads in 128 KiB chunks until ReadOrMinusOne returns 0 or less; I/O errors become error
		/// 115.
		/// </summary>
		private static void ReadAll(ByteStream stream, ByteBuffer2 target)
		{
			int count = 0;
			byte[] buffer = new byte[131072];
			try
			{
				while ((count = stream.ReadOrMinusOne(buffer)) > 0)
				{
					target.SetFromStart(buffer, count);
				}
			}
			catch (System.IO.IOException ex)
			{
				throw new CodedException(115, "An I/O exception has occurred: " + CodedException.GetMessage(ex));
			}
		}

		/// <summary>
		/// The key id is trimmed with PgpHelper.TrimBuffer before it reaches the callback, while
		/// the log line shows it untrimmed; the other Report methods below do the same.
		/// </summary>
		public void RequestPassphrase(string keyUser, string keyId, string[] passphrases)
		{
			ByteBuffer2 trimmedId = new ByteBuffer2();
			ByteBuffer2 message = new ByteBuffer2();
			message.SetText("Trying passphrase for key(");
			message.AppendString(keyUser);
			message.AppendString(", id=");
			message.AppendString(keyId);
			message.AppendString(")");
			LogVerbose(message.GetText());
			trimmedId.SetText(keyId);
			PgpHelper.TrimBuffer(trimmedId);
			FirePassphrase(keyUser, trimmedId.GetText(), passphrases);
		}

		public void ReportRecipient(string keyId, string publicKeyAlgorithm)
		{
			ByteBuffer2 trimmedId = new ByteBuffer2();
			ByteBuffer2 message = new ByteBuffer2();
			message.SetText("Found recipient info. Key id is \"");
			message.AppendString(keyId);
			message.AppendString("\", public key algorithm is \"");
			message.AppendString(publicKeyAlgorithm);
			message.AppendString("\"");
			LogVerbose(message.GetText());
			trimmedId.SetText(keyId);
			PgpHelper.TrimBuffer(trimmedId);
			FireRecipientInfo(trimmedId.GetText(), publicKeyAlgorithm);
		}

		public void ReportSignatureInfo(string keyId, string signingAlgorithm, string publicKeyAlgorithm)
		{
			ByteBuffer2 trimmedId = new ByteBuffer2();
			ByteBuffer2 message = new ByteBuffer2();
			message.SetText("Found signature info. Key id is \"");
			message.AppendString(keyId);
			message.AppendString("\", signing algorithm is \"");
			message.AppendString(signingAlgorithm);
			message.AppendString("\", public key algorithm is \"");
			message.AppendString(publicKeyAlgorithm);
			message.AppendString("\"");
			LogVerbose(message.GetText());
			trimmedId.SetText(keyId);
			PgpHelper.TrimBuffer(trimmedId);
			FireSignatureInfo(trimmedId.GetText(), signingAlgorithm, publicKeyAlgorithm);
		}

		/// <summary>
		/// Only status 0 sets signatureVerified; other values are logged and reported without
		/// changing it.
		/// </summary>
		public void ReportSignatureStatus(string keyId, int status)
		{
			ByteBuffer2 trimmedId = new ByteBuffer2();
			ByteBuffer2 message = new ByteBuffer2();
			message.SetText("The signature of key(id=");
			message.AppendString(keyId);
			message.AppendString(") ");
			switch (status)
			{
			case 0:
				message.AppendString("verification succeeded");
				signatureVerified = true;
				break;
			case 1:
				message.AppendString("verification failed");
				break;
			case 2:
				message.AppendString("required key could not be found");
				break;
			}
			LogVerbose(message.GetText());
			trimmedId.SetText(keyId);
			PgpHelper.TrimBuffer(trimmedId);
			SignatureResult(trimmedId.GetText(), status);
		}

		/// <summary>
		/// Errors are logged at info level and then passed to OnError, which forwards them to the
		/// callbacks.
		/// </summary>
		public void ReportError(int code, string text)
		{
			ByteBuffer2 message = new ByteBuffer2();
			message.SetText("Error[");
			message.AppendNumber(code);
			message.AppendString("]: ");
			message.AppendString(text);
			LogInfo(message.GetText());
			OnError(code, text);
		}

		/// <summary>
		/// Gathers bytes until progressThreshold is reached, then fires and starts over; reaching
		/// 100 percent or a finished flag fires at once. With a threshold of 65536 and 128 KiB
		/// reads, every read fires; with 0, every call fires.
		/// </summary>
		private bool ReportProgressIfDue(long bytes, long processed, int percent, int direction, bool[] finished)
		{
			pendingBytes += bytes;
			if (pendingBytes >= progressThreshold || percent >= 100 || finished[0])
			{
				FireProgress(processed, percent, direction, finished);
				pendingBytes = 0L;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Counts processed bytes for the data direction. Counts of 0 or less are ignored, so the
		/// end-of-stream -1 never fires an event.
		/// </summary>
		public void ReportBytes(long bytes)
		{
			if (bytes > 0)
			{
				bool[] finished = new bool[1];
				int percent = UpdateProgress(bytes);
				ReportProgressIfDue(bytes, processedBytes, percent, 0, finished);
			}
		}

		/// <summary>
		/// Each forwarder from here on does nothing when the owner did not implement IPgpCallbacks.
		/// </summary>
		public override void OnError(int code, string text)
		{
			if (callbacks != null)
			{
				callbacks.nf(code, text);
			}
		}

		public void FirePassphrase(string keyUser, string keyId, string[] passphrases)
		{
			if (callbacks != null)
			{
				callbacks.Rq(keyUser, keyId, passphrases);
			}
		}

		public void FireRecipientInfo(string keyId, string publicKeyAlgorithm)
		{
			if (callbacks != null)
			{
				callbacks.nV(keyId, publicKeyAlgorithm);
			}
		}

		public void FireSignatureInfo(string keyId, string signingAlgorithm, string publicKeyAlgorithm)
		{
			if (callbacks != null)
			{
				callbacks.Rf(keyId, signingAlgorithm, publicKeyAlgorithm);
			}
		}

		public void SignatureResult(string keyId, int status)
		{
			if (callbacks != null)
			{
				callbacks.na(keyId, status);
			}
		}

		/// <summary>
		/// All log output ends here, so without callbacks logging is silent at every level.
		/// </summary>
		public void LogMessage(string message)
		{
			if (callbacks != null)
			{
				callbacks.nz(message);
			}
		}

		public void FireProgress(long processed, int percent, int direction, bool[] finished)
		{
			if (callbacks != null)
			{
				callbacks.X(processed, percent, direction, finished);
			}
		}
	}
}
