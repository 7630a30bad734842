using System.Security.Cryptography;

namespace DataAccess
{
	/// <summary>
	/// The managed RSA engine RsaKeyWrapper turns to when its algorithm is not the system provider
	/// (PKCS #1 v1.5, OAEP and PSS): 015's RsaPkcs1Algorithm under 017's names, as a system
	/// AsymmetricAlgorithm. 015's RsaEngineAdapter makes the same calls on it.
	/// </summary>
	internal sealed class PaddedRsaCipher : AsymmetricAlgorithm
	{
		private readonly App.Messaging.RsaPkcs1Algorithm engine = new App.Messaging.RsaPkcs1Algorithm();

		public override int KeySize
		{
			get { return engine.KeySize; }
			set { engine.KeySize = value; }
		}

		/// <summary>Drops the key, so the next operation makes a new one of KeySize.</summary>
		public void GenerateKey()
		{
			engine.ClearKeys();
		}

		public void ImportParameters(RSAParameters parameters)
		{
			engine.ImportParameters(parameters);
		}

		public RSAParameters ExportKeyParameters(bool includePrivateParameters, bool skipGeneration)
		{
			return engine.ExportKeyParameters(includePrivateParameters, skipGeneration);
		}

		public byte[] EncryptPadded(byte[] data, bool useOaep, byte[] label, object hashAlgorithm, string mgfHashName)
		{
			return engine.Encrypt(data, useOaep, label, hashAlgorithm, mgfHashName);
		}

		public byte[] DecryptPadded(byte[] data, bool useOaep, byte[] label, object hashAlgorithm, string mgfHashName)
		{
			return engine.Decrypt(data, useOaep, label, hashAlgorithm, mgfHashName);
		}

		/// <summary>Signs a hash (PKCS #1 v1.5, or PSS with the salt length).</summary>
		public byte[] EncryptHashedValue(byte[] hash, string hashName, bool usePss, string mgfHashName, int saltLength)
		{
			return engine.SignWithHashNameOptions(hash, hashName, usePss, mgfHashName, saltLength);
		}

		public bool VerifyHash(byte[] hash, string hashName, byte[] signature, bool usePss, string mgfHashName, int saltLength, bool checkPrefix)
		{
			return engine.VerifyHashNameFull(hash, hashName, signature, usePss, mgfHashName, saltLength, checkPrefix);
		}
	}
}
