namespace DataAccess
{
	/// <summary>
	/// An elliptic curve y^2 = x^3 + ax + b over a prime field: GetField() the field, GetA() a,
	/// GetB() b, GetFieldSize() the field size in bits; the seed it was generated from may be null.
	/// </summary>
	internal sealed class PackageRecord
	{
		private readonly KeyMaterial2 field;

		private readonly BigNumber a;

		private readonly BigNumber b;

		private readonly byte[] seed;

		public PackageRecord(KeyMaterial2 field, BigNumber a, BigNumber b, byte[] seed)
		{
			this.field = field;
			this.a = a;
			this.b = b;
			this.seed = seed;
		}

		public KeyMaterial2 GetField()
		{
			return field;
		}

		public BigNumber GetA()
		{
			return a;
		}

		public BigNumber GetB()
		{
			return b;
		}

		public int GetFieldSize()
		{
			return field.GetPrime().BitLength();
		}
	}
}
