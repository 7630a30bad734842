namespace App.Messaging
{
	/// <summary>
	/// The values of an RSA private key without its CRT values.
	/// </summary>
	internal class RsaPrivateKeySpec : KeyParameters
	{
		public readonly BigNumber2 Modulus;
		public readonly BigNumber2 PrivateExponent;

		public RsaPrivateKeySpec(BigNumber2 modulus, BigNumber2 privateExponent)
		{
			Modulus = modulus;
			PrivateExponent = privateExponent;
		}
	}
}
