namespace nsoftware.IPWorksEncrypt
{
	internal partial class ERC4
	{
		/// <summary>
		/// KeyedHashAlgorithmBase's state: the inner and outer hash, the hash name, the pad block
		/// size, the outer pad and the count of bytes waiting in the block.
		/// </summary>
		internal struct KeyedHashState
		{
			internal System.Security.Cryptography.HashAlgorithm InnerHash;
			internal System.Security.Cryptography.HashAlgorithm OuterHash;
			internal string HashName;
			internal int BlockSize;
			internal byte[] OuterPad;
			internal int BufferedCount;
		}
	}
}
