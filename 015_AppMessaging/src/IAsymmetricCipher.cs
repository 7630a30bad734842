using System;
using System.Security.Cryptography;
using System.Text;

namespace App.Messaging
{
	/// <summary>
	/// The RSA algorithm of the AsymmetricAlgorithmBase family, in the manner of
	/// System.Security.Cryptography.RSA: key import and export as RSAParameters, the raw private
	/// and public key operations, and the key size through KeySizeValue and LegalKeySizesValue.
	/// </summary>
	internal abstract class IAsymmetricCipher : AsymmetricAlgorithmBase
	{
		protected int KeySizeValue
		{
			get { return keySize; }
			set { keySize = value; }
		}

		protected KeySizes[] LegalKeySizesValue
		{
			get { return legalKeySizes; }
			set { legalKeySizes = value; }
		}

		public abstract byte[] DecryptKey(byte[] data);

		public abstract byte[] EncryptKey(byte[] data);

		public abstract RSAParameters ExportParameters(bool includePrivateParameters);

		public abstract void ImportParameters(RSAParameters parameters);

		public abstract string GetSignatureUri();

		public virtual string SignatureUri
		{
			get { return GetSignatureUri(); }
		}

		public override string GetSignatureName()
		{
			return GetSignatureUri();
		}

		/// <summary>
		/// RSA takes the hash with each call, so the name is not kept.
		/// </summary>
		public override void SetHashAlgorithm(string name)
		{
		}

		/// <summary>
		/// The key as an RSAKeyValue element with base64 values, the private values included on
		/// request.
		/// </summary>
		public override string ExportXml(bool includePrivateParameters)
		{
			RSAParameters parameters = ExportParameters(includePrivateParameters);
			StringBuilder xml = new StringBuilder("<RSAKeyValue>");
			AppendElement(xml, "Modulus", parameters.Modulus);
			AppendElement(xml, "Exponent", parameters.Exponent);
			if (includePrivateParameters)
			{
				AppendElement(xml, "P", parameters.P);
				AppendElement(xml, "Q", parameters.Q);
				AppendElement(xml, "DP", parameters.DP);
				AppendElement(xml, "DQ", parameters.DQ);
				AppendElement(xml, "InverseQ", parameters.InverseQ);
				AppendElement(xml, "D", parameters.D);
			}
			return xml.Append("</RSAKeyValue>").ToString();
		}

		private static void AppendElement(StringBuilder xml, string name, byte[] value)
		{
			if (value != null)
			{
				xml.Append('<').Append(name).Append('>').Append(Convert.ToBase64String(value)).Append("</").Append(name).Append('>');
			}
		}

		protected virtual void Dispose(bool disposing)
		{
		}

		protected override void ReleaseResources(bool disposing)
		{
			Dispose(disposing);
		}
	}
}
