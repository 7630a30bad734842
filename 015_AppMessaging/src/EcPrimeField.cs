namespace App.Messaging
{
	/// <summary>
	/// The prime field of an elliptic curve; GetPrime() is its prime.
	/// </summary>
	internal sealed class EcPrimeField
	{
		private readonly BigNumber2 prime;

		public EcPrimeField(BigNumber2 prime)
		{
			this.prime = prime;
		}

		public BigNumber2 GetPrime()
		{
			return prime;
		}
	}
}
