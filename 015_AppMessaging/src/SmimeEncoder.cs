namespace App.Messaging
{
	/// <summary>
	/// Settings and stream construction for signing, compressing and encrypting
	/// S/MIME messages.
	/// </summary>
	sealed class SmimeEncoder : BaseCodec
	{
		/// <summary>
		/// The label used when logging the input data.
		/// </summary>
		public const string InputSuffix = ".input";
		/// <summary>
		/// The label used when logging encrypted data.
		/// </summary>
		public const string EncryptSuffix = ".encrypt";
		/// <summary>
		/// The label used when logging compressed data.
		/// </summary>
		public const string CompressSuffix = ".compress";
		/// <summary>
		/// The label used when logging signed data.
		/// </summary>
		public const string SignSuffix = ".sign";
		/// <summary>
		/// This is the default value.
		/// </summary>
		public const int DefaultKind = 0;
		/// <summary>
		/// Alternative kind one.
		/// </summary>
		public const int AltKindOne = 1;
		/// <summary>
		/// Alternative kind two.
		/// </summary>
		public const int AltKindTwo = 2;
		/// <summary>
		/// Signing flag passed to the signature stream.
		/// </summary>
		private bool signingEnabled;
		/// <summary>
		/// Whether the last output stream was built with compression.
		/// </summary>
		private bool compressRequested;
		/// <summary>
		/// Whether the last output stream was built with encryption.
		/// </summary>
		private bool encryptRequested;
		/// <summary>
		/// Whether RSAES-OAEP is used for encryption.
		/// </summary>
		private bool oaepEnabled;
		/// <summary>
		/// Whether certificates should be added to the completed message.
		/// </summary>
		private bool includeCertificates;
		/// <summary>
		/// Whether the last output stream was built with signing.
		/// </summary>
		private bool signRequested;
		/// <summary>
		/// If <b>true</b> then data is compressed before signing, otherwise after.
		/// </summary>
		private bool compressEnabled;
		/// <summary>
		/// Set to <b>true</b> if base64 input should be decoded.
		/// </summary>
		private bool base64Input;
		/// <summary>
		/// Extra flag passed to the signing and verifying streams.
		/// </summary>
		private bool extraFlag;
		/// <summary>
		/// Length of the symmetric key.
		/// </summary>
		private int keyLength;
		/// <summary>
		/// Mode of the multipart signature.
		/// </summary>
		private int mode;
		/// <summary>
		/// Stream computing the digest of the message.
		/// </summary>
		private DigestStream digestStream;
		/// <summary>
		/// Class logging the data of each layer.
		/// </summary>
		private DigestSink digestSink;
		/// <summary>
		/// If <b>true</b> then the message is sent as multipart/signed, otherwise, the
		/// message is sent as S/MIME Signed data.
		/// </summary>
		private bool multipartSigned = true;
		/// <summary>
		/// Whether the signer certificate should be included.
		/// </summary>
		private bool includeSignerCert = true;
		/// <summary>
		/// Whether the certificate chain should be included.
		/// </summary>
		private bool includeChain = true;
		/// <summary>
		/// Whether CRL checking is enabled.
		/// </summary>
		private bool crlCheckEnabled = true;
		/// <summary>
		/// Whether OCSP checking is enabled.
		/// </summary>
		private bool ocspEnabled = true;
		/// <summary>
		/// Hash algorithm for signing operations.
		/// </summary>
		private string hashAlgorithm = "sha256";
		/// <summary>
		/// Alias of the content key.
		/// </summary>
		private string contentKeyAlias = "";
		/// <summary>
		/// Hint identifying the recipient.
		/// </summary>
		private string recipientHint = "";
		/// <summary>
		/// MIME headers of the outermost layer.
		/// </summary>
		private string contentHeaders = "";
		/// <summary>
		/// Symmetric encryption algorithm.
		/// </summary>
		private string symmetricAlgorithm = "";
		/// <summary>
		/// Name of the signer's hash algorithm.
		/// </summary>
		private string signerName = "";
		/// <summary>
		/// Recipient certificates for encryption.
		/// </summary>
		private ObjectList recipients = new ObjectList();
		/// <summary>
		/// Certificates used in signing operations.
		/// </summary>
		private ObjectList certificates = new ObjectList();
		/// <summary>
		/// Create a <see cref="SmimeEncoder" /> instance.
		/// </summary>
		/// <param name="control">UI control that will trap events.</param>
		internal SmimeEncoder( object control ) : base( control ) {
		}

		/// <summary>
		/// Reset all class variables to their default values.
		/// </summary>
		public void ResetState() {
			this.signingEnabled = false;
			this.compressRequested = false;
			this.multipartSigned = true;
			this.encryptRequested = false;
			this.oaepEnabled = false;
			this.includeSignerCert = true;
			this.includeChain = true;
			this.includeCertificates = false;
			this.signRequested = false;
			this.compressEnabled = false;
			this.crlCheckEnabled = true;
			this.ocspEnabled = true;
			this.hashAlgorithm = "sha256";
			this.contentKeyAlias = "";
			this.recipientHint = "";
			this.extraFlag = false;
			this.contentHeaders = "";
			this.symmetricAlgorithm = "";
			this.keyLength = 0;
			this.signerName = "";
			this.recipients = new ObjectList();
			this.certificates.Clear();

			this.digestStream = null;
			digestSink = null;
		}

		/// <summary>
		/// Get the output bytes of the digest stream.
		/// </summary>
		/// <returns>
		/// The output bytes of the digest stream.
		/// </returns>
		public byte[] GetOutputBytes() {
			return this.digestStream.HashCopy();
		}

		/// <summary>
		/// Get the hash of the message.
		/// </summary>
		/// <returns>A hash created from the message body.</returns>
		public byte[] GetTailBytes() {
			return this.digestStream.RawHash();
		}

		/// <summary>
		/// Get the recipients for encryption.
		/// </summary>
		/// <returns>Recipients for encryption.</returns>
		public ObjectList GetRecipients() {
			return this.recipients;
		}

		/// <summary>
		/// Set the recipients for encryption.
		/// </summary>
		/// <param name="recipientIdentifiers">
		/// Recipients for encryption.
		/// </param>
		public void SetRecipients(ObjectList recipientIdentifiers) {
			this.recipients = recipientIdentifiers;
		}

		/// <summary>
		/// Get the first certificate used in signing operations.
		/// </summary>
		/// <returns>
		/// The first certificate.
		/// </returns>
		public CertificateHolder GetFirstCertificate() {
			if (this.certificates.Size() <= 0)
				return null;
			
			return ((CertificateHolder)this.certificates.Get(0));
		}

		/// <summary>
		/// Get the second certificate used in signing operations.
		/// </summary>
		/// <returns>
		/// The second certificate.
		/// </returns>
		public CertificateHolder GetSecondCertificate() {
			if (this.certificates.Size() <= 1)
				return null;
			return ((CertificateHolder)this.certificates.Get(1));
		}

		/// <summary>
		/// Set the second certificate used in signing operations.
		/// </summary>
		/// <param name="certificate">
		/// The second certificate.
		/// </param>
		public void SetSecondCertificate(CertificateHolder certificate) {
			if (certificate != null) {
				while (this.certificates.Size() < 2)
					this.certificates.Add(null);
				this.certificates.Put(certificate, 1);
			}
		}

		/// <summary>
		/// Set the first certificate used in signing operations.
		/// </summary>
		/// <param name="certificate">
		/// The first certificate.
		/// </param>
		public void SetFirstCertificate(CertificateHolder certificate) {
			if (certificate != null) {
				if (this.certificates.Size() == 0)
					this.certificates.Add(certificate);
				else
					this.certificates.Put(certificate, 0);
			}
		}

		/// <summary>
		/// Set the certificates used in signing operations.
		/// </summary>
		/// <param name="recipientIdentifiers">
		/// Certificates used in signing operations.
		/// </param>
		public void SetCertificateList(ObjectList recipientIdentifiers) {
			this.certificates = recipientIdentifiers;
		}

		/// <summary>
		/// Get the certificates used in signing operations.
		/// </summary>
		/// <returns>Certificates used in signing operations.</returns>
		public ObjectList GetCertificateList() {
			return this.certificates;
		}

		/// <summary>
		/// Get the mode member variable.
		/// </summary>
		/// <returns>Mode.</returns>
		public int GetMode() {
			return this.mode;
		}

		/// <summary>
		/// Set the mode member variable.
		/// </summary>
		/// <param name="raiseErrors">Mode.</param>
		public void SetMode(int raiseErrors) {
			mode = raiseErrors;
		}

		/// <summary>
		/// Find the symmetric algorithm/key size/algorithm mode.
		/// </summary>
		/// <returns>Encryption algorithms/key size.</returns>
		public string GetEncryptionAlgorithmName() {
			string returnString = AlgorithmMapper.u(this.symmetricAlgorithm);
			if ( !StringUtil2.IsNullOrEmpty(returnString) ) {
				if ( StringUtil2.EqualsIgnoreCase(returnString, "AES") || StringUtil2.EqualsIgnoreCase(returnString, "RC2"))
					returnString = returnString + "CBC" + this.keyLength;
			}
			return returnString;
		}

		/// <summary>
		/// Set the symmetric algorithm/key size/algorithm mode.
		/// </summary>
		/// <param name="encryptionAlgorithm">Encryption algorithms/key size.</param>
		public void SetEncryptionAlgorithm(string encryptionAlgorithm) {
			encryptionAlgorithm = encryptionAlgorithm.ToUpper();

			symmetricAlgorithm = StringUtil2.Normalize(encryptionAlgorithm);

			if (symmetricAlgorithm.Equals("RC2CBC40"))
				keyLength = 40;
			else if(symmetricAlgorithm.Equals("RC2CBC64"))
				keyLength = 64;
			else if(symmetricAlgorithm.Equals("RC2CBC128") ||
				symmetricAlgorithm.Equals("1.2.840.113549.3.2"))
				keyLength = 128;
			else if(symmetricAlgorithm.Equals("AESCBC128") ||
				symmetricAlgorithm.Equals("2.16.840.1.101.3.4.1.2"))
				keyLength = 128;
			else if(symmetricAlgorithm.Equals("AESCBC192") ||
				symmetricAlgorithm.Equals("2.16.840.1.101.3.4.1.22"))
				keyLength = 192;
			else if(symmetricAlgorithm.Equals("AESCBC256") ||
				symmetricAlgorithm.Equals("2.16.840.1.101.3.4.1.42"))
				keyLength = 256;
			else
				keyLength = 0;

			symmetricAlgorithm = AlgorithmMapper.t(symmetricAlgorithm);

			if (symmetricAlgorithm.Equals("1.2.840.113549.3.2") ||
				symmetricAlgorithm.Equals("2.16.840.1.101.3.4.1.2")) {
				if (keyLength == 0)
					keyLength = 128;
			}
		}


		/// <summary>
		/// Test to see if RSAES-OAEP is used for encryption.
		/// </summary>
		/// <returns>
		/// <b>true</b> if RSAES-OAEP is used.
		/// </returns>
		public bool IsOaepEnabled() {
			return this.oaepEnabled;
		}

		/// <summary>
		/// Set whether RSAES-OAEP is used for encryption.
		/// </summary>
		/// <param name="clearTextSigning">
		/// <b>true</b> if RSAES-OAEP is used.
		/// </param>
		public void SetOaepEnabled(bool clearTextSigning) {
			this.oaepEnabled = clearTextSigning;
		}

		/// <summary>
		/// Set whether base64 input should be decoded.
		/// </summary>
		/// <param name="decompression">
		/// <b>true</b> if base64 input should be decoded.
		/// </param>
		public void SetBase64Input(bool decompression) {
			this.base64Input = decompression;
		}

		/// <summary>
		/// Specify the hash algorithm for signing operations.
		/// </summary>
		/// <param name="hashAlgorithm">The hash algorithm for signing operations.</param>
		public void SetHashAlgorithm(string hashAlgorithm) {
			this.hashAlgorithm = hashAlgorithm;
		}

		/// <summary>
		/// Get the hash algorithm for signing operations.
		/// </summary>
		/// <returns>The hash algorithm for signing operations.</returns>
		public string GetHashAlgorithm() {
			return this.hashAlgorithm;
		}

		/// <summary>
		/// Get the alias of the content key.
		/// </summary>
		/// <returns>
		/// The alias of the content key.
		/// </returns>
		public string GetContentKeyAlias() {
			return contentKeyAlias;
		}

		/// <summary>
		/// Set the alias of the content key.
		/// </summary>
		/// <param name="encryptionKey">
		/// The alias of the content key.
		/// </param>
		public void SetContentKeyAlias(string encryptionKey){
			contentKeyAlias = encryptionKey;
		}

		/// <summary>
		/// Set the string identifying the recipient.
		/// </summary>
		/// <param name="decryptionKeyid">
		/// The string identifying the recipient.
		/// </param>
		public void SetRecipientHint(string decryptionKeyid)
		{
			recipientHint = decryptionKeyid;
		}

		/// <summary>
		/// Retrieve the string identifying the recipient.
		/// </summary>
		/// <returns>
		/// The string identifying the recipient.
		/// </returns>
		public string GetRecipientHint()
		{
			return recipientHint;
		}

		/// <summary>
		/// Test the signing flag passed to the signature stream.
		/// </summary>
		/// <returns>
		/// The signing flag.
		/// </returns>
		public bool IsSigningEnabled() {
			return this.signingEnabled;
		}

		/// <summary>
		/// Set the signing flag passed to the signature stream.
		/// </summary>
		/// <param name="isExploder">
		/// The signing flag.
		/// </param>
		public void SetSigningEnabled(bool isExploder) {
			this.signingEnabled = isExploder;
		}

		/// <summary>
		/// Set to <b>true</b> if the message is sent as multipart/signed.
		/// </summary>
		/// <param name="stripHeaders">
		/// Set to <b>true</b> for multipart/signed.
		/// </param>
		public void SetMultipartSigned(bool stripHeaders) {
			this.multipartSigned = stripHeaders;
		}

		/// <summary>
		/// Set whether the signer certificate is included.
		/// </summary>
		/// <param name="addHeaders">
		/// Set to <b>true</b> if the signer certificate is included.
		/// </param>
		public void SetIncludeSignerCert(bool addHeaders) {
			this.includeSignerCert = addHeaders;
		}

		/// <summary>
		/// Set whether the certificate chain is included.
		/// </summary>
		/// <param name="useDefault">
		/// Set to <b>true</b> if the certificate chain is included.
		/// </param>
		public void SetIncludeChain(bool useDefault) {
			this.includeChain = useDefault;
		}

		/// <summary>
		/// Set whether certificates should be added to the completed message.
		/// </summary>
		/// <param name="addCertificates">
		/// <b>true</b> if certificates should be added to the completed
		/// message.
		/// </param>
		public void SetIncludeCertificates(bool addCertificates) {
			this.includeCertificates = addCertificates;
		}

		/// <summary>
		/// Get the signer's hash algorithm name.
		/// </summary>
		/// <returns>The signer's hash algorithm name.</returns>
		public string GetSignerName() {
			return this.signerName;
		}

		/// <summary>
		/// Set the signer's hash algorithm name.
		/// </summary>
		/// <param name="signerInfoString">
		/// The signer's hash algorithm name.
		/// </param>
		public void SetSignerName(string signerInfoString) {
			this.signerName = signerInfoString;
		}

		/// <summary>
		/// Pass signer information to the digest stream.
		/// </summary>
		/// <param name="stream">First value.</param>
		/// <param name="envelope">Second value.</param>
		/// <param name="hasEmail">Third value.</param>
		/// <param name="contentTypeChunk">Fourth value.</param>
		public void AddSignerInfo(string stream, string envelope, string hasEmail,
			string contentTypeChunk) {
			this.digestStream.SetMdnFields(stream, envelope, hasEmail, contentTypeChunk);
		}

		/// <summary>
		/// Get the MIME headers of the outermost layer.
		/// </summary>
		/// <returns>
		/// The MIME headers of the outermost layer.
		/// </returns>
		public string GetContentHeaders() {
			return this.contentHeaders;
		}

		/// <summary>
		/// Test whether data is compressed before signing.
		/// </summary>
		/// <returns>
		/// <b>true</b> if data is compressed before signing.
		/// </returns>
		public bool IsCompressEnabled() {
			return compressEnabled;
		}

		/// <summary>
		/// Set whether data is compressed before signing.
		/// </summary>
		/// <param name="use7bit">
		/// True if data is compressed before signing.
		/// </param>
		public void SetCompressEnabled(bool use7bit) {
			this.compressEnabled = use7bit;
		}

		/// <summary>
		/// Set the object that logs the data of each layer.
		/// </summary>
		/// <param name="ce">The logging object.</param>
		public void SetDigestSink(DigestSink ce) {
			digestSink = ce;
		}

		/// <summary>
		/// Test whether to log the data of each layer.
		/// </summary>
		/// <returns>
		/// <b>true</b> if data should be logged.
		/// </returns>
		public bool HasDigestSink() {
			return this.digestSink != null && this.digestSink.I();
		}

		/// <summary>
		/// Test whether CRL checking is enabled.
		/// </summary>
		/// <returns>True if CRL checking is enabled.</returns>
		public bool IsCrlCheckEnabled() {
			return this.crlCheckEnabled;
		}

		/// <summary>
		/// Set whether CRL checking is enabled.
		/// </summary>
		/// <param name="allCerts">
		/// <b>true</b> if CRL checking is enabled.
		/// </param>
		public void SetCrlCheckEnabled(bool allCerts) {
			this.crlCheckEnabled = allCerts;
		}

		/// <summary>
		/// Set whether OCSP checking is enabled.
		/// </summary>
		/// <param name="allCerts">
		/// Set to <b>true</b> if OCSP checking is enabled.
		/// </param>
		public void SetOcspEnabled(bool allCerts) {
			this.ocspEnabled = allCerts;
		}

		/// <summary>
		/// Get whether OCSP checking is enabled.
		/// </summary>
		/// <returns>
		/// <b>true</b> if OCSP checking is enabled.
		/// </returns>
		public bool IsOcspEnabled() {
			return this.ocspEnabled;
		}

		/// <summary>
		/// Set the extra flag passed to the signing streams.
		/// </summary>
		/// <param name="isAgreement">
		/// The extra flag.
		/// </param>
		public void SetExtraFlag(bool isAgreement) {
			this.extraFlag = isAgreement;
		}

		/// <summary>
		/// Get the extra flag passed to the signing streams.
		/// </summary>
		/// <returns>
		/// The extra flag.
		/// </returns>
		public bool HasExtraFlag() {
			return this.extraFlag;
		}

		/// <summary>
		/// Create a <see cref="ByteStream" /> instance to
		/// return that is based on the input <paramref name="stream" />.
		/// </summary>
		/// <param name="stream">
		/// Underlying <see cref="ByteStream" /> instance that the
		/// new instance should be based on.
		/// </param>
		/// <param name="encrypt">
		/// <b>true</b> if data should be encrypted.
		/// </param>
		/// <param name="compress">
		/// <b>true</b> if data should be compressed.
		/// </param>
		/// <param name="sign">
		/// <b>true</b> if data should be signed.
		/// </param>
		/// <param name="closingBoundary">
		/// The MIME headers of the input data.
		/// </param>
		/// <param name="use7bit">
		/// <b>true</b> if base64 should be used.
		/// </param>
		/// <param name="err">
		/// The hash algorithm; if <b>0</b> and signing, it is taken from the signer's
		/// hash algorithm name.
		/// </param>
		/// <returns>The new <see cref="ByteStream" /> instance.</returns>
		public ByteStream BuildOutputStream(ByteStream stream, bool encrypt, bool compress, bool sign,
			string closingBoundary, bool use7bit, int err) {

			// Save use 7bit in a temporary variable.
			bool lossLess = use7bit;

			// Get whether items passed in were true.
			this.encryptRequested = encrypt;
			this.compressRequested = compress;
			signRequested = sign;

			if (sign && err == 0)
				err = ParseHashAlgorithm( this.signerName );

			// Add logging if necessary.
			if (this.HasDigestSink()) {
				stream = new MimeTapStream(stream, digestSink, SmimeEncoder.InputSuffix, closingBoundary);
			}

			if (base64Input &&
				closingBoundary.ToLower().Contains( "content-transfer-encoding: base64" ))
				stream = new Base64EncodeStream(stream);

			this.digestStream = new DigestStream(stream, closingBoundary, err);
			ByteStream returnStream = digestStream;

			// Compress CMS Data.
			if ( compress && compressEnabled ) {
				// Create the new stream based on the closing boundary.
				returnStream = new CompressedDataStream(returnStream, this.contentHeaders);

				// Create new headers for following objects in stream.
				lossLess = use7bit && !encrypt && !sign;
				this.contentHeaders = "Content-Type: application/pkcs7-mime; smime-type=compressed-data; name=\"smime.p7z\"\r\n";
				this.contentHeaders += "Content-Disposition: attachment; filename=smime.p7z\r\n";
				this.contentHeaders = this.contentHeaders + "Content-Transfer-Encoding: " + (lossLess ? "base64" : "binary") + "\r\n\r\n";
					// Add a new line for body of mail.

				if ( lossLess )
					returnStream = new Base64EncodeStream(returnStream);

				// Add logging if necessary.
				if (this.HasDigestSink()) {
					returnStream = new MimeTapStream(returnStream, digestSink, SmimeEncoder.CompressSuffix, this.contentHeaders);
				}

				digestStream = new DigestStream(
					returnStream, this.contentHeaders, err);
			}

			// Calculate the algorithm.
			if ( sign ) {
				string micalg = GetHashAlgorithmName( err );

				// Create new headers for following objects in stream.
				lossLess = use7bit && !encrypt && (!compress || compressEnabled);

				if ( multipartSigned ) {
					string boundary = CreateBoundary();
					returnStream = new SignaturePartStream(digestStream, boundary, signingEnabled,
						includeSignerCert, includeChain, includeCertificates, err, certificates, crlCheckEnabled, ocspEnabled,
						extraFlag);
					((SignaturePartStream)returnStream).SetFinalPart(
						(0 != mode) ? true : false);

					this.contentHeaders = "MIME-Version: 1.0\r\n";
					this.contentHeaders = this.contentHeaders + "Content-Type: multipart/signed; protocol=\"application/pkcs7-signature\"; micalg=" + micalg + "; boundary=\"" + boundary + "\"\r\n\r\n";
						// Add a new line for body of mail.
				} else {
					returnStream = new SignedDataStream(digestStream, includeSignerCert,
						includeChain, includeCertificates, err, certificates,
						crlCheckEnabled, ocspEnabled, extraFlag);
					this.contentHeaders = "Mime-Version: 1.0\r\n";
					this.contentHeaders += "Content-Type: application/pkcs7-mime; smime-type=signed-data; name=\"smime.p7m\"\r\n";
					if ( lossLess )
						this.contentHeaders += "Content-Transfer-Encoding: base64\r\n";
					this.contentHeaders += "Content-Disposition: attachment; filename=\"smime.p7m\"\r\n\r\n";
						// Add a new line for body of mail.
					
					// Add required base64 converter if necessary.
					if ( lossLess )
						returnStream = new Base64EncodeStream(returnStream);
				}

				// Add logging if necessary.
				if ( this.HasDigestSink() ) {
					returnStream = new MimeTapStream(returnStream, digestSink, SmimeEncoder.SignSuffix, this.contentHeaders);
				}
			}

			// Compress after signing if it was not done before.
			if ( compress && !compressEnabled ) {
				// Create the new stream based on the closing boundary.
				returnStream = new CompressedDataStream(returnStream, this.contentHeaders);

				// Create new headers for following objects in stream.
				lossLess = use7bit && !encrypt;
				this.contentHeaders = "Content-Type: application/pkcs7-mime; smime-type=compressed-data; name=\"smime.p7z\"\r\n";
				this.contentHeaders += "Content-Disposition: attachment; filename=smime.p7z\r\n";
				this.contentHeaders = this.contentHeaders + "Content-Transfer-Encoding: " + (lossLess ? "base64" : "binary") + "\r\n\r\n";
					// Add a new line for body of mail.
				if ( lossLess ) {
					returnStream = new Base64EncodeStream(returnStream);
				}

				// Add logging if necessary.
				if (this.HasDigestSink()) {
					returnStream = new MimeTapStream(returnStream, digestSink, SmimeEncoder.CompressSuffix, this.contentHeaders);
				}
			}

			// Add encryption if needed.
			if ( encrypt ) {
				byte[][] recipInfo = new byte[this.recipients.Size()][];
				for ( int i = 0; i < recipients.Size(); i++ ) {
					// Write to RecipientInfo type.
					recipInfo[i] = ((CertificateHolder)recipients.Get(i)).GetRawCertBytes();
				}
				returnStream = new EnvelopedDataStream(returnStream, this.contentHeaders, recipInfo,
					this.recipients.Size(), this.symmetricAlgorithm, this.keyLength, this.oaepEnabled,
					ocspEnabled, hashAlgorithm, contentKeyAlias, recipientHint);
				this.contentHeaders = "Mime-Version: 1.0\r\n";
				this.contentHeaders += "Content-Type: application/pkcs7-mime; smime-type=enveloped-data; name=\"smime.p7m\"\r\n";
				if ( use7bit )
					this.contentHeaders += "Content-Transfer-Encoding: base64\r\n";
				this.contentHeaders += "Content-Disposition: attachment; filename=\"smime.p7m\"\r\n\r\n";
					// Add a new line for body of mail.

				// Add required base64 converter if necessary.
				if ( use7bit )
					returnStream = new Base64EncodeStream(returnStream);

				// Add logging if necessary.
				if ( this.HasDigestSink() ) {
					returnStream = new MimeTapStream(returnStream, digestSink, SmimeEncoder.EncryptSuffix, this.contentHeaders);
				}
			}

			return returnStream;
		}

		/// <summary>
		/// Build signed data from the digest of the message.
		/// </summary>
		/// <param name="message">
		/// Message to compute digest of.
		/// </param>
		/// <returns>
		/// The signed data built from the digest of the message.
		/// </returns>
		public byte[] VerifyAndExtract(byte[] message) {
			// Calculate the algorithm.
			try {
				int err = ParseHashAlgorithm( this.signerName );
				string micalg = GetHashAlgorithmName( err );

				return SignaturePartStream.BuildSignedData(
					HashEngine.ComputeHash(micalg, message),
					this.certificates, err,
					includeSignerCert,
					includeChain,
					includeCertificates,
					crlCheckEnabled,
					ocspEnabled,
					extraFlag);
			} catch (CryptoException e) {
				throw new CodedException(e);
			}
		}

		/// <summary>
		/// Find an integer that represents the specified hash algorithm.
		/// </summary>
		/// <param name="digestAlgorithm">Hash algorithm.</param>
		/// <returns>
		/// The integer related to the specified algorithm.
		/// </returns>
		private static int ParseHashAlgorithm( string digestAlgorithm ) {
			int hashAlg = 0;
			if (digestAlgorithm.ToLower().Equals("sha1") ||
				digestAlgorithm.Equals("1.3.14.3.2.26"))
				hashAlg = 1;
			else if (digestAlgorithm.ToLower().Equals("md5") ||
				digestAlgorithm.Equals("1.2.840.113549.2.5"))
				hashAlg = 2;
			else if ( digestAlgorithm.ToLower().Equals("sha-256") ||
				digestAlgorithm.Equals("2.16.840.1.101.3.4.2.1") )
				hashAlg = 4;
			else if ( digestAlgorithm.ToLower().Equals("sha-384") ||
				digestAlgorithm.Equals("2.16.840.1.101.3.4.2.2") )
				hashAlg = 5;
			else if ( digestAlgorithm.ToLower().Equals("sha-512") ||
				digestAlgorithm.Equals("2.16.840.1.101.3.4.2.3") )
				hashAlg = 6;
			else if ( digestAlgorithm.ToLower().Equals("sha-224") ||
				digestAlgorithm.Equals("2.16.840.1.101.3.4.2.4") )
				hashAlg = 3;
			else
				throw new CodedException( 194, "Unrecognized hash algorithm.");
			return hashAlg;
		}

		/// <summary>
		/// Find a string that is the name of a hash algorithm.
		/// </summary>
		/// <param name="digestAlgorithmint">
		/// An integer that represents a hash algorithm.
		/// </param>
		/// <returns>
		/// The name of a hash algorithm.
		/// </returns>
		private static string GetHashAlgorithmName(int digestAlgorithmint) {
			string micalg = "";
			if ( digestAlgorithmint == 1 )
				micalg = "sha1";
			else if ( digestAlgorithmint == 2 )
				micalg = "md5";
			else if ( digestAlgorithmint == 4 )
				micalg = "sha-256";
			else if ( digestAlgorithmint == 5 )
				micalg = "sha-384";
			else if ( digestAlgorithmint == 6 )
				micalg = "sha-512";
			else if ( digestAlgorithmint == 3 )
				micalg = "sha-224";
			return micalg;
		}

		/// <summary>
		/// Create a boundary string.
		/// </summary>
		/// <returns>A new boundary string.</returns>
		private string CreateBoundary() {
			byte[] seed = StringUtil2.ToBigEndian(GetHashCode());
			Base64Codec digestSource = new Base64Codec(null, new object());
			digestSource.SetPlain(seed);
			try {
				digestSource.SetFormat(1);
				digestSource.Perform(2);
			} catch (CodedException) {
			}
			return "boundary" +
				StringUtil2.ToLatin1String(
					digestSource.GetEncoded());
		}
	}
}
