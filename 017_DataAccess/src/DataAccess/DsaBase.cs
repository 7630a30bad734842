using System.Security.Cryptography;

namespace DataAccess
{
	/// <summary>
	/// The base of ManagedDsa: a DSA that keeps its hasher, public value, seed, signature format (0
	/// raw r||s, 1 DER) and whether key sizes are checked.
	/// </summary>
	internal abstract class DsaBase : DSA
	{
		internal HashAlgorithm Hasher;
		internal BigNumber4 Y;
		internal BigNumber4 Seed;
		internal int SignatureFormat;
		internal bool CheckKeySize;
	}
}
