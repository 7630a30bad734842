using System;

namespace App.Messaging
{
	/// <summary>
	/// This class processes a byte stream containing S/MIME message data that is to
	/// be decrypted.
	/// </summary>
	/// <remarks>
	/// <para>
	/// As the data is written into this instance, it is parsed into the enveloped
	/// content structure. Once the recipient, the session key and the symmetric
	/// algorithm are known, the decrypted data is written to the underlying
	/// <see cref="ICmsProcessor" />.
	/// </para>
	/// <para>
	/// It is very important to call <see cref="FinishDecrypt" /> once all data has
	/// been written, so that the final block is decrypted and written out.
	/// </para>
	/// </remarks>
	sealed class EnvelopeDecryptor : IDecryptSink
	{
		/// <summary>
		/// Amount of data collected before deciding whether the input is base64 encoded.
		/// </summary>
		private const int MinSniffLength = 512;
		/// <summary>
		/// Receives the decrypted data.
		/// </summary>
		private ICmsProcessor processor;
		/// <summary>
		/// Parser for the enveloped content.
		/// </summary>
		private EncapsulatedContent content;
		/// <summary>
		/// The decryption algorithm to be used.
		/// </summary>
		private IStreamCodec decryptor;
		/// <summary>
		/// Amount of data at <see cref="pendingBlock" />.
		/// </summary>
		private int pendingLength;
		/// <summary>
		/// Last block of encrypted data, held back until the end of the stream.
		/// </summary>
		private byte[] pendingBlock;
		/// <summary>
		/// Amount of data at <see cref="buffer" />.
		/// </summary>
		private int bufferedLength;
		/// <summary>
		/// Base64 decoder, if the input is base64 encoded.  Otherwise, this will be
		/// null.
		/// </summary>
		private Base64Decoder base64Decoder;
		/// <summary>
		/// OID of the symmetric algorithm used to encrypt the data.
		/// </summary>
		private string contentAlgorithm;
		/// <summary>
		/// Certificate if one was given for finding the recipient.
		/// </summary>
		private string recipientCertText;
		/// <summary>
		/// Algorithm used to encrypt the session key.
		/// </summary>
		private string keyAlgorithm;
		/// <summary>
		/// <b>true</b> if a random session key was used because the real one could
		/// not be decrypted.
		/// </summary>
		private bool fallbackUsed;
		/// <summary>
		/// <b>true</b> if RSAES-OAEP is to be required to decrypt PKCS7-Envelopeddata.
		/// </summary>
		private bool requireOaep;
		/// <summary>
		/// Class that will be notified about recipients and errors.
		/// </summary>
		private CmsSettings settings;
		/// <summary>
		/// Keys that may decrypt the message.
		/// </summary>
		private ObjectList keys = new ObjectList();
		/// <summary>
		/// RDN mapping.
		/// </summary>
		protected internal CloneableDictionary oidNames = new CloneableDictionary();
		/// <summary>
		/// Input not yet consumed by <see cref="content" />.
		/// </summary>
		private byte[] remainder = new byte[0];
		/// <summary>
		/// Container for encrypted data of PKCS7-Envelopeddata object.
		/// </summary>
		private byte[] buffer = new byte[1 << 16];
		/// <summary>
		/// <c>true</c> while the format of the input has not been determined.
		/// </summary>
		private bool sniffing = true;
		/// <summary>
		/// Store a small buffer in this for checking the format of the input.
		/// </summary>
		private ByteBuffer4 sniffBuffer = new ByteBuffer4();
		/// <summary>
		/// Detects PEM boundaries in the input.
		/// </summary>
		private PemBoundaryFilter pemFilter = new PemBoundaryFilter();
		/// <summary>
		/// Subject for certificate selection.
		/// </summary>
		private string subjectName = "";
		/// <summary>
		/// If <b>false</b>, or if RSAES-OAEP is used, the session key is decrypted
		/// with the RSA parameters of the key.  Otherwise, it is decrypted with the
		/// raw key values.
		/// </summary>
		private bool searchForCert = true;
		/// <summary>
		/// If <b>true</b> then a random session key is used when the session key
		/// cannot be decrypted and the key size of the algorithm is known.
		/// </summary>
		private bool allowFallback = true;
		/// <summary>
		/// Working buffer for block decryption.
		/// </summary>
		private ByteBuffer4 workBuffer = new ByteBuffer4();
		/// <summary>
		/// Create a <see cref="EnvelopeDecryptor" /> instance.
		/// </summary>
		/// <param name="eventSource">
		/// Object that will be notified about recipients and errors.
		/// </param>
		/// <param name="stream">
		/// <see cref="ICmsProcessor" /> instance that decrypted data will be
		/// written to.
		/// </param>
		/// <param name="key">
		/// Information about the key/certificate that is to be used to decrypt the data.
		/// </param>
		/// <param name="certText">
		/// Certificate of the recipient, if one exists (Leave <b>null</b> if unused).
		/// </param>
		/// <param name="subjectName">
		/// String containing the subject's name. Leave <b>null</b> if it is unused.
		/// </param>
		/// <param name="searchForCert">
		/// Set to <b>false</b> if the session key should be decrypted with the RSA
		/// parameters of the key.
		/// </param>
		/// <exception cref="CodedException" />
		internal EnvelopeDecryptor(CmsSettings eventSource, ICmsProcessor stream, CertificateHolder key, string certText,
			string subjectName, bool searchForCert) {
			this.settings = eventSource;
			processor = stream;

			this.keys.Clear();
			this.keys.Add(key);
			// Create the parser for the enveloped content.
			content = new EncapsulatedContent((IDecryptSink)this);
			recipientCertText = certText;
			this.subjectName = subjectName;
			this.searchForCert = searchForCert;
			allowFallback = true;
			fallbackUsed = false;

			// Initialize the rdn map.
			Platform.SetValue(this.oidNames, "1.2.840.113549.1.9.1", "E");
			Platform.SetValue(this.oidNames, "2.5.4.3", "CN");
			Platform.SetValue(this.oidNames, "2.5.4.6", "C");
			Platform.SetValue(this.oidNames, "2.5.4.7", "L");
			Platform.SetValue(this.oidNames, "2.5.4.8", "S");
			Platform.SetValue(this.oidNames, "2.5.4.9", "STREET");
			Platform.SetValue(this.oidNames, "2.5.4.10", "O");
			Platform.SetValue(this.oidNames, "2.5.4.11", "OU");
			Platform.SetValue(this.oidNames, "2.5.4.12", "T");
			Platform.SetValue(this.oidNames, "2.5.4.17", "PostalCode");

			if (key == null || !key.HasPrivateKey())
				throw new CodedException(222, "No digital id was specified." );

			// Make sure that there is something to match the recipient with.
			string certSDN = key.GetSerialNumberHex();
			if ((certText == null || certText.Length == 0) &&
				(subjectName == null || subjectName.Length == 0) &&
				(null == certSDN || 0 == certSDN.Length))
				throw new CodedException(201, "No recipient info could be matched with this certificate.  Please select another certificate or set the RecipientCert configuration.");
		}

		/// <summary>
		/// Add a key that may decrypt the message.
		/// </summary>
		/// <param name="key">Key to add.</param>
		public void AddRecipient(CertificateHolder key) {
			this.keys.Add(key);
		}

		/// <summary>
		/// Get the symmetric algorithm.
		/// </summary>
		/// <returns>Determined symmetric algorithm.</returns>
		public string GetContentEncryptionOid() {
			return contentAlgorithm;
		}

		/// <summary>
		/// Get the asymmetric algorithm.
		/// </summary>
		/// <returns>Asymmetric algorithm.</returns>
		public string GetKeyEncryptionOid() {
			return keyAlgorithm;
		}

		/// <summary>
		/// Set the <b>useDefaultIfNeeded</b> member variable.
		/// </summary>
		/// <param name="useDefaultIfNeeded">
		/// Set to <b>true</b> if a random session key may be used.  Otherwise,
		/// set to <b>false</b>.
		/// </param>
		public void SetAllowFallback(bool useDefaultIfNeeded) {
			this.allowFallback = useDefaultIfNeeded;
			fallbackUsed = false;
		}

		/// <summary>
		/// Test to see whether a random session key was used.
		/// </summary>
		/// <returns>
		/// <b>true</b> if a random session key was used.
		/// </returns>
		public bool UsedFallbackKey() {
			return fallbackUsed;
		}

		/// <summary>
		/// Set the <b>requireOAEP</b> member variable.
		/// </summary>
		/// <param name="requireOAEP">
		/// Set to <b>true</b> if OAEP is to be required.  Otherwise,
		/// set to <b>false</b>.
		/// </param>
		public void SetRequireOaep(bool requireOAEP) {
			requireOaep = requireOAEP;
		}

		/// <summary>
		/// Write data into this <see cref="EnvelopeDecryptor" /> instance.
		/// </summary>
		/// <param name="buf">
		/// Data to be written into this instance.
		/// </param>
		/// <param name="offset">
		/// Offset in <paramref name="buf" /> to start reading in data.
		/// </param>
		/// <param name="count">
		/// Amount of data at <paramref name="buf" /> available.
		/// </param>
		/// <returns>
		/// The amount of data processed.
		/// </returns>
		public int ProcessInput(byte[] buf, int offset, int count) {
			// Find out if this is an S/MIME Message.
			if (pemFilter.FeedBlock(buf, offset, count)) {
				// If not enough data are here to make a determination, then return.
				buf = pemFilter.GetBlockData();
				offset = pemFilter.GetBlockOffset();
				count = pemFilter.GetBlockLength();
				if (count == 0)
					return 0;

				if (base64Decoder == null && pemFilter.IsBlockComplete()) {
					sniffing = false;
					base64Decoder = new Base64Decoder();
				}
			}
			if (sniffing) {
				// Get all data in stream.
				if (sniffBuffer != null) {
					sniffBuffer.AppendRange(buf, offset, count);
					if (sniffBuffer.GetLength() < MinSniffLength)
						return 0;

					buf = sniffBuffer.ToArray();
					offset = 0;
					count = buf.Length;
					sniffBuffer = null;
				}
				if (CmsStreamDecoder.IsPlainTextHeader(buf, offset, count))
					base64Decoder = new Base64Decoder();

				sniffing = false;
			}

			if (base64Decoder != null) {
				buf = base64Decoder.Decode(buf, offset, count);
				offset = 0;
				count = buf.Length;
			}

			byte[] inBuf = new byte[this.remainder.Length + count];
			ArrayUtil.Copy(this.remainder, 0, inBuf, 0, this.remainder.Length);
			ArrayUtil.Copy(buf, offset, inBuf, this.remainder.Length, count);
			int processed = content.JG(inBuf, 0);
			
			this.remainder = new byte[inBuf.Length - processed];
			ArrayUtil.Copy(inBuf, processed, this.remainder, 0, inBuf.Length - processed);

			return processed;
		}

		/// <summary>
		/// Write encrypted content that needs to be decrypted.
		/// </summary>
		/// <param name="buffer">
		/// Data to be processed.
		/// </param>
		/// <param name="offset">
		/// Offset in <paramref name="buffer" /> to start reading data into this class.
		/// </param>
		/// <param name="nBytes">
		/// Amount of data in <paramref name="buffer" /> to be processed.
		/// </param>
		public void Write(byte[] buffer, int offset, int nBytes)
		{
			if (this.decryptor == null)
				this.InitializeDecryptor();

			if (bufferedLength + nBytes >= this.buffer.Length) {
				byte[] bTemp = new byte[bufferedLength + nBytes];
				ArrayUtil.Copy(this.buffer, 0, bTemp, 0, this.bufferedLength);
				ArrayUtil.Copy(buffer, offset, bTemp, this.bufferedLength, nBytes);
				this.DecryptBlocks(bTemp, 0, bTemp.Length);
				bufferedLength = 0;
			} else {
				ArrayUtil.Copy(buffer, offset, this.buffer, this.bufferedLength, nBytes);
				bufferedLength += nBytes;
			}
		}

		/// <summary>
		/// Run a search for a defined subject name.
		/// </summary>
		/// <param name="searchString">
		/// String to be searched for in certificate.
		/// </param>
		/// <param name="certificate">
		/// Issuer information of the recipient.
		/// </param>
		/// <param name="rdnMap">
		/// Mapping of all RDNs and names.
		/// </param>
		/// <param name="issuerRdp">
		/// String containing the issuer.  This will be useful when
		/// displaying an error message telling the user why his/her certificate
		/// wasn't used.
		/// </param>
		/// <returns>
		/// <b>true</b> if the information passed in <paramref name="searchString" />
		/// was located in the certificate.  Otherwise, return <b>false</b>.
		/// </returns>
		private static bool MatchesSubject(string searchString, IssuerAndValue
			certificate, CloneableDictionary rdnMap, string[] issuerRdp) {
			// Get the RDN set for each RDN that is in the cert.
			bool isMatch = false;
			ObjectList rdnss = certificate.Name.n.w;

			for (int i = 0; i < rdnss.Size(); i++) {
				ObjectList atvs = ((RelativeDistinguishedName)rdnss.Get(i)).w;
				bool isRdnMatch = atvs.Size() > 0;

				// Get the RDN of the object.
				for (int j = 0; j < atvs.Size(); j++) {
					AttributeTypeAndValue atv = (AttributeTypeAndValue)atvs.Get(j);
					string id = atv.AttributeType.o;
					string value = "";
					if (atv.AttributeValue.x == 30)
						value = StringUtil2.GetString(atv.AttributeValue.w, "UTF-16BE");
					else
						value = StringUtil2.ToLatin1String(atv.AttributeValue.w);

					if (searchString.IndexOf(value) == -1)
						isRdnMatch = false;

					if (Platform.GetValue(rdnMap, id) != null)
						id = (string)Platform.GetValue(rdnMap, id);
					issuerRdp[0] = id + "=" + value + (issuerRdp[0].Length > 0 ? ", " + issuerRdp[0] : issuerRdp[0]);
				}

				isMatch |= isRdnMatch;
			}	// for ( int i

			return isMatch;
		}

		/// <summary>
		/// Internal function to find the recipient and set up the decryption of the
		/// encrypted data.
		/// </summary>
		/// <exception cref="CmsDecryptionException" />
		private void InitializeDecryptor() {
			// Set up the data used to match the recipient.
			string compSubjectString = "";
			byte[] compSKI = null;
			byte[] certSDNBytes = null;
			try {
				if (null != recipientCertText && recipientCertText.Length > 0) {
					// Grab Subject Name and/or SKI.
					CertificateHolder recipientInfo = new CertificateHolder( 7, this.recipientCertText, "", "*" );

					compSubjectString = recipientInfo.GetIssuerName();
					compSKI = StringUtil2.FromHex(recipientInfo.GetSerialNumberHex());
					certSDNBytes = recipientInfo.GetSubjectKeyId();
				} else if ( null != subjectName && subjectName.Length > 0 ) {
					CertificateHolder recipientInfo = new CertificateHolder(6, subjectName, "", "*");

					compSubjectString = recipientInfo.GetIssuerName();
					compSKI = StringUtil2.FromHex(recipientInfo.GetSerialNumberHex());
					certSDNBytes = recipientInfo.GetSubjectKeyId();
				} else {
					bool certSDNHasSKI = true;
					bool certSDNHasSN = true;
					for ( int i = 0; i < keys.Size(); i++ ) {
						CertificateHolder key = (CertificateHolder)keys.Get( i );
						if ( certSDNHasSKI ) {
							// Stop testing once a key with an SKI is found.
							certSDNHasSKI = StringUtil2.IsNullOrEmpty( key.GetSerialNumberHex() );
						}
						if ( certSDNHasSN ) {
							// Stop testing once a key with a serial number is found.
							certSDNHasSN = null == key.GetSubjectKeyId() ||
								0 == key.GetSubjectKeyId().Length;
						}
					}

					if ( certSDNHasSN && certSDNHasSKI )
						throw new CodedException(201, "No recipient info could be matched with this certificate.  Please select another certificate or set the RecipientCert configuration.");
				}
				
				// Make this so we can extract the data.
				if (!((object)this.content.ExplicitContent.g is SignedData))
					throw new CodedException( 193, "Data is not encrypted data!" );
				SignedData envelopedData = (SignedData)(object)this.content.ExplicitContent.g;

				// Make sure that the encrypted contents type is data only.
				if (!envelopedData.Content.j.o.Equals("1.2.840.113549.1.7.1"))
					throw new CodedException( 193, "Unrecognized encrypted content type." );

				// Get symmetric algorithm used to encrypt the data.
				contentAlgorithm = envelopedData.Content.B.D.o;
				if ( !contentAlgorithm.Equals( "1.2.840.113549.3.7" ) &&
					!contentAlgorithm.Equals( "1.2.840.113549.3.2" ) &&
					!contentAlgorithm.Equals( "1.2.840.113549.3.4" ) &&
					!contentAlgorithm.Equals( "1.3.14.3.2.7" ) &&
					!contentAlgorithm.Equals( "2.16.840.1.101.3.4.1.2" ) &&
					!contentAlgorithm.Equals( "2.16.840.1.101.3.4.1.22" ) &&
					!contentAlgorithm.Equals( "2.16.840.1.101.3.4.1.42" ) )
					throw new CodedException( 194, "Unrecognized encryption algorithm.");
				AlgorithmParams encryptionParams = envelopedData.Content.B.Q;

				// Get the IV.
				byte[] ivBytes = null;
				if (contentAlgorithm.Equals( "1.2.840.113549.3.7" ) ||
					contentAlgorithm.Equals( "1.3.14.3.2.7" ) ||
					contentAlgorithm.StartsWith( "2.16.840.1.101.3.4.1" ) )
					ivBytes = encryptionParams.w;
				else if (contentAlgorithm.Equals( "1.2.840.113549.3.2" )) {
					byte[] block = encryptionParams.p();
					Rc2Parameters rc2ParamSet = new Rc2Parameters();
					rc2ParamSet.v( block );
					ivBytes = rc2ParamSet.Iv.w;
					rc2ParamSet.GetKeySize();
				}

				if ( contentAlgorithm.StartsWith( "2.16.840.1.101.3.4.1" ) && ivBytes.Length != 16 )
					throw new CodedException( 192, "Length of initialization vector must be 16." );
				if ( !contentAlgorithm.Equals( "1.2.840.113549.3.4" ) && !contentAlgorithm.StartsWith( "2.16.840.1.101.3.4.1" ) &&
					ivBytes.Length != 8 )
					throw new CodedException( 192, "Length of initialization vector must be 8." );

				// Make sure RecipientInfo's are set. Otherwise, there will be no encrypted keys
				// to read.
				if (envelopedData.SignerInfos.H() == 0)
					throw new CodedException(192, "No RecipientInfos specified!");
				SignerInfo recipientInfo1 = null;	// Recipient to use to decrypt message.
				int recipientIndex = -1;
				int recipientCertIndex = -1;
				string errRecips = "";
				for (int r = 0; r < envelopedData.SignerInfos.H(); r++) {
					SignerInfo recipInfo = (SignerInfo)(object)envelopedData.SignerInfos.H( r );
					byte[] ski = recipInfo.Issuer.RawValue.w;
					byte[] serialNumber = recipInfo.SubjectKeyId.w;
					byte[] skiPutSerial = (new BigNumber2( 1, ski )).ToUnsignedByteArray();
					string serialHex = (new BigNumber2(1, ski)).ToString(16).ToUpper();
						serialHex = (serialHex.Length % 2 == 1 ? "0" + serialHex : serialHex);

					// Get the issuer of the recipient just in case there is an
					// error.
					string[] issuerSDN = new string[1];	// Must be array because can't pass strings
														// by reference in C#.
					issuerSDN[0] = "";
					
					bool hasSKIMatch = false;	// There was an SKI match.
					bool hasIssuerRDNMatch = false;	// There was an issuer name match.
					bool singularCertFound = false;	// We know the certificate we should use
														// to decrypt.
					if ( null != compSKI && KeyCodec.IntegerBytesEqual( skiPutSerial, compSKI ) ) {
						hasSKIMatch = true;
						hasIssuerRDNMatch = MatchesSubject(compSubjectString,
                            ((SignerInfo)(object)envelopedData.SignerInfos.H(r)).Issuer,
                            this.oidNames, issuerSDN);
						recipientIndex = r;
						recipientCertIndex = keys.Size() - 1;
					} else if ( certSDNBytes != null && certSDNBytes.Length > 0 &&
						BytesEqual(serialNumber, certSDNBytes) ) {
						singularCertFound = true;
						recipientIndex = r;
						recipientCertIndex = keys.Size() - 1;
					} else {
						for ( int m = 0; m < keys.Size(); m++ ) {
							CertificateHolder rsaPrivateKey = (CertificateHolder)keys.Get( m );
							string keyID = rsaPrivateKey.GetSerialNumberHex();
							keyID = keyID.Length % 2 == 1 ? "0" + keyID : keyID;

							if ( !StringUtil2.IsNullOrEmpty( keyID ) ) {
								compSKI = StringUtil2.FromHex( keyID );
								if ( KeyCodec.IntegerBytesEqual( skiPutSerial, compSKI ) ) {
									hasSKIMatch = true;
									recipientIndex = r;
									recipientCertIndex = m;
									compSubjectString = rsaPrivateKey.GetIssuerName();
									hasIssuerRDNMatch = MatchesSubject(compSubjectString,
                                        ((SignerInfo)(object)envelopedData.SignerInfos.H(r)).Issuer,
                                        this.oidNames, issuerSDN);
									if (hasIssuerRDNMatch)
										break;
								}
							}
							byte[] serialNumberBytes = rsaPrivateKey.GetSubjectKeyId();
							if ( serialNumberBytes != null && serialNumberBytes.Length > 0 &&
								BytesEqual(serialNumber, serialNumberBytes) ) {
								singularCertFound = true;
								recipientIndex = r;
								recipientCertIndex = m;
								compSubjectString = rsaPrivateKey.GetIssuerName();
								break;
							}
						}	// for ( int
					}	// else

					// Fill in the issuer if it was not read yet.
					if ( StringUtil2.IsNullOrEmpty( issuerSDN[0] ) )
						hasIssuerRDNMatch = MatchesSubject(compSubjectString,
							((SignerInfo)(object)envelopedData.SignerInfos.H(r)).Issuer,
							this.oidNames, issuerSDN);

					// Notify all listeners about the recipient info currently processed.
					if ( null != settings )
						settings.NotifyStatus( issuerSDN[0], serialHex, contentAlgorithm );

					// Use this recipient if the SKI and the issuer RDN match or a
					// certificate was found by serial number.
					if ( hasIssuerRDNMatch && hasSKIMatch ||
						singularCertFound ) {
						recipientInfo1 = ((SignerInfo)(object)envelopedData.SignerInfos.H(r));
						break;
					}

					// If this is not the proper key, add this error information to the output.
					errRecips += "\r\nRecipient SerialNumber: " + serialHex + ";  ";
					errRecips += "Recipient Issuer: " + issuerSDN[0];
				}	// for ( int r

				// If a certificate still wasn't found, then use the last recipient whose SKI
				// or serial number matched.
				if ( recipientInfo1 == null && recipientIndex != -1 )
					recipientInfo1 = (SignerInfo)(object)envelopedData.SignerInfos.H(
						recipientIndex );

				// If the certificate for S/MIME decode is null...
				if ( recipientInfo1 == null )
				{
					// This message gives information about the certificate so the user can choose another
					// certificate.
					string errMsg = "This certificate cannot be used to decrypt this message" +
						". The message can be decrypted with one of the following certificates:" +
						errRecips;

					// Notify all listeners that this error has occurred.
					if ( settings != null )
						settings.CC(201, errMsg );

					throw new CodedException(201, "This certificate cannot be used to decrypt this message. " +
						"Check the error event for more detailed information.");
				}

				// Get the encrypted session key.
				byte[] encryptedContentKey = recipientInfo1.SignatureAlgorithm.w;

				// Find the certificate that is used to decrypt the session key.
				CertificateHolder cert = (CertificateHolder)keys.Get( recipientCertIndex );

				// The decrypted session key.
				byte[] decryptBytes = null;

				this.keyAlgorithm = Oids.GetKeyEncryptionPadding(recipientInfo1.DigestAlgorithm.D.o);

				// Find the type of key encryption.
				bool requireOAEP = false;
				if ( recipientInfo1.DigestAlgorithm.D.o.Equals("1.2.840.113549.1.1.1") ) {
					requireOAEP = false;
				} else if ( recipientInfo1.DigestAlgorithm.D.o.Equals("1.2.840.113549.1.1.7") ) {
					requireOAEP = true;
				} else {
					throw new CodedException(194, "Unrecognized secret key encryption algorithm" +
						" (OID: " + recipientInfo1.DigestAlgorithm.D.o + "). Please use RSA.");
				}

				// If OAEP is used or the key should not be searched for, decrypt the session
				// key with the RSA parameters of the key.
				if ( !this.searchForCert || requireOAEP )
				{
					System.Security.Cryptography.RSAParameters privateKey = (System.Security.Cryptography.RSAParameters)KeyCodec.N(cert);

					byte[] label = null;
					string digID = null;
					string mgf = null;

					// Get the parameters if we need to.
					if (requireOAEP) {
						DigestAndSignatureParams rsaOAEPParameterSet = (DigestAndSignatureParams)(object)recipientInfo1.DigestAlgorithm.Q;

						if (rsaOAEPParameterSet != null) {
							if (rsaOAEPParameterSet.HashAlgorithm != null)
								digID = Oids.GetHashNameFromOid(rsaOAEPParameterSet.HashAlgorithm.D.o);

							if (rsaOAEPParameterSet.MaskGen != null)
								mgf = Oids.GetHashNameFromOid(rsaOAEPParameterSet.MaskGen.o.D.o);

							if (rsaOAEPParameterSet.TrailerField != null &&
								rsaOAEPParameterSet.TrailerField.Q != null &&
								rsaOAEPParameterSet.TrailerField.Q.w != null &&
								rsaOAEPParameterSet.TrailerField.Q.w.Length != 0)
								label = rsaOAEPParameterSet.TrailerField.Q.w;
						}	// if ( null != rsaOAEPParameterSet )
					} else if ( requireOaep ) {
						throw new CodedException( 192, "S/MIME message was not encrypted with RSAES-OAEP." );
					}	// else

					// Try to decrypt with these parameters.
					try
					{
						decryptBytes = CryptographyHelper.DecryptPublicDataCore(privateKey, encryptedContentKey,
							requireOAEP, label, digID, mgf );
					}
					catch (System.Exception ex) {
						// If the session key could not be decrypted and a fallback is allowed,
						// use a random key of the algorithm's size.
						if ( !requireOAEP && allowFallback ) {
							int keyLength = Oids.GetSymmetricKeySize(contentAlgorithm);
							if ( keyLength < 0 )
								throw ex;

							decryptBytes = new byte[keyLength/8];
							CryptographyHelper.FillRandomBytes( decryptBytes );
							this.fallbackUsed = true;
						} else {
							throw ex;
						}
					}	// catch
				}	// if ( !searchForCert || requireOAEP )
				else
				{
					if ( this.requireOaep )
						throw new CodedException( 192, "S/MIME message was not encrypted with RSAES-OAEP." );

					// Try to handle some exceptions
					try {
						byte[] privateKey = cert.GetRsaExponentBytes();
						byte[] publicKey = cert.GetRsaModulusBytes();
						decryptBytes = RsaPkcs1.DecryptWithPublicKey( encryptedContentKey, privateKey, publicKey);
					} catch ( System.Exception ex ) {
						// If the session key could not be decrypted and a fallback is allowed,
						// use a random key of the algorithm's size.
						if ( !requireOAEP && this.allowFallback ) {
							int keyLength = Oids.GetSymmetricKeySize(contentAlgorithm);
							if ( keyLength < 0 )
								throw ex;

							decryptBytes = new byte[keyLength/8];
							CryptographyHelper.FillRandomBytes( decryptBytes );
							this.fallbackUsed = true;
						} else
							throw ex;
					}	// catch
				}	// else

				// Create object to do symmetric decryption.
				SymmetricAlgorithm decryptSymAlg = null;
				if ( this.contentAlgorithm.Equals( "1.2.840.113549.3.7" ) ) {
					decryptSymAlg = CryptographyHelper.CreateSymmetricAlgorithm("3des");
				} else if ( contentAlgorithm.Equals( "1.2.840.113549.3.2" ) ) {
					decryptSymAlg = CryptographyHelper.CreateSymmetricAlgorithm("rc2");
				} else if ( contentAlgorithm.Equals( "1.3.14.3.2.7" ) ) {
					decryptSymAlg = CryptographyHelper.CreateSymmetricAlgorithm("des");
				} else if ( contentAlgorithm.Equals( "1.2.840.113549.3.4" ) ) {
					decryptSymAlg = CryptographyHelper.CreateSymmetricAlgorithm("rc4");
				} else if ( contentAlgorithm.StartsWith( "2.16.840.1.101.3.4.1" ) ) {
					decryptSymAlg = CryptographyHelper.CreateSymmetricAlgorithm("aes");
				}

				// Set the padding of the symmetric algorithm.
				CryptographyHelper.SetPaddingMode(decryptSymAlg, CacheLevel.Memory);

				// Create the decryption algorithm.
				this.decryptor = decryptSymAlg.CreateDecryptor(decryptBytes, ivBytes);
				this.pendingBlock = new byte[decryptor.BlockSize];
			} catch (System.Exception e) {
				string decryptErrMsg = "Unable to decrypt message: " + CodedException.GetMessage(e);
                if (e is CodedException)
                {
                    decryptErrMsg += " (Code " + ((CodedException)e).GetCode() + ")";
                }
				throw new CmsDecryptionException(192, decryptErrMsg);
			}
		}

		/// <summary>
		/// Write out any remaining data to the underlying
		/// <see cref="ICmsProcessor" /> instance.
		/// </summary>
		/// <exception cref="CmsDecryptionException">No more data in the byte stream.</exception>
		public void FinishDecrypt() {
			// Process whatever data the PEM filter still holds.
			byte[] btemp = this.pemFilter.ExtractBlock();
			if (null != btemp) {
				ProcessInput(btemp, 0, btemp.Length);
			}

			// If the end of the message was reached, then data already cached must be
			// processed.
			/*
			 *  This is here in case the class doesn't immediately recognize the format
			 *  of the message being processed.
			 */
			if (sniffing && null != sniffBuffer && sniffBuffer.GetLength() > 0) {
				byte[] slacker = sniffBuffer.ToArray();
				sniffBuffer = null;
				ProcessInput(slacker, 0, slacker.Length);
			}

			// Decrypt the buffered encrypted data.
			if ( bufferedLength > 0 )
				this.DecryptBlocks( buffer, 0, bufferedLength );

			if (!this.content.U)
				throw new CmsDecryptionException( 447, "No more data.");

			byte[] finalBlock = AuthenticatorSettings.EmptyBytes;
			try {
				// Decrypt the final block.
				finalBlock = this.decryptor.Process(this.pendingBlock, 0,
					this.pendingLength);
			} catch (Exception) {
				// Unless a random session key was used, something is out of sync.
				if ( !this.fallbackUsed )
					throw new CmsDecryptionException( 192, "Could not decode message." );
			}

			processor.WriteDecryptionLayer(finalBlock, 0, finalBlock.Length, true);
		}

		/// <summary>
		/// Decrypt all complete blocks, holding back the last block.
		/// </summary>
		/// <param name="encryptedBlock">
		/// Encrypted block of data to decrypt.
		/// </param>
		/// <param name="offset">
		/// Offset in <paramref name="encryptedBlock" /> to start reading encrypted
		/// data.
		/// </param>
		/// <param name="count">
		/// Number of bytes of data at <paramref name="encryptedBlock" />.
		/// </param>
		private void DecryptBlocks(byte[] encryptedBlock, int offset, int count) {
			// Join the held back block with the new data.
			this.workBuffer.Reset();
			this.workBuffer.AppendRange(pendingBlock, 0, pendingLength);
			this.workBuffer.AppendRange(encryptedBlock, offset, offset + count);
			pendingLength = this.workBuffer.GetLength() % this.decryptor.BlockSize;
			pendingLength = (this.pendingLength > 0 ? this.pendingLength : this.decryptor.BlockSize );

			int finalLen = this.workBuffer.GetLength() - this.pendingLength;
			ArrayUtil.Copy(this.workBuffer.ToArray(), finalLen,
				this.pendingBlock, 0, this.pendingLength);
			byte[] decryptBytes = new byte[finalLen];

			int decryptSize = 0;
			try {
				decryptSize = this.decryptor.Transform(this.workBuffer.ToArray(), 0, finalLen, decryptBytes, 0);
			} catch (System.Exception ex) {
				throw new CmsDecryptionException(220, "Unknown crypto error: " + CodedException.GetMessage(ex));
			}
			this.processor.WriteDecryptionLayer(decryptBytes, 0, decryptSize, false);
		}

		/// <summary>
		/// Test to make sure two arrays have the same data.
		/// </summary>
		/// <param name="b0">Byte array.</param>
		/// <param name="b1">Another byte array.</param>
		/// <returns>
		/// <b>true</b> if all items in each array are the same.
		/// </returns>
		public static bool BytesEqual(byte[] b0, byte[] b1) {
			// If the arrays are both null, then they should be the same.
			if ( null == b0 && null == b1 )
				return true;

			// If one of the arrays is null, then only one array is null, so
			// they are not the same.
			if (null == b0 || null == b1)
				return false;

			// If the arrays are of different lengths, return false;
			if (b0.Length != b1.Length)
				return false;

			// Go through all of the items in array.
			for (int i = 0; i < b0.Length; i++) {
				// If items at an index differ, then return false.
				if ( b0[i] != b1[i] )
					return false;
			}

			// All items are the same.
			return true;
		}
	}
}
