namespace DataAccess
{
	/// <summary>
	/// 015's App.Messaging.KeyFactory under 017's names: Parse is its GetInstance (an algorithm name, RSA or
	/// DSA), ConvertToPair its GeneratePublic (a public key) and ConvertToTuple its GeneratePrivate (a private key). The keys
	/// it gives are 015's keys seen through 017's key interfaces, with their parts as BigNumber.
	/// </summary>
	internal sealed class ExpressionNode
	{
		private readonly App.Messaging.KeyFactory factory;

		private ExpressionNode(App.Messaging.KeyFactory factory)
		{
			this.factory = factory;
		}

		public static ExpressionNode Parse(string algorithm)
		{
			return new ExpressionNode(App.Messaging.KeyFactory.GetInstance(algorithm));
		}

		public static ExpressionNode ParseWithType(string algorithm, string provider)
		{
			return new ExpressionNode(App.Messaging.KeyFactory.GetInstance(algorithm, provider));
		}

		public ComparableValue ConvertToPair(ITypedNode spec)
		{
			App.Messaging.CertificateObject key = factory.GeneratePublic(spec.GetSpec());
			if (key is App.Messaging.RsaKey)
			{
				return new RsaPublicKey((App.Messaging.RsaKey)key);
			}
			return new DsaPublicKey((App.Messaging.DsaKey2)key);
		}

		public ValueReader ConvertToTuple(ITypedNode spec)
		{
			App.Messaging.IPrivateKey key = factory.GeneratePrivate(spec.GetSpec());
			if (key is App.Messaging.RsaPrivateKeyExtended)
			{
				return new RsaCrtPrivateKey((App.Messaging.RsaPrivateKeyExtended)key);
			}
			if (key is App.Messaging.RsaPrivateKeyStructure)
			{
				return new RsaPrivateKey((App.Messaging.RsaPrivateKeyStructure)key);
			}
			return new DsaPrivateKey((global::DsaKeyParameters)key);
		}

		internal static App.Messaging.BigNumber2 ToValue(BigNumber number)
		{
			return BigNumber.FromTwosComplement(number.ToByteArray());
		}

		private static BigNumber ToNumber(App.Messaging.BigNumber2 value)
		{
			return new BigNumber(value.ToByteArray());
		}

		private sealed class RsaPublicKey : IDataBlockReader
		{
			private readonly App.Messaging.RsaKey key;

			internal RsaPublicKey(App.Messaging.RsaKey key)
			{
				this.key = key;
			}

			public byte[] GetPayload()
			{
				return key.GetEncoded();
			}

			public BigNumber GetHeaderSource()
			{
				return ToNumber(key.GetModulus());
			}

			public BigNumber GetBlockSource()
			{
				return ToNumber(key.GetPublicExponent());
			}
		}

		private class RsaPrivateKey : IBlockStreamReader
		{
			private readonly App.Messaging.RsaPrivateKeyStructure key;

			internal RsaPrivateKey(App.Messaging.RsaPrivateKeyStructure key)
			{
				this.key = key;
			}

			public byte[] GetPayload()
			{
				return key.GetEncoded();
			}

			public BigNumber GetHeaderSource()
			{
				return ToNumber(key.GetModulus());
			}

			public BigNumber GetStreamSource()
			{
				return ToNumber(key.GetPrivateExponent());
			}
		}

		private sealed class RsaCrtPrivateKey : RsaPrivateKey, IRecordSetSource
		{
			private readonly App.Messaging.RsaPrivateKeyExtended key;

			internal RsaCrtPrivateKey(App.Messaging.RsaPrivateKeyExtended key) : base(key)
			{
				this.key = key;
			}

			public BigNumber GetRecordSetA()
			{
				return ToNumber(key.GetPublicExponent());
			}

			public BigNumber GetRecordSetB()
			{
				return ToNumber(key.GetPrime1());
			}

			public BigNumber GetRecordSetC()
			{
				return ToNumber(key.GetPrime2());
			}

			public BigNumber GetRecordSetD()
			{
				return ToNumber(key.GetExponent1());
			}

			public BigNumber GetRecordSetE()
			{
				return ToNumber(key.GetExponent2());
			}

			public BigNumber GetRecordSetF()
			{
				return ToNumber(key.GetCoefficient());
			}
		}

		/// <summary>
		/// The domain parameters of a DSA key: first p, next q, previous g.
		/// </summary>
		private sealed class DsaDomain : IRecordSetCursor
		{
			private readonly App.Messaging.DsaParameterSet parameters;

			internal DsaDomain(App.Messaging.DsaParameterSet parameters)
			{
				this.parameters = parameters;
			}

			public BigNumber GetFirstRecordSet()
			{
				return ToNumber(parameters.GetP());
			}

			public BigNumber GetNextRecordSet()
			{
				return ToNumber(parameters.GetQ());
			}

			public BigNumber GetPreviousRecordSet()
			{
				return ToNumber(parameters.GetG());
			}
		}

		private sealed class DsaPublicKey : IRecordSetReader
		{
			private readonly App.Messaging.DsaKey2 key;

			internal DsaPublicKey(App.Messaging.DsaKey2 key)
			{
				this.key = key;
			}

			public byte[] GetPayload()
			{
				return key.GetEncoded();
			}

			public BigNumber GetReaderSet()
			{
				return ToNumber(key.GetY());
			}

			public IRecordSetCursor GetCursor()
			{
				return new DsaDomain(key.GetParameters());
			}
		}

		private sealed class DsaPrivateKey : IRecordSetWriter
		{
			private readonly global::DsaKeyParameters key;

			internal DsaPrivateKey(global::DsaKeyParameters key)
			{
				this.key = key;
			}

			public byte[] GetPayload()
			{
				return key.GetEncoded();
			}

			public BigNumber GetWriterSet()
			{
				return ToNumber(key.GetX());
			}

			public IRecordSetCursor GetCursor()
			{
				return new DsaDomain(key.GetParameters());
			}
		}
	}
}
