namespace DataAccess
{
	/// <summary>
	/// The parts of a DSA private key: the private value x (start) and the shared parameters p, q
	/// and g (end, minimum, maximum).
	/// </summary>
	internal sealed class SlotRangeNode : SqlNode
	{
		private BigNumber4 start;

		private BigNumber4 end;

		private BigNumber4 minimum;

		private BigNumber4 maximum;

		public SlotRangeNode(BigNumber4 x, BigNumber4 p, BigNumber4 q, BigNumber4 g)
		{
			this.start = x;
			this.end = p;
			this.minimum = q;
			this.maximum = g;
		}

		public BigNumber4 GetStart()
		{
			return this.start;
		}

		public BigNumber4 GetEnd()
		{
			return this.end;
		}

		public BigNumber4 GetMinimum()
		{
			return this.minimum;
		}

		public BigNumber4 GetMaximum()
		{
			return this.maximum;
		}

		internal struct ColumnHolder
		{
			internal EvdeFen.Sql.SqlColumn Column;
		}
	}
}
