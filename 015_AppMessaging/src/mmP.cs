namespace App.Messaging
{
	/// <summary>
	/// The prime field of an elliptic curve; y() is its prime.
	/// </summary>
	internal sealed class mmP
	{
		private readonly BigNumber2 prime;

		public mmP(BigNumber2 prime)
		{
			this.prime = prime;
		}

		public BigNumber2 y()
		{
			return prime;
		}
	}
}
