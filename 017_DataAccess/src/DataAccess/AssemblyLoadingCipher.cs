namespace DataAccess
{
	/// <summary>
	/// The AES-GCM cipher over the platform's provider that AesCipherBase opens: the one class of that base,
	/// which CryptoAlgorithmFactory creates and CryptoContext2 sets to reuse its transforms on an AEAD suite.
	/// </summary>
	internal sealed class AssemblyLoadingCipher : AesCipherBase
	{
	}
}
