namespace DataAccess
{
	/// <summary>
	/// The parts of a DSA public key: the public value y (start) and the shared parameters p, q
	/// and g (end, minimum, maximum).
	/// </summary>
	internal sealed class TimeRangeNode : SqlNode
	{
		private BigNumber4 start;

		private BigNumber4 end;

		private BigNumber4 minimum;

		private BigNumber4 maximum;

		public TimeRangeNode(BigNumber4 y, BigNumber4 p, BigNumber4 q, BigNumber4 g)
		{
			this.start = y;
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
	}
}
