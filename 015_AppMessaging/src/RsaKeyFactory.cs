namespace App.Messaging
{
	/// <summary>
	/// RSA keys: a public key from RsaPublicKeySpec, a private key from RsaPrivateKeySpec, or with CRT values from
	/// global::RsaKeyParameters.
	/// </summary>
	internal sealed class RsaKeyFactory : KeyFactory
	{
		private const string RsaEncryptionOid = "1.2.840.113549.1.1.1";

		public override CertificateObject GeneratePublic(KeyParameters spec)
		{
			if (!(spec is RsaPublicKeySpec))
			{
				throw new CodedException("KeySpec must be an RSA public key spec.");
			}
			return new PublicKey((RsaPublicKeySpec)spec);
		}

		public override IPrivateKey GeneratePrivate(KeyParameters spec)
		{
			if (spec is global::RsaKeyParameters)
			{
				return new CrtPrivateKey((global::RsaKeyParameters)spec);
			}
			if (!(spec is RsaPrivateKeySpec))
			{
				throw new CodedException("KeySpec must be an RSA private key spec.");
			}
			return new PrivateKey((RsaPrivateKeySpec)spec);
		}

		/// <summary>
		/// The algorithm identifier: the rsaEncryption OID with NULL parameters.
		/// </summary>
		private static Asn1Writer Algorithm()
		{
			Asn1Writer algorithm = new Asn1Writer();
			algorithm.BeginSequence();
			algorithm.WriteObjectId(RsaEncryptionOid);
			algorithm.WriteNull();
			return algorithm;
		}

		private sealed class PublicKey : RsaKey
		{
			private readonly RsaPublicKeySpec values;

			internal PublicKey(RsaPublicKeySpec values)
			{
				this.values = values;
			}

			public BigNumber2 GetModulus()
			{
				return values.Modulus;
			}

			public BigNumber2 GetPublicExponent()
			{
				return values.PublicExponent;
			}

			public string GetAlgorithmName()
			{
				return "RSA_RSA";
			}

			public string GetFormatName()
			{
				return "";
			}

			/// <summary>
			/// SubjectPublicKeyInfo holding PKCS#1's RSAPublicKey (n, e).
			/// </summary>
			public byte[] GetEncoded()
			{
				return EncodePublicKeyInfo(Algorithm(), EncodeIntegers(values.Modulus, values.PublicExponent).GetEncodedBytes());
			}
		}

		/// <summary>
		/// Modulus and private exponent only, which have no encoding of their own: GetEncoded gives
		/// null.
		/// </summary>
		private sealed class PrivateKey : RsaPrivateKeyStructure
		{
			private readonly RsaPrivateKeySpec values;

			internal PrivateKey(RsaPrivateKeySpec values)
			{
				this.values = values;
			}

			public BigNumber2 GetModulus()
			{
				return values.Modulus;
			}

			public BigNumber2 GetPrivateExponent()
			{
				return values.PrivateExponent;
			}

			public string GetAlgorithmName()
			{
				return "RSA_RSA";
			}

			public string GetFormatName()
			{
				return "";
			}

			public byte[] GetEncoded()
			{
				return null;
			}
		}

		private sealed class CrtPrivateKey : RsaPrivateKeyExtended
		{
			private readonly global::RsaKeyParameters values;

			internal CrtPrivateKey(global::RsaKeyParameters values)
			{
				this.values = values;
			}

			public BigNumber2 GetModulus()
			{
				return values.Modulus;
			}

			public BigNumber2 GetPrivateExponent()
			{
				return values.PrivateExponent;
			}

			public BigNumber2 GetPublicExponent()
			{
				return values.PublicExponent;
			}

			public BigNumber2 GetPrime1()
			{
				return values.Prime1;
			}

			public BigNumber2 GetPrime2()
			{
				return values.Prime2;
			}

			public BigNumber2 GetExponent1()
			{
				return values.Exponent1;
			}

			public BigNumber2 GetExponent2()
			{
				return values.Exponent2;
			}

			public BigNumber2 GetCoefficient()
			{
				return values.Coefficient;
			}

			public string GetAlgorithmName()
			{
				return "RSA_RSA";
			}

			public string GetFormatName()
			{
				return "";
			}

			/// <summary>
			/// PrivateKeyInfo holding PKCS#1's RSAPrivateKey: version 0, n, e, d, p, q, dP, dQ, qInv.
			/// </summary>
			public byte[] GetEncoded()
			{
				return EncodePrivateKeyInfo(Algorithm(), EncodeIntegers(BigNumber2.Zero, values.Modulus, values.PublicExponent, values.PrivateExponent, values.Prime1, values.Prime2, values.Exponent1, values.Exponent2, values.Coefficient).GetEncodedBytes());
			}
		}
	}
}
