/*
 * Verifies a CMS/PKCS #7 signature over message content fed in through ProcessBytes. When the
 * headers carry a multipart boundary, ProcessBytes walks the parts itself: it hashes the first
 * part's headers and body, forwards them to the ICmsProcessor and keeps the second part as the
 * signature block. Otherwise the input passes through PEM and base64 detection into an
 * EncapsulatedContent decoder; bytes given to Update are buffered, hashed and forwarded the same
 * way. Finish flushes what is left, closes the digests and runs VerifySignedData, which checks one
 * signer's certificate, attributes and signature. The getters report defaults until Finish has
 * run.
 */
using System;

namespace App.Messaging
{
	internal sealed class SmimeVerifier
		: IDecryptSink
	{
		internal SmimeVerifier(CmsSettings settings, ICmsProcessor processor, ObjectList certificates, string headers, bool useRawRsa, bool strictVerify)
		{
			this.settings = settings;
			this.processor = processor;
			this.certificates = certificates;
			this.useRawRsa = useRawRsa;
			this.strictVerify = strictVerify;
			this.content = new EncapsulatedContent((IDecryptSink)this);
			try
			{
				// One-element arrays act as output parameters for ParseContentType. The boundary
				// stays empty unless a boundary parameter is found, and a non-empty boundary
				// switches ProcessBytes to multipart parsing.
				string[] micalg = new string[] { "" };
				string[] boundaryValue = new string[] { "" };
				this.ParseContentType(headers, micalg, boundaryValue);
				if (boundaryValue[0] != null && boundaryValue[0].Length > 0)
				{
					this.boundary = StringUtil2.GetLatin1Bytes("--" + boundaryValue[0]);
				}
				// A recognized micalg creates only that digest. Any other value, including an
				// empty one, creates all six, because VerifySigner picks the digest only once the
				// signature has been parsed; UpdateDigests and FinishDigest skip the null ones.
				if (StringUtil2.EqualsIgnoreCase(micalg[0], "sha1") || StringUtil2.EqualsIgnoreCase(micalg[0], "sha-1"))
				{
					this.sha1 = CryptographyHelper.CreateHashAlgorithm("sha1");
				}
				else if (StringUtil2.EqualsIgnoreCase(micalg[0], "md5"))
				{
					this.md5 = CryptographyHelper.CreateHashAlgorithm("md5");
				}
				else if (StringUtil2.EqualsIgnoreCase(micalg[0], "sha-256") || StringUtil2.EqualsIgnoreCase(micalg[0], "sha256"))
				{
					this.sha256 = CryptographyHelper.CreateHashAlgorithm("sha-256");
				}
				else if (StringUtil2.EqualsIgnoreCase(micalg[0], "sha-384") || StringUtil2.EqualsIgnoreCase(micalg[0], "sha384"))
				{
					this.sha384 = CryptographyHelper.CreateHashAlgorithm("sha-384");
				}
				else if (StringUtil2.EqualsIgnoreCase(micalg[0], "sha-512") || StringUtil2.EqualsIgnoreCase(micalg[0], "sha512"))
				{
					this.sha512 = CryptographyHelper.CreateHashAlgorithm("sha-512");
				}
				else if (StringUtil2.EqualsIgnoreCase(micalg[0], "sha-224") || StringUtil2.EqualsIgnoreCase(micalg[0], "sha224"))
				{
					this.sha224 = CryptographyHelper.CreateHashAlgorithm("sha-224");
				}
				else
				{
					this.sha1 = CryptographyHelper.CreateHashAlgorithm("sha1");
					this.md5 = CryptographyHelper.CreateHashAlgorithm("md5");
					this.sha256 = CryptographyHelper.CreateHashAlgorithm("sha-256");
					this.sha384 = CryptographyHelper.CreateHashAlgorithm("sha-384");
					this.sha512 = CryptographyHelper.CreateHashAlgorithm("sha-512");
					this.sha224 = CryptographyHelper.CreateHashAlgorithm("sha-224");
				}
			}
			catch (CryptoException ex)
			{
				throw new CodedException(220, ex.Message);
			}
		}

		/// <summary>
		/// These getters return what Finish stored; before Finish they give the field defaults.
		/// </summary>
		public byte[] GetContentDigest()
		{
			return this.contentDigest;
		}

		public CertificateHolder GetSignerCertificate()
		{
			return this.signerCertificate;
		}

		public void SetCertificates(ObjectList certificates)
		{
			this.certificates = certificates;
		}

		public ObjectList GetAdditionalCertificates()
		{
			return this.additionalCertificates;
		}

		public string GetDigestAlgorithm()
		{
			return this.digestAlgorithm;
		}

		public string GetSignatureAlgorithm()
		{
			return this.signatureAlgorithm;
		}

		public string GetSmimeCapabilities()
		{
			return this.smimeCapabilities;
		}

		public string GetSigningTime()
		{
			return this.signingTime;
		}

		public bool IsNormalizingLineEndings()
		{
			return this.normalizeLineEndings;
		}

		public void SetNormalizeLineEndings(bool value)
		{
			this.normalizeLineEndings = value;
		}

		public void SetRequirePss(bool value)
		{
			this.requirePss = value;
		}

		/// <summary>
		/// When this stream is set, Finish reads the content from it, and data buffered by Update
		/// is not flushed.
		/// </summary>
		public void SetContentStream(ByteStream stream)
		{
			this.contentStream = stream;
		}

		public int ProcessBytes(byte[] data, int offset, int count)
		{
			try
			{
				// In multipart mode each state appends input to buffer and falls through to the
				// next state once its marker is found; in this mode the method always returns 0.
				if (this.boundary.Length != 0)
				{
					int end = offset + count;
					int index;
					byte[] block;
					if (this.state == 0)
					{
						this.buffer.AppendRange(data, offset, end);
						// Setting offset to end keeps the fall-through states from appending this
						// input a second time.
						offset = end;
						index = this.buffer.IndexOfAll(this.boundary);
						if (index < 0)
						{
							return 0;
						}
						// Drops everything up to the end of the first boundary plus the two bytes
						// after it, the CRLF that closes a MIME boundary line.
						this.buffer.RemoveRange(0, index + this.boundary.Length + 2);
						this.state = 1;
					}
					if (this.state == 1)
					{
						this.buffer.AppendRange(data, offset, end);
						offset = end;
						index = this.buffer.IndexOfAll(AuthenticatorSettings.HeaderSeparator);
						if (index < 0)
						{
							return 0;
						}
						// The part headers, up to and including the separator, are hashed and
						// written as well, because the signed content of a multipart/signed
						// message is the whole first part.
						block = this.buffer.GetRange(0, index + AuthenticatorSettings.HeaderSeparator.Length);
						this.buffer.RemoveRange(0, index + AuthenticatorSettings.HeaderSeparator.Length);
						this.UpdateDigests(block);
						this.processor.WriteSignatureLayer(block, 0, block.Length, false);
						this.state = 2;
					}
					if (this.state == 2)
					{
						this.buffer.AppendRange(data, offset, end);
						offset = end;
						index = this.buffer.IndexOfAll(this.boundary);
						if (index < 0)
						{
							// When no boundary has been found yet, the last boundary.Length + 2
							// bytes stay buffered in case a boundary is split across calls. With
							// "--abc" (5 bytes), a 100-byte buffer hashes and writes 93 bytes and
							// keeps 7.
							if (this.buffer.GetLength() <= this.boundary.Length + 2)
							{
								return 0;
							}
							block = this.buffer.GetRange(0, this.buffer.GetLength() - (this.boundary.Length + 2));
							// The length is taken before normalization, which may change it, so
							// exactly the consumed bytes are removed from buffer.
							int blockLength = block.Length;
							if (this.normalizeLineEndings)
							{
								block = SmimeVerifier.NormalizeLineEndings(block);
							}
							this.UpdateDigests(block);
							this.buffer.RemoveRange(0, blockLength);
							this.processor.WriteSignatureLayer(block, 0, block.Length, false);
							return 0;
						}
						// The two bytes before the boundary, the CRLF that precedes a MIME
						// delimiter, are not content. Nothing is written when the boundary starts
						// within the first two bytes.
						if (index > 1)
						{
							block = this.buffer.GetRange(0, index - 2);
							if (this.normalizeLineEndings)
							{
								block = SmimeVerifier.NormalizeLineEndings(block);
							}
							this.UpdateDigests(block);
							this.buffer.RemoveRange(0, index + this.boundary.Length + 2);
							this.processor.WriteSignatureLayer(block, 0, block.Length, false);
						}
						this.state = 3;
					}
					if (this.state == 3)
					{
						this.buffer.AppendRange(data, offset, end);
						offset = end;
						index = this.buffer.IndexOfAll(AuthenticatorSettings.HeaderSeparator);
						if (index < 0)
						{
							return 0;
						}
						this.buffer.RemoveRange(0, index + 4);
						this.state = 4;
					}
					if (this.state == 4)
					{
						this.buffer.AppendRange(data, offset, end);
						offset = end;
						index = this.buffer.IndexOfAll(this.boundary);
						if (index >= 0)
						{
							// The signature part runs up to the closing boundary. State 5 has no
							// branch, so any later input is ignored.
							this.signatureBlock = this.buffer.GetRange(0, index);
							this.state = 5;
						}
					}
					return 0;
				}
				// For non-multipart input, the PEM filter may substitute a block's bytes. Once a
				// complete block is seen and no decoder exists yet, base64 decoding is switched on
				// and the plain-text check is skipped.
				if (this.pemFilter.FeedBlock(data, offset, count))
				{
					data = this.pemFilter.GetBlockData();
					offset = this.pemFilter.GetBlockOffset();
					count = this.pemFilter.GetBlockLength();
					if (count == 0)
					{
						return 0;
					}
					if (this.base64Decoder == null && this.pemFilter.IsBlockComplete())
					{
						this.checkEncoding = false;
						this.base64Decoder = new Base64Decoder();
					}
				}
				// Only the first chunk is checked: a plain-text header there turns on base64
				// decoding, and checkEncoding then stays false.
				if (this.checkEncoding)
				{
					if (CmsStreamDecoder.IsPlainTextHeader(data, offset, count))
					{
						this.base64Decoder = new Base64Decoder();
					}
					this.checkEncoding = false;
				}
				if (this.base64Decoder != null)
				{
					data = this.base64Decoder.Decode(data, offset, count);
					offset = 0;
					count = data.Length;
				}
				// Bytes the decoder left unconsumed last time are put in front of the new input.
				// Decode returns how many bytes it used, and the rest are kept for the next call.
				// For example, 10 pending plus 100 new bytes with 90 consumed leaves 20.
				byte[] combined = new byte[this.pending.Length + count];
				ArrayUtil.Copy(this.pending, 0, combined, 0, this.pending.Length);
				ArrayUtil.Copy(data, offset, combined, this.pending.Length, count);
				int consumed = this.content.Decode(combined, 0);
				this.pending = new byte[combined.Length - consumed];
				ArrayUtil.Copy(combined, consumed, this.pending, 0, combined.Length - consumed);
				return consumed;
			}
			catch (Exception ex)
			{
				// Decompression and MIME faults pass through unchanged. Coded errors 447 and 304
				// keep their codes, and everything else is reported as 196.
				if (ex is DecompressionException)
				{
					throw;
				}
				if (ex is MimeFaultException)
				{
					throw;
				}
				CodedException coded = ex as CodedException;
				if (coded != null && coded.GetCode() == 447)
				{
					throw new SignatureException(ex, 447, "Missing data.");
				}
				if (coded != null && coded.GetCode() == 304)
				{
					throw new SignatureException(ex, 304, CodedException.GetMessage(ex));
				}
				throw new SignatureException(ex, 196, "Signature is not a correct PKCS7 signature.");
			}
		}

		public void Finish()
		{
			try
			{
				// Whatever the PEM filter still holds goes through ProcessBytes first, so the
				// decoder has seen all of the input.
				byte[] remaining = this.pemFilter.ExtractBlock();
				if (remaining != null)
				{
					this.ProcessBytes(remaining, 0, remaining.Length);
				}
				// Data still buffered by Update is hashed and written with the final flag set, but
				// only when no content stream supplies the content.
				if (this.bufferedLength > 0 && this.contentStream == null)
				{
					this.UpdateDigests(this.dataBuffer, 0, this.bufferedLength);
					this.processor.WriteSignatureLayer(this.dataBuffer, 0, this.bufferedLength, true);
				}
				// In multipart mode, the signature block collected in state 4 is only handed to
				// the content decoder at this point.
				if (this.boundary.Length != 0)
				{
					this.signatureBlock = SmimeVerifier.DecodeSignatureBlock(this.signatureBlock);
					this.content.v(this.signatureBlock);
				}
				// A content stream is read after the signature is in place, 64 KB at a time, with
				// each chunk hashed and forwarded.
				if (this.contentStream != null)
				{
					int read = 0;
					byte[] chunk = new byte[65536];
					while ((read = this.contentStream.Read(chunk)) > 0)
					{
						this.UpdateDigests(chunk, 0, read);
						this.processor.WriteSignatureLayer(chunk, 0, read, false);
					}
				}
				// The digests are closed only after all content has passed through UpdateDigests.
				// FinishDigest gives null for each algorithm that was not created, and
				// VerifySigner picks one by the signature's digest OID.
				VerificationResult result = this.VerifySignedData(this.content, this.settings, this.FinishDigest(this.md5), this.FinishDigest(this.sha1), this.FinishDigest(this.sha256), this.FinishDigest(this.sha384), this.FinishDigest(this.sha512), this.FinishDigest(this.sha224));
				this.digestAlgorithm = result.DigestAlgorithm;
				this.contentDigest = result.ContentDigest;
				this.signerCertificate = result.Certificate;
				this.smimeCapabilities = result.SmimeCapabilities;
				this.signatureAlgorithm = result.SignatureAlgorithm;
				this.signingTime = result.SigningTime;
			}
			catch (Exception ex)
			{
				// Coded errors keep their code and text; all others become 196.
				CodedException coded = ex as CodedException;
				if (coded != null)
				{
					throw new SignatureException(coded, coded.GetCode(), coded.GetText());
				}
				throw new SignatureException(ex, 196, CodedException.GetMessage(ex));
			}
		}

		public VerificationResult VerifyDetached(byte[] data, byte[] signature)
		{
			try
			{
				// Detached check: the signature goes into a fresh decoder with no sink, the data
				// is hashed with all six algorithms, and no settings are notified. The result is
				// returned without setting the fields that Finish fills.
				EncapsulatedContent signedContent = new EncapsulatedContent((IDecryptSink)null);
				signedContent.v(signature);
				return this.VerifySignedData(signedContent, null, HashEngine.ComputeHash("md5", data), HashEngine.ComputeHash("sha1", data), HashEngine.ComputeHash("sha-256", data), HashEngine.ComputeHash("sha-384", data), HashEngine.ComputeHash("sha-512", data), HashEngine.ComputeHash("sha-224", data));
			}
			catch (Exception ex)
			{
				CodedException coded = ex as CodedException;
				if (coded != null)
				{
					throw new SignatureException(coded, coded.GetCode(), coded.GetText());
				}
				throw new SignatureException(ex, 196, CodedException.GetMessage(ex));
			}
		}

		private VerificationResult VerifySignedData(EncapsulatedContent signedContent, CmsSettings settings, byte[] md5, byte[] sha1, byte[] sha256, byte[] sha384, byte[] sha512, byte[] sha224)
		{
			if (!signedContent.U)
			{
				throw new SignatureException(447, "No more data.");
			}
			Asn1SignedContent signedData = signedContent.ExplicitContent.g as Asn1SignedContent;
			if (signedData == null)
			{
				throw new SignatureException(196, "Signature is not a correct PKCS7 signature.");
			}
			// The entries of t are read as SignerInfo values in VerifySigner; at least one entry
			// is needed, and L must hold exactly one digest algorithm.
			if (signedData.t.H() <= 0)
			{
				throw new SignatureException(196, "Message was signed by multiple signers, or none.");
			}
			if (signedData.L.H() != 1)
			{
				throw new SignatureException(196, "Signed message contained multiple message digests, or else none.");
			}
			// A single signer is verified directly, so its own error surfaces. With several
			// signers, the first one that verifies wins; if none does, the error from signer 0 is
			// thrown.
			if (signedData.t.H() == 1)
			{
				return this.VerifySigner(signedContent, 0, settings, md5, sha1, sha256, sha384, sha512, sha224);
			}
			SignatureException firstError = null;
			for (int i = 0; i < signedData.t.H(); i++)
			{
				try
				{
					return this.VerifySigner(signedContent, i, settings, md5, sha1, sha256, sha384, sha512, sha224);
				}
				catch (SignatureException ex)
				{
					if (i == 0)
					{
						firstError = ex;
					}
				}
			}
			throw firstError;
		}

		private VerificationResult VerifySigner(EncapsulatedContent signedContent, int signerIndex, CmsSettings settings, byte[] md5, byte[] sha1, byte[] sha256, byte[] sha384, byte[] sha512, byte[] sha224)
		{
			try
			{
				VerificationResult result = new VerificationResult();
				Asn1SignedContent signedData = (Asn1SignedContent)signedContent.ExplicitContent.g;
				DigestAlgorithmIdentifier digestAlgorithm = (DigestAlgorithmIdentifier)signedData.L.H(0);
				SignerInfo signer = (SignerInfo)signedData.t.H(signerIndex);
				string digestOid = digestAlgorithm.AlgorithmOid.Value;
				// The signer's digest algorithm must equal the single algorithm listed for the
				// whole message.
				if (!signer.ebe.AlgorithmOid.Value.Equals(digestOid))
				{
					throw new SignatureException(220, "Mismatch in message digest algorithm information.");
				}
				string signatureOid = signer.e.AlgorithmOid.Value;
				result.SignatureAlgorithm = Oids.GetSignaturePadding(signatureOid);
				// RSASSA-PSS takes its salt length from the algorithm parameters. Every other
				// scheme keeps -1, and requirePss rejects those schemes.
				bool isPss = signatureOid.Equals("1.2.840.113549.1.1.10");
				int saltLength = -1;
				if (isPss)
				{
					saltLength = ((RsaSsaPssParameters)signer.e.Parameters).SaltLength.D;
				}
				else if (this.requirePss)
				{
					throw new CodedException(192, "S/MIME message was not signed with RSASSA-PSS.");
				}
				// Accepted signature algorithms are the listed RSA (1.2.840.113549.1.1.*) and
				// elliptic-curve (1.2.840.10045.*) OIDs, plus PSS.
				if (!signatureOid.Equals("1.2.840.113549.1.1.1") && !signatureOid.Equals("1.2.840.113549.1.1.4") && !signatureOid.Equals("1.2.840.113549.1.1.5") && !signatureOid.Equals("1.2.840.113549.1.1.11") && !signatureOid.Equals("1.2.840.113549.1.1.12") && !signatureOid.Equals("1.2.840.113549.1.1.13") && !signatureOid.Equals("1.2.840.113549.1.1.14") && !signatureOid.Equals("1.2.840.10045.2.1") && !signatureOid.Equals("1.2.840.10045.4.1") && !signatureOid.Equals("1.2.840.10045.4.3.1") && !signatureOid.Equals("1.2.840.10045.4.3.2") && !signatureOid.Equals("1.2.840.10045.4.3.3") && !signatureOid.Equals("1.2.840.10045.4.3.4") && !isPss)
				{
					throw new SignatureException(220, "Message digest was encrypted with unknown algorithm.");
				}
				byte[] serialNumber = signer.ebd.n.w;
				// The serial is written as upper-case hex, left-padded to two digits per encoded
				// byte. For example, bytes 00 0A 3F give A3F from ToString, which is padded to
				// 000A3F.
				string serialText = new BigNumber2(1, serialNumber).ToString(16).ToUpper();
				for (int i = serialText.Length; i < serialNumber.Length * 2; i++)
				{
					serialText = "0" + serialText;
				}
				byte[] signature = signer.x.w;
				ObjectList issuerNames = signer.ebd.H.n.w;
				string issuer = "";
				// Builds the issuer name in encoded order as type=value pairs joined by ", ". Tag
				// 30 (BMPString) values decode as UTF-16BE and others as Latin-1, values
				// containing a comma are quoted, and known OIDs become names, e.g. CN=Example,
				// OU="Sales, East".
				for (int i = 0; i < issuerNames.Size(); i++)
				{
					ObjectList attributes = ((RelativeDistinguishedName)issuerNames.Get(i)).w;
					for (int j = 0; j < attributes.Size(); j++)
					{
						AttributeTypeAndValue attribute = (AttributeTypeAndValue)attributes.Get(j);
						string type = attribute.AttributeType.Value;
						string text = "";
						if (attribute.AttributeValue.x == 30)
						{
							text = StringUtil2.GetString(attribute.AttributeValue.w, "UTF-16BE");
						}
						else
						{
							text = StringUtil2.ToLatin1String(attribute.AttributeValue.w);
						}
						if (text.IndexOf(",") >= 0)
						{
							text = "\"" + text + "\"";
						}
						if (KeyCodec.LookupOidName(type) != null)
						{
							type = KeyCodec.LookupOidName(type);
						}
						issuer = issuer + (issuer.Length > 0 ? ", " : "") + type + "=" + text;
					}
				}
				if (settings != null)
				{
					settings.NotifyDetail(issuer, serialText);
				}
				CertificateHolder holder = null;
				// The certificate is chosen from the caller's list in three steps. First comes a
				// holder whose normalized issuer and serial both match. Otherwise the first holder
				// with store alias "*" is reloaded by issuer and serial, and a failed reload
				// raises 201. Otherwise the first entry in the list is used.
				if (this.certificates != null && this.certificates.Size() > 0)
				{
					for (int i = 0; i < this.certificates.Size(); i++)
					{
						holder = (CertificateHolder)this.certificates.Get(i);
						if (holder != null && KeyCodec.NormalizeSubjectName(holder.GetIssuerName()).Equals(KeyCodec.NormalizeSubjectName(issuer)) && KeyCodec.IntegerBytesEqual(StringUtil2.FromHex(holder.GetSerialNumberHex()), serialNumber))
						{
							break;
						}
						holder = null;
					}
					if (holder == null)
					{
						for (int i = 0; i < this.certificates.Size(); i++)
						{
							holder = (CertificateHolder)this.certificates.Get(i);
							if (holder != null && holder.GetStoreAlias().Equals("*"))
							{
								try
								{
									holder.ReloadEntry(issuer, serialText);
									break;
								}
								catch (Exception)
								{
									throw new SignatureException(201, "The certificate was not found in the specified store. The expected certificate's serial number is: " + serialText + ".");
								}
							}
							holder = null;
						}
					}
					if (holder == null)
					{
						holder = (CertificateHolder)this.certificates.Get(0);
					}
				}
				Certificate certificate = null;
				// A holder with certificate bytes must carry the signer's serial; when there are
				// no bytes, the certificates embedded in the message are searched instead.
				byte[] certificateBytes = holder == null ? AuthenticatorSettings.EmptyBytes : holder.GetRawCertBytes();
				if (certificateBytes != null && certificateBytes.Length != 0)
				{
					certificate = new Certificate();
					certificate.v(certificateBytes);
					if (!KeyCodec.IntegerBytesEqual(certificate.TbsCertificate.U.w, serialNumber))
					{
						throw new SignatureException(201, "The certificate specified does not match the signature. The expected certificate's serial number is: " + serialText + ".");
					}
				}
				else
				{
					if (signedData.ebf.H() == 0)
					{
						throw new SignatureException(198, "A certificate was not provided, and was not included in the signed message. The expected certificate's serial number is: " + serialText + ".");
					}
					for (int i = 0; i < signedData.ebf.H(); i++)
					{
						CertificateChoice choice = (CertificateChoice)signedData.ebf.H(i);
						Certificate candidate = null;
						if (choice.Certificate != null)
						{
							candidate = choice.Certificate;
						}
						else if (choice.ExtendedCertificate != null)
						{
							candidate = choice.ExtendedCertificate.L.I;
						}
						else
						{
							throw new SignatureException(196, "Signed content contained an empty certificate.");
						}
						// The first embedded certificate with the signer's serial is used. Each
						// certificate after it goes to additionalCertificates; earlier ones are
						// not kept.
						if (certificate == null)
						{
							if (KeyCodec.IntegerBytesEqual(candidate.TbsCertificate.U.w, serialNumber))
							{
								certificate = candidate;
								certificateBytes = certificate.p();
							}
						}
						else
						{
							this.additionalCertificates.Add(new CertificateHolder(candidate.p()));
						}
					}
					if (certificate == null)
					{
						throw new SignatureException(201, "Could not find a certificate matching the signature. The expected certificate's serial number is: " + serialText + ".");
					}
				}
				AlgorithmParams publicKey = certificate.TbsCertificate.c.eax;
				byte[] decryptedDigest = null;
				// On the raw RSA path for non-PSS signatures, the signature is exponentiated with
				// the public exponent and modulus and its padding is stripped, which gives the
				// bytes compared further down.
				if (this.useRawRsa && !isPss)
				{
					RsaPublicKey rsaKey = (RsaPublicKey)publicKey;
					decryptedDigest = RsaPkcs1.DecryptWithPublicKey(signature, rsaKey.Modulus.w, rsaKey.PublicExponent.w);
				}
				// The content digest is the input computed for the signature's digest OID; any
				// other OID is refused.
				if (digestOid.Equals("1.2.840.113549.2.5"))
				{
					result.DigestAlgorithm = "md5";
					result.ContentDigest = md5;
				}
				else if (digestOid.Equals("1.3.14.3.2.26"))
				{
					result.DigestAlgorithm = "sha1";
					result.ContentDigest = sha1;
				}
				else if (digestOid.Equals("2.16.840.1.101.3.4.2.1"))
				{
					result.DigestAlgorithm = "sha-256";
					result.ContentDigest = sha256;
				}
				else if (digestOid.Equals("2.16.840.1.101.3.4.2.2"))
				{
					result.DigestAlgorithm = "sha-384";
					result.ContentDigest = sha384;
				}
				else if (digestOid.Equals("2.16.840.1.101.3.4.2.3"))
				{
					result.DigestAlgorithm = "sha-512";
					result.ContentDigest = sha512;
				}
				else if (digestOid.Equals("2.16.840.1.101.3.4.2.4"))
				{
					result.DigestAlgorithm = "sha-224";
					result.ContentDigest = sha224;
				}
				else
				{
					throw new SignatureException(196, "Unsupported hash algorithm: " + digestOid);
				}
				byte[] digest = StringUtil2.CloneBytes(result.ContentDigest);
				byte[] signedDigest = null;
				// When signer.r.D is false, the content digest itself is compared. Otherwise the
				// attributes are re-encoded with the first byte set to 49 (0x31, the DER SET tag
				// that signed attributes are hashed under) and then hashed. Their message-digest
				// attribute must hold exactly one value, and it must equal the content digest.
				if (!signer.r.D)
				{
					signedDigest = digest;
				}
				else
				{
					byte[] encodedAttributes = signer.r.p();
					encodedAttributes[0] = 49;
					signedDigest = SmimeVerifier.HashAttributes(encodedAttributes, digestOid);
					bool digestFound = false;
					for (int i = 0; i < signer.r.H(); i++)
					{
						Attribute2 attribute = (Attribute2)signer.r.H(i);
						string attributeOid = attribute.AttributeType.Value;
						if (attributeOid.Equals("1.2.840.113549.1.9.4"))
						{
							AttributeValueSet values = attribute.Values;
							if (values.H() != 1)
							{
								throw new SignatureException(196, "Could not find Message Digest in authenticatedAttributes.");
							}
							AlgorithmParams value = values.H(0);
							OctetStringElement octets = new OctetStringElement();
							octets.v(value.p());
							if (!SmimeVerifier.BytesEqual(octets.w, digest))
							{
								throw new SignatureException(196, "Message digest mismatch in signature.");
							}
							digestFound = true;
						}
						else if (attributeOid.Equals("1.2.840.113549.1.9.15"))
						{
							// Capabilities and signing time are optional, and only the first value
							// of each is read.
							AttributeValueSet values = attribute.Values;
							if (values.H() >= 1)
							{
								AlgorithmParams value = values.H(0);
								result.SmimeCapabilities = SmimeVerifier.ParseCapabilities(value.w);
							}
						}
						else if (attributeOid.Equals("1.2.840.113549.1.9.5"))
						{
							AttributeValueSet values = attribute.Values;
							if (values.H() >= 1)
							{
								AlgorithmParams value = values.H(0);
								UtcTimeElement time = new UtcTimeElement();
								time.v(value.p());
								result.SigningTime = time.Time;
							}
						}
					}
					// Once signer.r.D is true, a message-digest attribute is mandatory.
					if (!digestFound)
					{
						throw new SignatureException(196, "Unable to find message digest in signature.");
					}
				}
				if (this.useRawRsa && !isPss)
				{
					// The recovered bytes may be the digest itself or a wrapped structure; in the
					// second case, the octets taken from the parsed ContentWrapper are compared
					// instead.
					if (!SmimeVerifier.BytesEqual(signedDigest, decryptedDigest))
					{
						ContentWrapper wrapper = new ContentWrapper();
						wrapper.v(decryptedDigest);
						byte[] wrappedDigest = wrapper.o.w;
						if (!SmimeVerifier.BytesEqual(signedDigest, wrappedDigest))
						{
							throw new SignatureException(196, "Signature is not valid!");
						}
					}
				}
				else
				{
					object key = null;
					// Non-RSA keys are treated as uncompressed elliptic-curve points 04 || X || Y.
					// The curve comes from the OID in certificate.TbsCertificate.c.y.Parameters,
					// and a 65-byte point splits into two 32-byte coordinates: (65 - 1) / 2.
					if (!(publicKey is RsaPublicKey))
					{
						DsaPublicKey ecKey = new DsaPublicKey();
						ecKey.curveId = EcdsaCng2.GetCurveIdFromOid(((ObjectIdentifierElement)certificate.TbsCertificate.c.y.Parameters).Value);
						int coordinateSize = (publicKey.w.Length - 1) / 2;
						byte[] x = new byte[coordinateSize];
						byte[] y = new byte[coordinateSize];
						EcdsaCng2.SplitUncompressedPoint(publicKey.w, ref x, ref y);
						ecKey.publicX = x;
						ecKey.publicY = y;
						key = ecKey;
					}
					else
					{
						key = new System.Security.Cryptography.RSAParameters
						{
							Exponent = ((RsaPublicKey)publicKey).PublicExponent.w,
							Modulus = ((RsaPublicKey)publicKey).Modulus.w
						};
					}
					// The same hash name is passed both as the signature hash and as the second
					// hash argument, and strictVerify is passed through unchanged.
					string hashName = Oids.GetHashNameFromOid(digestOid);
					if (!CryptographyHelper.VerifyDataCore(key, signature, signedDigest, hashName, isPss, hashName, saltLength, this.strictVerify))
					{
						throw new SignatureException(196, "Signature is not valid!");
					}
				}
				// The returned certificate is built from the bytes that were checked, whether they
				// were supplied or embedded.
				result.Certificate = new CertificateHolder(certificateBytes);
				return result;
			}
			catch (Exception ex)
			{
				CodedException coded = ex as CodedException;
				if (coded != null)
				{
					throw new SignatureException(coded, coded.GetCode(), coded.GetText());
				}
				throw new SignatureException(ex, 196, CodedException.GetMessage(ex));
			}
		}

		/// <summary>
		/// Walks a run of concatenated elements, taking each element's length as Sb() plus pV.
		/// Parsing stops at an element whose tag byte lacks bit 0x10 or that would run past the
		/// data. The OID in each element becomes a friendly name, duplicates are dropped, and the
		/// names are joined by commas, so two distinct OIDs and a repeat give "name1,name2".
		/// </summary>
		private static string ParseCapabilities(byte[] data)
		{
			ObjectList names = new ObjectList();
			while (data.Length != 0)
			{
				Asn1Writer reader = new Asn1Writer(data);
				reader.SI();
				if ((reader.GetTagByte() & 16) != 16 || reader.Sb() + reader.pV > data.Length)
				{
					break;
				}
				byte[] element = new byte[reader.Sb() + reader.pV];
				byte[] rest = new byte[data.Length - element.Length];
				ArrayUtil.Copy(data, 0, element, 0, element.Length);
				ArrayUtil.Copy(data, element.Length, rest, 0, rest.Length);
				data = rest;
				reader = new Asn1Writer(element);
				reader.TruncateToElement();
				string name = KeyCodec.OidToFriendlyName(reader.ReadOidString());
				bool found = false;
				for (int i = 0; i < names.Size(); i++)
				{
					if (names.Get(i).Equals(name))
					{
						found = true;
						break;
					}
				}
				if (!found)
				{
					names.Add(name);
				}
			}
			string result = "";
			for (int i = 0; i < names.Size(); i++)
			{
				if (i == 0)
				{
					result = result + names.Get(i);
				}
				else
				{
					result = result + "," + names.Get(i);
				}
			}
			return result;
		}

		/// <summary>
		/// Content is gathered in the 64 KB dataBuffer. When the new total reaches or passes its
		/// size, the buffered and new bytes are hashed and written as one block and the buffer is
		/// emptied; 60000 buffered plus 6000 new gives one 66000-byte write. Because the test is
		/// &gt;=, the buffer never fills completely.
		/// </summary>
		public void Update(byte[] data, int offset, int count)
		{
			if (this.bufferedLength + count >= this.dataBuffer.Length)
			{
				byte[] combined = new byte[this.bufferedLength + count];
				ArrayUtil.Copy(this.dataBuffer, 0, combined, 0, this.bufferedLength);
				ArrayUtil.Copy(data, offset, combined, this.bufferedLength, count);
				this.UpdateDigests(combined, 0, combined.Length);
				this.processor.WriteSignatureLayer(combined, 0, combined.Length, false);
				this.bufferedLength = 0;
				return;
			}
			ArrayUtil.Copy(data, offset, this.dataBuffer, this.bufferedLength, count);
			this.bufferedLength += count;
		}

		/// <summary>
		/// Scans every Content-Type field. Each parameter is taken from the first field that
		/// supplies it, and the scan stops once both are known. A value with no ';' after its first
		/// character contributes nothing.
		/// </summary>
		private void ParseContentType(string headers, string[] micalg, string[] boundaryValue)
		{
			micalg[0] = boundaryValue[0] = "";
			ObjectList fields = new ObjectList();
			HeaderParser.ParseInto(fields, headers);
			for (int i = 0; i < fields.Size(); i++)
			{
				CertificateEntry2 field = (CertificateEntry2)fields.Get(i);
				if (field.NameEquals("Content-Type"))
				{
					if (micalg[0].Length <= 0 || boundaryValue[0].Length <= 0)
					{
						string value = field.GetValue();
						int separator = value.IndexOf(';');
						if (separator > 0)
						{
							ObjectList parameters = ContentTypeParam.ParseList(StringUtil2.Substring(value, separator + 1).Trim());
							if (micalg[0].Length <= 0)
							{
								micalg[0] = ContentTypeParam.FindValue(parameters, "micalg");
							}
							if (boundaryValue[0].Length <= 0)
							{
								boundaryValue[0] = ContentTypeParam.FindValue(parameters, "boundary");
							}
						}
					}
					if (micalg[0].Length > 0 && boundaryValue[0].Length > 0)
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Two nulls count as equal; a null and a non-null array do not.
		/// </summary>
		public static bool BytesEqual(byte[] first, byte[] second)
		{
			if (first == null && second == null)
			{
				return true;
			}
			if (first == null || second == null)
			{
				return false;
			}
			if (first.Length != second.Length)
			{
				return false;
			}
			for (int i = 0; i < first.Length; i++)
			{
				if (first[i] != second[i])
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// The digest OID selects the hash, and crypto failures are turned into coded errors.
		/// </summary>
		private static byte[] HashAttributes(byte[] data, string digestOid)
		{
			try
			{
				return HashEngine.ComputeHash(Oids.GetHashNameFromOid(digestOid), data);
			}
			catch (CryptoException ex)
			{
				throw new CodedException(ex);
			}
		}

		private static byte[] DecodeSignatureBlock(byte[] data)
		{
			int limit = 5000;
			if (data.Length < 5000)
			{
				limit = data.Length;
			}
			for (int i = 0; i < limit; i++)
			{
				if (data[i] < 43 && data[i] != 32 && data[i] != 13 && data[i] != 10 && data[i] != 9 || data[i] > 122)
				{
					return StringUtil2.CloneBytes(data);
				}
			}
			return StringUtil2.CloneBytes(data);
		}

		private void UpdateDigests(byte[] data)
		{
			this.UpdateDigests(data, 0, data.Length);
		}

		/// <summary>
		/// Feeds the same range to every digest that was created; any failure is reported as code
		/// 220.
		/// </summary>
		private void UpdateDigests(byte[] data, int offset, int count)
		{
			try
			{
				if (this.md5 != null)
				{
					this.md5.Transform(data, offset, count, data, 0);
				}
				if (this.sha1 != null)
				{
					this.sha1.Transform(data, offset, count, data, 0);
				}
				if (this.sha256 != null)
				{
					this.sha256.Transform(data, offset, count, data, 0);
				}
				if (this.sha384 != null)
				{
					this.sha384.Transform(data, offset, count, data, 0);
				}
				if (this.sha512 != null)
				{
					this.sha512.Transform(data, offset, count, data, 0);
				}
				if (this.sha224 != null)
				{
					this.sha224.Transform(data, offset, count, data, 0);
				}
			}
			catch (Exception)
			{
				throw new CodedException(220, "Unable to calculate message digest.");
			}
		}

		/// <summary>
		/// Returns null for a digest that was not created. Process runs over an empty range before
		/// GetHashDigestBytes reads the value.
		/// </summary>
		private byte[] FinishDigest(HashAlgorithmBase hash)
		{
			if (hash == null)
			{
				return null;
			}
			try
			{
				byte[] empty = new byte[0];
				hash.Process(empty, 0, 0);
			}
			catch (Exception)
			{
				throw new CodedException(220, "Unable to calculate message digest.");
			}
			return CryptographyHelper.GetHashDigestBytes(hash);
		}

		/// <summary>
		/// Null and empty input come back unchanged. Every AuthenticatorSettings.l becomes CrLf,
		/// and then any 13 13 10 sequence is collapsed into one CrLf.
		/// </summary>
		private static byte[] NormalizeLineEndings(byte[] data)
		{
			if (data == null || data.Length == 0)
			{
				return data;
			}
			ByteBuffer4 text = new ByteBuffer4();
			text.AssignAll(data);
			text.ReplaceAll(AuthenticatorSettings.l, AuthenticatorSettings.CrLf);
			byte[] doubled = new byte[3];
			doubled[0] = 13;
			doubled[1] = 13;
			doubled[2] = 10;
			text.ReplaceAll(doubled, AuthenticatorSettings.CrLf);
			return text.ToArray();
		}

		private ICmsProcessor processor;

		private EncapsulatedContent content;

		private CertificateHolder signerCertificate;

		private ObjectList certificates;

		private HashAlgorithmBase md5;

		private HashAlgorithmBase sha1;

		private HashAlgorithmBase sha256;

		private HashAlgorithmBase sha384;

		private HashAlgorithmBase sha512;

		private HashAlgorithmBase sha224;

		/// <summary>
		/// Multipart parse stage: 0 before the first boundary, 1 in the part headers, 2 in the
		/// content, 3 in the signature headers, 4 in the signature body, and 5 when done.
		/// </summary>
		private int state;

		private Base64Decoder base64Decoder;

		private int bufferedLength;

		private bool normalizeLineEndings;

		private bool requirePss;

		private CmsSettings settings;

		private ByteStream contentStream;

		/// <summary>
		/// Input the content decoder did not consume; ProcessBytes puts it before the next chunk.
		/// </summary>
		private byte[] pending = new byte[0];

		private byte[] contentDigest = new byte[0];

		private byte[] signatureBlock = new byte[0];

		/// <summary>
		/// Latin-1 "--" plus the boundary parameter; an empty value means the input is not
		/// multipart.
		/// </summary>
		private byte[] boundary = new byte[0];

		/// <summary>
		/// Holds multipart input between calls until the next marker is found.
		/// </summary>
		private ByteBuffer4 buffer = new ByteBuffer4();

		/// <summary>
		/// Embedded certificates found after the signer's certificate, filled in by VerifySigner.
		/// </summary>
		private ObjectList additionalCertificates = new ObjectList();

		private bool checkEncoding = true;

		private PemBoundaryFilter pemFilter = new PemBoundaryFilter();

		private byte[] dataBuffer = new byte[65536];

		private string digestAlgorithm = "";

		private string smimeCapabilities = "";

		private string signingTime = "";

		/// <summary>
		/// When true and PSS is not used, VerifySigner checks the signature through RsaPkcs1
		/// instead of CryptographyHelper.
		/// </summary>
		private bool useRawRsa = true;

		private bool strictVerify = true;

		private string signatureAlgorithm = "";
	}
}
