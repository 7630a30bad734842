namespace App.Messaging
{
	/// <summary>
	/// Elliptic curve domain parameters: the curve, the base point (the generator) and its order; the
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

		public EllipticCurve GetCurve()
		{
			return curve;
		}

		public EcCurve GetGenerator()
		{
			return generator;
		}

		public BigNumber2 GetOrder()
		{
			return order;
		}
	}
}
