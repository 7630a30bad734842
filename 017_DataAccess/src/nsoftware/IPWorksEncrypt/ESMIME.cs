using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using DataAccess;
using MelmeTro.core;

namespace nsoftware.IPWorksEncrypt
{
	/// <summary>
	/// The S/MIME component as the signed profile archive (JarProfileManager) uses it. Config takes
	/// a signature block (PKCS #7, base64), alone or after the base64 content it signs: it reads
	/// the block's signer certificate and, given the content, verifies the signature over it (a
	/// failed check throws). The settings' names are the ones its callers send. The signature
	/// itself is read and checked with System.Security's SignedCms.
	/// </summary>
	internal class ESMIME
	{
		private X509Certificate2 signerCert;

		/// <summary>
		///   This method sets or retrieves component configuration settings.
		/// </summary>
		public string Config(string configurationString)
		{
			try
			{
				string prefix = MIMEPart.Ⴃ(null, 3, '|', 278976342);
				if (configurationString.StartsWith(prefix))
				{
					signerCert = ReadSigner(null, Utilities.BASE64DecodeB(configurationString.Substring(prefix.Length)));
					return GetSignerCert_ThumbprintSHA256();
				}
				string[][] detached = new string[][] {
					new string[] { nsoftware.IPWorks.ECertMgr.Ⴍ(7, 2, 675278582), nsoftware.IPWorks.ECertMgr.Ⴍ(2, 0, 675265674) },
					new string[] { nsoftware.IPWorks.ECertMgr.Ⴍ(0, 0, 675278580), nsoftware.IPWorks.ECertMgr.Ⴍ(6, 2, 675265672) } };
				foreach (string[] setting in detached)
				{
					if (!configurationString.StartsWith(setting[0]))
					{
						continue;
					}
					string value = configurationString.Substring(setting[0].Length);
					int separator = value.IndexOf(setting[1]);
					if (separator < 0)
					{
						continue;
					}
					signerCert = ReadSigner(Utilities.BASE64DecodeB(value.Substring(0, separator)),
						Utilities.BASE64DecodeB(value.Substring(separator + setting[1].Length)));
					return GetSignerCert_ThumbprintSHA256();
				}
			}
			catch (CryptographicException ex)
			{
				throw new nsoftware.IPWorks.IPWorksException(new AppException(ex, ex.Message));
			}
			catch (FormatException ex)
			{
				throw new nsoftware.IPWorks.IPWorksException(new AppException(ex, ex.Message));
			}
			throw new ProtocolException(202, ConnectionOption.DecodeString(10, 1116041394, 2)
				+ new ConfigSetting(configurationString).GetProperty()
				+ TDS.Core.TDS_Token.DecodeCachedString(typeof(SqlQueryOperation), 8, 1094186469));
		}

		/// <summary>
		///   The SHA-256 hash of the certificate.
		/// </summary>
		public string GetSignerCert_ThumbprintSHA256()
		{
			if (signerCert == null)
			{
				return "";
			}
			using (SHA256 hash = SHA256.Create())
			{
				return Utilities.HexEncode(hash.ComputeHash(signerCert.RawData), false);
			}
		}

		/// <summary>
		/// With content, the signature must verify over it (the signer's certificate chain is not
		/// built: the caller compares the thumbprint).
		/// </summary>
		private static X509Certificate2 ReadSigner(byte[] content, byte[] signature)
		{
			SignedCms cms = content == null ? new SignedCms() : new SignedCms(new ContentInfo(content), true);
			cms.Decode(signature);
			if (content != null)
			{
				cms.CheckSignature(true);
			}
			if (cms.SignerInfos.Count == 0 || cms.SignerInfos[0].Certificate == null)
			{
				throw new CryptographicException();
			}
			return cms.SignerInfos[0].Certificate;
		}
	}
}
