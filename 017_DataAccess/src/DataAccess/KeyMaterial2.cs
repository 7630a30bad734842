namespace DataAccess
{
	/// <summary>
	/// The prime field of an elliptic curve; GetPrime() is its prime.
	/// </summary>
	internal sealed class KeyMaterial2
	{
		private readonly BigNumber prime;

		public KeyMaterial2(BigNumber prime)
		{
			this.prime = prime;
		}

		public BigNumber GetPrime()
		{
			return prime;
		}
	}
}
