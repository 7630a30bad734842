namespace DataAccess
{
	/// <summary>
	/// The AES-GCM cipher over the platform's provider that AesCipherBase opens: the one class of that base,
	/// which CryptoAlgorithmFactory creates and CryptoContext2 sets to reuse its transforms on an AEAD suite.
	/// Its nonce is 96 bits, as its twins AesCipher3 and AesCipher4 make it.
	/// </summary>
	internal sealed class AssemblyLoadingCipher : AesCipherBase
	{
		public override void GenerateIV()
		{
			SetIVBytes(CryptoHelpers.CreateRandomBytes(12));
		}
	}
}
