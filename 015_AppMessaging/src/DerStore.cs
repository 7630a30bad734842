/*
 * Loads a PKCS#12 (PFX) store from raw bytes or from a file path, and serves certificate and
 * private-key lookups from it. Open runs ParseAuthenticatedSafe, which decrypts any
 * password-protected sections through DecryptWithPasswordFallback and DecryptPbe using the
 * inherited Passphrase. Each section then goes to ParseSafeContents, which adds certificates to
 * the inherited Entries list and keeps shrouded key bags, still encrypted, in keyBags. The key
 * methods decrypt a bag only when asked and record its algorithm OID in keyAlgorithmOid, which
 * GetPrivateKeyPem reads after decrypting. Open has to run before any lookup, or both lists stay
 * empty.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Security.Cryptography.X509Certificates;

namespace App.Messaging
{
	internal sealed class DerStore : CertificateStore2
	{
		/// <summary>
		/// Algorithm OID of the most recently decrypted private key: rsaEncryption
		/// (1.2.840.113549.1.1.1), DSA (1.2.840.10040.4.1) or another value. It is overwritten by
		/// every key decryption.
		/// </summary>
		private string keyAlgorithmOid;

		/// <summary>
		/// KeyBag records from shrouded key bags, in file order, with their key material still
		/// encrypted.
		/// </summary>
		private ObjectList3 keyBags;

        protected internal DerStore()
		{
			keyAlgorithmOid = "";
			keyBags = new ObjectList3();
		}
		/// <summary>
		/// Password, a copy of the input and the store type are saved before any early return, so
		/// ImportCertificate can still use them on an empty store. With storeType 2, data holds a
		/// file path as text rather than store content.
		/// </summary>
		public override void Open(int storeType, byte[] data, string password)
		{
			Passphrase = password;
			PublicKeyBlob = StringUtilities.CloneBytes(data);
			StoreType = storeType;
			if (storeType == 2)
			{
				byte[] fileData = PemKeyHelper.ReadAllFileBytes(StringUtilities.ToText(data));
				if (fileData == null || fileData.Length == 0)
				{
					// A missing or empty file leaves the store open with no entries.
					return;
				}
				data = fileData;
			}
			else
			{
				if (data.Length == 0)
				{
					return;
				}
			}
			// Input that is not already binary is first passed through DecodeBytes with mode 1.
			if (!StringUtilities.IsBinary(data))
			{
				data = StringUtilities.DecodeBytes(1, data);
			}
			try
			{
				ParseAuthenticatedSafe(data);
			}
			catch (MailException ex)
			{
				// A MailException from parsing or decryption is rewrapped with a message covering
				// both a bad format and a wrong password.
				throw new MailException(ex, "Cannot open certificate store: Invalid format or the specified password is not correct.");
			}
		}
		private void ParseAuthenticatedSafe(byte[] data)
		{
			AuthenticatedSafe2 pfx = new AuthenticatedSafe2();
			pfx.ReadRequired(data);
			ContentInfoSequence2 contentInfos = new ContentInfoSequence2();
			// If the outer content is not an octet string, contentInfos stays empty and nothing is
			// loaded.
			if (pfx.Content.ContentValue.f is OctetStringContent)
			{
				contentInfos.ReadRequired(((OctetStringContent)pfx.Content.ContentValue.f).Content);
			}
			for (int i = 0; i < contentInfos.x(); i++)
			{
				TaggedContentInfo contentInfo = (TaggedContentInfo)contentInfos.j(i);
				if (contentInfo.ContentValue.f is OctetStringContent)
				{
					ParseSafeContents(((OctetStringContent)contentInfo.ContentValue.f).Content);
				}
				else
				{
					// Encrypted sections carry their PBE algorithm OID and its parameters. They
					// are decrypted with the store passphrase before being parsed as safe
					// contents.
					if (contentInfo.ContentValue.f is VersionAndPayload)
					{
						VersionAndPayload encryptedData = (VersionAndPayload)contentInfo.ContentValue.f;
						string oid = encryptedData.Payload.jxe.c.h;
						Asn1Element parameters = encryptedData.Payload.jxe.o;
						byte[] decrypted = this.DecryptWithPasswordFallback(encryptedData.Payload.i.Content, oid, parameters);
						ParseSafeContents(decrypted);
					}
				}
			}
		}
		private void ParseSafeContents(byte[] data)
		{
			SafeContentsSequence2 safeContents = new SafeContentsSequence2();
			safeContents.ReadRequired(data);
			for (int i = 0; i < safeContents.x(); i++)
			{
				SafeBag2 bag = (SafeBag2)safeContents.j(i);
				if (bag.BagValue.f is CertBagContent)
				{
					CertBagContent certBag = (CertBagContent)bag.BagValue.f;
					// Only cert bags of the X.509 certificate type (PKCS#9 certTypes
					// 1.2.840.113549.1.9.22.1) are kept; other certificate types are skipped.
					if (certBag.BagId.h.Equals("1.2.840.113549.1.9.22.1"))
					{
						ExtendedCertificateOrCertificate certificate = new ExtendedCertificateOrCertificate();
						certificate.ReadRequired(((CertificateValue2)certBag.BagValue.f).Content);
						StoreEntry entry = new StoreEntry();
						// Subject gets the localKeyId attribute (.9.21) and Alias gets the
						// friendlyName (.9.20). ExportCertificates later matches Subject against
						// key-bag aliases to pair a certificate with its key.
						entry.Subject = GetBagAttribute(bag.BagAttributes.h, "1.2.840.113549.1.9.21");
						entry.Alias = GetBagAttribute(bag.BagAttributes.h, "1.2.840.113549.1.9.20");
						entry.Certificate = certificate;
						Entries.Add(entry);
					}
				}
				else
				{
					if (bag.BagValue.f is ShroudedKeyBag)
					{
						KeyBag keyBag = new KeyBag();
						// The key bag's alias is its localKeyId, the same value a certificate
						// entry stores as Subject.
						keyBag.alias = GetBagAttribute(bag.BagAttributes.h, "1.2.840.113549.1.9.21");
						keyBag.friendlyName = GetBagAttribute(bag.BagAttributes.h, "1.2.840.113549.1.9.20");
						keyBag.encryptedKey = (ShroudedKeyBag)bag.BagValue.f;
						keyBags.Add(keyBag);
					}
				}
			}
		}
		/// <summary>
		/// Returns the first matching attribute whose value has the expected tag. A matching OID
		/// with an unexpected tag falls through to later attributes, and the result is "" if
		/// nothing fits.
		/// </summary>
		private string GetBagAttribute(ObjectList3 attributes, string oid)
		{
			for (int i = 0; i < attributes.Size(); i++)
			{
				BagAttribute2 attribute = (BagAttribute2)attributes.Get(i);
				if ((attribute.p.h).Equals(oid))
				{
					Asn1Element value = attribute.S.j(0);
					byte[] content = value.Content;
					// localKeyId must be an OCTET STRING (tag 4). Its raw bytes become a string
					// through GetString.
					if (oid.Equals("1.2.840.113549.1.9.21") && value.ExpectedTag == 4)
					{
						return "" + StringUtilities.GetString(content, 0, content.Length);
					}
					// friendlyName must be a BMPString (tag 30), decoded as UTF-16BE. Trailing NUL
					// characters are stripped, so "ab\0" becomes "ab".
					if (oid.Equals("1.2.840.113549.1.9.20") && value.ExpectedTag == 30)
					{
						string text = StringUtilities.GetString(content, "UTF-16BE");
						while (text.Length > 0 && text[text.Length - 1] == '\0')
						{
							text = StringHelper.Substring(text, 0, text.Length - 1);
						}
						return text;
					}
				}
			}
			return "";
		}
		public override string GetPublicKeyPem(string subject, byte[] certificateData)
		{
			StoreEntry found = null;
			// Later matches overwrite earlier ones, so the last matching entry wins. "*" selects
			// the last entry, and a substring of the issuer name also counts as a match.
			for (int i = 0; i < Entries.v(); i++)
			{
				StoreEntry entry = (StoreEntry)Entries.v(i);
				if (subject.Equals("*"))
				{
					found = entry;
				}
				else
				{
					if (CertificateStore2.GetIssuerName(entry.Certificate).IndexOf(subject) > -1)
					{
						found = entry;
					}
				}
				// An exact byte match on the raw certificate replaces any subject match for the
				// same entry, but a later entry can still overwrite it.
				if (StringUtilities.AreEqual(certificateData, this.GetRawCertificate(entry.Certificate)))
				{
					found = entry;
				}
			}
			if (found == null)
			{
				return "";
			}
			// Returns whatever the base GetKeyAlgorithm reports for the chosen certificate.
			return CertificateStore2.GetKeyAlgorithm(found.Certificate);
		}
		private byte[] DecryptWithPasswordFallback(byte[] data, string oid, Asn1Element parameters)
		{
			byte[] array = DecryptPbe(data, oid, parameters);
			// An empty PKCS#12 password may be encoded either as zero length or as a single NUL.
			// If the first result is not well-formed ASN.1, the other form is tried.
			if (Passphrase.Equals("") || Passphrase.Equals("\0"))
			{
				if (!Asn1Buffer.IsWellFormed(array))
				{
					string text = Passphrase;
					try
					{
						byte[] result;
						// Swaps "" and "\0" temporarily. The finally block restores the caller's
						// passphrase even if the retry throws.
						Passphrase = (Passphrase.Equals("") ? "\0" : "");
						byte[] array2 = DecryptPbe(data, oid, parameters);
						if (Asn1Buffer.IsWellFormed(array2))
						{
							array = array2;
						}
						// The retry result is used only when it parses as ASN.1; otherwise the
						// first result is kept. Exceptions from the retry are swallowed and the
						// first result is returned.
						result = array;
						return result;
					}
					catch (Exception)
					{
					}
					finally
					{
						Passphrase = text;
					}
				}
			}
			return array;
		}
		/// <summary>
		/// Maps the PKCS#12 PBE OIDs (.12.1.1 to .12.1.6) to a key size. RC4 uses 128 or 40 bits,
		/// 3DES uses 192 (three-key) or 128 (two-key), and RC2 uses 128 or 40.
		/// </summary>
		private byte[] DecryptPbe(byte[] data, string oid, Asn1Element parameters)
		{
			int keyBits = 0;
			if (oid.Equals("1.2.840.113549.1.12.1.1"))
			{
				keyBits = 128;
			}
			else
			{
				if (oid.Equals("1.2.840.113549.1.12.1.2"))
				{
					keyBits = 40;
				}
				else
				{
					if (oid.Equals("1.2.840.113549.1.12.1.3"))
					{
						keyBits = 192;
					}
					else
					{
						if (oid.Equals("1.2.840.113549.1.12.1.4"))
						{
							keyBits = 128;
						}
						else
						{
							if (oid.Equals("1.2.840.113549.1.12.1.5"))
							{
								keyBits = 128;
							}
							else
							{
								if (oid.Equals("1.2.840.113549.1.12.1.6"))
								{
									keyBits = 40;
								}
							}
						}
					}
				}
			}
			// The parameters are re-encoded and read as the salt and iteration-count sequence.
			// Salt comes from Version and the iteration count from Payload.H.
			byte[] array = parameters.GetEncodedBytes();
			VersionedDataSequence pbeParameters = new VersionedDataSequence();
			pbeParameters.ReadRequired(array);
			Pkcs12KeyDerivation2 derivation = new Pkcs12KeyDerivation2();
			derivation.SetSalt((pbeParameters.Version).Content);
			derivation.SetHashName("SHA1");
			derivation.SetPassword(Passphrase);
			try
			{
				// The key length in bytes is keyBits / 8, for example 192 / 8 = 24 for three-key
				// 3DES. The IV is always 8 bytes; RC4 does not use it.
				byte[] key = derivation.DeriveKey(pbeParameters.Payload.H, keyBits / 8);
				byte[] iv = derivation.DeriveIV(pbeParameters.Payload.H, 8);
				if (oid.Equals("1.2.840.113549.1.12.1.1") || oid.Equals("1.2.840.113549.1.12.1.2"))
				{
					return Rc4Cipher.g(data, key);
				}
				if (oid.Equals("1.2.840.113549.1.12.1.3") || oid.Equals("1.2.840.113549.1.12.1.4"))
				{
					SymmetricCipher2 obj = CryptoHelper.CreateSymmetricAlgorithm("3des");
					CryptoHelper.SetPadding(obj, ResultState.Ready);
					CryptoHelper.SetBlockMode(obj, ReportKind.Summary);
					return obj.CreateDecryptor(key, iv).ProcessBlock(data, 0, data.Length);
				}
				if (oid.Equals("1.2.840.113549.1.12.1.5") || oid.Equals("1.2.840.113549.1.12.1.6"))
				{
					SymmetricCipher2 obj2 = CryptoHelper.CreateSymmetricAlgorithm("rc2");
					CryptoHelper.SetPadding(obj2, ResultState.Ready);
					CryptoHelper.SetBlockMode(obj2, ReportKind.Summary);
					// RC2 is also told the effective key size in bits, 40 or 128.
					CryptoHelper.SetKeySize(obj2, keyBits);
					return obj2.CreateDecryptor(key, iv).ProcessBlock(data, 0, data.Length);
				}
				// An unrecognised OID leaves keyBits at 0, and the data comes back as an empty
				// array.
				return PlatformInfo.EmptyBytes;
			}
			catch (Exception ex)
			{
				// Any failure in derivation or decryption is reported as error 271, a wrong
				// password.
				throw new MailException(ex, 271, "Cannot open certificate store: The specified password is not correct.");
			}
		}
		public override void ThrowNotSupported(string alias)
		{
			throw new MailException(702, "Not implemented.");
		}
		/// <summary>
		/// Returns the first key bag whose localKeyId string equals alias, or null.
		/// </summary>
		private KeyBag FindKeyBag(string alias)
		{
			for (int i = 0; i < keyBags.Size(); i++)
			{
				KeyBag keyBag = (KeyBag)keyBags.Get(i);
				if ((keyBag.alias).Equals(alias))
				{
					return keyBag;
				}
			}
			return null;
		}
		public override string GetPrivateKeyPem(string alias, string password)
		{
			// A missing key bag and any later failure both surface as error 289.
			KeyBag keyBag = this.FindKeyBag(alias);
			
			if (keyBag == null)
				throw new MailException(289, "Unable to parse private key");
			
			try
			{
				byte[] array = DecryptPrivateKeyInfo(keyBag.encryptedKey);
				
				
				// keyAlgorithmOid is read here only after DecryptPrivateKeyInfo has set it.
				// Algorithms other than RSA and DSA give "".
				if (this.keyAlgorithmOid.Equals("1.2.840.113549.1.1.1"))
				{
					return StringUtilities.ToText(StringUtilities.ToPem(array, "RSA PRIVATE KEY"));
				}
				if (this.keyAlgorithmOid.Equals("1.2.840.10040.4.1"))
				{
					return StringUtilities.ToText(StringUtilities.ToPem(array, "DSA PRIVATE KEY"));
				}
				return "";
			}
			catch (Exception)
			{
				throw new MailException(289, "Unable to parse private key");
			}
		}

		/// <summary>
		/// Decrypts the shrouded key, parses the PrivateKeyInfo and records its algorithm OID in
		/// keyAlgorithmOid.
		/// </summary>
		private byte[] DecryptPrivateKeyInfo(ShroudedKeyBag encryptedKey)
		{
			byte[] array = null;
			if (encryptedKey != null)
			{
				string text = encryptedKey.U.c.h;
				Asn1Element parameters = encryptedKey.U.o;
				array = this.DecryptWithPasswordFallback(encryptedKey.h.Content, text, parameters);
			}
			OptionalTaggedSequence keyInfo = new OptionalTaggedSequence();
			keyInfo.ReadRequired(array);
			this.keyAlgorithmOid = keyInfo.Algorithm.c.h;
			// For RSA, a fresh PrivateKeyInfo is built with version 0, the same OID and the key
			// octets, so attributes from the original are not carried over.
			if (this.keyAlgorithmOid.Equals("1.2.840.113549.1.1.1"))
			{
				byte[] privateKey = StringUtilities.CloneBytes(keyInfo.Name.Content);
				keyInfo = new OptionalTaggedSequence();
				keyInfo.Version.H = 0;
				keyInfo.Algorithm.c.h = this.keyAlgorithmOid;
				keyInfo.Name.Content = privateKey;
				return StringUtilities.CloneBytes(keyInfo.GetEncodedBytes());
			}
			if (this.keyAlgorithmOid.Equals("1.2.840.10040.4.1"))
			{
				return StringUtilities.CloneBytes(array);
			}
			// Algorithms other than RSA and DSA return null, with keyAlgorithmOid already updated.
			return null;
		}
		public override bool HasPrivateKey(string alias)
		{
			return this.FindKeyBag(alias) != null;
		}
		public override string GetAlias(string alias)
		{
			KeyBag keyBag = this.FindKeyBag(alias);
			if (keyBag != null)
			{
				return keyBag.friendlyName;
			}
			return "";
		}
		/// <summary>
		/// Looks only at the first key bag. Returns 1 for RSA, 2 for DSA, and -1 for no bags or
		/// another algorithm; decryption errors propagate.
		/// </summary>
		public override int GetKeyType()
		{
			if (keyBags.Size() > 0)
			{
				ShroudedKeyBag encryptedKey = ((KeyBag)keyBags.Get(0)).encryptedKey;
				byte[] array = null;
				string text = encryptedKey.U.c.h;
				Asn1Element parameters = encryptedKey.U.o;
				array = this.DecryptWithPasswordFallback(encryptedKey.h.Content, text, parameters);
				OptionalTaggedSequence keyInfo = new OptionalTaggedSequence();
				keyInfo.ReadRequired(array);
				this.keyAlgorithmOid = keyInfo.Algorithm.c.h;
				if (this.keyAlgorithmOid.Equals("1.2.840.113549.1.1.1"))
				{
					return 1;
				}
				if (this.keyAlgorithmOid.Equals("1.2.840.10040.4.1"))
				{
					return 2;
				}
			}
			return -1;
		}
		public override PrivateKey GetPrivateKey(string alias, string password)
		{
			KeyBag keyBag = this.FindKeyBag(alias);

			if (keyBag == null)
				throw new MailException(289, "Unable to parse private key");
			
			try
			{
				byte[] array = null;
				OptionalTaggedSequence keyInfo;
				
				if (keyBag.encryptedKey != null)
				{
					string text = keyBag.encryptedKey.U.c.h;
					Asn1Element parameters = keyBag.encryptedKey.U.o;
					array = this.DecryptWithPasswordFallback(keyBag.encryptedKey.h.Content, text, parameters);
				}
				keyInfo = new OptionalTaggedSequence();
				keyInfo.ReadRequired(array);
				this.keyAlgorithmOid = keyInfo.Algorithm.c.h;
				if (this.keyAlgorithmOid.Equals("1.2.840.113549.1.1.1"))
				{
					RsaPrivateKey rsaKey = new RsaPrivateKey();
					// The privateKey octets hold a PKCS#1 RSAPrivateKey. Each integer is read as
					// an unsigned magnitude (sign 1).
					rsaKey.ReadRequired(keyInfo.Name.Content);
					BigNumber cipherParameters = new BigNumber(1, (rsaKey.Modulus).Content);
					BigNumber cipherParameters2 = new BigNumber(1, (rsaKey.PublicExponent).Content);
					BigNumber cipherParameters3 = new BigNumber(1, (rsaKey.PrivateExponent).Content);
					BigNumber cipherParameters4 = new BigNumber(1, (rsaKey.Prime1).Content);
					BigNumber cipherParameters5 = new BigNumber(1, (rsaKey.Prime2).Content);
					BigNumber cipherParameters6 = new BigNumber(1, (rsaKey.Exponent1).Content);
					BigNumber cipherParameters7 = new BigNumber(1, (rsaKey.Exponent2).Content);
					BigNumber cipherParameters8 = new BigNumber(1, (rsaKey.Coefficient).Content);
					
					IKeySpec input = new RsaFullPrivateInput(cipherParameters, cipherParameters2, cipherParameters3, cipherParameters4, cipherParameters5, cipherParameters6, cipherParameters7, cipherParameters8);
					return CryptoProvider3.CreateForAlgorithm("RSA").CreatePrivateKey(input);
				}
				if (this.keyAlgorithmOid.Equals("1.2.840.10040.4.1"))
				{
					IntegerTriple dsaParameters = new IntegerTriple();
					// DSA domain parameters come from the algorithm parameters. The private value
					// is an INTEGER inside the privateKey octets and is passed first, followed by
					// the three domain integers.
					dsaParameters.ReadRequired(keyInfo.Algorithm.o.GetEncodedBytes());
					IntegerMarker privateValue = new IntegerMarker();
					privateValue.ReadRequired(keyInfo.Name.Content);
					BigNumber cipherParameters9 = new BigNumber(1, privateValue.Content);
					BigNumber cipherParameters10 = new BigNumber(1, dsaParameters.First.Content);
					BigNumber cipherParameters11 = new BigNumber(1, dsaParameters.Second.Content);
					BigNumber cipherParameters12 = new BigNumber(1, dsaParameters.Third.Content);
					IKeySpec input = new DsaPrivateInput(cipherParameters9, cipherParameters10, cipherParameters11, cipherParameters12);
					return CryptoProvider3.CreateForAlgorithm("DSA").CreatePrivateKey(input);
				}
				// Algorithms other than RSA and DSA give null rather than an exception.
				return null;
			}
			catch (Exception)
			{
				throw new MailException(289, "Unable to parse private key");
			}
		}
		public override void ExportCertificates(CertificateHandler handler)
		{
			for (int i = 0; i < Entries.v(); i++)
			{
				ExtendedCertificateOrCertificate certificate = ((StoreEntry)Entries.v(i)).Certificate;
				// The last argument reports whether a key bag's localKeyId matches this
				// certificate's localKeyId (stored as Subject).
				handler.WriteRecordFlag(StringUtilities.ToPem(this.GetRawCertificate(certificate), "CERTIFICATE"), CertificateStore2.GetIssuerName(certificate), this.GetSubjectName(certificate), GetThumbprint(certificate), HasPrivateKey(((StoreEntry)Entries.v(i)).Subject));
			}
		}
		public override PublicKey GetPublicKey(string subject, byte[] certificateData)
		{
			StoreEntry found = null;
			// Uses the same last-match-wins selection as GetPublicKeyPem, but returns a PublicKey
			// object, or null when nothing matches.
			for (int i = 0; i < Entries.v(); i++)
			{
				StoreEntry entry = (StoreEntry)Entries.v(i);
				if (subject.Equals("*"))
				{
					found = entry;
				}
				else
				{
					if (CertificateStore2.GetIssuerName(entry.Certificate).IndexOf(subject) > -1)
					{
						found = entry;
					}
				}
				if (StringUtilities.AreEqual(certificateData, this.GetRawCertificate(entry.Certificate)))
				{
					found = entry;
				}
			}
			if (found == null)
			{
				return null;
			}
			return base.ToPublicKey(found.Certificate);
		}
		public override void ImportCertificate(string subject, int keyType, int keySize, int validity, Certificate2 issuer, CertificateInfo info, ObjectList3 extensions, string label, int flags, string algorithm)
		{
			try
			{
				// The new PKCS#12 data is protected with the current Passphrase.
				byte[] pfxData = PemKeyHelper.CreatePkcs12Bytes(subject, keyType, Passphrase, keySize, validity, issuer, info, extensions, flags, algorithm);
				// For file stores, PublicKeyBlob holds the path saved by Open, and the file is
				// overwritten. Otherwise the new bytes replace PublicKeyBlob. Entries and keyBags
				// are not reloaded here.
				if (StoreType == 2)
				{
					FileWriter writer = new FileWriter(StringUtilities.ToText(PublicKeyBlob));
					writer.WriteBytes(pfxData);
					writer.Close();
				}
				else
				{
					PublicKeyBlob = StringUtilities.CloneBytes(pfxData);
				}
			}
			catch (Exception ex)
			{
				// Any failure is rethrown as error 291 carrying the original message.
				throw new MailException(291, MailException.GetMessage(ex));
			}
		}
	}
}
