namespace DataAccess
{
	/// <summary>
	/// The values of an RSA or DSA key that ExpressionNode turns into a key: 015's key specs
	/// (App.Messaging.KeyParameters) with 017's BigNumber parts.
	/// </summary>
	internal interface ITypedNode
	{
		App.Messaging.KeyParameters GetSpec();
	}

	/// <summary>
	/// The values of an RSA public key: modulus and public exponent (015's RsaPublicKeySpec).
	/// </summary>
	internal sealed class PairNode : ITypedNode
	{
		private readonly BigNumber modulus;
		private readonly BigNumber exponent;

		public PairNode(BigNumber modulus, BigNumber exponent)
		{
			this.modulus = modulus;
			this.exponent = exponent;
		}

		public App.Messaging.KeyParameters GetSpec()
		{
			return new App.Messaging.RsaPublicKeySpec(ExpressionNode.ToValue(modulus), ExpressionNode.ToValue(exponent));
		}
	}

	/// <summary>
	/// The values of an RSA private key: modulus and private exponent (015's RsaPrivateKeySpec).
	/// </summary>
	internal sealed partial class TupleNode : ITypedNode
	{
		private readonly BigNumber modulus;
		private readonly BigNumber exponent;

		public TupleNode(BigNumber modulus, BigNumber exponent)
		{
			this.modulus = modulus;
			this.exponent = exponent;
		}

		public App.Messaging.KeyParameters GetSpec()
		{
			return new App.Messaging.RsaPrivateKeySpec(ExpressionNode.ToValue(modulus), ExpressionNode.ToValue(exponent));
		}
	}

	/// <summary>
	/// The values of an RSA private key with its CRT parts: n, e, d, p, q, d mod (p-1),
	/// d mod (q-1), q^-1 mod p (015's global::RsaKeyParameters).
	/// </summary>
	internal sealed class RecordNode : ITypedNode
	{
		private readonly BigNumber[] values;

		public RecordNode(BigNumber modulus, BigNumber publicExponent, BigNumber privateExponent, BigNumber prime1, BigNumber prime2, BigNumber exponent1, BigNumber exponent2, BigNumber coefficient)
		{
			values = new BigNumber[] { modulus, publicExponent, privateExponent, prime1, prime2, exponent1, exponent2, coefficient };
		}

		public App.Messaging.KeyParameters GetSpec()
		{
			App.Messaging.BigNumber2[] v = new App.Messaging.BigNumber2[values.Length];
			for (int i = 0; i < v.Length; i++)
			{
				v[i] = ExpressionNode.ToValue(values[i]);
			}
			return new global::RsaKeyParameters(v[0], v[1], v[2], v[3], v[4], v[5], v[6], v[7]);
		}
	}

	/// <summary>
	/// The values of a DSA public key: y, p, q, g (015's DsaPublicKeySpec).
	/// </summary>
	internal sealed partial class CommandContext : ITypedNode
	{
		private readonly BigNumber y, p, q, g;

		public CommandContext(BigNumber y, BigNumber p, BigNumber q, BigNumber g)
		{
			this.y = y;
			this.p = p;
			this.q = q;
			this.g = g;
		}

		public App.Messaging.KeyParameters GetSpec()
		{
			return new App.Messaging.DsaPublicKeySpec(ExpressionNode.ToValue(y), ExpressionNode.ToValue(p), ExpressionNode.ToValue(q), ExpressionNode.ToValue(g));
		}
	}

	/// <summary>
	/// The values of a DSA private key: x, p, q, g (015's DsaKeyParameters2).
	/// </summary>
	internal sealed class ConnectionContext : ITypedNode
	{
		private readonly BigNumber x, p, q, g;

		public ConnectionContext(BigNumber x, BigNumber p, BigNumber q, BigNumber g)
		{
			this.x = x;
			this.p = p;
			this.q = q;
			this.g = g;
		}

		public App.Messaging.KeyParameters GetSpec()
		{
			return new App.Messaging.DsaKeyParameters2(ExpressionNode.ToValue(x), ExpressionNode.ToValue(p), ExpressionNode.ToValue(q), ExpressionNode.ToValue(g));
		}
	}
}
