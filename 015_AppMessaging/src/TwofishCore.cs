namespace App.Messaging
{
	/// <summary>
	/// Twofish of the CipherAlgorithmBase family; its transforms call TwofishAlgorithm2's block functions.
	/// </summary>
	internal sealed class TwofishCore : TwofishAlgorithm3
	{
	}
}
