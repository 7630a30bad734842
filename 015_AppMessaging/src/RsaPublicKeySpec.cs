namespace App.Messaging
{
	/// <summary>
	/// The values of an RSA public key.
	/// </summary>
	internal sealed class RsaPublicKeySpec : KeyParameters
	{
		public readonly BigNumber2 Modulus;
		public readonly BigNumber2 PublicExponent;

		public RsaPublicKeySpec(BigNumber2 modulus, BigNumber2 publicExponent)
		{
			Modulus = modulus;
			PublicExponent = publicExponent;
		}
	}
}
