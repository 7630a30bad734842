/*
 * Keeps one process-wide current provider that hands out hash, keyed-hash, random, symmetric and
 * asymmetric algorithms by name. The static constructor registers a resource resolver and installs
 * an AlgorithmRegistry before any static member is used. Initialize replaces the provider with
 * either an existing factory or one chosen by a name string. ApplyFlag uses CreateInstance to
 * choose between the two built-in factories. GetInstance returns the provider installed last.
 */
using System;
using System.Collections;
using System.Security.Cryptography;

namespace DataAccess
{
	internal abstract class CryptoFactory
	{
		/// <summary>
		/// Initialize only ever assigns non-null objects, so this is never null after the static
		/// constructor.
		/// </summary>
		private static CryptoFactory current;

		internal IList NameMappings;

		internal IList OidMappings;

		internal ArrayList CachedSymmetric;

		internal ArrayList CachedHashes;

		internal ArrayList CachedKeyed;

		internal ArrayList CachedRandom;

		public abstract string GetProviderName();

		public abstract IList GetSignatureNames();

		public abstract IList GetHashNames();

		public abstract IList GetCipherNames();

		public abstract IList GetKeyedHashNames();

		public abstract IList GetRandomNames();

		public abstract IList GetSymmetricNames();

		public abstract AsymmetricAlgorithm CreateAsymmetric(string name);

		public abstract HashAlgorithm CreateHash(string name);

		public abstract HashAlgorithm CreateDigest(string name);

		public abstract KeyedHashAlgorithm CreateKeyedHash(string name);

		public abstract RandomNumberGenerator CreateRandomGenerator(string name);

		public abstract SymmetricAlgorithm CreateSymmetric(string name);

		public static object ResolveType(Type type)
		{
			object result = MelmeTro.core.CustomizedSchemaDataContext.CreateInstance<Type>(type, 69, 116);
			return result;
		}

		public static void ApplyFlag(bool flag)
		{
			Initialize(CreateInstance(flag));
		}

		/// <summary>
		/// Null, or any object that is neither a CryptoFactory nor a string, leaves the current
		/// provider unchanged.
		/// </summary>
		public static void Initialize(object provider)
		{
			if (provider is CryptoFactory)
			{
				current = (CryptoFactory)provider;
				return;
			}
			if (!(provider is string))
			{
				return;
			}
			string name = (string)provider;
			// A zero result from ParseOrLength, or a case-insensitive match on the first decoded
			// name, selects the default registry.
			if (execmodel.ExistsExecutor.ParseOrLength<string>(name, 'Ͽ', 'ϋ') == 0 || ByteConverter.EqualsOrdinalIgnoreCase(name, MelmeTro.core.ConnectionOption.DecodeString(15, 1116046100, 1)))
			{
				current = new AlgorithmRegistry();
				return;
			}
			if (ByteConverter.EqualsOrdinalIgnoreCase(name, ReturnValueCommand.DecodeTableEntry(1079441761, 5, 7, 12L)))
			{
				current = new CryptoAlgorithmFactory2();
				return;
			}
			// Any other name goes to AlgorithmFactory. If that fails, the error is wrapped in a
			// ProtocolException with code 202, and the previous provider stays in place.
			try
			{
				current = new AlgorithmFactory(name);
			}
			catch (Exception ex)
			{
				throw new ProtocolException(ex, 202, QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.ConnectionOption.DecodeString(8, 1116046137, 6), ProtocolException.FormatException(ex), 881, 871));
			}
		}

		public static CryptoFactory GetInstance()
		{
			return current;
		}

		/// <summary>
		/// Returns a new instance on each call: true gives CryptoAlgorithmFactory2 and false gives
		/// AlgorithmRegistry.
		/// </summary>
		public static CryptoFactory CreateInstance(bool flag)
		{
			if (flag)
			{
				return new CryptoAlgorithmFactory2();
			}
			return new AlgorithmRegistry();
		}

		protected CryptoFactory()
		{
		}

		static CryptoFactory()
		{
			QueryNormalizer2.RegisterResourceResolver();
			current = new AlgorithmRegistry();
		}
	}
}
