namespace DataAccess
{
	/// <summary>
	/// Elliptic curve domain parameters: GetRecord() the curve, GetGenerator() the base point,
	/// GetOrder() its order; the cofactor is kept beside them.
	/// </summary>
	internal sealed class ReaderState
	{
		private readonly PackageRecord record;

		private readonly KeyPair generator;

		private readonly BigNumber order;

		private readonly int cofactor;

		public ReaderState(PackageRecord record, KeyPair generator, BigNumber order, int cofactor)
		{
			this.record = record;
			this.generator = generator;
			this.order = order;
			this.cofactor = cofactor;
		}

		public PackageRecord GetRecord()
		{
			return record;
		}

		public KeyPair GetGenerator()
		{
			return generator;
		}

		public BigNumber GetOrder()
		{
			return order;
		}
	}
}
