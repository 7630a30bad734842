namespace DataAccess
{
	/// <summary>
	/// A point of an elliptic curve: GetFirst() is x, GetSecond() is y.
	/// </summary>
	internal sealed class KeyPair
	{
		private readonly BigNumber x;

		private readonly BigNumber y;

		public KeyPair(BigNumber x, BigNumber y)
		{
			this.x = x;
			this.y = y;
		}

		public BigNumber GetFirst()
		{
			return x;
		}

		public BigNumber GetSecond()
		{
			return y;
		}
	}
}
