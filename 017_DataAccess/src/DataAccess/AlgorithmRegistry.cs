using System.Collections;
using System.Security.Cryptography;

namespace DataAccess
{
	/// <summary>
	/// CryptoFactory's built-in provider, the one it starts with and falls back to: the twin of
	/// CryptoProvider's CryptoAlgorithmRegistry, to which each Create method is handed (the
	/// runtime's algorithm registry by name). Like it, it lists no names.
	/// </summary>
	internal sealed partial class AlgorithmRegistry : CryptoFactory
	{
		private readonly CryptoAlgorithmRegistry registry = new CryptoAlgorithmRegistry();

		public AlgorithmRegistry()
		{
			NameMappings = new ArrayList();
			OidMappings = new ArrayList();
			CachedSymmetric = new ArrayList();
			CachedHashes = new ArrayList();
			CachedKeyed = new ArrayList();
			CachedRandom = new ArrayList();
		}

		public override string GetProviderName()
		{
			return registry.GetProviderName();
		}

		public override IList GetSignatureNames()
		{
			return CachedSymmetric;
		}

		public override IList GetHashNames()
		{
			return CachedHashes;
		}

		public override IList GetCipherNames()
		{
			return OidMappings;
		}

		public override IList GetKeyedHashNames()
		{
			return CachedKeyed;
		}

		public override IList GetRandomNames()
		{
			return CachedRandom;
		}

		public override IList GetSymmetricNames()
		{
			return NameMappings;
		}

		public override AsymmetricAlgorithm CreateAsymmetric(string name)
		{
			return registry.CreateAsymmetric(name);
		}

		public override HashAlgorithm CreateHash(string name)
		{
			return registry.CreateHash(name);
		}

		public override HashAlgorithm CreateDigest(string name)
		{
			return registry.CreateDigest(name);
		}

		public override KeyedHashAlgorithm CreateKeyedHash(string name)
		{
			return registry.CreateKeyedHash(name);
		}

		public override RandomNumberGenerator CreateRandomGenerator(string name)
		{
			return registry.CreateRandom(name);
		}

		public override SymmetricAlgorithm CreateSymmetric(string name)
		{
			return registry.CreateSymmetric(name);
		}
	}
}
