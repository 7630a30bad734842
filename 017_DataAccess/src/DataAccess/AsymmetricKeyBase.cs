/*
 * Abstract AsymmetricAlgorithm base: derived classes must export and import KeyParameters, and
 * they inherit internal key byte arrays, flags and integer size fields.
 */
using System.Security.Cryptography;

namespace DataAccess
{
	internal abstract class AsymmetricKeyBase : AsymmetricAlgorithm
	{
		public abstract KeyParameters ExportParameters(bool p0);

		public abstract void ImportParameters(KeyParameters p0);

		internal byte[] PrimaryKeyBytes;

		internal byte[] SecondaryKeyBytes;

		internal bool IsKeyLoaded;

		internal bool UseBlinding;

		internal bool UseOaep;

		internal int KeySizeInBits;

		internal int BlockLength;

		internal int HashLength;

		internal int SaltLength;
	}
}
