namespace App.Messaging
{
	/// <summary>
	/// DSA domain parameters: the prime p, the subprime q and the generator g.
	/// </summary>
	internal sealed class DsaParameterSet
	{
		private readonly BigNumber2 p;
		private readonly BigNumber2 q;
		private readonly BigNumber2 g;

		public DsaParameterSet(BigNumber2 p, BigNumber2 q, BigNumber2 g)
		{
			this.p = p;
			this.q = q;
			this.g = g;
		}

		public BigNumber2 GetP()
		{
			return p;
		}

		public BigNumber2 GetQ()
		{
			return q;
		}

		public BigNumber2 GetG()
		{
			return g;
		}
	}
}
