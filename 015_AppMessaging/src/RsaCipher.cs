/*
 * Performs RSA key generation, encryption-type operations and hash signing and verification over
 * configurable input and output, through an RsaEngineAdapter. Input comes from a caller stream, a
 * file path, an in-memory buffer or, for signing, a hash value already in dataBytes. SetDataBytes
 * clears the stream inputs, and the stream-input setters clear dataBytes. Each operation loads a
 * key into the engine, from an RsaKeyStore or, when the store is empty, from a certificate. It
 * then opens the streams, runs the engine and closes the streams in a finally block.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace App.Messaging
{
	internal sealed class RsaCipher : AuthenticatorSettings
	{
		private RsaEngineAdapter engine;

		private int hashAlgorithmIndex;

		private RsaKeyStore encryptionKey = new RsaKeyStore();

		private RsaKeyStore recipientKey = new RsaKeyStore();

		private RsaKeyStore signerKey = new RsaKeyStore();

		private CertificateHolder encryptionCertificate;

		private CertificateHolder signerCertificate;

		private CertificateHolder recipientCertificate;

		protected internal ByteStream inputSource;

		private ByteStream outputSink;

		private RsaComponentBase owner;

		protected internal BinaryBuffer resultBuffer = new BinaryBuffer();

		/// <summary>
		/// Holds the output of Sign and the value that Verify checks.
		/// </summary>
		private ByteBuffer2 signature = new ByteBuffer2();

		/// <summary>
		/// Holds either a hash value given by the caller or the digest produced by HashInput; Sign
		/// and Verify work on it.
		/// </summary>
		private ByteBuffer2 dataBytes = new ByteBuffer2();

		private ByteBuffer2 inputFile = new ByteBuffer2();

		private ByteBuffer2 outputFile = new ByteBuffer2();

		/// <summary>
		/// In-memory input, read through MemoryByteInputStream when neither a stream nor a file
		/// name is set.
		/// </summary>
		private BinaryBuffer inputData = new BinaryBuffer();

		/// <summary>
		/// Filled by CloseStreams from an owned MemoryOutputStream when no output file or sink was
		/// given.
		/// </summary>
		private ByteBuffer2 outputData = new ByteBuffer2();

		private bool useOaep;

		private bool overwrite;

		/// <summary>
		/// Exposed as Prehashed. When set, inputs are run through DecodeHexInto and results through
		/// ComputeHashBytes; see Encrypt, Decrypt, PrepareHash, SignCore and VerifyCore.
		/// </summary>
		private bool hexEncoded;

		private long totalBytes;

		private long processedBytes;

		private int keySize;

		private bool usePss;

		/// <summary>
		/// -1 by default; passed to the engine for signing and verifying, with no check here.
		/// </summary>
		private int saltLength;

		private bool checkDigestInfo;

		private ByteBuffer2 oaepParams = new ByteBuffer2();

		/// <summary>
		/// Exposed both as DigestAlgorithm and as the MGF1HashAlgorithm option; the constructor
		/// sets it to SHA256 and ResetState does not touch it.
		/// </summary>
		private ByteBuffer2 mgfHashAlgorithm = new ByteBuffer2();

		private bool closeInput;

		private bool closeOutput;

		private bool closeInputAfterProcessing = true;

		private bool closeOutputAfterProcessing = true;

		public RsaCipher(object component, object settings)
			: base(settings)
		{
			if (component is RsaComponentBase)
			{
				owner = (RsaComponentBase)component;
			}
			keySize = 1024;
			// The engine must exist before ResetState runs, because ResetState calls engine.Reset.
			engine = new RsaEngineAdapter(SignatureHelpers.ParseCertificate("rsa"), keySize);
			// saltLength, usePss, checkDigestInfo and the MGF hash are set outside ResetState, so
			// Reset keeps their current values.
			saltLength = -1;
			usePss = false;
			checkDigestInfo = true;
			ResetState();
			mgfHashAlgorithm.SetText("SHA256");
		}

		public byte[] GetDataBytes()
		{
			return dataBytes.GetBytes();
		}

		/// <summary>
		/// Switching to a given hash value drops any stream, file or in-memory input, so
		/// PrepareHash uses dataBytes directly.
		/// </summary>
		public void SetDataBytes(byte[] value)
		{
			inputSource = null;
			inputData.Clear();
			inputFile.Clear();
			dataBytes.SetBytes(value);
		}

		public byte[] GetSignatureBytes()
		{
			return signature.GetBytes();
		}

		public void SetSignatureBytes(byte[] value)
		{
			signature.SetBytes(value);
		}

		public int GetHashAlgorithmIndex()
		{
			return hashAlgorithmIndex;
		}

		public void SetHashAlgorithmIndex(int value)
		{
			hashAlgorithmIndex = value;
		}

		public bool GetUseOaep()
		{
			return useOaep;
		}

		public void SetUseOaep(bool value)
		{
			useOaep = value;
		}

		public bool GetUsePss()
		{
			return usePss;
		}

		public void SetUsePss(bool value)
		{
			usePss = value;
		}

		public byte[] GetInputData()
		{
			return inputData.GetBytes();
		}

		public void SetInputData(byte[] value)
		{
			dataBytes.Clear();
			inputData.SetBytes(value);
		}

		public byte[] GetOutputData()
		{
			return outputData.GetBytes();
		}

		public string GetInputText()
		{
			return inputFile.GetText();
		}

		public void SetInputText(string value)
		{
			dataBytes.Clear();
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

		public bool GetOverwriteOutput()
		{
			return overwrite;
		}

		public void SetOverwriteOutput(bool value)
		{
			overwrite = value;
		}

		public bool GetPrehashed()
		{
			return hexEncoded;
		}

		public void SetPrehashed(bool value)
		{
			hexEncoded = value;
		}

		public string GetDigestAlgorithm()
		{
			return mgfHashAlgorithm.GetText();
		}

		public void SetDigestAlgorithm(string value)
		{
			mgfHashAlgorithm.SetText(value);
		}

		public string GetOaepParameters()
		{
			return oaepParams.GetText();
		}

		public void SetOaepParameters(string value)
		{
			oaepParams.SetText(value);
		}

		public void SetEncryptionCertificate(CertificateHolder value)
		{
			encryptionCertificate = value;
		}

		public CertificateHolder GetEncryptionCertificate()
		{
			return encryptionCertificate;
		}

		public void SetSignerCertificate(CertificateHolder value)
		{
			signerCertificate = value;
		}

		public CertificateHolder GetSignerCertificate()
		{
			return signerCertificate;
		}

		public void SetRecipientCertificate(CertificateHolder value)
		{
			recipientCertificate = value;
		}

		public CertificateHolder GetRecipientCertificate()
		{
			return recipientCertificate;
		}

		public RsaKeyStore GetEncryptionKeyParams()
		{
			return encryptionKey;
		}

		public void SetEncryptionKeyParams(RsaKeyStore value)
		{
			encryptionKey = value;
		}

		public RsaKeyStore GetSignerKeyParams()
		{
			return signerKey;
		}

		public void SetSignerKeyParams(RsaKeyStore value)
		{
			signerKey = value;
		}

		public RsaKeyStore GetRecipientKeyParams()
		{
			return recipientKey;
		}

		public void SetRecipientKeyParams(RsaKeyStore value)
		{
			recipientKey = value;
		}

		/// <summary>
		/// Matches option names in order. Getters return text, setters return an empty string, and
		/// names not matched here go to the base class. SaltLength and KeySize are stored without
		/// validation.
		/// </summary>
		protected internal override string ProcessOption(ConfigRequest request)
		{
			if (request.IsNamed("UseOAEP"))
			{
				if (request.IsGet())
				{
					return useOaep.ToString();
				}
				useOaep = request.GetBool();
			}
			else if (request.IsNamed("UsePSS"))
			{
				if (request.IsGet())
				{
					return usePss.ToString();
				}
				usePss = request.GetBool();
			}
			else if (request.IsNamed("SaltLength"))
			{
				if (request.IsGet())
				{
					return saltLength + "";
				}
				saltLength = request.GetInt();
			}
			else if (request.IsNamed("KeySize"))
			{
				if (request.IsGet())
				{
					return keySize + "";
				}
				keySize = request.GetInt();
			}
			else
			{
				if (request.IsNamed("ExchangeAlgorithm") && request.IsGet())
				{
					return "RSA-PKCS1-KeyEx";
				}
				if (request.IsNamed("SignatureAlgorithm") && request.IsGet())
				{
					return "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
				}
				if (request.IsNamed("CloseInputStreamAfterProcessing"))
				{
					if (request.IsGet())
					{
						return closeInputAfterProcessing.ToString();
					}
					closeInputAfterProcessing = request.GetBool();
				}
				else if (request.IsNamed("CloseOutputStreamAfterProcessing"))
				{
					if (request.IsGet())
					{
						return closeOutputAfterProcessing.ToString();
					}
					closeOutputAfterProcessing = request.GetBool();
				}
				else if (request.IsNamed("KeyFormat"))
				{
					if (request.IsGet())
					{
						return encryptionKey.GetExportMode() + "";
					}
					// The same export mode is applied to all three key stores, but a get reads
					// only the encryption key's mode.
					encryptionKey.SetExportMode(request.GetInt());
					signerKey.SetExportMode(request.GetInt());
					recipientKey.SetExportMode(request.GetInt());
				}
				else if (request.IsNamed("UseFIPSCompliantAPI"))
				{
					if (request.IsGet())
					{
						return base.ProcessOption(request);
					}
					// The engine is rebuilt with the current keySize only when the value actually
					// changes.
					if (AuthenticatorSettings.UseFipsApi != request.GetBool())
					{
						base.ProcessOption(request);
						engine = new RsaEngineAdapter(SignatureHelpers.ParseCertificate("rsa"), keySize);
					}
				}
				else if (request.IsNamed("MGF1HashAlgorithm"))
				{
					if (request.IsGet())
					{
						return GetDigestAlgorithm();
					}
					SetDigestAlgorithm(request.GetString());
				}
				else if (request.IsNamed("OAEPparams"))
				{
					if (request.IsGet())
					{
						return GetOaepParameters();
					}
					SetOaepParameters(request.GetString());
				}
				else if (request.IsNamed("CheckDigestInfo"))
				{
					if (request.IsGet())
					{
						return checkDigestInfo.ToString();
					}
					checkDigestInfo = request.GetBool();
				}
				else
				{
					return base.ProcessOption(request);
				}
			}
			return "";
		}

		/// <summary>
		/// Resizes the engine to the KeySize option, resets it, and imports the exported private
		/// parameters into the encryption key store.
		/// </summary>
		public void GenerateKey()
		{
			try
			{
				SetEngineKeySize(keySize);
				engine.Reset();
				RSAParameters key = engine.ExportRsaParameters(true, false);
				encryptionKey.ImportPrivateParameters(key);
			}
			catch (CryptoException ex)
			{
				throw new CodedException(ex);
			}
		}

		public void Reset()
		{
			ResetState();
		}

		/// <summary>
		/// Loads the encryption key before opening streams, so a missing key fails before any
		/// output file is created. The whole input is read into memory and passed to
		/// engine.DecryptData.
		/// </summary>
		public void Encrypt()
		{
			ByteBuffer2 input = new ByteBuffer2();
			ByteBuffer2 output = new ByteBuffer2();
			string algorithm = SignatureHelpers.GetHashName(hashAlgorithmIndex);
			ByteBuffer2 label = new ByteBuffer2();
			// An OAEP label is decoded only when OAEP is on and OAEPparams is non-empty; otherwise
			// an empty label is passed.
			if (useOaep && oaepParams.Length() > 0)
			{
				SignatureHelpers.DecodeHexInto(oaepParams.GetText(), label);
			}
			LoadPrivateKey();
			OpenStreams();
			try
			{
				ReadAll(input);
				// With Prehashed set, the input text is decoded with DecodeHexInto, and the
				// decoded bytes replace it before the engine call.
				if (hexEncoded)
				{
					SignatureHelpers.DecodeHexInto(input.GetText(), output);
					input.SetRange(output.GetBytes(), output.Length());
					output.Clear();
				}
				output.Assign(engine.DecryptData(input.GetBytes(), useOaep, label.GetBytes(), algorithm, mgfHashAlgorithm.GetText()));
				outputSink.Write(output.GetBytes());
			}
			catch (IOException ex)
			{
				throw new CodedException(104, "An I/O exception has occurred: " + CodedException.GetMessage(ex));
			}
			catch (CryptoException ex2)
			{
				throw new CodedException(ex2);
			}
			finally
			{
				CloseStreams();
			}
		}

		/// <summary>
		/// Uses the recipient key or certificate with engine.EncryptData. With Prehashed set, the
		/// result passes through ComputeHashBytes before it is written.
		/// </summary>
		public void Decrypt()
		{
			ByteBuffer2 input = new ByteBuffer2();
			ByteBuffer2 output = new ByteBuffer2();
			string algorithm = SignatureHelpers.GetHashName(hashAlgorithmIndex);
			ByteBuffer2 label = new ByteBuffer2();
			if (useOaep && oaepParams.Length() > 0)
			{
				SignatureHelpers.DecodeHexInto(oaepParams.GetText(), label);
			}
			LoadPublicKey(true);
			OpenStreams();
			try
			{
				ReadAll(input);
				output.Assign(engine.EncryptData(input.GetBytes(), useOaep, label.GetBytes(), algorithm, mgfHashAlgorithm.GetText()));
				if (hexEncoded)
				{
					input.SetRange(output.GetBytes(), output.Length());
					output.Clear();
					SignatureHelpers.ComputeHashBytes(input.GetBytes(), input.Length(), output);
				}
				outputSink.Write(output.GetBytes());
			}
			catch (IOException ex)
			{
				throw new CodedException(104, "An I/O exception has occurred: " + CodedException.GetMessage(ex));
			}
			catch (CryptoException ex2)
			{
				throw new CodedException(ex2);
			}
			finally
			{
				CloseStreams();
			}
		}

		/// <summary>
		/// PrepareHash must run first, so that dataBytes holds the digest that SignCore signs.
		/// </summary>
		public void Sign()
		{
			PrepareHash();
			SignCore();
		}

		public bool Verify()
		{
			PrepareHash();
			return VerifyCore();
		}

		public void SetInputSource(ByteStream source)
		{
			dataBytes.Clear();
			inputSource = source;
		}

		public void SetOutputSink(ByteStream sink)
		{
			outputSink = sink;
		}

		/// <summary>
		/// Clears the key stores, buffers and counters and closes owned streams, and sets the hash
		/// index back to 2. Certificates, keySize, the PSS settings, OAEP params, the MGF hash and
		/// the close flags keep their values.
		/// </summary>
		protected internal void ResetState()
		{
			engine.Reset();
			resultBuffer.Clear();
			encryptionKey.Reset();
			recipientKey.Reset();
			signerKey.Reset();
			dataBytes.Clear();
			signature.Clear();
			inputData.Clear();
			outputData.Clear();
			inputFile.Clear();
			outputFile.Clear();
			CloseStreams();
			hashAlgorithmIndex = 2;
			useOaep = false;
			overwrite = false;
			hexEncoded = false;
			totalBytes = 0L;
			processedBytes = 0L;
		}

		/// <summary>
		/// A non-empty key store takes priority over the certificate. After the import, keySize is
		/// read back from the engine, so the KeySize option reports the loaded key's size.
		/// </summary>
		private void LoadPrivateKey()
		{
			bool hasCertificate = encryptionCertificate != null;
			if (encryptionKey.IsEmpty() && !hasCertificate)
			{
				throw new CodedException(102, "No Key specified.");
			}
			RSAParameters parameters = default(RSAParameters);
			if (hasCertificate && encryptionKey.IsEmpty())
			{
				parameters = GetCertificateParameters(encryptionCertificate, false);
			}
			else
			{
				encryptionKey.ExportPrivateParameters(ref parameters);
			}
			try
			{
				engine.ImportRsaParameters(parameters);
			}
			catch (CryptoException ex)
			{
				throw new CodedException(ex);
			}
			keySize = engine.GetKeySize();
		}

		/// <summary>
		/// forRecipient picks the recipient key or certificate, and otherwise the signer's. As in
		/// LoadPrivateKey, the store wins when it is not empty, and certificates are read
		/// public-only.
		/// </summary>
		private void LoadPublicKey(bool forRecipient)
		{
			bool hasSignerCertificate = signerCertificate != null;
			bool hasRecipientCertificate = recipientCertificate != null;
			if (forRecipient && recipientKey.IsEmpty() && !hasRecipientCertificate)
			{
				throw new CodedException(102, "No RecipientKey specified.");
			}
			if (!forRecipient && signerKey.IsEmpty() && !hasSignerCertificate)
			{
				throw new CodedException(102, "No SignerKey specified.");
			}
			RSAParameters parameters = default(RSAParameters);
			if (forRecipient)
			{
				if (hasRecipientCertificate && recipientKey.IsEmpty())
				{
					parameters = GetCertificateParameters(recipientCertificate, true);
				}
				else
				{
					recipientKey.ExportPrivateParameters(ref parameters);
				}
			}
			else if (hasSignerCertificate && signerKey.IsEmpty())
			{
				parameters = GetCertificateParameters(signerCertificate, true);
			}
			else
			{
				signerKey.ExportPrivateParameters(ref parameters);
			}
			try
			{
				engine.ImportRsaParameters(parameters);
			}
			catch (CryptoException ex)
			{
				throw new CodedException(ex);
			}
			keySize = engine.GetKeySize();
		}

		/// <summary>
		/// Any stream, file or in-memory input causes a fresh hash into dataBytes. When none of
		/// them is set, dataBytes must already hold a value, or code 113 is thrown.
		/// </summary>
		private void PrepareHash()
		{
			if (inputFile.Length() > 0 || inputData.Length() > 0 || inputSource != null)
			{
				HashInput(dataBytes);
				if (hexEncoded)
				{
					ByteBuffer2 encoded = new ByteBuffer2();
					SignatureHelpers.ComputeHashBytes(dataBytes.GetBytes(), dataBytes.Length(), encoded);
					dataBytes.SetRange(encoded.GetBytes(), encoded.Length());
				}
			}
			else if (dataBytes.Length() <= 0)
			{
				throw new CodedException(113, "Input data or HashValue must be specified.");
			}
		}

		/// <summary>
		/// Any failure while reading or normalizing the certificate parameters becomes code 121.
		/// </summary>
		private RSAParameters GetCertificateParameters(CertificateHolder certificate, bool publicOnly)
		{
			try
			{
				RSAParameters rsaParameters = (RSAParameters)KeyCodec.GetRsaParameters(certificate, publicOnly);
				KeyCodec.NormalizeParameters(ref rsaParameters);
				return rsaParameters;
			}
			catch (Exception)
			{
				throw new CodedException(121, "The specified certificate is not suitable for this operation.");
			}
		}

		/// <summary>
		/// Prepares both ends and records in closeInput and closeOutput which ones it owns, for
		/// CloseStreams. Owned input is a file when a name is set, and otherwise the in-memory
		/// data. Owned output is a file when a name is set, and otherwise a MemoryOutputStream.
		/// Caller streams are closed only as the CloseInputStreamAfterProcessing and
		/// CloseOutputStreamAfterProcessing options say.
		/// </summary>
		private void OpenStreams()
		{
			totalBytes = (processedBytes = 0L);
			// Applies only to an owned output file; throws 111 when SignatureHelpers.IsWellFormed
			// reports true for the name and Overwrite is off.
			if (outputSink == null && outputFile.Length() > 0 && !overwrite && SignatureHelpers.IsWellFormed(outputFile.GetText()))
			{
				throw new CodedException(111, "OutputFile already exists and Overwrite is False.");
			}
			closeInput = (closeOutput = false);
			if (inputSource == null)
			{
				closeInput = true;
				if (inputFile.Length() > 0)
				{
					try
					{
						inputSource = new FileInputStream(inputFile.GetText());
					}
					catch (FileNotFoundException ex)
					{
						throw new CodedException(305, "An I/O exception has occurred: " + CodedException.GetMessage(ex));
					}
				}
				else
				{
					inputSource = new MemoryByteInputStream(inputData.GetBytes());
				}
			}
			else
			{
				closeInput = closeInputAfterProcessing;
			}
			try
			{
				totalBytes = inputSource.GetLength();
			}
			catch (IOException)
			{
				// An unknown length gives -1, and progress is then reported as -1 percent.
				totalBytes = -1L;
			}
			if (outputSink == null)
			{
				closeOutput = true;
				if (outputFile.Length() > 0)
				{
					try
					{
						outputSink = new FileOutputStream(outputFile.GetText());
					}
					catch (FileNotFoundException ex2)
					{
						throw new CodedException(306, "An I/O exception has occurred: " + CodedException.GetMessage(ex2));
					}
				}
				else
				{
					outputSink = new MemoryOutputStream();
				}
			}
			else
			{
				closeOutput = closeOutputAfterProcessing;
			}
		}

		/// <summary>
		/// Owned stream fields are nulled after closing, so the next OpenStreams rebuilds them from
		/// the current file names or buffers.
		/// </summary>
		private void CloseStreams()
		{
			try
			{
				if (closeInput && inputSource != null)
				{
					inputSource.Close();
					inputSource = null;
				}
				if (closeOutput && outputSink != null)
				{
					if (outputSink is MemoryOutputStream)
					{
						// This copy is the only place where a memory result reaches GetOutputData.
						outputData.SetBytes(((MemoryOutputStream)outputSink).ToArray());
					}
					outputSink.Close();
					outputSink = null;
				}
			}
			catch (IOException)
			{
				throw new CodedException(304, "Error writing data.");
			}
		}

		/// <summary>
		/// Streams the input in 262144-byte chunks through the hash chosen by hashAlgorithmIndex,
		/// reporting progress, then ends with an empty final block. It calls OpenStreams, which
		/// also prepares an output sink, so a set OutputFile is subject to the overwrite check
		/// during Sign and Verify too.
		/// </summary>
		private void HashInput(ByteBuffer2 target)
		{
			string algorithm = SignatureHelpers.GetHashName(hashAlgorithmIndex);
			byte[] array = new byte[262144];
			int num = 0;
			OpenStreams();
			try
			{
				HashAlgorithmBase hashAlgorithm = CryptographyHelper.CreateHashAlgorithm(algorithm);
				do
				{
					num = inputSource.Read(array);
					if (num > 0)
					{
						SignatureHelpers.ProcessCipher(hashAlgorithm, array, num, false, target);
					}
					UpdateProgress(num);
				}
				while (num > 0);
				SignatureHelpers.ProcessCipher(hashAlgorithm, AuthenticatorSettings.EmptyBytes, 0, true, target);
			}
			catch (IOException ex)
			{
				throw new CodedException(104, "An I/O exception has occurred: " + CodedException.GetMessage(ex));
			}
			catch (CryptoException ex2)
			{
				throw new CodedException(106, CodedException.GetMessage(ex2));
			}
			finally
			{
				CloseStreams();
			}
		}

		private void SignCore()
		{
			string algorithm = SignatureHelpers.GetHashName(hashAlgorithmIndex);
			LoadPrivateKey();
			signature.Clear();
			try
			{
				// With Prehashed set, the dataBytes text is decoded before signing, and the
				// signature passes through ComputeHashBytes; VerifyCore decodes both values in the
				// same way.
				if (hexEncoded)
				{
					ByteBuffer2 raw = new ByteBuffer2();
					ByteBuffer2 hash = new ByteBuffer2();
					SignatureHelpers.DecodeHexInto(dataBytes.GetText(), hash);
					raw.SetBytes(engine.SignHash(hash.GetBytes(), algorithm, usePss, saltLength));
					SignatureHelpers.ComputeHashBytes(raw.GetBytes(), raw.Length(), signature);
				}
				else
				{
					signature.SetBytes(engine.SignHash(dataBytes.GetBytes(), algorithm, usePss, saltLength));
				}
			}
			catch (CryptoException ex)
			{
				throw new CodedException(ex);
			}
		}

		/// <summary>
		/// The key is loaded before the signature check, so a missing signer key reports 102 ahead
		/// of 124.
		/// </summary>
		private bool VerifyCore()
		{
			string algorithm = SignatureHelpers.GetHashName(hashAlgorithmIndex);
			ByteBuffer2 hash = new ByteBuffer2();
			ByteBuffer2 signatureValue = new ByteBuffer2();
			LoadPublicKey(false);
			if (signature.Length() <= 0)
			{
				throw new CodedException(124, "HashSignature must be specified.");
			}
			if (hexEncoded)
			{
				SignatureHelpers.DecodeHexInto(signature.GetText(), signatureValue);
				SignatureHelpers.DecodeHexInto(dataBytes.GetText(), hash);
			}
			else
			{
				hash.SetRange(dataBytes.GetBytes(), dataBytes.Length());
				signatureValue.SetRange(signature.GetBytes(), signature.Length());
			}
			try
			{
				return engine.VerifyHash(hash.GetBytes(), algorithm, signatureValue.GetBytes(), usePss, saltLength, checkDigestInfo);
			}
			catch (CryptoException ex)
			{
				throw new CodedException(ex);
			}
		}

		/// <summary>
		/// Collects the whole input in memory; unlike HashInput, it reports no progress.
		/// </summary>
		private void ReadAll(ByteBuffer2 target)
		{
			byte[] array = new byte[262144];
			int num = 0;
			do
			{
				num = inputSource.Read(array);
				if (num > 0)
				{
					target.Append(array, num);
				}
			}
			while (num > 0);
		}

		private void SetEngineKeySize(int size)
		{
			engine.SetKeySize(size);
		}

		/// <summary>
		/// Counts only positive reads. The percent is processed * 100 / total, capped at 100; for
		/// example, 524288 of 1048576 gives 50. It is -1 when the total is unknown.
		/// </summary>
		public void UpdateProgress(long count)
		{
			if (count <= 0)
			{
				return;
			}
			processedBytes += count;
			long num = -1L;
			if (totalBytes > 0)
			{
				num = processedBytes * 100 / totalBytes;
				if (num > 100)
				{
					num = 100L;
				}
			}
			ReportProgress(processedBytes, (int)num);
		}

		/// <summary>
		/// Errors and progress are dropped when the component passed to the constructor was not an
		/// RsaComponentBase.
		/// </summary>
		public override void OnError(int code, string message)
		{
			if (owner != null)
			{
				owner.FireError(code, message);
			}
		}

		public void ReportProgress(long bytesProcessed, int percent)
		{
			if (owner != null)
			{
				owner.FireProgress(bytesProcessed, percent);
			}
		}
	}
}
