using System.Security.Cryptography;

namespace DataAccess
{
	/// <summary>
	/// The base of DsaKeyOperations, DsaBase's twin over BigNumber: signing, verifying and key
	/// import/export that the subclass supplies, with the private value (Ⴐ), the seed (Ⴍ), whether
	/// key sizes are checked (Ⴈ) and the signature format (Ⴄ: 0 raw r||s, 1 DER).
	/// </summary>
	internal abstract class IDsaCipher : AsymmetricAlgorithm
	{
		internal BigNumber Ⴐ;
		internal BigNumber Ⴍ;
		internal bool Ⴈ;
		internal int Ⴄ;

		public abstract byte[] ႳႳႥ(byte[] hash);

		public abstract DSAParameters ႳႳႨ(bool includePrivateParameters);

		public abstract void ႳႳႼ(DSAParameters parameters);

		public abstract bool ႼႨ(byte[] hash, byte[] signature);
	}
}
