namespace App.Messaging
{
	/// <summary>
	/// Builds public keys (GeneratePublic) and private keys (GeneratePrivate) from their values: RSA from RsaPublicKeySpec, RsaPrivateKeySpec or the
	/// CRT values of global::RsaKeyParameters, DSA from DsaPublicKeySpec or DsaKeyParameters2.
	/// </summary>
	internal abstract class KeyFactory
	{
		public abstract CertificateObject GeneratePublic(KeyParameters spec);

		public abstract IPrivateKey GeneratePrivate(KeyParameters spec);

		public static KeyFactory GetInstance(string algorithm)
		{
			return GetInstance(algorithm, null);
		}

		/// <summary>
		/// Names are matched exactly. There is one implementation of each algorithm, so the provider
		/// name selects nothing.
		/// </summary>
		public static KeyFactory GetInstance(string algorithm, string provider)
		{
			if (algorithm.Equals("RSA"))
			{
				return new RsaKeyFactory();
			}
			if (algorithm.Equals("DSA"))
			{
				return new DsaKeyFactory();
			}
			throw new CodedException("Unknown private key algorithm: " + algorithm);
		}

		/// <summary>
		/// SubjectPublicKeyInfo: the algorithm identifier, then the key in a BIT STRING.
		/// </summary>
		protected static byte[] EncodePublicKeyInfo(Asn1Writer algorithm, byte[] key)
		{
			Asn1Writer result = new Asn1Writer();
			result.BeginSequence();
			result.WriteElement(algorithm);
			result.WriteBitStringPadded(key, 3);
			return result.GetEncodedBytes();
		}

		/// <summary>
		/// PKCS#8 PrivateKeyInfo: version 0, the algorithm identifier, then the key in an OCTET
		/// STRING.
		/// </summary>
		protected static byte[] EncodePrivateKeyInfo(Asn1Writer algorithm, byte[] key)
		{
			Asn1Writer result = new Asn1Writer();
			result.BeginSequence();
			result.WriteInteger(0);
			result.WriteElement(algorithm);
			result.WriteTaggedBytes(key, 4);
			return result.GetEncodedBytes();
		}

		/// <summary>
		/// A SEQUENCE of INTEGERs.
		/// </summary>
		protected static Asn1Writer EncodeIntegers(params BigNumber2[] values)
		{
			Asn1Writer writer = new Asn1Writer();
			writer.BeginSequence();
			foreach (BigNumber2 value in values)
			{
				writer.WriteTaggedBytes(value.ToByteArray(), 2);
			}
			return writer;
		}
	}
}
