namespace App.Messaging
{
	/// <summary>
	/// DSA keys: a public key from DsaPublicKeySpec, a private key from DsaKeyParameters2.
	/// </summary>
	internal sealed class DsaKeyFactory : KeyFactory
	{
		private const string DsaOid = "1.2.840.10040.4.1";

		public override CertificateObject GeneratePublic(KeyParameters spec)
		{
			if (!(spec is DsaPublicKeySpec))
			{
				throw new CodedException("KeySpec must be a DSA public key spec.");
			}
			return new PublicKey((DsaPublicKeySpec)spec);
		}

		public override IPrivateKey GeneratePrivate(KeyParameters spec)
		{
			if (!(spec is DsaKeyParameters2))
			{
				throw new CodedException("KeySpec must be a DSA private key spec.");
			}
			return new PrivateKey((DsaKeyParameters2)spec);
		}

		/// <summary>
		/// The algorithm identifier: the DSA OID with Dss-Parms (p, q, g).
		/// </summary>
		private static Asn1Writer Algorithm(DsaParameterSet parameters)
		{
			Asn1Writer algorithm = new Asn1Writer();
			algorithm.BeginSequence();
			algorithm.WriteObjectId(DsaOid);
			algorithm.WriteElement(EncodeIntegers(parameters.GetP(), parameters.GetQ(), parameters.GetG()));
			return algorithm;
		}

		private sealed class PublicKey : DsaKey2
		{
			private readonly DsaPublicKeySpec values;

			internal PublicKey(DsaPublicKeySpec values)
			{
				this.values = values;
			}

			public BigNumber2 GetY()
			{
				return values.Y;
			}

			public DsaParameterSet GetParameters()
			{
				return values.Parameters;
			}

			public string GetAlgorithmName()
			{
				return "X957_DSA";
			}

			public string GetFormatName()
			{
				return "";
			}

			/// <summary>
			/// SubjectPublicKeyInfo holding y as an INTEGER.
			/// </summary>
			public byte[] GetEncoded()
			{
				Asn1Writer key = new Asn1Writer();
				key.WriteTaggedBytes(values.Y.ToByteArray(), 2);
				return EncodePublicKeyInfo(Algorithm(values.Parameters), key.GetEncodedBytes());
			}
		}

		private sealed class PrivateKey : global::DsaKeyParameters
		{
			private readonly DsaKeyParameters2 values;

			internal PrivateKey(DsaKeyParameters2 values)
			{
				this.values = values;
			}

			public BigNumber2 GetX()
			{
				return values.X;
			}

			public DsaParameterSet GetParameters()
			{
				return values.Parameters;
			}

			public string GetAlgorithmName()
			{
				return "X957_DSA";
			}

			public string GetFormatName()
			{
				return "";
			}

			/// <summary>
			/// PrivateKeyInfo holding x as an INTEGER.
			/// </summary>
			public byte[] GetEncoded()
			{
				Asn1Writer key = new Asn1Writer();
				key.WriteTaggedBytes(values.X.ToByteArray(), 2);
				return EncodePrivateKeyInfo(Algorithm(values.Parameters), key.GetEncodedBytes());
			}
		}
	}
}
