namespace App.Messaging
{
	/// <summary>
	/// An elliptic curve y^2 = x^3 + ax + b over a prime field: GetField(), GetA() and GetB(), and
	/// GetFieldSize() the field size in bits; the seed it was generated from may be null.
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

		public EcPrimeField GetField()
		{
			return field;
		}

		public BigNumber2 GetA()
		{
			return a;
		}

		public BigNumber2 GetB()
		{
			return b;
		}

		public int GetFieldSize()
		{
			return field.GetPrime().BitLength();
		}
	}
}
