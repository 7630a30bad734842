using System.Security.Cryptography;

namespace DataAccess
{
	/// <summary>
	/// The base of ManagedRsa (ElGamal over KeyMaterial4), the twin of KeyAlgorithmBase: block
	/// packing and key read/write that subclasses supply, the locked flag (KeyAlgorithmBase's
	/// IsReady) and the modulus the subclass works in.
	/// </summary>
	internal abstract partial class BlockAsymmetricAlgorithm : AsymmetricAlgorithm
	{
		internal bool isLocked;

		internal BigNumber4 workState;

		public abstract byte[] JoinBlocks(byte[][] blocks);

		public abstract byte[][] SplitBlocks(byte[] data);

		public abstract KeyMaterial4 CreateRoundKey(bool includePrivate);

		public abstract void LoadRoundKey(KeyMaterial4 parameters);
	}
}
