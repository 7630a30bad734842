namespace App.Messaging
{
	/// <summary>
	/// AES of the CipherAlgorithmBase family: AesAlgorithm (Rijndael) held to the 128-bit block.
	/// </summary>
	internal sealed class AesAlgorithm3 : AesAlgorithm
	{
		public AesAlgorithm3()
		{
			legalBlockSizes = new KeySizes[] { new KeySizes(128, 128, 0) };
		}
	}
}
