namespace App.Messaging
{
	/// <summary>
	/// An elliptic curve y^2 = x^3 + ax + b over a prime field: w() the field, j() a, Q() b, O()
	/// the field size in bits; the seed it was generated from may be null.
	/// </summary>
	internal sealed class EllipticCurve
	{
		private readonly EcPrimeField field;
		private readonly BigNumber2 a;
		private readonly BigNumber2 b;
		private readonly byte[] seed;

		public EllipticCurve(EcPrimeField field, BigNumber2 a, BigNumber2 b, byte[] seed)
		{
			this.field = field;
			this.a = a;
			this.b = b;
			this.seed = seed;
		}

		public EcPrimeField w()
		{
			return field;
		}

		public BigNumber2 j()
		{
			return a;
		}

		public BigNumber2 Q()
		{
			return b;
		}

		public int O()
		{
			return field.y().BitLength();
		}
	}
}
