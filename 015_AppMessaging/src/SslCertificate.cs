using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace App.Messaging
{
	/// <summary>
	/// An X.509 certificate read for the SSL certificate checks: Import loads it from its encoded
	/// bytes, Import(text) from a file path, a PEM text or base64; the other members give its
	/// fields, its MD5 and SHA-1 thumbprints as hex, its RSA public key as PEM and its encoded
	/// bytes.
	/// </summary>
	internal sealed class SslCertificate
	{
		private X509Certificate2 certificate;

		public void Import(byte[] encoded)
		{
			certificate = new X509Certificate2(encoded);
		}

		public void Import(string text)
		{
			byte[] data;
			if (File.Exists(text))
			{
				data = File.ReadAllBytes(text);
				string content = Encoding.ASCII.GetString(data);
				if (content.Contains("-----BEGIN"))
				{
					data = DecodePem(content);
				}
			}
			else
			{
				data = DecodePem(text);
			}
			Import(data);
		}

		private static byte[] DecodePem(string text)
		{
			StringBuilder base64 = new StringBuilder();
			foreach (string line in text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
			{
				if (!line.StartsWith("-----"))
				{
					base64.Append(line.Trim());
				}
			}
			return Convert.FromBase64String(base64.ToString());
		}

		public string GetEffectiveDateString()
		{
			return certificate.GetEffectiveDateString();
		}

		public string GetExpirationDateString()
		{
			return certificate.GetExpirationDateString();
		}

		public string GetIssuer()
		{
			return certificate.Issuer;
		}

		public string GetSubject()
		{
			return certificate.Subject;
		}

		public string GetSerialNumber()
		{
			return certificate.SerialNumber;
		}

		public string GetMd5Thumbprint()
		{
			using (MD5 md5 = MD5.Create())
			{
				return ToHex(md5.ComputeHash(certificate.RawData));
			}
		}

		public string GetSha1Thumbprint()
		{
			return certificate.Thumbprint;
		}

		public string GetPublicKeyPem()
		{
			string base64 = Convert.ToBase64String(certificate.GetPublicKey());
			StringBuilder pem = new StringBuilder("-----BEGIN RSA PUBLIC KEY-----\r\n");
			for (int i = 0; i < base64.Length; i += 64)
			{
				pem.Append(base64.Substring(i, Math.Min(64, base64.Length - i))).Append("\r\n");
			}
			return pem.Append("-----END RSA PUBLIC KEY-----\r\n").ToString();
		}

		public byte[] GetRawData()
		{
			return certificate.RawData;
		}

		private static string ToHex(byte[] data)
		{
			StringBuilder hex = new StringBuilder();
			foreach (byte b in data)
			{
				hex.Append(b.ToString("X2"));
			}
			return hex.ToString();
		}
	}
}
