/*
 * Wraps one certificate together with the key store it was loaded from, and exposes the
 * certificate's fields, extensions, keys and export formats. A constructor or a Load method picks
 * a store class by the numeric store type in OpenStore. It then asks that store for a
 * CertificateInfo and sets the loaded flag, after which store type, data and password can no
 * longer be changed. Most getters read the held CertificateInfo and return empty values when none
 * is present. Key and label lookups go through the store and return empty or null when no store
 * was opened.
 */
using System;

namespace App.Messaging
{
	internal  sealed class Certificate2 : AuthBase, ITokenList, IDisposable
	{
		/// <summary>
		/// Explicit interface members: they keep these token names separate from the public
		/// GetNames and HasNames methods, which return certificate bytes.
		/// </summary>
		string[] ITokenList.GetNames()
		{
			return new String[]{"StoreType", "Store", "StorePassword", "Subject"};
		}
		bool ITokenList.HasNames()
		{
			return true;
		}
		/// <summary>
		/// Composite format string with six zero-padded placeholders, two digits for the day and
		/// time parts and four for the year.
		/// </summary>
		public	const String DateTimeFormat = "{0:D2}-{1}-{2:D4} {3:D2}:{4:D2}:{5:D2}";
		/// <summary>
		/// Parallel to KeyUsageNames by index; the bits run from 128 down to 1, so bit 128 is
		/// "Digital Signatures" and bit 1 is "Encryption Only".
		/// </summary>
		protected internal static int[] KeyUsageBits = new int[]{128, 64, 32, 16, 8, 4, 2, 1};
		protected internal static String[] KeyUsageNames =                     new String[]{"Digital Signatures", "Key Authentication", "Key Encryption", "Data Encryption", "Key Agreement", "Certificate Signing", "Key Signing", "Encryption Only"};
		public const String RsaAlgorithmName = "RSA_RSA";
		public const String DsaAlgorithmName = "X957_DSA";
		public const String EcPublicKeyOid = "IdEcPublicKey";
		public const int KeyTypeUnknown = 0;
		public const int KeyTypeRsa = 1;
		public const int KeyTypeDsa = 2;
		/// <summary>
		/// Chooses the store class in OpenStore; 0, the default, is rejected there, so a store type
		/// must be set before the password or a load opens the store.
		/// </summary>
		private int storeType;
		/// <summary>
		/// Cached certificate encoding; OpenStore and the Load methods fill it, and GetNames builds
		/// it lazily when it is still empty.
		/// </summary>
		private byte[] encodedCertificate = ByteConstants.Empty;
		private byte[] storeData = StringUtilities.GetUtf8Bytes("MY");
		/// <summary>
		/// Initialize and SetStorePassword overwrite this with the store password, and
		/// GetPrivateKey and GetStoreLabel pass it to the store.
		/// </summary>
		private String friendlyName = "";
		private String alias = "";
		private String storePassword = "";
		private String subject = "";
		/// <summary>
		/// Sentinel -1 means GetKeyType has not resolved the key type yet; the value is cached
		/// after the first call.
		/// </summary>
		private int keyType = -1;
		private bool bypassChecks = !PlatformInfo.IsRestricted;
		private CertificateInfo certificate;
		/// <summary>
		/// Loaded lazily from the certificate on first extension access; the extension setters edit
		/// this list in place.
		/// </summary>
		private ObjectList3 extensions;
		private IKeyStore store;
		private bool writable;
		/// <summary>
		/// Set once a certificate has been looked up; from then on the store setters and Load
		/// methods throw error 290.
		/// </summary>
		private bool loaded;
		/// <summary>
		/// Resets only the store; the held CertificateInfo and extension list are left as they are.
		/// </summary>
		public void Dispose()
		{
			if ( store != null)
			 {
				store.Reset();
			}
		}
		public Certificate2()
		{
			this.writable =  (true);
			this.certificate = new CertificateInfo();
		}
		public Certificate2(bool bypass):this()
		{
			this.bypassChecks =  (bypass);
		}
		/// <summary>
		/// Wraps an already parsed certificate without any store, so the store-based getters return
		/// empty, zero or null.
		/// </summary>
		public Certificate2(CertificateInfo info)
		{
			this.certificate = info;
			this.writable =  (false);
		}
		public Certificate2(int type, byte[] storeBytes, String password, String subjectName, byte[] encoded):this(type, storeBytes, password, subjectName, encoded, 
			!PlatformInfo.IsRestricted)
		{
		}
		/// <summary>
		/// Runs the parameterless constructor first, which sets writable to true, then turns it off
		/// again before loading from the store.
		/// </summary>
		public Certificate2(int type, byte[] storeBytes, String password, String subjectName, byte[] encoded, bool bypass):this()
		{
			{
				this.bypassChecks =  (bypass);
				this.writable =  (false);
				this.Initialize(type, storeBytes, password, subjectName, encoded);
			}
		}
		public Certificate2(int type, byte[] storeBytes, String password, String subjectName):this(type, storeBytes, password, subjectName, ByteConstants.Empty)
		{
		}
		public Certificate2(int type, byte[] storeBytes, String password, String subjectName, bool bypass):this(type, storeBytes, password, subjectName, ByteConstants.Empty, 
			bypass)
		{
		}
		public Certificate2(int type, String storeName, String password, String subjectName):this(type, StringUtilities.ToBytes(storeName), password, subjectName, ByteConstants.Empty)
		{
		}
		public Certificate2(int type, String storeName, String password, String subjectName,bool bypass):this(type,StringUtilities.ToBytes(storeName),password,subjectName,ByteConstants.Empty,bypass)
		{
		}
		public Certificate2(int type, String storeName, String password,byte[] encoded):this(type,StringUtilities.ToBytes(storeName),password,"",encoded)
		{
		}
		public Certificate2(int type, String storeName, String password,byte[] encoded,bool bypass):this(type,StringUtilities.ToBytes(storeName),password,"",encoded,bypass)
		{
		}
		public Certificate2(int type, byte[] storeBytes, String password, byte[] encoded):this(type, storeBytes, password, "", encoded)
		{
		}
		public Certificate2(int type, byte[] storeBytes, String password, byte[] encoded, bool bypass):this(type, storeBytes, password, "", 
			encoded, bypass)
		{
		}
		/// <summary>
		/// Uses store type 9 and subject "*"; with non-empty data OpenStore also copies the data
		/// into the cached encoding.
		/// </summary>
		public Certificate2(byte[] data):this(9, data, "", "*", ByteConstants.Empty)
		{
		}
		public Certificate2(byte[] data, bool bypass):this(9, data, "", "*", ByteConstants.Empty, bypass)
		{
		}
		/// <summary>
		/// Same as the byte constructor but with store type 8, which OpenStore does not copy into
		/// the cached encoding.
		/// </summary>
		public Certificate2(String data):this(8, StringUtilities.ToBytes(data), "", "*", ByteConstants.Empty)
		{
		}
		public Certificate2(String data, bool bypass):this(8, StringUtilities.ToBytes(data), "", "*", ByteConstants.Empty, bypass)
		{
		}
		/// <summary>
		/// Order matters: the encoding is cloned before OpenStore, which may replace it with the
		/// store data, while the lookup below still uses the caller's encoded argument.
		/// </summary>
		private void Initialize(int type, byte[] storeBytes, String password, String subjectName, byte[] encoded)
		{
			this.storeType = type;
			storeData = StringUtilities.CloneBytes(storeBytes);
			this.storePassword = password;
			this.subject = subjectName;
			this.encodedCertificate = StringUtilities.CloneBytes(encoded);
			this.friendlyName = password;
			this.OpenStore();
			this.certificate = this.store.FindIdentityByHash(subjectName, encoded);
			this.alias = subjectName;
			this.loaded =  (true);
		}
		private void OpenStore()
		{
			// Types 11 and 12 are tested first because they also satisfy the >= 6 branch below.
			if (this.storeType == 11 || this.storeType == 12)
			{
				store = new PfxStore();
			}
			else if (this.storeType >= 6)
			{
				store = new CertificateStore2();
				// For store types from 6 up, other than 6 and 8, the store data itself is taken as
				// the certificate encoding.
				if (storeData.Length != 0 && this.storeType != 6 && this.storeType != 8)
				{
					this.encodedCertificate = StringUtilities.CloneBytes(storeData);
				}
			}
			else if (this.storeType == 3 || this.storeType == 2)
			{
				store = new DerStore();
			}
			else
			{
				// Reached for types 0, 1, 4, 5 and any negative value.
				throw new MailException(271, "Store type not supported.");
			}
			// The store receives the current data and password, so the setters must run before
			// this for their values to take effect.
			store.Open(this.storeType, storeData, this.storePassword);
		}
		public void LoadCertificate(String subjectName, String password)
		{
			this.certificate = store.FindIdentity(subjectName, password);
		}
		public CertificateInfo GetCertificateInfo()
		{
			return this.certificate;
		}
		/// <summary>
		/// Does nothing when no certificate is held; otherwise hands the certificate id to the
		/// store.
		/// </summary>
		public void RemoveFromStore()
		{
			if (certificate != null)
			{
				store.ThrowNotSupported(certificate.GetId());
			}
		}
		public IKeyStore GetStore()
		{
			return store;
		}
		public bool IsWritable()
		{
			return this.writable;
		}
		public void SetWritable(bool value)
		{
			this.writable = value;
		}
		public byte[] GetStoreData()
		{
			return storeData;
		}
		public String GetStorePassword()
		{
			return this.storePassword;
		}
		public int GetStoreType()
		{
			return this.storeType;
		}
		/// <summary>
		/// The store type and data setters only record values; the store is opened later by
		/// SetStorePassword or a Load method.
		/// </summary>
		public void SetStoreType(int value)
		{
			if (loaded)
			{
				throw new  MailException(290, "This field cannot be set if a certificate is already loaded.");
			}
			this.storeType = value;
		}
		public void SetStoreData(byte[] value)
		{
			if (loaded)
			{
				throw new  MailException(290, "This field cannot be set if a certificate is already loaded.");
			}
			storeData = StringUtilities.CloneBytes(value);
		}
		public void SetStoreDataRange(byte[] value, int offset, int length)
		{
			if (loaded)
			{
				throw new  MailException(290, "This field cannot be set if a certificate is already loaded.");
			}
			storeData = StringUtilities.CopyRange(value, offset, length);
		}
		/// <summary>
		/// Also reopens the store right away, so the store type and data must already be set; with
		/// the default type 0 this throws error 271.
		/// </summary>
		public void SetStorePassword(String value)
		{
			if (loaded)
			{
				throw new  MailException(290, "This field cannot be set if a certificate is already loaded.");
			}
			this.storePassword = value;
			this.friendlyName = value;
			this.OpenStore();
		}
		/// <summary>
		/// Opens the store only if none exists yet, then looks the certificate up by the new
		/// subject and any cached encoding.
		/// </summary>
		public void LoadFromSubject(String value)
		{
			if (loaded)
			{
				throw new  MailException(290, "This field cannot be set if a certificate is already loaded.");
			}
			this.subject = value;
			if ( store == null)
			{
				this.OpenStore();
			}
			certificate = store.FindIdentityByHash(value, this.encodedCertificate);
			loaded =  (true);
		}
		/// <summary>
		/// The lookup uses the subject already set, so LoadFromSubject and this method are
		/// alternatives; whichever runs first sets loaded and blocks the other.
		/// </summary>
		public void LoadFromBytes(byte[] value)
		{
			if (loaded)
			{
				throw new  MailException(290, "This field cannot be set if a certificate is already loaded.");
			}
			if ( store == null)
			{
				this.OpenStore();
			}
			this.encodedCertificate = StringUtilities.CloneBytes(value);
			this.certificate = store.FindIdentityByHash(this.subject, value);
			loaded =  (true);
		}
		public void LoadFromBytesRange(byte[] value, int offset, int length)
		{
			if (loaded)
			{
				throw new  MailException(290, "This field cannot be set if a certificate is already loaded.");
			}
			if ( store == null)
			{
				this.OpenStore();
			}
			this.encodedCertificate = StringUtilities.CopyRange(value, offset, length);
			this.certificate = store.FindIdentityByHash(this.subject, this.encodedCertificate);
			loaded =  (true);
		}
		/// <summary>
		/// Any failure in the store is rethrown as error 274 carrying the original message; with no
		/// store the result is null.
		/// </summary>
		public Certificate2[] GetChain()
		{
			if (store == null)
			{
				return  null;
			}
			try
			{
				return store.GetCertificateChain(certificate.GetId());
			}
			catch (System.Exception ex)
			{
				throw new  MailException(274, "Unable to retrieve certificate chain: " + MailException.GetMessage(ex));
			}
		}
		public void SetFriendlyName(String value)
		{
			this.friendlyName = value;
		}
		public String GetFriendlyName()
		{
			if (this.friendlyName == null)
			{
				return "";
			}
			return this.friendlyName;
		}
		/// <summary>
		/// Returns key XML when PemKeyHelper.CertificateCounter is 1, otherwise the certificate
		/// encoding from GetNames.
		/// </summary>
		public byte[] GetExportData()
		{
			if (PemKeyHelper.CertificateCounter == 1)
			{
				return this.ExportKeyXml();
			}
			return this.GetNames();
		}
		/// <summary>
		/// Fills the cached encoding only on first use; for store types 13 and 10 the raw encoding
		/// is kept as is, for other types it is wrapped as PEM with the label CERTIFICATE, and an
		/// empty encoding leaves the cache empty so the next call tries again.
		/// </summary>
		public byte[] GetNames()
		{
			if (this.encodedCertificate == null || this.encodedCertificate.Length == 0)
			{
				byte[] rawData = this.HasNames();
				if (this.storeType == 13 || this.storeType == 10)
				{
					this.encodedCertificate = rawData;
				}
				else if (rawData.Length != 0)
				{
					this.encodedCertificate = StringUtilities.ToPem(rawData, "CERTIFICATE");
				}
			}
			return this.encodedCertificate;
		}
		/// <summary>
		/// Needs a store, since it walks the array from GetChain; each chain member adds its own
		/// raw encoding to one content info, which is then encoded.
		/// </summary>
		public byte[] GetPkcs7Chain()
		{
			Certificate2[] chain = this.GetChain();
			TaggedContentInfo content = PfxStore.CreateContentInfo();
			for (int index = 0; index < chain.Length; index++)
			{
				byte[] rawData = chain[index].HasNames();
				PfxStore.AddCertificate(content, rawData);
			}
			return content.Encode();
		}
		public byte[] ExportKeyXml()
		{
			return this.BuildKeyExport(true);
		}
		/// <summary>
		/// When the certificate has a private key, or has no encoding, the text comes from the
		/// key-label helpers, trying the private form first if asked and falling back to the public
		/// form when that is empty. Otherwise the raw encoding is put as base64 inside an X509Data
		/// element. A missing certificate yields an empty array.
		/// </summary>
		public byte[] BuildKeyExport(bool includePrivate)
		{
			if (certificate == null)
			{
				return ByteConstants.Empty;
			}
			byte[] rawData = this.HasNames();
			String xml = "";
			if ( certificate.HasPrivateKey() || rawData == null || rawData.Length == 0)
			{
				if (includePrivate)
				{
					xml = this.GetCertificateLabelWithKey();
				}
				if (StringUtilities.IsNullOrEmpty(xml))
				{
					xml = this.GetCertificateLabel();
				}
			}
			else
			{
				xml = "<X509Data><X509Certificate>";
				xml += (StringUtilities.ToText(StringUtilities.EncodeBase64(rawData, 0, rawData.Length, true, 72)));
				xml += "</X509Certificate></X509Data>";
			}
			return StringUtilities.GetUtf8Bytes(xml);
		}
		/// <summary>
		/// Returns the raw certificate encoding from CertificateInfo, or an empty array when no
		/// certificate is held.
		/// </summary>
		public byte[] HasNames()
		{
			if (certificate == null)
			{
				return ByteConstants.Empty;
			}
			return certificate.GetEncoded();
		}
		public String GetSubjectAltNames()
		{
			String result = "";
			byte[] value = this.GetExtensionValue("2.5.29.17");
			if (value != null && value.Length != 0)
			{
				GeneralNameSet names = new GeneralNameSet();
				names.Decode(value);
				for (int index = 0; index < names.Count(); index++)
				{
					GeneralName name = (GeneralName)(object)names.GetItem(index);
					if (name.Text != null)
					{
						if (result.Length > 0)
						{
							result += ", ";
						}
						result += name.Text;
					}
				}
			}
			return result;
		}
		public byte[] GetSubjectKeyIdentifier()
		{
			byte[] value = this.GetExtensionValue("2.5.29.14");
			if (value != null && value.Length != 0)
			{
				// Accepts only a DER OCTET STRING (tag 4) of length 20 and returns the 20 bytes
				// after its two-byte header; any other non-empty shape throws.
				if (value.Length > 2 && value[0] == 4 && value[1] == 20)
				{
					return StringUtilities.CopyRange(value, 2, 20);
				}
				throw new  MailException("Not recognized subject key identifier");
			}
			return  value;
		}
		public String GetSubjectAltNameString()
		{
			byte[] value = this.GetExtensionValue("2.5.29.17");
			if (value != null && value.Length != 0)
			{
				return PemKeyHelper.FormatSubjectAltNames(value);
			}
			return "";
		}
		/// <summary>
		/// Replaces the subjectAltName extension with the encoded parse of the text, so it is
		/// subject to SetExtension's writable check.
		/// </summary>
		public void SetSubjectAltNames(String value)
		{
			GeneralNameSet names = PemKeyHelper.ParseSubjectAltNames(value);
			this.SetExtension("2.5.29.17", names.Encode());
		}
		/// <summary>
		/// Linear search by OID over the lazily loaded list; the first match wins, and a missing
		/// extension or certificate yields an empty array, never null.
		/// </summary>
		public byte[] GetExtensionValue(String oid)
		{
			byte[] result = ByteConstants.Empty;
			if (extensions == null)
			{
				this.GetExtensions();
			}
			if (extensions != null)
			{
				for (int index = 0; index < extensions.GetCount(); index++)
				{
					NamedBinaryValue extension = (NamedBinaryValue)extensions.GetItem(index);
					if (oid.Equals(extension.GetName()))
					{
						result = extension.GetContent();
						break;
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Updates the first entry with the same OID in place; otherwise it appends a new entry
		/// holding a copy of the value. When no list exists and no certificate can supply one, the
		/// value is dropped without error.
		/// </summary>
		public void SetExtension(String oid, byte[] value)
		{
			if (!writable)
			{
				throw new MailException(202, "This property may not be set when a certificate is loaded.");
			}
			if (extensions == null)
			{
				this.GetExtensions();
			}
			if (extensions != null)
			{
				for (int index = 0; index < extensions.GetCount(); index++)
				{
					NamedBinaryValue extension = (NamedBinaryValue)extensions.GetItem(index);
					if (oid.Equals(extension.GetName()))
					{
						extension.SetContent(value);
						return ;
					}
				}
				extensions.Add((System.Object)new NamedBinaryValue(oid, StringUtilities.CloneBytes(value), false));
			}
		}
		public ObjectList3 GetExtensions()
		{
			if (extensions == null && certificate != null)
			{
				extensions = certificate.GetExtensions();
			}
			return extensions;
		}
		public String GetExtendedKeyUsage()
		{
			byte[] value = this.GetExtensionValue("2.5.29.37");
			if (value != null && value.Length != 0)
			{
				String result = "";
				ExtendedKeyUsageSet usages = new ExtendedKeyUsageSet();
				usages.Decode(value);
				for (int index = 0; index < usages.Count(); index++)
				{
					result = result + (result.Length > 0 ? ", " : "") + ((KeyPurposeEntry)(object)
   usages.GetItem(index)).Purpose;
				}
				return result;
			}
			return "";
		}
		/// <summary>
		/// Splits on commas and trims each part, so "a, b" stores two purposes; the whole extension
		/// is replaced rather than merged.
		/// </summary>
		public void SetExtendedKeyUsage(String value)
		{
			if (!writable)
			{
				throw new MailException(202, "This property may not be set when a certificate is loaded.");
			}
			ExtendedKeyUsageSet usages = new ExtendedKeyUsageSet();
			foreach (String part in StringUtilities.Split(value, ","))
			{
				var purpose = part.Trim();
				var entry = new KeyPurposeEntry();
				entry.Purpose = purpose;
				usages.Add(entry);
			}
			this.SetExtension("2.5.29.37", usages.Encode());
		}
		public String GetIssuerName()
		{
			if (certificate == null)
			{
				return "";
			}
			return certificate.GetIssuer();
		}
		public String GetValidFrom()
		{
			if (certificate == null)
			{
				return "";
			}
			return certificate.GetValidFrom();
		}
		public String GetValidTo()
		{
			if (certificate == null)
			{
				return "";
			}
			return certificate.GetValidTo();
		}
		/// <summary>
		/// Parses the current time and both validity bounds as dates: -1 before the start, 1 after
		/// the end, 0 inside the range, the bounds included.
		/// </summary>
		public int CompareValidity()
		{
			var now = DateTimeValue.ParseDate(DateTimeValue.FormatUsDate("dd-MMM-yyyy HH:mm:ss"));
			var validFrom = DateTimeValue.ParseDate(this.GetValidFrom());
			var validTo = DateTimeValue.ParseDate(this.GetValidTo());
			if (now.CompareTo(validFrom) < 0)
			{
				return  - 1;
			}
			if (now.CompareTo(validTo) > 0)
			{
				return 1;
			}
			return 0;
		}
		/// <summary>
		/// Falls back to the subject text given at load time when no certificate was found.
		/// </summary>
		public String GetSubjectName()
		{
			if (certificate == null)
			{
				return subject;
			}
			return certificate.GetSubject();
		}
		public String GetAlias()
		{
			return alias;
		}
		public String GetRawDistinguishedName()
		{
			if (certificate == null)
			{
				return "";
			}
			return certificate.GetDistinguishedName();
		}
		/// <summary>
		/// Splits the name on commas outside double quotes, reverses the parts and renames S= to
		/// ST= and E= to emailAddress=. For example, CN=A, O="B, C", S=X becomes ST=X,O="B,
		/// C",CN=A. Names that are empty or have no comma are returned unchanged.
		/// </summary>
		public String GetNormalizedDistinguishedName()
		{
			String name = this.GetRawDistinguishedName();
			if (StringUtilities.IsNullOrEmpty(name) || !name.Contains(","))
			{
				return name;
			}
			bool inQuotes = false;
			TextBuilder current = new TextBuilder();
			ObjectList3 parts = new ObjectList3();
			for (int index = 0; index < name.Length; index++)
			{
				char ch = name[index];
				if (inQuotes)
				{
					if (ch == '"')
					{
						inQuotes =  (false);
						current.Append(ch);
					}
					else
					{
						current.Append(ch);
					}
				}
				else if (ch == '"')
				{
					inQuotes =  (true);
					current.Append(ch);
				}
				else if (ch == ',')
				{
					// Skips empty parts, so consecutive commas do not create blank entries.
					if ( (current.Length > 0))
					{
						parts.Add((object)current.ToString());
						current = new TextBuilder();
					}
				}
				else
				{
					current.Append(ch);
				}
			}
			if ( (current.Length > 0))
			{
				parts.Add((object)current.ToString());
			}
			TextBuilder result = new TextBuilder();
			// Walks backwards so the last part of the input comes first; each part is trimmed
			// before its prefix is checked.
			for (int index = parts.GetCount() - 1; index >= 0; index--)
			{
				String part = parts.GetAt(index).ToString().Trim();
				if (!StringUtilities.IsNullOrEmpty(part))
				{
					if (part.StartsWith("S="))
					{
						part = "ST=" + StringHelper.Substring(part, 2);
					}
					else if (part.StartsWith("E="))
					{
						part = "emailAddress=" + StringHelper.Substring(part, 2);
					}
					result.Append(part);
					if (index > 0)
					{
						result.Append(",");
					}
				}
			}
			return result.ToString();
		}
		public String GetStoreKeyName()
		{
			if (store == null)
			{
				return "";
			}
			return store.GetAlias(certificate.GetId());
		}
		public bool HasStoredEntry()
		{
			if (store == null)
			{
				return  (false);
			}
			return store.HasPrivateKey(certificate.GetId());
		}
		/// <summary>
		/// Like GetExportData, switches on PemKeyHelper.CertificateCounter being 1 between key XML
		/// and store-supplied PEM text.
		/// </summary>
		public String GetLabel()
		{
			if (PemKeyHelper.CertificateCounter == 1)
			{
				return this.GetCertificateLabelWithKey();
			}
			return this.GetStoreLabel();
		}
		public String GetKeyLabel()
		{
			if (PemKeyHelper.CertificateCounter == 1)
			{
				return this.GetCertificateLabel();
			}
			return this.GetStoreKeyLabel();
		}
		public String GetStoreLabel()
		{
			if (store == null)
			{
				return "";
			}
			return store.GetPrivateKeyPem(certificate.GetId(), friendlyName);
		}
		public String GetStoreKeyLabel()
		{
			if (store == null)
			{
				return "";
			}
			return store.GetPublicKeyPem(subject, this.encodedCertificate);
		}
		/// <summary>
		/// Returns "" unless a store exists and reports a private key for this certificate's id.
		/// </summary>
		public String GetCertificateLabelWithKey()
		{
			if ( (store == null || !this.HasStoredEntry()))
			{
				return "";
			}
			return PemKeyHelper.ExportKeyXml(this, true);
		}
		public String GetCertificateLabel()
		{
			if (store == null)
			{
				return "";
			}
			return PemKeyHelper.ExportKeyXml(this, false);
		}
		/// <summary>
		/// Asks the store first; if it also answers -1, maps the certificate's key algorithm name:
		/// empty gives 0, RSA_RSA gives 1, X957_DSA gives 2 and any other name gives 255.
		/// </summary>
		public int GetKeyType()
		{
			if (store == null)
			{
				return 0;
			}
			if (keyType ==  - 1)
			{
				keyType = store.GetKeyType();
				if (keyType ==  - 1)
				{
					String algorithm = this.GetKeyAlgorithm();
					if (algorithm == null ||  algorithm.Length == 0)
					{
						keyType = 0;
					}
					else if (algorithm.Equals("RSA_RSA"))
					{
						keyType = 1;
					}
					else if (algorithm.Equals("X957_DSA"))
					{
						keyType = 2;
					}
					else
					{
						keyType = 255;
					}
				}
			}
			return keyType;
		}
		public String GetKeyAlgorithm()
		{
			if (certificate == null)
			{
				return "";
			}
			return certificate.GetKeyAlgorithm();
		}
		public void SetContainerName(String value)
		{
			if (!writable)
			{
				throw new MailException(202, "This property may not be set when a certificate is loaded.");
			}
			if (certificate != null)
			{
				certificate.SetContainerName(value);
			}
		}
		public int GetKeySize()
		{
			if (certificate == null)
			{
				return 0;
			}
			return certificate.GetKeySize();
		}
		public String GetSignatureAlgorithm()
		{
			if (certificate == null)
			{
				return "";
			}
			return certificate.GetSignatureAlgorithm();
		}
		public String GetPublicKeyAlgorithm()
		{
			if (certificate == null)
			{
				return "";
			}
			return certificate.GetPublicKeyAlgorithm();
		}
		public String GetThumbprint()
		{
			return certificate.GetThumbprint();
		}
		public String GetSerialNumber()
		{
			return certificate.GetSerialNumber();
		}
		public String GetHashAlgorithm()
		{
			return certificate.GetHashAlgorithm();
		}
		/// <summary>
		/// Walks the eight bits from 128 down and appends the matching name for each set bit; for
		/// example, flags 160 (128 + 32) give "Digital Signatures, Key Encryption". Each bit is
		/// cleared after its check, so anything left over is reported as other purposes in hex.
		/// </summary>
		public String GetKeyUsages()
		{
			int flags = this.GetKeyUsageFlags();
			String result = "";
			if (flags != 0)
			{
				for (int index = 0; index < KeyUsageBits.Length; index++)
				{
					if ((flags & KeyUsageBits[index]) == KeyUsageBits[index])
					{
						if (result.Length > 0)
						{
							result += ", ";
						}
						result += KeyUsageNames[index];
					}
					flags &= ~KeyUsageBits[index];
				}
			}
			if (flags != 0)
			{
				if (result.Length > 0)
				{
					result += ", ";
				}
				result = result + "Other Purposes: " + StringUtilities.ToHex(flags, 4);
			}
			return result;
		}
		/// <summary>
		/// Matches each comma-separated name against KeyUsageNames ignoring case, and ignores names
		/// that do not match; "Key Encryption, data encryption" gives 32 | 16 = 48. An empty result
		/// removes the extension through SetKeyUsageFlags.
		/// </summary>
		public void SetKeyUsages(String value)
		{
			if (!writable)
			{
				throw new MailException(202, "This property may not be set when a certificate is loaded.");
			}
			int flags = 0;
			foreach (String part in StringUtilities.Split(value, ","))
			{
				var usage = part.Trim();
				for (int index = 0; index < KeyUsageNames.Length; index++)
				{
					if (StringUtilities.EqualsIgnoreCase(usage, KeyUsageNames[index]))
					{
						flags |= KeyUsageBits[index];
					}
				}
			}
			this.SetKeyUsageFlags(flags);
		}
		public int GetKeyUsageFlags()
		{
			byte[] value = this.GetExtensionValue("2.5.29.15");
			if (value == null || value.Length == 0)
			{
				return 0;
			}
			KeyUsageExtension usage = new KeyUsageExtension();
			usage.Decode(value);
			return StringUtilities.ToInt(usage.Bits, 0, usage.Bits.Length) & 255;
		}
		public void SetKeyUsageFlags(int flags)
		{
			if (!writable)
			{
				throw new MailException(202, "This property may not be set when a certificate is loaded.");
			}
			if (flags > 0)
			{
				KeyUsageExtension usage = new KeyUsageExtension();
				usage.Bits = StringUtilities.FromInt(flags, 2);
				this.SetExtension("2.5.29.15", usage.Encode());
				return ;
			}
			if (extensions == null)
			{
				this.GetExtensions();
			}
			if (extensions != null)
			{
				for (int index = 0; index < extensions.GetCount(); index++)
				{
					NamedBinaryValue extension = (NamedBinaryValue)extensions.GetItem(index);
					if ("2.5.29.15".Equals(extension.GetName()))
					{
						extensions.RemoveAt(index);
						return ;
					}
				}
			}
		}
		public String GetVersion()
		{
			if (certificate == null)
			{
				return "";
			}
			return certificate.GetVersion();
		}
		/// <summary>
		/// The private key is looked up by certificate id and friendlyName, while GetPublicKey uses
		/// the subject and cached encoding.
		/// </summary>
		public PrivateKey GetPrivateKey()
		{
			if (store == null)
			{
				return  null;
			}
			return store.GetPrivateKey(certificate.GetId(), this.friendlyName);
		}
		public PublicKey GetPublicKey()
		{
			if (store == null)
			{
				return  null;
			}
			return store.GetPublicKey(this.subject, this.encodedCertificate);
		}
		/// <summary>
		/// A null key, as when no store is open, also fails the type check and raises error 0.
		/// </summary>
		private ICompositeSource GetRsaPrivateKey()
		{
			var key = GetPrivateKey();
			if (!((object) key is ICompositeSource))
			{
				throw new MailException(0, "Private key found with algorithm other than RSA.");
			}
			return (ICompositeSource)(object)key;
		}
		public byte[] GetRsaModulus()
		{
			return GetRsaPrivateKey().ResolveCompound().ToByteArray();
		}
		public byte[] GetRsaExponent()
		{
			return GetRsaPrivateKey().ResolveExpression().ToByteArray();
		}
		public nint GetNativeHandle()
		{
			if (store == null)
			{
				return System.IntPtr.Zero;
			}
			return store.GetHandle();
		}
		public void SetNativeHandle(nint handle)
		{
		}
		/// <summary>
		/// Builds an SSH-style key blob: the "ssh-rsa" name with modulus and exponent, or "ssh-dss"
		/// with p, q, g and the public value. Key type 3 is handed to EcPublicKeyFromReader. If the
		/// store gives no public key, a new Certificate2 is built from the store's public-key text
		/// and asked instead. Any MailException leaves the result empty.
		/// </summary>
		public String GetSshPublicKey()
		{
			String result = "";
			try
			{
				ByteReader buffer = new ByteReader();
				var publicKey = GetPublicKey();
				if (publicKey == null && this.GetStoreKeyLabel().Length > 0)
				{
					var other = new Certificate2(StringUtilities.ToBytes(GetStoreKeyLabel()));
					publicKey = other.GetPublicKey();
				}
				if (publicKey != null)
				{
					if (GetKeyType() == 1)
					{
						RsaPublicKey2 rsaKey = (RsaPublicKey2)(object)publicKey;
						if (rsaKey == null && this.GetStoreKeyLabel().Length > 0)
						{
							var other = new Certificate2(StringUtilities.ToBytes(GetStoreKeyLabel()));
							rsaKey = (RsaPublicKey2)(object)other.GetPublicKey();
						}
						if (rsaKey != null)
						{
							buffer.WriteString("ssh-rsa");
							buffer.WriteBytes(rsaKey.GetModulus().ToByteArray());
							buffer.WriteBytes(rsaKey.ResolveExpression().ToByteArray());
						}
					}
					else if (this.GetKeyType() == 2)
					{
						var dsaKey = (IRecordSource)(object)publicKey;
						if (dsaKey != null)
						{
							buffer.WriteString("ssh-dss");
							buffer.WriteBytes(dsaKey.GetParameters().GetP().ToByteArray());
							buffer.WriteBytes(dsaKey.GetParameters().GetQ().ToByteArray());
							buffer.WriteBytes(dsaKey.GetParameters().GetG().ToByteArray());
							buffer.WriteBytes(dsaKey.BuildRecordSet().ToByteArray());
						}
					}
					else if (GetKeyType() == 3)
					{
						CurveInfo ecKey = (CurveInfo)(object)publicKey;
						if (ecKey != null)
						{
							EcPublicKeyFromReader.Write(ecKey, buffer);
						}
					}
				}
				if (buffer.GetLength() > 0)
				{
					byte[] blob = buffer.ToArray();
					// The blob passes through two EncodeBytes steps, and the output characters are
					// then joined two at a time with ":" between pairs.
					byte[] digest = StringUtilities.EncodeBytes(8, StringUtilities.EncodeBytes(6, blob));
					int index = 0;
					while (index < digest.Length)
					{
						result += ((char)digest[index++]).ToString();
						result += ((char)digest[index++]).ToString();
						if (index < digest.Length)
						{
							result += ":";
						}
					}
				}
			}
			catch (MailException)
			{
			}
			return result;
		}
		public bool HasPrivateKey()
		{
			return certificate != null && certificate.HasPrivateKey();
		}
		/// <summary>
		/// Scans at most the first 5000 bytes; any byte below '+' (43) other than space, CR, LF or
		/// tab, or above 'z' (122), marks the data as binary and returns it unchanged, and
		/// otherwise the whole array is base64-decoded.
		/// </summary>
		internal  static byte[] DecodeBase64IfText(byte[] data)
		{
			int limit = 5000;
			if (data.Length < 5000)
			{
				limit = data.Length;
			}
			for (int index = 0; index < limit; index++)
			{
				if ((data[index] < 43 && data[index] != 32 && data[index] != 13 && data[index] != 10 && data[index] != 9) || 
					data[index] > 122)
				{
					return data;
				}
			}
			return StringUtilities.DecodeBase64(data);
		}
		public void SetBypassChecks(bool value)
		{
			bypassChecks =  (value);
		}
		/// <summary>
		/// True when the flag is set or when the platform is not restricted, so on unrestricted
		/// platforms the flag has no effect.
		/// </summary>
		public bool IsBypassingChecks()
		{
			return bypassChecks || !PlatformInfo.IsRestricted;
		}
		/// <summary>
		/// MemberwiseClone makes a shallow copy, so the clone shares the same store,
		/// CertificateInfo, extension list and byte arrays with this instance.
		/// </summary>
		public override System.Object Clone()
		{
			return MemberwiseClone();
		}
	}
}
