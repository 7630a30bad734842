/*
 * Runs certificate operations against a key store chosen by storeType, storeData and subject, and
 * exposes its settings as named properties through GetOrSetProperty. Each create, import and
 * text-export operation opens a fresh store through OpenStore, makes one call on it and resets it
 * in a finally block. Listing and store export write tab-separated records through WriteRecord,
 * WriteRecordFlag, WriteStoreRecord and LogMessage into the output writer. They also send them to
 * the listener when the constructor's owner was an X509ChainBase. ResetState, run by the
 * constructor and by Clear, restores the store selection and certificate to defaults but leaves
 * the key, validity and format settings as they are.
 */
using System;
namespace App.Messaging
{
	internal sealed class CertificateHandler : PlatformInfo
	{
		public const int DefaultBufferSize = 1024;

		private int keyType;

		private int mode;

		private int storeType;

		private int validityOffset;

		private bool replaceKey;

		/// <summary>
		/// ExportStoreText and ListCertificates replace this before each run; WriteRecord,
		/// WriteRecordFlag, WriteStoreRecord and LogMessage write to it with no null check, so they
		/// depend on one of those having created it first.
		/// </summary>
		private System.IO.StringWriter output;

		/// <summary>
		/// Set only when the constructor's owner is an X509ChainBase; while it is null the record
		/// methods write to output alone.
		/// </summary>
		private X509ChainBase listener;

		public bool SkipInitialization;

		private Certificate2 certificate = new Certificate2();

		private ObjectList3 certificateInfo = new ObjectList3();

		private int keyLength = 1024;

		/// <summary>
		/// Passed unchanged to AddStoreEntry by ImportWithPassword, and read or set through the
		/// ImportCertAction property.
		/// </summary>
		private int importAction = 3;

		private int validityDays = 365;

		private string comment = "";

		private string password = "";

		private string passwordHash = "";

		private string hashAlgorithm = "SHA256";

		private string subject = "";

		private string storeName = "";

		private string storeInfo = "";

		private string cspName = "Microsoft Base Cryptographic Provider v1.0";

		private byte[] storeData = StringUtilities.ToBytes("MY");

		/// <summary>
		/// Holds the last result of ExportCertificate, even when no file name was given, and the
		/// ExportedCert property returns it as text.
		/// </summary>
		private byte[] exportedCert = PlatformInfo.EmptyBytes;

		/// <summary>
		/// The first entry picks the format used by WritePublicKeyFile; for SSH2PUBLICKEY an
		/// optional second entry gives the line length.
		/// </summary>
		private string[] outputFormats = new string[1]
		{
			"PEM"
		};

		/// <summary>
		/// Only the first entry is read, by ExportBytes.
		/// </summary>
		private string[] exportFormats = new string[1]
		{
			"PFX"
		};

		private string caCertFilePaths = "/etc/ssl/ca-bundle.pem;/etc/pki/tls/certs/ca-bundle.crt;/etc/ssl/certs/ca-certificates.crt;/etc/pki/tls/cacert.pem";

		private string requestSubjectAltNames = "";

		/// <summary>
		/// True only when the platform provider flag is on and initialization was not skipped.
		/// </summary>
		internal bool IsProviderAvailable()
		{
			if (PlatformInfo.UsePlatformProvider)
			{
				return !SkipInitialization;
			}
			return false;
		}

		private void InitializeProvider()
		{
		}

		internal CertificateHandler(object owner, object context)
			: this(owner, context, false)
		{
		}

		/// <summary>
		/// ResetState runs whether or not initialization is skipped, so a new handler always starts
		/// with no certificate and the default store data.
		/// </summary>
		internal CertificateHandler(object owner, object context, bool skipInitialization)
			: base(context)
		{
			if (owner is X509ChainBase)
			{
				listener = (X509ChainBase)owner;
			}
			SkipInitialization = skipInitialization;
			if (!skipInitialization)
			{
				this.InitializeProvider();
			}
			ResetState();
		}

		internal ObjectList3 GetCertificateInfo()
		{
			return certificateInfo;
		}

		internal Certificate2 GetCertificate()
		{
			return certificate;
		}

		/// <summary>
		/// certificateInfo is refreshed only for a non-null certificate, so clearing the
		/// certificate keeps the previous extension list.
		/// </summary>
		internal void SetCertificate(Certificate2 value)
		{
			certificate = value;
			if (value != null)
			{
				certificateInfo = value.GetExtensions();
			}
		}

		internal void SetStoreType(int value)
		{
			storeType = value;
		}

		internal int GetStoreType()
		{
			return storeType;
		}

		/// <summary>
		/// value must not be null, because its Length is read to cover the whole array.
		/// </summary>
		internal void SetStoreData(byte[] value)
		{
			SetStoreDataRange(value, 0, value.Length);
		}

		internal void SetStoreDataRange(byte[] value, int offset, int count)
		{
			storeData = StringUtilities.CopyRange(value, offset, count);
		}

		internal byte[] GetStoreData()
		{
			return storeData;
		}

		internal void SetSubject(string value)
		{
			subject = value;
		}

		internal string GetSubject()
		{
			return subject;
		}

		internal int GetValidityDays()
		{
			return validityDays;
		}

		internal void SetValidityDays(int value)
		{
			validityDays = value;
		}

		internal int GetKeyLength()
		{
			return keyLength;
		}

		internal void SetKeyLength(int value)
		{
			keyLength = value;
		}

		internal int GetKeyType()
		{
			return keyType;
		}

		internal void SetKeyType(int value)
		{
			keyType = value;
		}

		internal string GetCsp()
		{
			return this.cspName;
		}

		internal void SetCsp(string value)
		{
			this.cspName = value;
		}

		internal int GetMode()
		{
			return mode;
		}

		internal void SetMode(int value)
		{
			mode = value;
		}

		internal void SetPassword(string value)
		{
			password = ((value != null) ? value : "");
		}

		/// <summary>
		/// Null is treated as empty, and the value is then passed to StringUtilities.Encode
		/// together with 8.
		/// </summary>
		internal void SetPasswordHash(string value)
		{
			if (value == null)
			{
				value = "";
			}
			this.passwordHash = StringUtilities.Encode(8, value);
		}

		internal void SetHashAlgorithm(string value)
		{
			hashAlgorithm = ((value != null) ? value : "");
		}

		internal string GetHashAlgorithm()
		{
			return hashAlgorithm;
		}

		internal string GetCaCertFilePaths()
		{
			return caCertFilePaths;
		}

		internal void SetCaCertFilePaths(string value)
		{
			caCertFilePaths = value;
		}

		/// <summary>
		/// Each branch returns the current value as text when the property is read, and otherwise
		/// stores the new value and falls through to return an empty string. Integers come from M,
		/// text from GetRawValue and booleans from GetBool. For example, reading CertValidityTime
		/// on a fresh handler returns "365", and names that no branch matches go to the base class.
		/// </summary>
		protected internal override string GetOrSetProperty(ConfigParser property)
		{
			if (property.IsNamed("CertValidityTime"))
			{
				if (property.IsRead())
				{
					return GetValidityDays() + "";
				}
				SetValidityDays(property.M());
			}
			else if (property.IsNamed("CertValidityOffset"))
			{
				if (property.IsRead())
				{
					return validityOffset + "";
				}
				validityOffset = property.M();
			}
			else if (property.IsNamed("CertKeyLength"))
			{
				if (property.IsRead())
				{
					return GetKeyLength() + "";
				}
				SetKeyLength(property.M());
			}
			else if (property.IsNamed("CSP"))
			{
				if (property.IsRead())
				{
					return GetCsp();
				}
				SetCsp(property.GetRawValue());
			}
			else if (property.IsNamed("CertKeyType"))
			{
				if (property.IsRead())
				{
					return GetKeyType() + "";
				}
				SetKeyType(property.M());
			}
			else if (property.IsNamed("CertFriendlyName"))
			{
				if (property.IsRead() && certificate != null)
				{
					return certificate.GetIssuerName();
				}
			}
			else if (property.IsNamed("CertificateOutputFormat"))
			{
				if (property.IsRead())
				{
					// Lists are joined and split on "|", so outputFormats of {"SSH2PUBLICKEY",
					// "64"} reads back as "SSH2PUBLICKEY|64", and setting that string restores
					// both entries.
					return StringUtilities.Join(outputFormats, "|");
				}
				outputFormats = StringUtilities.Split(property.GetRawValue(), "|", true);
			}
			else if (property.IsNamed("ExportFormat"))
			{
				if (property.IsRead())
				{
					return StringUtilities.Join(exportFormats, "|");
				}
				exportFormats = StringUtilities.Split(property.GetRawValue(), "|", true);
			}
			else if (property.IsNamed("CertComment"))
			{
				if (property.IsRead())
				{
					return comment;
				}
				comment = property.GetRawValue();
			}
			else if (property.IsNamed("ImportCertAction"))
			{
				if (property.IsRead())
				{
					return importAction + "";
				}
				importAction = property.M();
			}
			else if (property.IsNamed("CertSignatureAlgorithm"))
			{
				if (property.IsRead())
				{
					return GetHashAlgorithm();
				}
				SetHashAlgorithm(property.GetRawValue());
			}
			else if (property.IsNamed("ReplaceKey"))
			{
				if (property.IsRead())
				{
					return replaceKey + "";
				}
				replaceKey = property.GetBool();
			}
			else if (property.IsNamed("KeyFormat"))
			{
				if (property.IsRead())
				{
					// The value lives in a static member of PemKeyHelper, so reading or writing it
					// here affects every handler, not just this one.
					return PemKeyHelper.CertificateCounter + "";
				}
				PemKeyHelper.CertificateCounter = property.M();
			}
			else if (property.IsNamed("RequestSubjectAltNames"))
			{
				if (property.IsRead())
				{
					return requestSubjectAltNames;
				}
				requestSubjectAltNames = property.GetRawValue();
			}
			else if (property.IsNamed("CertUsageFlags"))
			{
				if (property.IsRead())
				{
					if (certificate != null)
					{
						return certificate.GetKeyUsageFlags() + "";
					}
					return "0";
				}
				// Writes are ignored when there is no certificate.
				if (certificate != null)
				{
					// The certificate is made writable only while the change is made, and the
					// finally block restores its earlier flag even if the setter throws; CertUsage
					// and SubjectAltNames below use the same pattern.
					bool writable = certificate.IsWritable();
					try
					{
						certificate.SetWritable(true);
						certificate.SetKeyUsageFlags(property.M());
					}
					finally
					{
						certificate.SetWritable(writable);
					}
				}
			}
			else if (property.IsNamed("CertUsage"))
			{
				if (property.IsRead())
				{
					if (certificate != null)
					{
						return certificate.GetKeyUsages();
					}
					return "";
				}
				if (certificate != null)
				{
					bool writable = certificate.IsWritable();
					try
					{
						certificate.SetWritable(true);
						certificate.SetKeyUsages(property.GetRawValue());
					}
					finally
					{
						certificate.SetWritable(writable);
					}
				}
			}
			else if (property.IsNamed("SubjectAltNames"))
			{
				if (property.IsRead())
				{
					if (certificate != null)
					{
						return certificate.GetSubjectAltNameString();
					}
					return "";
				}
				if (certificate != null)
				{
					bool writable = certificate.IsWritable();
					try
					{
						certificate.SetWritable(true);
						certificate.SetSubjectAltNames(property.GetRawValue());
					}
					finally
					{
						certificate.SetWritable(writable);
					}
				}
			}
			else
			{
				if (property.IsNamed("CertIsGenerated") && property.IsRead())
				{
					// True only when a certificate is loaded and it holds a private key.
					return (certificate != null && certificate.HasPrivateKey()) + "";
				}
				if (property.IsNamed("ExportedCert"))
				{
					// Binary export bytes are passed through EncodeBytes first so the property
					// always yields text; other bytes are converted to text directly.
					return StringUtilities.ToText((StringUtilities.IsBinary(exportedCert) ? StringUtilities.EncodeBytes(8, exportedCert) : exportedCert));
				}
				if (property.IsNamed("CACertFilePaths"))
				{
					if (property.IsRead())
					{
						return caCertFilePaths;
					}
					caCertFilePaths = property.GetRawValue();
				}
				else
				{
					return base.GetOrSetProperty(property);
				}
			}
			return "";
		}

		internal void OpenCertificate(string source)
		{
			SetCertificate(new Certificate2(source));
		}

		internal void WritePublicKeyFile(string fileName)
		{
			if (certificate == null)
			{
				string message = "A certificate must be specified prior to this operation.";
				throw new MailException(272, message);
			}
			// The format is the first outputFormats entry in upper case; an empty list gives "",
			// which is handled the same as PEM.
			string format = "";
			if (outputFormats.Length != 0)
			{
				format = outputFormats[0].ToUpper();
			}
			byte[] data = PlatformInfo.EmptyBytes;
			switch (format)
			{
			case "OPENSSHPUBLICKEY":
			case "SSH2PUBLICKEY":
			{
				ByteReader blob = new ByteReader();
				// Key type 1 adds the "ssh-rsa" name and two key values, and key type 2 adds
				// "ssh-dss" and four; any other type leaves the blob empty.
				if (certificate.GetKeyType() == 1)
				{
					blob.bk("ssh-rsa");
					RsaPublicKey2 rsaKey = (RsaPublicKey2)certificate.GetPublicKey();
					blob.bH(rsaKey.zh().Rw());
					blob.bH(rsaKey.zK().Rw());
				}
				else if (certificate.GetKeyType() == 2)
				{
					blob.bk("ssh-dss");
					IRecordSource dsaKey = (IRecordSource)certificate.GetPublicKey();
					blob.bH(dsaKey.RUC().RUR().Rw());
					blob.bH(dsaKey.RUC().RUD().Rw());
					blob.bH(dsaKey.RUC().RUn().Rw());
					blob.bH(dsaKey.BuildRecordSet().Rw());
				}
				if (format == "SSH2PUBLICKEY")
				{
					int lineLength = 72;
					if (outputFormats.Length > 1)
					{
						// int.Parse throws on a non-numeric second entry, so "SSH2PUBLICKEY|abc"
						// fails here before any file is written.
						lineLength = int.Parse(outputFormats[1]);
					}
					data = StringUtilities.ToSsh2Key(blob.y(), "SSH2 PUBLIC KEY", 4, lineLength, comment);
				}
				else
				{
					string text = "";
					if (certificate.GetKeyType() == 1)
					{
						text = "ssh-rsa ";
					}
					else if (certificate.GetKeyType() == 2)
					{
						text = "ssh-dss ";
					}
					// Removing the line breaks leaves a single line such as "ssh-rsa <base64>",
					// with the comment appended after a space when one is set.
					text += StringUtilities.ToText(StringUtilities.EncodeBase64Lines(blob.y())).Replace("\r\n", "");
					if (comment.Length > 0)
					{
						text = text + " " + comment;
					}
					data = StringUtilities.ToBytes(text);
				}
				break;
			}
			case "XML":
				data = certificate.ExportKeyXml();
				break;
			case "P7B":
				data = certificate.GetPkcs7Chain();
				break;
			case "PEM":
			case "":
				data = certificate.GetNames();
				break;
			default:
			{
				string message = $"CertificateOutputFormat \"{format}\" not supported.";
				// Unknown formats fail before the file is opened, so no file is created for them.
				throw new MailException(202, message);
			}
			}
			FileWriter writer = null;
			try
			{
				writer = new FileWriter(fileName);
				writer.WriteBytes(data);
			}
			catch (MailException)
			{
				// A null writer means the FileWriter constructor failed, so the error is reported
				// as an open failure; otherwise the write failed. Only MailException is translated
				// here, and other exceptions pass through after the finally block closes any
				// opened writer.
				if (writer == null)
				{
					throw new MailException(PlatformInfo.FileOpenError, "Can't open certificate file.");
				}
				throw new MailException(305, "Can't read from certificate file.");
			}
			finally
			{
				writer?.Close();
			}
		}

		internal void CreateCertificate(string name, int serialNumber)
		{
			// The finally block resets the store even when the store call throws, and in that case
			// the certificate below is not reloaded.
			IKeyStore store = OpenStore();
			try
			{
				// The current certificate's info (null when there is none) and this handler's
				// extension list are passed along with the key, validity and hash settings.
				store.ImportCertificate(name, serialNumber, validityOffset, validityDays, null, (certificate == null) ? null : certificate.GetCertificateInfo(), GetCertificateInfo(), this.cspName, keyLength, hashAlgorithm);
			}
			finally
			{
				store.Reset();
			}
			// The certificate is rebuilt from the store settings and the given name, replacing
			// whatever certificate was held before.
			certificate = new Certificate2(storeType, storeData, subject, name);
		}

		internal void CreateSignedCertificate(string name, int serialNumber)
		{
			IKeyStore store = OpenStore();
			try
			{
				// Unlike CreateCertificate, this passes the current certificate object itself to
				// the store and passes null for the info argument.
				store.StoreCertificate(name, serialNumber, validityOffset, validityDays, certificate, null, GetCertificateInfo(), this.cspName, keyLength, hashAlgorithm);
			}
			finally
			{
				store.Reset();
			}
			certificate = new Certificate2(storeType, storeData, subject, name);
		}

		internal void DeleteCertificate()
		{
			if (certificate == null)
			{
				string message = "A certificate must be specified prior to this operation.";
				throw new MailException(272, message);
			}
			// After removal from the store, SetCertificate clears the certificate but leaves
			// certificateInfo unchanged.
			certificate.RemoveFromStore();
			SetCertificate(null);
		}

		internal void ImportWithPassword(string fileName, string certPassword, string name)
		{
			IKeyStore store = OpenStore();
			try
			{
				store.AddStoreEntry(fileName, certPassword, name, importAction);
			}
			finally
			{
				store.Reset();
			}
		}

		internal void ExportCertificate(string fileName, string exportPassword)
		{
			// The bytes are kept in exportedCert first, so a null or empty fileName still gives a
			// readable export. ExportBytes is called outside the try, so only file write errors
			// are wrapped with code 288 here.
			exportedCert = ExportBytes(exportPassword);
			try
			{
				if (!StringUtilities.IsNullOrEmpty(fileName))
				{
					System.IO.File.WriteAllBytes(fileName, exportedCert);
				}
			}
			catch (Exception ex)
			{
				string message = "Cannot export certificate: " + MailException.GetMessage(ex);
				throw new MailException(288, message);
			}
		}

		/// <summary>
		/// Like the other unsupported members, this always throws code 702 with the current
		/// platform name and ignores its arguments.
		/// </summary>
		internal void ImportUnsupported(string value)
		{
			throw new MailException(702, "Functionality not available on " + ByteConstants.GetPlatformName() + ".");
		}

		internal void DeleteUnsupported(string value)
		{
			throw new MailException(702, "Functionality not available on " + ByteConstants.GetPlatformName() + ".");
		}

		internal string ExportFromTextUnsupported(string value, string name)
		{
			throw new MailException(702, "Functionality not available on " + ByteConstants.GetPlatformName() + ".");
		}

		internal string EncodeBytes(byte[] data, long flags)
		{
			// A certificate must be loaded, because its store is used without a null check.
			return certificate.GetStore().ExportEncrypted(data, flags, validityOffset, validityDays, hashAlgorithm);
		}

		internal string LoadCertificate(string request)
		{
			// The one-element array carries a second result back from ParseCertificateRequest, and
			// that result is returned; the certificate is assigned directly, so certificateInfo is
			// not refreshed.
			string[] result = new string[1];
			certificate = PemKeyHelper.ParseCertificateRequest(request, result);
			return result[0];
		}

		internal void ImportFromBytes(byte[] data, string certPassword)
		{
			IKeyStore store = OpenStore();
			// Data that starts with the PKCS7 PEM header is first opened as a type 12 PfxStore and
			// replaced by what that store's y returns.
			if (ByteBuffer5.StartsWith(data, StringUtilities.ToBytes("-----BEGIN PKCS7-----")))
			{
				PfxStore pkcs7Store = new PfxStore();
				pkcs7Store.Open(12, data, "");
				data = pkcs7Store.y();
			}
			try
			{
				store.AddCertificate(data, certPassword, this.cspName, keyType);
			}
			finally
			{
				store.Reset();
			}
		}

		internal string GetUnsupportedInfo()
		{
			throw new MailException(702, "Functionality not available on " + ByteConstants.GetPlatformName() + ".");
		}

		internal void Clear()
		{
			ResetState();
		}

		private void ResetState()
		{
			// Only the store selection, certificate and password fields are reset; key length,
			// validity, formats and export settings survive Clear.
			storeInfo = "";
			SetCertificate(null);
			storeType = 0;
			storeData = StringUtilities.ToBytes("MY");
			subject = "";
			storeName = "";
			password = "";
			// Seeding the hash from the current tick count gives each reset a different value.
			SetPasswordHash(System.DateTime.Now.Ticks + "");
		}

		internal string GetUnsupportedName()
		{
			throw new MailException(702, "Functionality not available on " + ByteConstants.GetPlatformName() + ".");
		}

		internal string GetUnsupportedState()
		{
			throw new MailException(702, "Functionality not available on " + ByteConstants.GetPlatformName() + ".");
		}

		internal string ExportStoreText()
		{
			output = new System.IO.StringWriter();
			IKeyStore store = OpenStore();
			try
			{
				// The handler itself is passed to the store, and whatever is written to output
				// during this call is returned.
				store.ExportCertificates(this);
			}
			finally
			{
				store.Reset();
			}
			return output.ToString();
		}

		/// <summary>
		/// Maps storeType to a store: 11 and 12 give a PfxStore, 6 to 10 and 13 upward a
		/// CertificateStore2, and 2 and 3 a DerStore. Values 0, 1, 4, 5 and negatives throw 271, so
		/// a handler left at the reset default of 0 fails here until a store type is set.
		/// </summary>
		private IKeyStore OpenStore()
		{
			IKeyStore store = null;
			if (storeType == 11 || storeType == 12)
			{
				store = new PfxStore();
			}
			else if (storeType >= 6)
			{
				store = new CertificateStore2();
			}
			else
			{
				if (storeType != 3 && storeType != 2)
				{
					throw new MailException(271, "Store type not supported.");
				}
				store = new DerStore();
			}
			store.Open(storeType, storeData, subject);
			return store;
		}

		internal string ListCertificates()
		{
			if (certificate == null)
			{
				string message = "A certificate must be specified prior to this operation.";
				throw new MailException(272, message);
			}
			// Each entry in the certificate's chain becomes one tab-separated line, with both flag
			// columns written as 0.
			output = new System.IO.StringWriter();
			int keyFlags = 0;
			int usageFlags = 0;
			foreach (Certificate2 item in certificate.GetChain())
			{
				WriteRecord(item.GetNames(), item.GetSubjectName(), item.GetRawDistinguishedName(), item.GetSignatureAlgorithm(), keyFlags, usageFlags);
			}
			return output.ToString();
		}

		private byte[] ExportBytes(string exportPassword)
		{
			try
			{
				// The first exportFormats entry is compared in upper case; an empty list, PFX or
				// PKCS12 falls through to the store's key export below.
				string format = exportFormats.Length != 0 ? exportFormats[0].ToUpper() : "";
				if (format.Equals("PKCS1") || format.Equals("PEM"))
				{
					return StringUtilities.ToBytes(PemKeyHelper.ConvertPrivateKey(certificate.GetStoreLabel(), exportPassword));
				}
				if (format.Equals("PKCS8"))
				{
					return StringUtilities.ToBytes(PemKeyHelper.EncryptPrivateKeyText(certificate.GetStoreLabel(), exportPassword));
				}
				if (format.Length > 0 && !format.Equals("PFX") && !format.Equals("PKCS12"))
				{
					// Unsupported formats and any failure of the PEM conversions are rethrown as
					// code 288, with the original message appended.
					throw new Exception("ExportFormat \"" + format + "\" not supported.");
				}
			}
			catch (Exception ex)
			{
				string message = "Cannot export certificate: " + MailException.GetMessage(ex);
				throw new MailException(288, message);
			}
			// This call sits outside the try, so its failures are not rewrapped.
			return certificate.GetStore().ExportKey(exportPassword);
		}

		internal void WriteRecord(byte[] encoded, string subjectName, string issuer, string algorithm, int keyFlags, int usageFlags)
		{
			// The encoded bytes go only to the listener; the text line carries the other fields
			// with flags in lower-case hex, so a keyFlags of 255 prints as "ff".
			if (listener != null)
			{
				listener.Re(encoded, subjectName, issuer, algorithm, keyFlags, usageFlags);
			}
			output.WriteLine("{0}\t{1}\t{2}\t{3:x}\t{4:x}", new object[5]
			{
				subjectName,
				issuer,
				algorithm,
				keyFlags,
				usageFlags
			});
		}

		internal void WriteRecordFlag(byte[] encoded, string subjectName, string issuer, string algorithm, bool hasPrivateKey)
		{
			if (listener != null)
			{
				listener.Dh(encoded, subjectName, issuer, algorithm, hasPrivateKey);
			}
			// The private key flag is written as the boolean's text, True or False.
			output.WriteLine("{0}\t{1}\t{2}\t{3}", new object[4] { subjectName, issuer, algorithm, hasPrivateKey });
		}

		internal void WriteStoreRecord(string name, int index, string value, int flags)
		{
			if (listener != null)
			{
				listener.nz(name, index, value, flags);
			}
			// Follows the same listener-then-output order as WriteRecord, with index and flags
			// written in decimal.
			output.WriteLine("{0}\t{1}\t{2}\t{3}", new object[4] { name, index, value, flags });
		}

		public override void ReportProgress(int code, string message)
		{
			// Progress goes only to the listener and is dropped when there is none, whereas
			// LogMessage always writes to output as well.
			if (listener != null)
			{
				listener.ho(code, message);
			}
		}

		internal void LogMessage(string message)
		{
			if (listener != null)
			{
				listener.RDC(message);
			}
			output.WriteLine(message);
		}
	}
}
