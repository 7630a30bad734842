/*
 * Defines the factory contract for named cryptographic algorithms and holds the one provider that
 * helper code uses by default. Implementations list the names they accept and create algorithm
 * objects from those names. The Supports methods search those lists ignoring case and turn any
 * failure, including an exception from the list getter, into false. The default starts as a
 * DefaultCryptoProvider and changes only through SetDefaultProviderFrom, which accepts a provider
 * object or a type name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Resources;
using System.Security.Cryptography;

namespace App.Messaging
{
	internal abstract class CryptoProvider
	{
		/// <summary>
		/// Shared by every caller of GetDefaultProvider; replacing it changes all later lookups
		/// made through CryptoHelper.
		/// </summary>
		private static CryptoProvider defaultProvider = new DefaultCryptoProvider();
		public abstract string GetName();
		public abstract System.Collections.IList GetAsymmetricAlgorithmNames();
		public abstract System.Collections.IList GetHashAlgorithmNames();
		public abstract System.Collections.IList GetTlsHashAlgorithmNames();
		public abstract System.Collections.IList GetKeyedHashAlgorithmNames();
		public abstract System.Collections.IList GetRandomGeneratorNames();
		public abstract System.Collections.IList GetSymmetricAlgorithmNames();
		public abstract AsymmetricCipher CreateAsymmetric(string p0);
		public abstract DigestBase CreateHash(string p0);
		public abstract DigestBase CreateTlsHash(string p0);
		public abstract KeyedHashBase CreateKeyedHash(string p0);
		public abstract System.Security.Cryptography.RandomNumberGenerator CreateRandomGenerator(string p0);
		public abstract SymmetricCipher2 CreateSymmetric(string p0);
		public static object GetDictionaryValue(System.Collections.IDictionary e, object g) { return e[g]; }
		public static void SetDictionaryValue(System.Collections.IDictionary e, object g, object i) { e[g] = i; }
		public static object CreateInstance(System.Type e) { return (System.Activator.CreateInstance(e)); }
		/// <summary>
		/// CreateProviderForMode ignores its flag, so this installs a new DefaultCryptoProvider
		/// whichever value is passed.
		/// </summary>
		public static void SetDefaultProvider(bool e) { SetDefaultProviderFrom(CreateProviderForMode(e)); }
		/// <summary>
		/// A null or empty string, or one equal to DefaultCryptoProvider.ProviderName, gives a new
		/// DefaultCryptoProvider. Any other string is loaded as a type by ReflectiveCryptoProvider,
		/// and a failure there is rethrown as MailException. An argument that is neither a provider
		/// nor a string, including null, leaves the current default unchanged.
		/// </summary>
		public static void SetDefaultProviderFrom(object e)
		{
			if (e is CryptoProvider)
			{
				defaultProvider = (CryptoProvider)e;
			}
			else if (e is System.String)
			{
				System.String g = (System.String)e;
				if ((g == null) || (g.Length == 0) || StringUtilities.EqualsIgnoreCase(g, "/n software Default Crypto Provider"))
				{
					defaultProvider = new DefaultCryptoProvider();
				}
				else
				{
					try
					{
						defaultProvider = new ReflectiveCryptoProvider(g);
					}
					catch (System.Exception i)
					{
						throw new MailException(i, 0xca, "Could not set default crypto provider: " + MailException.GetMessage(i));
					}
				}
			}
		}
		public static CryptoProvider GetDefaultProvider() { return defaultProvider; }
		public static CryptoProvider CreateProviderForMode(bool e) { return new DefaultCryptoProvider(); }
		/// <summary>
		/// Compares each entry ignoring case; an entry that is not a string throws
		/// InvalidCastException, which every Supports caller turns into false.
		/// </summary>
		private bool ContainsName(System.Collections.IList e, System.String g)
		{
			for (int i = 0; i < e.Count; i++)
			{
				if (StringUtilities.EqualsIgnoreCase(g, (System.String)e[i]))
				{
					return true;
				}
			}
			return false;
		}
		public bool SupportsAsymmetric(System.String e)
		{
			try
			{
				return ContainsName(GetAsymmetricAlgorithmNames(), e);
			}
			catch (System.Exception)
			{
			}
			return false;
		}
		public bool SupportsHash(System.String e)
		{
			try
			{
				return ContainsName(GetHashAlgorithmNames(), e);
			}
			catch (System.Exception)
			{
			}
			return false;
		}
		public bool SupportsTlsHash(System.String e)
		{
			try
			{
				return ContainsName(GetTlsHashAlgorithmNames(), e);
			}
			catch (System.Exception)
			{
			}
			return false;
		}
		public bool SupportsKeyedHash(System.String e)
		{
			try
			{
				return ContainsName(GetKeyedHashAlgorithmNames(), e);
			}
			catch (System.Exception)
			{
			}
			return false;
		}
		public bool SupportsRandom(System.String e)
		{
			try
			{
				return ContainsName(GetRandomGeneratorNames(), e);
			}
			catch (System.Exception)
			{
			}
			return false;
		}
		public bool SupportsSymmetric(System.String e)
		{
			try
			{
				return ContainsName(GetSymmetricAlgorithmNames(), e);
			}
			catch (System.Exception)
			{
			}
			return false;
		}
		protected CryptoProvider()
		{
		}
	}
}
