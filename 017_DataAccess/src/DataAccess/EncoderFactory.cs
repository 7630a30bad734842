namespace DataAccess
{
	/// <summary>
	/// RSA keys, 015's RsaKeyFactory under 017's names: a public key from a BinaryExpression (modulus,
	/// public exponent), a private key from a ResourceApplier (modulus, private exponent) or, with the
	/// public exponent and CRT values, from a MultiPartExpression. The key interfaces are the ones the
	/// RSA key users read (INodeLinked, IChildLinked, IFullNode).
	/// </summary>
	internal sealed partial class EncoderFactory : SqlExpression2
	{
		internal EncoderFactory(string tag) : base(tag)
		{
		}

		static EncoderFactory()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public override IKeyBlob Visit(SqlNode node)
		{
			return new PublicKey((BinaryExpression)node);
		}

		public override IKeyEncoder Render(SqlNode node)
		{
			if (node is MultiPartExpression)
			{
				return new CrtPrivateKey((MultiPartExpression)node);
			}
			return new PrivateKey((ResourceApplier)node);
		}

		/// <summary>
		/// The algorithm identifier: the rsaEncryption object id with NULL parameters.
		/// </summary>
		private static byte[] Algorithm()
		{
			ByteBuffer4 algorithm = new ByteBuffer4();
			algorithm.WriteObjectIdentifier(ResponseParser.DecodeStringFromTable(7, 851920406, '\u0092'));
			algorithm.WriteNull();
			return algorithm.ToArray();
		}

		/// <summary>
		/// A SEQUENCE of INTEGERs.
		/// </summary>
		private static byte[] Integers(params BigNumber4[] values)
		{
			ByteBuffer4 buffer = new ByteBuffer4();
			foreach (BigNumber4 value in values)
			{
				buffer.WriteTagged(value.ToByteArray(), 2);
			}
			buffer.StartSequence();
			return buffer.ToArray();
		}

		private sealed class PublicKey : INodeLinked
		{
			private BigNumber4 modulus;
			private BigNumber4 exponent;

			internal PublicKey(BinaryExpression values)
			{
				modulus = values.GetLeft();
				exponent = values.GetRight();
			}

			public BigNumber4 GetSibling()
			{
				return modulus;
			}

			public BigNumber4 GetNodeLink()
			{
				return exponent;
			}

			/// <summary>
			/// SubjectPublicKeyInfo holding PKCS#1's RSAPublicKey (n, e) in a BIT STRING.
			/// </summary>
			public byte[] GetBytes()
			{
				ByteBuffer4 buffer = new ByteBuffer4();
				buffer.WriteTagged(Algorithm(), 48);
				buffer.WriteTaggedBitString(Integers(modulus, exponent), 3);
				buffer.StartSequence();
				return buffer.ToArray();
			}
		}

		/// <summary>
		/// Modulus and private exponent only, which have no encoding of their own: GetBytes gives null.
		/// </summary>
		private sealed class PrivateKey : IChildLinked
		{
			private BigNumber4 modulus;
			private BigNumber4 exponent;

			internal PrivateKey(ResourceApplier values)
			{
				modulus = values.GetStateValue();
				exponent = values.GetFirst();
			}

			public BigNumber4 GetSibling()
			{
				return modulus;
			}

			public BigNumber4 GetChildLink()
			{
				return exponent;
			}

			public byte[] GetBytes()
			{
				return null;
			}
		}

		private sealed class CrtPrivateKey : IFullNode
		{
			private MultiPartExpression values;

			internal CrtPrivateKey(MultiPartExpression values)
			{
				this.values = values;
			}

			public BigNumber4 GetSibling()
			{
				return values.GetStateValue();
			}

			public BigNumber4 GetChildLink()
			{
				return values.GetFirst();
			}

			public BigNumber4 GetFullA()
			{
				return values.GetOperandOne();
			}

			public BigNumber4 GetFullB()
			{
				return values.GetOperandTwo();
			}

			public BigNumber4 GetFullC()
			{
				return values.GetOperandThree();
			}

			public BigNumber4 GetFullD()
			{
				return values.GetOperandFour();
			}

			public BigNumber4 GetFullE()
			{
				return values.GetExtraLeft();
			}

			public BigNumber4 GetFullF()
			{
				return values.GetExtraRight();
			}

			/// <summary>
			/// PrivateKeyInfo: version 0, the algorithm identifier, then PKCS#1's RSAPrivateKey
			/// (version 0, n, e, d, p, q, dP, dQ, qInv) in an OCTET STRING.
			/// </summary>
			public byte[] GetBytes()
			{
				ByteBuffer4 buffer = new ByteBuffer4();
				buffer.WriteInteger(0);
				buffer.WriteTagged(Algorithm(), 48);
				buffer.WriteTagged(Integers(BigNumber4.Zero, GetSibling(), GetFullA(), GetChildLink(), GetFullB(), GetFullC(), GetFullD(), GetFullE(), GetFullF()), 4);
				buffer.StartSequence();
				return buffer.ToArray();
			}
		}
	}
}
