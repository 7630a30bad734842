using System;
using System.Collections;
using System.Security.Cryptography;

namespace DataAccess
{
	/// <summary>
	/// The default provider: each Create method looks the name up in the runtime's algorithm
	/// registry (CryptoConfig, names matched without case), and again with its dashes dropped, so
	/// "hmac-sha-256" finds HMACSHA256; "rng" gives the runtime's generator. A name found nowhere,
	/// or naming an algorithm of another kind, throws CryptographicException. It lists no names.
	/// </summary>
	internal sealed class CryptoAlgorithmRegistry : CryptoProvider
	{
		public static readonly string DefaultName = typeof(CryptoAlgorithmRegistry).FullName;

		public CryptoAlgorithmRegistry()
		{
			Providers = new ArrayList();
			Filters = new ArrayList();
			Rules = new ArrayList();
			Exclusions = new ArrayList();
			Items = new ArrayList();
		}

		public override string GetProviderName()
		{
			return DefaultName;
		}

		public override IList GetReservedNames()
		{
			return Providers;
		}

		public override IList GetBlockedNames()
		{
			return Filters;
		}

		public override IList GetAllowedNames()
		{
			return Filters;
		}

		public override IList GetDeniedNames()
		{
			return Items;
		}

		public override IList GetTrustedNames()
		{
			return Rules;
		}

		public override IList GetExcludedNames()
		{
			return Exclusions;
		}

		private static T Create<T>(string name) where T : class
		{
			T algorithm = CryptoConfig.CreateFromName(name) as T;
			if (algorithm == null)
			{
				algorithm = CryptoConfig.CreateFromName(name.Replace("-", string.Empty)) as T;
			}
			if (algorithm == null)
			{
				throw new CryptographicException(name);
			}
			return algorithm;
		}

		public override AsymmetricAlgorithm CreateAsymmetric(string name)
		{
			return Create<AsymmetricAlgorithm>(name);
		}

		public override HashAlgorithm CreateHash(string name)
		{
			return Create<HashAlgorithm>(name);
		}

		public override HashAlgorithm CreateDigest(string name)
		{
			return CreateHash(name);
		}

		public override KeyedHashAlgorithm CreateKeyedHash(string name)
		{
			return Create<KeyedHashAlgorithm>(name);
		}

		public override RandomNumberGenerator CreateRandom(string name)
		{
			if (CryptoHelpers.EqualsIgnoreCase(name, "rng"))
			{
				return RandomNumberGenerator.Create();
			}
			return Create<RandomNumberGenerator>(name);
		}

		public override SymmetricAlgorithm CreateSymmetric(string name)
		{
			return Create<SymmetricAlgorithm>(name);
		}
	}
}
