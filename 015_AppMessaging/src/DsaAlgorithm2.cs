using System;

namespace App.Messaging
{
	/// <summary>
	/// DSA of the AsymmetricAlgorithmBase family, over DsaAlgorithm. Signatures are r and s of 20
	/// bytes each, or with signature format 1 a DER SEQUENCE of the two INTEGERs.
	/// </summary>
	internal sealed class DsaAlgorithm2 : AsymmetricAlgorithmBase
	{
		private readonly DsaAlgorithm dsa = new DsaAlgorithm();
		private bool hasKey;
		private int signatureFormat;

		public DsaAlgorithm2()
		{
			legalKeySizes = new KeySizes[] { new KeySizes(512, 1024, 64) };
			keySize = 1024;
		}

		public void SetSignatureFormat(int format)
		{
			signatureFormat = format;
		}

		public void ImportParameters(DhPublicParameters parameters)
		{
			DsaParameters key = new DsaParameters();
			key.P = parameters.P;
			key.Q = parameters.Q;
			key.G = parameters.G;
			key.Y = parameters.Y;
			key.X = parameters.X;
			dsa.ImportParameters(key);
			keySize = dsa.KeySize;
			hasKey = true;
		}

		/// <summary>
		/// The key; without one, a new key of KeySize bits is made first.
		/// </summary>
		public DhPublicParameters ExportParameters(bool includePrivateParameters)
		{
			if (!hasKey)
			{
				dsa.KeySize = keySize;
				hasKey = true;
			}
			DsaParameters key = dsa.ExportKeyParameters(includePrivateParameters);
			DhPublicParameters parameters = new DhPublicParameters();
			parameters.P = key.P;
			parameters.Q = key.Q;
			parameters.G = key.G;
			parameters.Y = key.Y;
			parameters.X = key.X;
			return parameters;
		}

		public byte[] SignHash(byte[] hash, string hashName)
		{
			byte[] signature = dsa.SignHash(hash, hashName);
			return signatureFormat == 1 ? EncodeDer(signature) : signature;
		}

		public bool VerifyHash(byte[] hash, string hashName, byte[] signature)
		{
			if (signatureFormat == 1)
			{
				signature = DecodeDer(signature);
				if (signature == null)
				{
					return false;
				}
			}
			return dsa.VerifyHash(hash, hashName, signature);
		}

		private static byte[] EncodeDer(byte[] signature)
		{
			byte[] r = EncodeInteger(signature, 0);
			byte[] s = EncodeInteger(signature, 20);
			byte[] result = new byte[2 + r.Length + s.Length];
			result[0] = 0x30;
			result[1] = (byte)(r.Length + s.Length);
			Array.Copy(r, 0, result, 2, r.Length);
			Array.Copy(s, 0, result, 2 + r.Length, s.Length);
			return result;
		}

		/// <summary>
		/// An INTEGER of the 20 unsigned bytes at offset: leading zeros dropped, one zero kept or
		/// added where the top bit would make it negative.
		/// </summary>
		private static byte[] EncodeInteger(byte[] data, int offset)
		{
			int start = offset;
			while (start < offset + 19 && data[start] == 0)
			{
				start++;
			}
			int length = offset + 20 - start;
			int pad = (data[start] & 0x80) != 0 ? 1 : 0;
			byte[] result = new byte[2 + pad + length];
			result[0] = 0x02;
			result[1] = (byte)(pad + length);
			Array.Copy(data, start, result, 2 + pad, length);
			return result;
		}

		/// <summary>
		/// r and s of 20 bytes each from the DER SEQUENCE; null when it is not one.
		/// </summary>
		private static byte[] DecodeDer(byte[] der)
		{
			if (der.Length < 8 || der[0] != 0x30 || der[1] != der.Length - 2)
			{
				return null;
			}
			byte[] result = new byte[40];
			int position = 2;
			for (int part = 0; part < 2; part++)
			{
				if (position + 2 > der.Length || der[position] != 0x02)
				{
					return null;
				}
				int length = der[position + 1];
				int start = position + 2;
				if (start + length > der.Length)
				{
					return null;
				}
				while (length > 0 && der[start] == 0)
				{
					start++;
					length--;
				}
				if (length > 20)
				{
					return null;
				}
				Array.Copy(der, start, result, 20 * part + 20 - length, length);
				position = start + length;
			}
			return position == der.Length ? result : null;
		}

		public override string GetKeyExchangeName()
		{
			return null;
		}

		public override string GetSignatureName()
		{
			return dsa.GetShortName();
		}

		/// <summary>
		/// DSA signs the SHA-1 digest it is given, so the name is not kept.
		/// </summary>
		public override void SetHashAlgorithm(string name)
		{
		}

		/// <summary>
		/// The key as a DSAKeyValue element with base64 values, X included on request.
		/// </summary>
		public override string ExportXml(bool includePrivateParameters)
		{
			DhPublicParameters key = ExportParameters(includePrivateParameters);
			System.Text.StringBuilder xml = new System.Text.StringBuilder("<DSAKeyValue>");
			AppendElement(xml, "P", key.P);
			AppendElement(xml, "Q", key.Q);
			AppendElement(xml, "G", key.G);
			AppendElement(xml, "Y", key.Y);
			if (includePrivateParameters)
			{
				AppendElement(xml, "X", key.X);
			}
			return xml.Append("</DSAKeyValue>").ToString();
		}

		private static void AppendElement(System.Text.StringBuilder xml, string name, byte[] value)
		{
			if (value != null)
			{
				xml.Append('<').Append(name).Append('>').Append(Convert.ToBase64String(value)).Append("</").Append(name).Append('>');
			}
		}

		protected override void ReleaseResources(bool disposing)
		{
		}
	}
}
