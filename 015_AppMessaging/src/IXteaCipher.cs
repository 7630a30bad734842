namespace App.Messaging
{
	/// <summary>
	/// The settings SymmetricCipher passes to the XTEA engine: the cycle count and which of the
	/// 1997 algorithms runs (0 XTEA, 1 Block TEA).
	/// </summary>
	internal interface IXteaCipher
	{
		void SetRounds(int count);

		void SetVariant(int variant);
	}
}
