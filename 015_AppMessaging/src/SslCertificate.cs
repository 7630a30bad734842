using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace App.Messaging
{
	/// <summary>
	/// An X.509 certificate read for the SSL certificate checks: t loads it from its encoded
	/// bytes, j(text) from a file path, a PEM text or base64; the other members give its fields,
	/// its MD5 (KI) and SHA-1 (KD) thumbprints as hex, its RSA public key as PEM (Dp) and its
	/// encoded bytes (x).
	/// </summary>
	internal sealed class SslCertificate
	{
		private X509Certificate2 certificate;

		public void t(byte[] encoded)
		{
			certificate = new X509Certificate2(encoded);
		}

		public void j(string text)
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
			t(data);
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

		public string j()
		{
			return certificate.GetEffectiveDateString();
		}

		public string y()
		{
			return certificate.GetExpirationDateString();
		}

		public string N()
		{
			return certificate.Issuer;
		}

		public string Dg()
		{
			return certificate.Subject;
		}

		public string Dx()
		{
			return certificate.SerialNumber;
		}

		public string KI()
		{
			using (MD5 md5 = MD5.Create())
			{
				return ToHex(md5.ComputeHash(certificate.RawData));
			}
		}

		public string KD()
		{
			return certificate.Thumbprint;
		}

		public string Dp()
		{
			string base64 = Convert.ToBase64String(certificate.GetPublicKey());
			StringBuilder pem = new StringBuilder("-----BEGIN RSA PUBLIC KEY-----\r\n");
			for (int i = 0; i < base64.Length; i += 64)
			{
				pem.Append(base64.Substring(i, Math.Min(64, base64.Length - i))).Append("\r\n");
			}
			return pem.Append("-----END RSA PUBLIC KEY-----\r\n").ToString();
		}

		public byte[] x()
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
