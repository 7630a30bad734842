namespace nsoftware.IPWorksEncrypt
{
	internal partial class ERC4
	{
		/// <summary>
		/// KeyedHashAlgorithmBase's state: the inner and outer hash, the hash name, the pad block
		/// size, the outer pad and the count of bytes waiting in the block.
		/// </summary>
		internal struct Ⴅ
		{
			internal System.Security.Cryptography.HashAlgorithm Ⴍ;
			internal System.Security.Cryptography.HashAlgorithm Ⴈ;
			internal string Ⴓ;
			internal int Ⴗ;
			internal byte[] Ⴄ;
			internal int fjs;
		}
	}
}
