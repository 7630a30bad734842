namespace App.Messaging
{
	/// <summary>
	/// Elliptic curve domain parameters: k() the curve, c() the base point, u() its order; the
	/// cofactor is kept beside them.
	/// </summary>
	internal sealed class EcParameterSpec
	{
		private readonly EllipticCurve curve;
		private readonly EcCurve generator;
		private readonly BigNumber2 order;
		private readonly int cofactor;

		public EcParameterSpec(EllipticCurve curve, EcCurve generator, BigNumber2 order, int cofactor)
		{
			this.curve = curve;
			this.generator = generator;
			this.order = order;
			this.cofactor = cofactor;
		}

		public EllipticCurve k()
		{
			return curve;
		}

		public EcCurve c()
		{
			return generator;
		}

		public BigNumber2 u()
		{
			return order;
		}
	}
}
