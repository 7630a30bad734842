namespace App.Messaging
{
	/// <summary>
	/// An RSA private key with its CRT values.
	/// </summary>
	internal interface RsaPrivateKeyExtended : RsaPrivateKeyStructure
	{
		BigNumber2 GetPublicExponent();

		BigNumber2 GetPrime1();

		BigNumber2 GetPrime2();

		BigNumber2 GetExponent1();

		BigNumber2 GetExponent2();

		BigNumber2 GetCoefficient();
	}
}
