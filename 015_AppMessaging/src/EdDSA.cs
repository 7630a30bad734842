/*
 * Defines the encoded EdDSA key objects. The public key pairs a key byte array with its curve, and
 * the private key holds a public byte array, a private byte array and a string. Both encode
 * themselves with the curve OID from EdDsaKeyParameters.GetCurveOid, and each reports its length
 * as the byte count of its first array.
 */
namespace App.Messaging
{
	internal sealed class EdDsaEncodedPublicKey : CertificateObject, IKey
	{
		private byte[] keyBytes;
		private EdDsaCurve curve;

		public EdDsaEncodedPublicKey(byte[] key, EdDsaCurve curve)
		{
			this.curve = curve;
			this.keyBytes = key;
		}

		public int GetLength()
		{
			if (keyBytes != null)
			{
				return keyBytes.Length;
			}

			return 0;
		}

		public byte[] GetEncoded()
		{
			return new StringWithBytes(){Text = EdDsaKeyParameters.GetCurveOid(this.curve.GetCurveId()), Data = keyBytes}.GetEncodedBytes();
		}

		public EdDsaCurve GetCurve()
		{
			return this.curve;
		}

		public byte[] GetKeyBytes()
		{
			return keyBytes;
		}

		public string GetAlgorithmName()
		{
			return "EdDSA";
		}

		public string GetFormatName()
		{
			return "";
		}

		/// <summary>
		/// Equality compares the key bytes only; the curve is not compared.
		/// </summary>
		public override bool Equals(object jr)
		{
			if (!(jr is EdDsaEncodedPublicKey))
			{
				return false;
			}
			EdDsaEncodedPublicKey other = (EdDsaEncodedPublicKey)jr;
			return ByteBuffer4.ArrayEquals(GetKeyBytes(), other.GetKeyBytes());
		}
	}

	internal sealed class EdDsaEncodedPrivateKey : IPrivateKey, IKey
	{
		private byte[] publicBytes;
		private byte[] privateBytes;
		private string parameters;
		private EdDsaCurve curve;

		public EdDsaEncodedPrivateKey(byte[] bytesX, byte[] bytesD, string pin, EdDsaCurve curve)
		{
			this.curve = curve;
			this.publicBytes = bytesX;
			this.privateBytes = bytesD;
			this.parameters = pin;
		}

		public int GetLength()
		{
			if (publicBytes != null)
			{
				return publicBytes.Length;
			}

			return 0;
		}

		public byte[] GetEncoded()
		{
			// Encodes the curve OID with publicBytes as the key bytes and privateBytes as the
			// extra bytes.
			return new KeyIdentifierEntry(){KeyName = EdDsaKeyParameters.GetCurveOid(curve.GetCurveId()), KeyBytes = publicBytes, ExtraBytes = privateBytes}.GetEncodedBytes();
		}

		public byte[] GetKeyBytes()
		{
			return publicBytes;
		}

		public EdDsaCurve GetCurve()
		{
			return curve;
		}

		/// <summary>
		/// Returns the string that was passed to the constructor as pin.
		/// </summary>
		public string GetAlgorithmName2()
		{
			return parameters;
		}

		public string GetAlgorithmName()
		{
			return "EdDSA";
		}

		public string GetFormatName()
		{
			// PrivateKey native fmt is not named.
			return "";
		}
	}
}
