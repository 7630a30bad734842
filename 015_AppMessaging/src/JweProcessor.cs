/*
 * Encrypts and decrypts JWE tokens in compact serialization, keeping key and content settings in
 * one shared JweHeaderSet (jwe) and moving data through ByteStream objects. Encrypt, Decrypt and
 * ParseJwe each open streams with OpenStreams, run their core step and close with CloseStreams in
 * a finally block. Encryption checks that the key material for the chosen key algorithm is present
 * and dispatches on that algorithm to build the content key and encrypted key, then WriteCompact
 * emits the token. Decryption and parsing split the input with ParseSerialized and fill the header
 * from the protected header, and decryption then dispatches again to recover the plaintext.
 * Options that are not properties go through GetParameter by name, and parsed header members are
 * reported to an optional listener.
 */
using System;

namespace App.Messaging
{
	internal sealed class JweProcessor : AuthenticatorSettings
	{
		/// <summary>
		/// Stays null when the constructor's listenerObject does not implement IJweListener, and in
		/// that case every Notify method does nothing.
		/// </summary>
		protected internal IJweListener listener;

		private bool overwriteAllowed;

		private CertificateHolder recipientCertificate;

		/// <summary>
		/// Set by OpenStreams from inputStream.Available(), or to -1 when that call throws
		/// IOException; this field and bytesProcessed are zeroed at the start of each operation.
		/// </summary>
		private long inputLength;

		private long bytesProcessed;

		/// <summary>
		/// Set by SetKeyAlgorithm, and the next field by SetContentEncryptionAlgorithm;
		/// DecryptContent compares the parsed header against them only when strictValidation is on,
		/// and InitializeState sets both to 0.
		/// </summary>
		private int expectedKeyAlgorithm;

		private int expectedContentEncryption;

		/// <summary>
		/// CloseStreams reads these to decide which streams to close and drop; OpenStreams sets
		/// them to true for streams it creates itself and to the ...AfterProcess options for
		/// caller-supplied streams.
		/// </summary>
		private bool closeInput;

		private bool closeOutput;

		/// <summary>
		/// Passed to SignatureHelpers.EncodeBuffer to turn keyBytes into the key used by the direct
		/// and AES key-wrap algorithms.
		/// </summary>
		private int keyEncoding;

		private int serializationMethod;

		private int pbes2SaltLength;

		private int pbes2Count;

		private bool strictValidation;

		/// <summary>
		/// listenerObject is kept only when it implements IJweListener. The defaults set here are
		/// not touched by InitializeState, so ResetState keeps the serialization, key encoding,
		/// PBES2 and strict-validation settings.
		/// </summary>
		public JweProcessor(object listenerObject, object owner) : base (owner)
		{
			if (listenerObject is IJweListener)
			{
				listener = (IJweListener)listenerObject;
			}
			InitializeState();
			serializationMethod = 0;
			keyEncoding = 0;
			pbes2SaltLength = 16;
			pbes2Count = 1000;
			strictValidation = false;
		}

		/// <summary>
		/// Appends rather than replaces, so two calls concatenate; the buffer is read only when
		/// neither an input stream nor an input file path is set.
		/// </summary>
		public void SetPlaintext(byte[] value)
		{
			plaintext.Append(value);
		}

		public byte[] GetPlaintext()
		{
			return plaintext.GetBuffer();
		}

		public string GetInputFilePath()
		{
			return inputFilePath.GetText();
		}

		public void SetInputFilePath(string value)
		{
			inputFilePath.SetText(value);
		}

		public string GetOutputFilePath()
		{
			return outputFilePath.GetText();
		}

		public void SetOutputFilePath(string value)
		{
			outputFilePath.SetText(value);
		}

		/// <summary>
		/// Holds what an internally created MemoryOutputStream received, which CloseStreams appends
		/// here; after Decrypt with no output file or stream this is the decrypted plaintext. It
		/// keeps growing across operations until ResetState.
		/// </summary>
		public byte[] GetCiphertext()
		{
			return ciphertext.GetBuffer();
		}

		public string GetCiphertextString()
		{
			return ciphertext.GetText();
		}

		public string GetKeyId()
		{
			return ((JoseHeader)jwe.o).E();
		}

		public void SetKeyId(string value)
		{
			((JoseHeader)jwe.o).L(value);
		}

		public int GetCompressionAlgorithm()
		{
			string name = jwe.o.GetCompression();
			return CompressionFromName(name);
		}

		public void SetCompressionAlgorithm(int value)
		{
			string name = CompressionToName(value);
			jwe.o.SetCompression(name);
		}

		public byte[] GetEncryptedKey()
		{
			return jwe.s.F();
		}

		public void SetEncryptedKey(byte[] value)
		{
			jwe.s.E(value);
		}

		public int GetContentEncryptionAlgorithm()
		{
			return jwe.o.GetEncryption();
		}

		/// <summary>
		/// Also records the value as the expected content encryption that strict validation checks
		/// in DecryptContent; SetKeyAlgorithm does the same for the key algorithm.
		/// </summary>
		public void SetContentEncryptionAlgorithm(int value)
		{
			expectedContentEncryption = value;
			jwe.o.SetEncryption(value);
		}

		public int GetKeyAlgorithm()
		{
			return jwe.o.GetAlgorithm();
		}

		public void SetKeyAlgorithm(int value)
		{
			expectedKeyAlgorithm = value;
			jwe.o.SetAlgorithm(value);
		}

		/// <summary>
		/// Takes bits and stores bytes, so 256 becomes 32; integer division truncates, so 100
		/// becomes 12.
		/// </summary>
		public void SetKeySize(int value)
		{
			jwe.o.SetKeySize(value / 8);
		}

		public string GetKeyPassword()
		{
			return keyPassword.GetText();
		}

		public void SetKeyPassword(string value)
		{
			keyPassword.SetText(value);
		}

		public byte[] GetKeyBytes()
		{
			return keyBytes.ToArray();
		}

		public void SetKeyBytes(byte[] value)
		{
			keyBytes.SetArray(value);
		}

		public bool IsOverwriteAllowed()
		{
			return overwriteAllowed;
		}

		public void SetOverwriteAllowed(bool value)
		{
			overwriteAllowed = value;
		}

		public int GetKeyEncoding()
		{
			return keyEncoding;
		}

		public void SetKeyEncoding(int value)
		{
			keyEncoding = value;
		}

		public int GetSerializationMethod()
		{
			return serializationMethod;
		}

		public void SetSerializationMethod(int value)
		{
			serializationMethod = value;
		}

		/// <summary>
		/// Returns the field itself; SetHeaderParameter adds to it and ParseProtectedHeader clears
		/// and refills it.
		/// </summary>
		public ObjectList GetHeaderDictionary()
		{
			return headerParameters;
		}

		public void SetRecipientKey(EccKey value)
		{
			jwe.o.SetEphemeralKey(value);
		}

		public void SetHeaderBytes(byte[] value)
		{
			jwe.P.E(value);
		}

		public void SetRecipientCertificate(CertificateHolder value)
		{
			recipientCertificate = value;
		}

		public CertificateHolder GetRecipientCertificate()
		{
			return recipientCertificate;
		}

		/// <summary>
		/// Empties buffers, keys, paths, the header and per-run flags, but keeps the streams and
		/// the options from the constructor and GetParameter.
		/// </summary>
		public void ResetState()
		{
			InitializeState();
		}

		public void Encrypt()
		{
			EncryptCore();
		}

		public void Decrypt()
		{
			DecryptCore();
		}

		public void ParseJwe()
		{
			ParseCore();
		}

		/// <summary>
		/// Adds a member to headerParameters, which EncryptKey passes to jwe.o.fv before
		/// dispatching on the algorithm.
		/// </summary>
		public void SetHeaderParameter(string name, string value, int type)
		{
			JoseHeader.g(headerParameters, name, value, type);
		}

		private ByteStream inputStream;

		private ByteStream outputStream;

		public void SetInputStream(ByteStream value)
		{
			inputStream = value;
		}

		public void SetOutputStream(ByteStream value)
		{
			outputStream = value;
		}

		/// <summary>
		/// Runs the same key agreement as ECDH-ES encryption, using the current header's algorithm,
		/// encryption name and party info, and writes the derived key into output; a key algorithm
		/// outside the ECDH-ES family fails with 104 before any derivation.
		/// </summary>
		public void DeriveSharedKey(EccKey senderKey, EccKey recipientKey, ByteBuffer2 output)
		{
			if (!jwe.o.IsEcdhEsAlgorithm())
			{
				throw new CodedException(104, "Unsupported EncryptionAlgorithm.");
			}

			DeriveKeyAgreement(senderKey, recipientKey, jwe, output);
		}

		/// <summary>
		/// On read returns the named option as text (ints in decimal, booleans as True or False);
		/// on write stores the value and returns an empty string. RawHeader is read-only here, and
		/// a write to it or any unknown name falls through to the base class.
		/// </summary>
		protected internal override string GetParameter(ConfigRequest request)
		{
			if (request.IsNamed("SerializationMethod"))
			{
				if (request.IsRead())
				{
					return string.Concat(serializationMethod);
				}

				serializationMethod = request.GetInt();
			}
			else if (request.IsNamed("PBES2Count"))
			{
				if (request.IsRead())
				{
					return string.Concat(pbes2Count);
				}

				pbes2Count = request.GetInt();
			}
			else if (request.IsNamed("PBES2SaltLength"))
			{
				if (request.IsRead())
				{
					return string.Concat(pbes2SaltLength);
				}

				pbes2SaltLength = request.GetInt();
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
			else if (request.IsNamed("CompressionAlgorithm"))
			{
				if (request.IsRead())
				{
					return string.Concat(this.GetCompressionAlgorithm());
				}

				this.SetCompressionAlgorithm(request.GetInt());
			}
			else if (request.IsNamed("PartyUInfo"))
			{
				if (request.IsRead())
				{
					return jwe.o.GetPartyUInfo();
				}

				jwe.o.SetPartyUInfo(request.GetValue());
			}
			else if (request.IsNamed("PartyVInfo"))
			{
				if (request.IsRead())
				{
					return jwe.o.GetPartyVInfo();
				}

				jwe.o.SetPartyVInfo(request.GetValue());
			}
			else if (request.IsNamed("StrictValidation"))
			{
				if (request.IsRead())
				{
					return strictValidation.ToString() ?? "";
				}

				strictValidation = request.GetBool();
			}
			else if (request.IsNamed("KeyEncoding"))
			{
				if (request.IsRead())
				{
					return string.Concat(keyEncoding);
				}

				keyEncoding = request.GetInt();
			}
			else
			{
				if (request.IsNamed("RawHeader") && request.IsRead())
				{
					return jwe.o.ToString() ?? "";
				}

				return base.GetParameter(request);
			}

			return "";
		}

		/// <summary>
		/// Shared by the constructor and ResetState; jwe.A() runs first, then every buffer, path,
		/// key and per-run counter is emptied.
		/// </summary>
		private void InitializeState()
		{
			jwe.A();
			plaintext.Reset();
			ciphertext.Reset();
			inputFilePath.Reset();
			outputFilePath.Reset();
			keyBytes.Reset();
			keyPassword.Reset();
			headerParameters.Clear();
			overwriteAllowed = false;
			closeInput = false;
			closeOutput = false;
			recipientCertificate = null;
			inputLength = 0L;
			bytesProcessed = 0L;
			expectedContentEncryption = 0;
			expectedKeyAlgorithm = 0;
		}

		/// <summary>
		/// Picks the input and output for one operation and records which of them CloseStreams must
		/// close. The overwrite check runs before any stream is opened, so a refused output file
		/// leaves nothing open.
		/// </summary>
		private void OpenStreams()
		{
			inputLength = (bytesProcessed = 0L);
			// Applies only when no output stream is supplied and a path is set; the refusal
			// happens when SignatureHelpers.IsWellFormed returns true for the path and overwriting
			// is off.
			if (outputStream == null && outputFilePath.CountBytes() > 0 && !overwriteAllowed && SignatureHelpers.IsWellFormed(outputFilePath.GetText()))
			{
				throw new CodedException(107, "OutputFile already exists and Overwrite is False.");
			}

			closeInput = (closeOutput = false);
			// Input precedence: caller stream, then input file, then the plaintext buffer; streams
			// created here are always closed afterwards.
			if (inputStream == null)
			{
				closeInput = true;
				if (inputFilePath.CountBytes() > 0)
				{
					try
					{
						inputStream = new FileInputStream(inputFilePath.GetText());
					}
					catch (System.IO.FileNotFoundException ex)
					{
						throw new CodedException(305, "An I/O exception has occurred: " + CodedException.GetMessage(ex));
					}
				}
				else
				{
					inputStream = new MemoryByteInputStream(plaintext.GetBuffer());
				}
			}
			else
			{
				// With the default of true, a caller's stream is closed and set to null, so it
				// must be set again before the next operation.
				closeInput = closeInputStreamAfterProcess;
			}

			try
			{
				inputLength = inputStream.Available();
			}
			catch (System.IO.IOException)
			{
				inputLength = -1L;
			}

			// Output precedence: caller stream, then output file, then a new in-memory stream
			// whose bytes end up in ciphertext.
			if (outputStream == null)
			{
				closeOutput = true;
				if (outputFilePath.CountBytes() > 0)
				{
					try
					{
						outputStream = new FileOutputStream(outputFilePath.GetText());
					}
					catch (System.IO.FileNotFoundException ex)
					{
						throw new CodedException(306, "An I/O exception has occurred: " + CodedException.GetMessage(ex));
					}
				}
				else
				{
					outputStream = new MemoryOutputStream();
					return;
				}
			}
			else
			{
				closeOutput = closeOutputStreamAfterProcess;
			}
		}

		/// <summary>
		/// Closed streams are set to null so the next OpenStreams chooses again; in-memory output
		/// is copied into ciphertext before closing, and any IOException becomes 304.
		/// </summary>
		private void CloseStreams()
		{
			try
			{
				if (closeInput && inputStream != null)
				{
					inputStream.Close();
					inputStream = null;
				}

				if (closeOutput && outputStream != null)
				{
					if (outputStream is MemoryOutputStream)
					{
						ciphertext.Append(((MemoryOutputStream)outputStream).ToArray());
					}

					outputStream.Close();
					outputStream = null;
				}
			}
			catch (System.IO.IOException)
			{
				throw new CodedException(304, "Error writing data.");
			}
		}

		/// <summary>
		/// Validation comes before any stream is opened: RSA and ECDH-ES need the recipient
		/// certificate (110), direct and both AES key-wrap forms need key bytes (109), and PBES2
		/// needs a password (108).
		/// </summary>
		private void EncryptCore()
		{
			if (jwe.o.IsRsaAlgorithm() || jwe.o.IsEcdhEsAlgorithm())
			{
				if (!HasRecipientCertificate())
				{
					throw new CodedException(110, "Certificate (or RecipientCert) must be set for the selected algorithm.");
				}
			}

			if (jwe.o.IsDirect() || jwe.o.IsAesGcmKwAlgorithm() || jwe.o.IsAesKwAlgorithm())
			{
				if (keyBytes.CountBytes() <= 0)
				{
					throw new CodedException(109, "Key must be set for the selected algorithm.");
				}
			}

			if (jwe.o.IsPbes2Algorithm() && keyPassword.CountBytes() <= 0)
			{
				throw new CodedException(108, "KeyPassword must be set for the selected algorithm.");
			}

			OpenStreams();
			try
			{
				EncryptKey(jwe);
				WriteCompact(jwe);
				jwe.P.u();
			}
			finally
			{
				CloseStreams();
			}
		}

		/// <summary>
		/// Passes inputStream and a fresh buffer to JweSerializer.F, parses the buffer's text into
		/// jwe, then writes the recovered plaintext to outputStream; the streams are closed in
		/// every case.
		/// </summary>
		private void DecryptCore()
		{
			OpenStreams();
			try
			{
				ByteBuffer2 data = new ByteBuffer2();
				JweSerializer.F(inputStream, data);
				ParseSerialized(data.GetText(), jwe);
				DecryptContent(jwe);
			}
			finally
			{
				CloseStreams();
			}
		}

		/// <summary>
		/// Performs only the parsing part of Decrypt, so getters such as GetKeyId and
		/// GetKeyAlgorithm reflect the token without any key material. OpenStreams still runs, so
		/// an output file path that is set is opened even though nothing is written to it.
		/// </summary>
		private void ParseCore()
		{
			OpenStreams();
			try
			{
				ByteBuffer2 data = new ByteBuffer2();
				JweSerializer.F(inputStream, data);
				ParseSerialized(data.GetText(), jwe);
			}
			finally
			{
				CloseStreams();
			}
		}

		/// <summary>
		/// Dispatches on the key algorithm in a fixed order (RSA, direct, AES or AES-GCM key wrap,
		/// PBES2, ECDH-ES), and each branch returns after its helper; an algorithm that matches
		/// none of them fails with 104.
		/// </summary>
		private void EncryptKey(JweHeaderSet set)
		{
			ByteBuffer2 content = new ByteBuffer2();
			JweSerializer.F(inputStream, content);
			jwe.o.fv(headerParameters);
			if (set.o.IsRsaAlgorithm())
			{
				EncryptRsa(recipientCertificate, content.GetBuffer(), set);
				return;
			}

			if (set.o.IsDirect())
			{
				BinaryBuffer key = new BinaryBuffer();
				SignatureHelpers.EncodeBuffer(keyBytes, keyEncoding, key);
				EncryptDirect(key.ToArray(), content.GetBuffer(), set);
				return;
			}

			if (set.o.IsAesKwAlgorithm() || set.o.IsAesGcmKwAlgorithm())
			{
				BinaryBuffer key = new BinaryBuffer();
				SignatureHelpers.EncodeBuffer(keyBytes, keyEncoding, key);
				EncryptAesKw(key.ToArray(), content.GetBuffer(), set);
				return;
			}

			if (set.o.IsPbes2Algorithm())
			{
				// The count goes into the header first because EncryptPbes2 reads it from there,
				// not from this field.
				set.o.SetPbes2Count(pbes2Count);
				EncryptPbes2(keyPassword.GetText(), pbes2SaltLength, content.GetBuffer(), set);
				return;
			}

			if (set.o.IsEcdhEsAlgorithm())
			{
				EncryptEcdh(recipientCertificate, content.GetBuffer(), set);
				return;
			}

			throw new CodedException(104, "Unsupported EncryptionAlgorithm.");
		}

		/// <summary>
		/// With strictValidation on, the parsed codes must equal the last values given to
		/// SetKeyAlgorithm and SetContentEncryptionAlgorithm; after ResetState those are 0, so any
		/// token with other codes fails with 115 until they are set again.
		/// </summary>
		private void DecryptContent(JweHeaderSet set)
		{
			byte[] result = null;
			if (strictValidation)
			{
				if (set.o.GetAlgorithm() != expectedKeyAlgorithm)
				{
					throw new CodedException(115, "Error decrypting: Invalid EncryptionAlgorithm.");
				}

				if (set.o.GetEncryption() != expectedContentEncryption)
				{
					throw new CodedException(115, "Error decrypting: Invalid ContentEncryptionAlgorithm.");
				}
			}

			if (set.o.IsRsaAlgorithm())
			{
				result = DecryptRsa(recipientCertificate, set);
			}
			else if (set.o.IsDirect())
			{
				BinaryBuffer key = new BinaryBuffer();
				SignatureHelpers.EncodeBuffer(keyBytes, keyEncoding, key);
				result = DecryptDirect(key.ToArray(), set);
			}
			else if (set.o.IsAesKwAlgorithm() || set.o.IsAesGcmKwAlgorithm())
			{
				BinaryBuffer key = new BinaryBuffer();
				SignatureHelpers.EncodeBuffer(keyBytes, keyEncoding, key);
				result = DecryptAesKw(key.ToArray(), set);
			}
			else if (set.o.IsPbes2Algorithm())
			{
				// The token's iteration count replaces pbes2Count, so reading PBES2Count
				// afterwards returns the value from the p2c header.
				result = DecryptPbes2(keyPassword.GetText(), set);
				pbes2Count = set.o.GetPbes2Count();
			}
			else if (set.o.IsEcdhEsAlgorithm())
			{
				result = DecryptEcdh(recipientCertificate, set);
			}
			else
			{
				throw new CodedException(104, "Unsupported EncryptionAlgorithm.");
			}

			// A null result writes nothing; an IOException is passed into a CodedException with
			// code 112.
			try
			{
				if (result != null)
				{
					outputStream.Write(result, 0, result.Length);
				}
			}
			catch (System.IO.IOException ex)
			{
				throw new CodedException(ex, 112, "Error writing data.");
			}
		}

		/// <summary>
		/// Builds the whole token in memory and writes it in one call; any serializationMethod
		/// other than 0 fails with 116 before anything reaches the output.
		/// </summary>
		private void WriteCompact(JweHeaderSet set)
		{
			ByteBuffer2 output = new ByteBuffer2();
			if (serializationMethod == 0)
			{
				// Four dots are always emitted, so the token always has five fields. The fields
				// from set.s, set.P and set.G are left empty when their w() is not positive, which
				// puts two dots next to each other, while set.L is always written.
				set.o.fH(output);
				output.AppendChar('.');
				if (set.s.w() > 0)
				{
					SignatureHelpers.ComputeSecureHashBytes(set.s.F(), 0, set.s.w(), output);
				}

				output.AppendChar('.');
				if (set.P.w() > 0)
				{
					SignatureHelpers.ComputeSecureHashBytes(set.P.F(), 0, set.P.w(), output);
				}

				output.AppendChar('.');
				SignatureHelpers.ComputeSecureHashBytes(set.L.F(), 0, set.L.w(), output);
				output.AppendChar('.');
				if (set.G.w() > 0)
				{
					SignatureHelpers.ComputeSecureHashBytes(set.G.F(), 0, set.G.w(), output);
				}
			}
			else
			{
				throw new CodedException(116, "JSON Serialization is not supported.");
			}

			try
			{
				outputStream.Write(output.GetBuffer(), 0, output.CountBytes());
			}
			catch (System.IO.IOException ex)
			{
				throw new CodedException(ex, 112, "Error writing data.");
			}
		}

		/// <summary>
		/// Exactly five parts from JweSerializer.B means compact form, and they load in order into
		/// set.o (through ParseProtectedHeader), set.s, set.P, set.L and set.G. Any other count is
		/// treated as JSON, checked for well-formedness (101), then always rejected with 116,
		/// leaving serializationMethod at 1.
		/// </summary>
		private void ParseSerialized(string data, JweHeaderSet set)
		{
			if (g(data) <= 0)
			{
				throw new CodedException(116, "No data to parse.");
			}

			StringList parts = new StringList();
			JweSerializer.B(data, parts);
			if (parts.Size() == 5)
			{
				serializationMethod = 0;
				ParseProtectedHeader(parts.Get(0), set.o);
				set.s.u();
				SignatureHelpers.ComputeEncodedDigest(parts.Get(1), set.s);
				set.P.u();
				SignatureHelpers.ComputeEncodedDigest(parts.Get(2), set.P);
				set.L.u();
				SignatureHelpers.ComputeEncodedDigest(parts.Get(3), set.L);
				set.G.u();
				SignatureHelpers.ComputeEncodedDigest(parts.Get(4), set.G);
			}
			else
			{
				JsonStreamProcessor parser = new JsonStreamProcessor(this, this);
				parser.SetInputText(data);
				parser.SetCacheContent2(true);
				try
				{
					parser.ProcessInput();
				}
				catch (CodedException)
				{
					throw new CodedException(101, "Invalid JSON serialized JWE value.");
				}

				serializationMethod = 1;
				throw new CodedException(116, "JSON deserialize is not supported.");
			}

			if (!set.o.jo())
			{
				throw new CodedException(111, "A header parameter defined as critical is not present.");
			}
		}

		/// <summary>
		/// Clears headerParameters and the header, then walks the decoded header's JSON members.
		/// Each member is stored and passed to NotifyDetail before the name-specific handling, so a
		/// member that then fails, such as an unsupported alg, has already been reported.
		/// Unrecognised names go to header.L with their type.
		/// </summary>
		private void ParseProtectedHeader(string encodedHeader, JweHeader header)
		{
			ByteBuffer2 decoded = new ByteBuffer2();
			headerParameters.Clear();
			header.Reset();
			header.fw(encodedHeader);
			SignatureHelpers.ComputeEncodedDigest(encodedHeader, decoded);
			int index = 1;
			ByteBuffer2 path = new ByteBuffer2();
			ByteBuffer2 bytes = new ByteBuffer2();
			JsonStreamProcessor json = new JsonStreamProcessor(null, new object());
			json.SetInputText(decoded.GetText());
			json.SetCacheContent2(true);
			json.SetProcessingOptions(1);
			json.SetBufferMode(true);
			json.ProcessInput();
			// The first lookup is absolute and later ones are relative by position; with three
			// members the paths are /json/[1], ../[2], ../[3], then ../[4], which is not found and
			// ends the loop.
			path.SetText("/json/[1]");
			bool found;
			found = json.ContainsName(path.GetText());
			while (found)
			{
				ByteBuffer2 name = new ByteBuffer2();
				name.SetText(json.GetLastText());
				string value = json.GetErrorMessage();
				int type = json.GetHashAlgorithm();
				JoseHeader.g(headerParameters, name.GetText(), value, type);
				NotifyDetail(name.GetText(), value, type);
				// An unknown alg, or an enc for which IsNoEncryption is true, stops parsing at
				// once with 104 or 103 and includes the value in the message.
				if (name.TextEquals("alg"))
				{
					header.SetAlgorithmName(value);
					if (header.IsUnknownAlgorithm())
					{
						ByteBuffer2 message = new ByteBuffer2();
						message.AppendString("Unsupported JWE key encryption algorithm ");
						message.AppendString(value);
						throw new CodedException(104, message.GetText());
					}
				}
				else if (name.TextEquals("enc"))
				{
					header.SetEncryptionName(value);
					if (header.IsNoEncryption())
					{
						ByteBuffer2 message = new ByteBuffer2();
						message.AppendString("Unsupported JWE ContentEncryptionAlgorithm.");
						message.AppendString(value);
						throw new CodedException(103, message.GetText());
					}
				}
				else if (name.TextEquals("zip"))
				{
					header.SetCompression(value);
				}
				else if (name.TextEquals("cty"))
				{
					header.x(value);
				}
				else if (name.TextEquals("crit"))
				{
					((JoseHeader)header).p(value);
				}
				else if (name.TextEquals("jwk"))
				{
					header.i(value);
				}
				else if (name.TextEquals("jku"))
				{
					header.w(value);
				}
				else if (name.TextEquals("kid"))
				{
					((JoseHeader)header).L(value);
				}
				else if (name.TextEquals("typ"))
				{
					header.M(value);
				}
				else if (name.TextEquals("x5c"))
				{
					header.B(value);
				}
				else if (name.TextEquals("x5t"))
				{
					header.r(value);
				}
				else if (name.TextEquals("x5t#S256"))
				{
					((JoseHeader)header).H(value);
				}
				else if (name.TextEquals("x5u"))
				{
					header.fx(value);
				}
				else if (name.TextEquals("p2s"))
				{
					// The bytes buffer is shared by p2s, iv, tag, apu and apv, so it is reset
					// before each decode.
					bytes.Reset();
					SignatureHelpers.ComputeEncodedDigest(value, bytes);
					header.SetPbes2Salt(bytes.GetBuffer());
				}
				else if (name.TextEquals("p2c"))
				{
					// int.Parse throws FormatException or OverflowException when p2c is not an
					// in-range decimal integer; that exception is not turned into a CodedException
					// here.
					header.SetPbes2Count(int.Parse(value));
				}
				else if (name.TextEquals("iv"))
				{
					bytes.Reset();
					SignatureHelpers.ComputeEncodedDigest(value, bytes);
					header.fp(bytes.GetBuffer());
				}
				else if (name.TextEquals("tag"))
				{
					bytes.Reset();
					SignatureHelpers.ComputeEncodedDigest(value, bytes);
					header.fi(bytes.GetBuffer());
				}
				else if (name.TextEquals("apu"))
				{
					bytes.Reset();
					SignatureHelpers.ComputeEncodedDigest(value, bytes);
					header.SetPartyUInfoBytes(bytes.GetBuffer());
				}
				else if (name.TextEquals("apv"))
				{
					bytes.Reset();
					SignatureHelpers.ComputeEncodedDigest(value, bytes);
					header.SetPartyVInfoBytes(bytes.GetBuffer());
				}
				else if (name.TextEquals("epk"))
				{
					header.LoadEphemeralKey(json);
				}
				else
				{
					header.L(name.GetText(), value, type);
				}

				index++;
				path.SetText("../[");
				path.AppendNumber(index);
				path.AppendChar(']');
				found = json.ContainsName(path.GetText());
			}

			NotifyText(((JoseHeader)header).E(), header.GetAlgorithmName());
		}

		/// <summary>
		/// Code 0 maps to an empty name and 1 to DEF, and any other code fails with 102;
		/// CompressionFromName reverses the mapping and treats an empty name as 0.
		/// </summary>
		private string CompressionToName(int value)
		{
			if (value == 0)
			{
				return "";
			}

			if (value == 1)
			{
				return "DEF";
			}

			throw new CodedException(102, "Unsupported compression algorithm.");
		}

		private int CompressionFromName(string value)
		{
			ByteBuffer2 name = new ByteBuffer2();
			name.SetText(value);
			if (name.CountBytes() <= 0)
			{
				return 0;
			}

			if (name.TextEquals("DEF"))
			{
				return 1;
			}

			throw new CodedException(102, "Unsupported compression algorithm.");
		}

		private bool HasRecipientCertificate()
		{
			return recipientCertificate != null;
		}

		/// <summary>
		/// Code 0 turns OAEP off, 1 uses OAEP with SHA1 (hash index 0), and 2 uses OAEP with SHA256
		/// (hash index 2); other codes fail with 104, and prehashing is off for every accepted
		/// code.
		/// </summary>
		private static void ConfigureRsa(RsaCipher cipher, int algorithm)
		{
			if (algorithm == 0)
			{
				cipher.SetUseOaep(false);
			}
			else if (algorithm == 1)
			{
				cipher.SetUseOaep(true);
				cipher.SetHashAlgorithmIndex(0);
				cipher.SetDigestAlgorithm("SHA1");
			}
			else if (algorithm == 2)
			{
				cipher.SetUseOaep(true);
				cipher.SetHashAlgorithmIndex(2);
				cipher.SetDigestAlgorithm("SHA256");
			}
			else
			{
				throw new CodedException(104, "Invalid EncryptionAlgorithm.");
			}

			cipher.SetPrehashed(false);
		}

		/// <summary>
		/// Gets a content key of the header's key size from SignatureHelpers.AppendInt, runs it
		/// through RsaCipher with the recipient certificate, and stores the output with set.s.E,
		/// the call SetEncryptedKey also uses; the same content key and the payload then go to
		/// TokenAssembler.
		/// </summary>
		private static void EncryptRsa(CertificateHolder certificate, byte[] content, JweHeaderSet set)
		{
			ByteBuffer2 contentKey = new ByteBuffer2();
			SignatureHelpers.AppendInt(contentKey, set.o.GetKeySize());
			RsaCipher rsa = new RsaCipher(null, new object());
			rsa.SetRecipientCertificate(certificate);
			ConfigureRsa(rsa, set.o.GetAlgorithm());
			rsa.SetInputData(contentKey.GetBuffer());
			rsa.Decrypt();
			set.s.E(rsa.GetOutputData());
			TokenAssembler assembler = new TokenAssembler();
			assembler.j(contentKey.GetBuffer(), content, set);
		}

		/// <summary>
		/// For code 0, a CodedException from RsaCipher is swallowed, and if no key bytes came out,
		/// a key of the header's key size from AppendInt is used in their place, so processing
		/// still reaches TokenAssembler; for codes 1 and 2 the exception propagates.
		/// </summary>
		private static byte[] DecryptRsa(CertificateHolder certificate, JweHeaderSet set)
		{
			ByteBuffer2 contentKey = new ByteBuffer2();
			int algorithm = set.o.GetAlgorithm();
			RsaCipher rsa = new RsaCipher(null, new object());
			rsa.SetEncryptionCertificate(certificate);
			ConfigureRsa(rsa, algorithm);
			rsa.SetInputData(set.s.F());
			try
			{
				rsa.Encrypt();
				contentKey.Append(rsa.GetOutputData());
			}
			catch (CodedException ex)
			{
				if (algorithm != 0)
				{
					throw ex;
				}
			}

			if (algorithm == 0 && contentKey.CountBytes() == 0)
			{
				SignatureHelpers.AppendInt(contentKey, set.o.GetKeySize());
			}

			TokenAssembler assembler = new TokenAssembler();
			return assembler.j(contentKey.GetBuffer(), set);
		}

		/// <summary>
		/// Builds the Concat KDF inputs for ECDH-ES. AlgorithmID, PartyUInfo and PartyVInfo are
		/// each a 4-byte big-endian length followed by their bytes, and SuppPubInfo is the key
		/// length in bits. Code 7 uses the encryption name and the header key size, while codes 8,
		/// 9 and 10 use the algorithm name with 16, 24 and 32 bytes.
		/// </summary>
		private static void DeriveKeyAgreement(EccKey privateKey, EccKey publicKey, JweHeaderSet set, ByteBuffer2 output)
		{
			int keyLength = 0;
			ByteBuffer2 algorithmId = new ByteBuffer2();
			int algorithm = set.o.GetAlgorithm();
			if (algorithm == 7)
			{
				keyLength = set.o.GetKeySize();
				algorithmId.SetText(set.o.GetEncryptionName());
			}
			else
			{
				if (algorithm == 8)
				{
					keyLength = 16;
				}
				else if (algorithm == 9)
				{
					keyLength = 24;
				}
				else if (algorithm == 10)
				{
					keyLength = 32;
				}

				algorithmId.SetText(set.o.GetAlgorithmName());
			}

			BinaryBuffer algorithmIdBytes = new BinaryBuffer();
			byte[] lengthBytes = new byte[4];
			WriteUInt32BigEndian((uint)algorithmId.CountBytes(), lengthBytes, 0);
			algorithmIdBytes.Append(lengthBytes);
			algorithmIdBytes.Append(algorithmId.GetBuffer(), algorithmId.CountBytes());
			byte[] partyUInfo = set.o.GetPartyUInfoBytes();
			byte[] partyVInfo = set.o.GetPartyVInfoBytes();
			BinaryBuffer partyUBytes = new BinaryBuffer();
			lengthBytes = new byte[4];
			WriteUInt32BigEndian((uint)partyUInfo.Length, lengthBytes, 0);
			partyUBytes.Append(lengthBytes);
			partyUBytes.Append(partyUInfo);
			BinaryBuffer partyVBytes = new BinaryBuffer();
			WriteUInt32BigEndian((uint)partyVInfo.Length, lengthBytes, 0);
			partyVBytes.Append(lengthBytes);
			partyVBytes.Append(partyVInfo);
			byte[] suppPubInfo = new byte[4];
			// The value is in bits: for code 8 keyLength is 16, so SuppPubInfo is 128, written as
			// 00 00 00 80.
			WriteUInt32BigEndian((uint)(keyLength * 8), suppPubInfo, 0);
			EcCryptoEngine kdf = new EcCryptoEngine(null, new object());
			kdf.SetAlgorithmIdBytes(algorithmIdBytes.ToArray());
			kdf.SetPartyUInfoBytes(partyUBytes.ToArray());
			kdf.SetPartyVInfoBytes(partyVBytes.ToArray());
			kdf.SetSuppPubInfoBytes(suppPubInfo);
			kdf.SetSuppPrivInfoBytes(null);
			kdf.SetOperationType(13);
			kdf.SetSenderKeys(privateKey);
			kdf.SetRecipientKeys(publicKey);
			kdf.DeriveSecret();
			byte[] secret = kdf.GetOutput();
			output.SetFromStart(secret, keyLength);
		}

		/// <summary>
		/// Any CodedException from JweSerializer.s becomes 110; encryption passes true and accepts
		/// a public-only key, while decryption passes false and needs the private key.
		/// </summary>
		private static EccKey GetEccKey(CertificateHolder certificate, bool allowPublicOnly)
		{
			EccKey key = null;
			try
			{
				key = JweSerializer.s(certificate);
			}
			catch (CodedException)
			{
				throw new CodedException(110, "Missing or invalid certificate.");
			}

			if (!allowPublicOnly && key.IsPublicOnly())
			{
				throw new CodedException(110, "Certificate must have private key.");
			}

			return key;
		}

		/// <summary>
		/// Prepares an EcCryptoEngine on the recipient's curve and uses its sender keys as the
		/// ephemeral key for derivation. Code 7 uses the shared key directly as the content key;
		/// other codes make a content key of the header key size and wrap it with the shared key
		/// (114 on failure). The header gets a copy of the ephemeral key taken before derivation.
		/// </summary>
		private static void EncryptEcdh(CertificateHolder certificate, byte[] content, JweHeaderSet set)
		{
			EccKey recipientKey = GetEccKey(certificate, true);
			EcCryptoEngine generator = new EcCryptoEngine(null, new object());
			generator.SetCurveIndex(recipientKey.GetCurveId());
			generator.PrepareEngine();
			EccKey ephemeralKey = generator.GetSenderKeys();
			EccKey ephemeralCopy = new EccKey();
			ephemeralCopy.CopyFrom(ephemeralKey);
			ByteBuffer2 sharedKey = new ByteBuffer2();
			DeriveKeyAgreement(ephemeralKey, recipientKey, set, sharedKey);
			ByteBuffer2 contentKey = new ByteBuffer2();
			if (set.o.GetAlgorithm() == 7)
			{
				contentKey.AppendBuffer(sharedKey);
				set.s.u();
			}
			else
			{
				ByteBuffer2 wrapKey = new ByteBuffer2();
				SignatureHelpers.AppendInt(contentKey, set.o.GetKeySize());
				wrapKey.AppendBuffer(sharedKey);
				AesKeyWrap2 wrapper = new AesKeyWrap2();
				byte[] wrapped;
				try
				{
					wrapped = wrapper.k(wrapKey.GetBuffer(), contentKey.GetBuffer(), 0, contentKey.CountBytes());
				}
				catch (System.Exception ex)
				{
					throw new CodedException(ex, 114, "Error encrypting: Failed to wrap AES key");
				}

				set.s.E(wrapped);
			}

			set.o.SetEphemeralKey(ephemeralCopy);
			TokenAssembler assembler = new TokenAssembler();
			assembler.j(contentKey.GetBuffer(), content, set);
		}

		/// <summary>
		/// Needs the epk header (115), a certificate with a private key, and matching curves on
		/// both keys (110); code 7 takes the derived key as the content key, and other codes unwrap
		/// the encrypted key with it, with any failure becoming 115.
		/// </summary>
		private static byte[] DecryptEcdh(CertificateHolder certificate, JweHeaderSet set)
		{
			EccKey ephemeralKey = set.o.GetEphemeralKey();
			if (ephemeralKey.IsEmpty())
			{
				throw new CodedException(115, "Error decrypting: The \"epk\" header parameter is not present.");
			}

			ByteBuffer2 sharedKey = new ByteBuffer2();
			EccKey privateKey = GetEccKey(certificate, false);
			if (privateKey.GetCurveId() != ephemeralKey.GetCurveId())
			{
				throw new CodedException(110, "Invalid certificate.");
			}

			DeriveKeyAgreement(privateKey, ephemeralKey, set, sharedKey);
			ByteBuffer2 contentKey = new ByteBuffer2();
			if (set.o.GetAlgorithm() == 7)
			{
				contentKey.AppendBuffer(sharedKey);
			}
			else
			{
				AesKeyWrap2 unwrapper = new AesKeyWrap2();
				try
				{
					contentKey.Append(unwrapper.c(sharedKey.GetBuffer(), set.s.F(), 0, set.s.w()));
				}
				catch (System.Exception ex)
				{
					throw new CodedException(ex, 115, "Error decrypting: Failed to unwrap AES key.");
				}
			}

			TokenAssembler assembler = new TokenAssembler();
			return assembler.j(contentKey.GetBuffer(), set);
		}

		private static void EncryptDirect(byte[] key, byte[] content, JweHeaderSet set)
		{
			TokenAssembler assembler = new TokenAssembler();
			assembler.j(key, content, set);
		}

		private static byte[] DecryptDirect(byte[] key, JweHeaderSet set)
		{
			TokenAssembler assembler = new TokenAssembler();
			return assembler.j(key, set);
		}

		/// <summary>
		/// Checks the wrapping key's length, then makes a content key of the header key size. The
		/// GCM form uses cipher mode 6, an IV from AppendInt(iv, 12), tag length 128 and no
		/// additional data, and passes the IV and tag to set.o.fp and set.o.fi, the calls
		/// ParseProtectedHeader makes for iv and tag; the plain form uses AesKeyWrap2 (114 on
		/// failure).
		/// </summary>
		private static void EncryptAesKw(byte[] key, byte[] content, JweHeaderSet set)
		{
			ByteBuffer2 contentKey = new ByteBuffer2();
			CheckAesKeySize(key, set);
			SignatureHelpers.AppendInt(contentKey, set.o.GetKeySize());
			if (set.o.IsAesGcmKwAlgorithm())
			{
				ByteBuffer2 iv = new ByteBuffer2();
				SignatureHelpers.AppendInt(iv, 12);
				PlainTransform cipher = new PlainTransform(null, new object());
				cipher.SetCipherMode(6);
				cipher.SetKeyBytes(key);
				cipher.SetIv(iv.GetBuffer());
				cipher.SetAdditionalAuthData(null);
				cipher.SetAuthTagLength(128);
				cipher.SetInputBuffer(contentKey.GetBuffer());
				cipher.EncryptFile();
				set.o.fp(iv.GetBuffer());
				set.o.fi(cipher.GetAuthTag());
				set.s.E(cipher.GetOutputBuffer());
			}
			else
			{
				AesKeyWrap2 wrapper = new AesKeyWrap2();
				try
				{
					set.s.E(wrapper.k(key, contentKey.GetBuffer(), 0, contentKey.CountBytes()));
				}
				catch (System.Exception ex)
				{
					throw new CodedException(ex, 114, "Error encrypting: Failed to wrap AES key");
				}
			}

			TokenAssembler assembler = new TokenAssembler();
			assembler.j(contentKey.GetBuffer(), content, set);
		}

		/// <summary>
		/// The GCM form requires a non-empty IV and tag from the header (105) and reports a cipher
		/// failure as 115 with its message appended; the plain form reports an unwrap failure as
		/// 115.
		/// </summary>
		private static byte[] DecryptAesKw(byte[] key, JweHeaderSet set)
		{
			CheckAesKeySize(key, set);
			ByteBuffer2 contentKey = new ByteBuffer2();
			if (set.o.IsAesGcmKwAlgorithm())
			{
				byte[] iv = set.o.RE();
				if (iv == null || iv.Length == 0)
				{
					throw new CodedException(105, "Error decrypting: The IV header is not present.");
				}

				byte[] tag = set.o.RL();
				if (tag == null || tag.Length == 0)
				{
					throw new CodedException(105, "Error decrypting: The tag header is not present.");
				}

				PlainTransform cipher = new PlainTransform(null, new object());
				cipher.SetCipherMode(6);
				cipher.SetKeyBytes(key);
				cipher.SetIv(iv);
				cipher.SetAuthTag(tag);
				cipher.SetAdditionalAuthData(null);
				cipher.SetAuthTagLength(128);
				cipher.SetInputBuffer(set.s.F());
				try
				{
					cipher.DecryptFile();
					contentKey.Append(cipher.GetOutputBuffer());
				}
				catch (CodedException ex)
				{
					ByteBuffer2 message = new ByteBuffer2();
					message.AppendString("Error decrypting: ");
					message.AppendString(CodedException.GetMessage(ex));
					throw new CodedException(115, message.GetText());
				}
			}
			else
			{
				AesKeyWrap2 unwrapper = new AesKeyWrap2();
				try
				{
					contentKey.Append(unwrapper.c(key, set.s.F(), 0, set.s.w()));
				}
				catch (System.Exception ex)
				{
					throw new CodedException(ex, 115, "Error decrypting: Failed to unwrap AES key.");
				}
			}

			TokenAssembler assembler = new TokenAssembler();
			return assembler.j(contentKey.GetBuffer(), set);
		}

		/// <summary>
		/// Codes 3 and 11 need a 16-byte key, codes 4 and 12 a 24-byte key, and every other code a
		/// 32-byte key; a null key or any other length fails with 106, so code 12 with a 32-byte
		/// key is rejected.
		/// </summary>
		private static void CheckAesKeySize(byte[] key, JweHeaderSet set)
		{
			int algorithm = set.o.GetAlgorithm();
			int bits;
			if (algorithm == 3 || algorithm == 11)
			{
				bits = 128;
			}
			else if (algorithm == 4 || algorithm == 12)
			{
				bits = 192;
			}
			else
			{
				bits = 256;
			}

			if (key == null || key.Length != bits / 8)
			{
				throw new CodedException(106, "Invalid key size.");
			}
		}

		/// <summary>
		/// The salt comes from AppendInt with the configured salt length (16 by default) and is
		/// stored in the header with SetPbes2Salt; the PBKDF2 key then wraps a content key of the
		/// header key size.
		/// </summary>
		private static void EncryptPbes2(string password, int saltLength, byte[] content, JweHeaderSet set)
		{
			ByteBuffer2 salt = new ByteBuffer2();
			ByteBuffer2 derivedKey = new ByteBuffer2();
			ByteBuffer2 contentKey = new ByteBuffer2();
			SignatureHelpers.AppendInt(salt, saltLength);
			DerivePbes2Key(password, salt.GetBuffer(), set.o.GetPbes2Count(), set, derivedKey);
			set.o.SetPbes2Salt(salt.GetBuffer());
			SignatureHelpers.AppendInt(contentKey, set.o.GetKeySize());
			AesKeyWrap2 wrapper = new AesKeyWrap2();
			try
			{
				set.s.E(wrapper.k(derivedKey.GetBuffer(), contentKey.GetBuffer(), 0, contentKey.CountBytes()));
			}
			catch (System.Exception ex)
			{
				throw new CodedException(ex, 114, "Error encrypting: Failed to wrap key with AESKeyWrap.");
			}

			TokenAssembler assembler = new TokenAssembler();
			assembler.j(contentKey.GetBuffer(), content, set);
		}

		/// <summary>
		/// Needs a positive p2c and a non-empty p2s from the parsed header (105); the key derived
		/// from them unwraps the encrypted key, and an unwrap failure becomes 115.
		/// </summary>
		private static byte[] DecryptPbes2(string password, JweHeaderSet set)
		{
			int iterations = set.o.GetPbes2Count();
			if (iterations <= 0)
			{
				throw new CodedException(105, "Error decrypting: The p2c header is not present.");
			}

			byte[] salt = set.o.GetPbes2Salt();
			if (salt == null || salt.Length == 0)
			{
				throw new CodedException(105, "Error decrypting: The p2s header is not present.");
			}

			ByteBuffer2 derivedKey = new ByteBuffer2();
			DerivePbes2Key(password, salt, iterations, set, derivedKey);
			byte[] contentKey;
			AesKeyWrap2 unwrapper = new AesKeyWrap2();
			try
			{
				contentKey = unwrapper.c(derivedKey.GetBuffer(), set.s.F(), 0, set.s.w());
			}
			catch (System.Exception ex)
			{
				throw new CodedException(ex, 115, "Error decrypting: Failed to unwrap key with AESKeyWrap");
			}

			TokenAssembler assembler = new TokenAssembler();
			return assembler.j(contentKey, set);
		}

		/// <summary>
		/// fullSalt begins with the UTF-8 algorithm name and a zero byte, then takes salt through
		/// SetFromStart. Code 14 pairs hmacsha256 with length 128, code 15 pairs hmacsha384 with
		/// 192, and any other code pairs hmacsha512 with 256; a CryptoException becomes 114.
		/// </summary>
		private static void DerivePbes2Key(string password, byte[] salt, int iterations, JweHeaderSet set, ByteBuffer2 output)
		{
			ByteBuffer2 fullSalt = new ByteBuffer2();
			string algorithmName = set.o.GetAlgorithmName();
			fullSalt.Append(StringUtil2.GetUtf8Bytes(algorithmName));
			fullSalt.AppendByte(0);
			fullSalt.SetFromStart(salt, salt.Length);
			int keyLength;
			int algorithm = set.o.GetAlgorithm();
			string hmacName;
			if (algorithm == 14)
			{
				hmacName = "hmacsha256";
				keyLength = 128;
			}
			else if (algorithm == 15)
			{
				hmacName = "hmacsha384";
				keyLength = 192;
			}
			else
			{
				hmacName = "hmacsha512";
				keyLength = 256;
			}

			SecretKey hmac;
			byte[] passwordBytes = StringUtil2.GetUtf8Bytes(password);
			try
			{
				Pbkdf2Derivation pbkdf2 = new Pbkdf2Derivation();
				hmac = CryptographyHelper.CreateKeyedHashAlgorithm(hmacName);
				output.Append(pbkdf2.ComputeDerivedKey(hmac, passwordBytes, fullSalt.GetBuffer(), iterations, keyLength));
			}
			catch (CryptoException ex)
			{
				throw new CodedException(ex, 114, "Error encrypting: Failed to generate password with PBKDF2");
			}
		}

		/// <summary>
		/// Writes the most significant byte first, so 128 becomes 00 00 00 80 in buffer[offset]
		/// through buffer[offset+3].
		/// </summary>
		private static void WriteUInt32BigEndian(uint value, byte[] buffer, int offset)
		{
			buffer[offset] = (byte)((value >> 24) & 255U);
			buffer[offset + 1] = (byte)((value >> 16) & 255U);
			buffer[offset + 2] = (byte)((value >> 8) & 255U);
			buffer[offset + 3] = (byte)(value & 255U);
		}

		/// <summary>
		/// Forwards to the listener only when the constructor received one and drops the notice
		/// otherwise; NotifyText and NotifyDetail follow the same rule.
		/// </summary>
		public override void NotifyCode(int code, string message)
		{
			if (listener != null)
			{
				listener.DW(code, message);
			}
		}

		public void NotifyText(string keyId, string algorithmName)
		{
			if (listener != null)
			{
				listener.Dz(keyId, algorithmName);
			}
		}

		public void NotifyDetail(string name, string value, int type)
		{
			if (listener != null)
			{
				listener.RR(name, value, type);
			}
		}

		/// <summary>
		/// A single header set that every operation and the header accessors read and change in
		/// place; InitializeState resets it.
		/// </summary>
		private JweHeaderSet jwe = new JweHeaderSet();

		private ByteBuffer2 plaintext = new ByteBuffer2();

		private ByteBuffer2 ciphertext = new ByteBuffer2();

		private ByteBuffer2 inputFilePath = new ByteBuffer2();

		private ByteBuffer2 outputFilePath = new ByteBuffer2();

		private BinaryBuffer keyBytes = new BinaryBuffer();

		private ByteBuffer2 keyPassword = new ByteBuffer2();

		private ObjectList headerParameters = new ObjectList();

		/// <summary>
		/// These apply only to caller-supplied streams, because streams opened internally are
		/// always closed.
		/// </summary>
		private bool closeInputStreamAfterProcess = true;

		private bool closeOutputStreamAfterProcess = true;
	}
}
