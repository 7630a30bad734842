/*
 * Builds .NET cryptographic algorithm objects from algorithm names and publishes, through
 * inherited getters, the lists of names it recognises. The constructor fills all the lists once.
 * Each Get...Names method then returns the same list object it holds, not a copy, so a caller that
 * edits a returned list changes what this factory reports. Each Create method lower-cases its
 * argument and switches on it, so "SHA1" and "sha1" behave alike, and it throws
 * CryptographicException for names it does not handle.
 */
using System;
using System.Collections;
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed class CryptoAlgorithmFactory : CryptoProvider
	{
		/// <summary>
		/// Keys holds the allowed names and Values holds the denied names, which are the HMAC names
		/// CreateKeyedHash accepts.
		/// </summary>
		private ColumnPushOptimizer.PendingLists nameLists = new ColumnPushOptimizer.PendingLists();

		private static readonly Type CipherType = typeof(AesCryptoServiceProvider);

		/// <summary>
		/// Type.GetType returns null for a name it cannot resolve, and Activator.CreateInstance
		/// then throws ArgumentNullException inside CreateHash.
		/// </summary>
		private static readonly Type PrimaryHashType = Type.GetType("System.Security.Cryptography.MD5CryptoServiceProvider");

		private static readonly Type SecondaryHashType = Type.GetType("System.Security.Cryptography.SHA1CryptoServiceProvider");

		private static readonly Type TertiaryHashType = Type.GetType("System.Security.Cryptography.SHA256Managed");

		public CryptoAlgorithmFactory()
		{
			// Every list must be created before anything is added, because the Add calls below
			// write into these fields.
			Providers = new ArrayList();
			base.Filters = new ArrayList();
			nameLists.Keys = new ArrayList();
			nameLists.Values = new ArrayList();
			Rules = new ArrayList();
			base.Exclusions = new ArrayList();
			Providers.Add("des");
			Providers.Add("rsa");
			Providers.Add("dsa");
			base.Filters.Add("md5");
			base.Filters.Add("md2");
			base.Filters.Add("md4");
			base.Filters.Add("md5-96");
			base.Filters.Add("sha1");
			base.Filters.Add("sha256");
			base.Filters.Add("sha384");
			nameLists.Values.Add("hmac-sha1");
			nameLists.Values.Add("hmac-sha-256");
			nameLists.Values.Add("hmac-sha-384");
			nameLists.Values.Add("hmac-sha-512");
			Rules.Add("rng");
			// "aes" is listed only when CipherType is set, which is the same condition
			// CreateSymmetric checks before it builds one.
			if (CipherType != null)
			{
				base.Exclusions.Add("aes");
			}
			base.Exclusions.Add("3des");
			base.Exclusions.Add("tripledes");
			// "rc2" is listed only when all three checks pass, but CreateSymmetric accepts "rc2"
			// either way.
			if (DataChannelBase.IsNonNtPlatform() && Environment.OSVersion.Version.Major > 5 && Environment.OSVersion.Platform != PlatformID.WinCE)
			{
				base.Exclusions.Add("rc2");
			}
			// This has to run after the Filters entries are added, or the allowed list would get
			// no hash names. It ends with nine entries: the seven hash names, then "aes" and
			// "rsa-sha1".
			nameLists.Keys.AddRange(base.Filters);
			nameLists.Keys.Add("aes");
			nameLists.Keys.Add("rsa-sha1");
		}

		public override string GetProviderName()
		{
			return "Default Managed Provider";
		}

		public override IList GetReservedNames()
		{
			return Providers;
		}

		public override IList GetBlockedNames()
		{
			return base.Filters;
		}

		public override IList GetAllowedNames()
		{
			return nameLists.Keys;
		}

		public override IList GetDeniedNames()
		{
			return nameLists.Values;
		}

		public override IList GetTrustedNames()
		{
			return Rules;
		}

		public override IList GetExcludedNames()
		{
			return base.Exclusions;
		}

		public override AsymmetricAlgorithm CreateAsymmetric(string algorithmName)
		{
			object obj = null;
			// Calling ToLower on a null name throws NullReferenceException, and this holds for
			// every Create method here.
			switch (algorithmName.ToLower())
			{
			case "rsa":
				return new RSACryptoServiceProvider();
			case "dsa":
				return new DSACryptoServiceProvider();
			case "des":
				// The result is cast with "as", so this case returns null rather than throwing
				// when NCryptKeyStore is not an AsymmetricAlgorithm.
				obj = new NCryptKeyStore();
				((NCryptKeyStore)obj).SetTransformFlag(true);
				return obj as AsymmetricAlgorithm;
			default:
				throw new CryptographicException("The expected type \"" + algorithmName + "\" does not implement AsymmetricAlgorithm.");
			}
		}

		public override HashAlgorithm CreateHash(string algorithmName)
		{
			object obj = null;
			switch (algorithmName.ToLower())
			{
			case "md5":
			case "md2":
			case "md4":
				// Several names share one type here. For example, "md2" and "md4" both get an
				// instance of PrimaryHashType.
				obj = (HashAlgorithm)Activator.CreateInstance(PrimaryHashType);
				break;
			case "md5-96":
			case "sha1":
				obj = (HashAlgorithm)Activator.CreateInstance(SecondaryHashType);
				break;
			case "sha256":
				obj = (HashAlgorithm)Activator.CreateInstance(TertiaryHashType);
				break;
			case "sha384":
				obj = new SHA384Managed();
				break;
			default:
				throw new CryptographicException("The expected type \"" + algorithmName + "\" does not implement HashAlgorithm.");
			}
			return obj as HashAlgorithm;
		}

		public override HashAlgorithm CreateDigest(string algorithmName)
		{
			object obj = null;
			string name = algorithmName.ToLower();
			// Only "md5" and "rsa-sha1" are handled directly. Any other name goes to CreateHash,
			// so an unknown name gets CreateHash's HashAlgorithm error.
			if (name.Equals("md5"))
			{
				obj = new Md5Hasher2();
			}
			else if (name.Equals("rsa-sha1"))
			{
				obj = new CustomHashAlgorithm();
			}
			else
			{
				obj = CreateHash(algorithmName);
			}
			return obj as HashAlgorithm;
		}

		public override KeyedHashAlgorithm CreateKeyedHash(string algorithmName)
		{
			object obj = null;
			switch (algorithmName.ToLower())
			{
			case "hmac-sha1":
				obj = new HMACSHA1();
				break;
			case "hmac-sha-256":
				obj = new HMACSHA256();
				break;
			case "hmac-sha-384":
				obj = new HMACSHA384();
				break;
			case "hmac-sha-512":
				obj = new HMACSHA512();
				break;
			default:
				throw new CryptographicException("The expected type \"" + algorithmName + "\" does not implement KeyedHashAlgorithm.");
			}
			return obj as KeyedHashAlgorithm;
		}

		public override RandomNumberGenerator CreateRandom(string algorithmName)
		{
			object obj = null;
			if (algorithmName.ToLower().Equals("rng"))
			{
				obj = new RNGCryptoServiceProvider();
			}
			else
			{
				throw new CryptographicException("The expected type \"" + algorithmName + "\" does not implement RandomNumberGenerator.");
			}
			return obj as RandomNumberGenerator;
		}

		public override SymmetricAlgorithm CreateSymmetric(string algorithmName)
		{
			object obj = null;
			switch (algorithmName.ToLower())
			{
			case "aes":
				// When CipherType is null, break leads to the exception after the switch, which
				// also catches every name not matched.
				if (CipherType != null)
				{
					obj = (SymmetricAlgorithm)Activator.CreateInstance(CipherType);
					return obj as SymmetricAlgorithm;
				}
				break;
			case "3des":
			case "tripledes":
				return new TripleDESCryptoServiceProvider();
			case "rc2":
				return new AssemblyLoadingCipher();
			}
			throw new CryptographicException("The expected type \"" + algorithmName + "\" does not implement SymmetricAlgorithm.");
		}
	}
}
