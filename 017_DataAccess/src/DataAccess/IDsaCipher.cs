using System.Security.Cryptography;

namespace DataAccess
{
	/// <summary>
	/// The base of DsaKeyOperations, DsaBase's twin over BigNumber: signing, verifying and key
	/// import/export that the subclass supplies, with the private value, the seed, whether key sizes
	/// are checked and the signature format (0 raw r||s, 1 DER).
	/// </summary>
	internal abstract class IDsaCipher : AsymmetricAlgorithm
	{
		internal BigNumber PrivateValue;
		internal BigNumber Seed;
		internal bool CheckKeySize;
		internal int SignatureFormat;

		public abstract byte[] CreateSignature(byte[] hash);

		public abstract DSAParameters ExportParameters(bool includePrivateParameters);

		public abstract void ImportParameters(DSAParameters parameters);

		public abstract bool VerifySignature(byte[] hash, byte[] signature);
	}
}
