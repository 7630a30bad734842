/*
 * Wraps an object created from a type name and forwards each provider call to one of that object's
 * methods through reflection. The list getters call a method whose name has its first letter
 * raised, such as "GetHashAlgorithms", and cast the result. The factory calls pass the requested
 * name as the only argument and cast the returned object to the expected algorithm type. Failures
 * surface as CipherException, and when that happens the TLS hash list and factory fall back to the
 * ordinary hash ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using System.Security.Cryptography;

namespace App.Messaging
{
	internal sealed class ReflectiveCryptoProvider : CryptoProvider
	{
		private object provider;
		/// <summary>
		/// Raises only the first character, so "getHashAlgorithm" becomes "GetHashAlgorithm"; the
		/// string must not be empty.
		/// </summary>
		private static System.String Capitalize(System.String e)
		{
			char g = e[0];
			if (!System.Char.IsUpper(g))
			{
				e = (System.Char.ToUpper(g) + StringHelper.Substring(e, 1));
			}
			return e;
		}
		/// <summary>
		/// GetDeclaredMethod looks only at methods declared on the object's own runtime type and
		/// matches by name alone. Any exception, whether from the lookup, the invocation or the
		/// method itself, is reported as a missing method.
		/// </summary>
		private static object InvokeMethod(object e, System.String g, object[] i)
		{
			try
			{
				g = Capitalize(g);
				System.Type[] k = new System.Type[] { };
				if (i != null)
				{
					k = new System.Type[i.Length];
					for (int l = 0; l < i.Length; l++)
					{
						k[l] = i[l].GetType();
					}
				}
				return System.Reflection.IntrospectionExtensions.GetTypeInfo(e.GetType()).GetDeclaredMethod(g).Invoke(e, i);
			}
			catch (System.Exception)
			{
				throw new CipherException("Could not call method \"" + g + "\": method does not exist.");
			}
		}
		/// <summary>
		/// Wraps the CipherException from InvokeMethod again, adding the kind label k and the
		/// requested name i to the message.
		/// </summary>
		private static object InvokeFactory(object e, System.String g, System.String i, System.String k)
		{
			try
			{
				return InvokeMethod(e, g, new object[] { i });
			}
			catch (System.Exception n)
			{
				throw new CipherException("Could not create instance of " + k + " \"" + i + "\": " + MailException.GetMessage(n));
			}
		}
		private System.String typeName = "";
		/// <summary>
		/// Type.GetType returns null for a type it cannot load, and CreateInstance then throws;
		/// SetDefaultProviderFrom rethrows that as MailException.
		/// </summary>
		public ReflectiveCryptoProvider(System.String e)
		{
			provider = CryptoProvider.CreateInstance(System.Type.GetType(e));
			typeName = e;
		}
		public override System.String GetName() { return typeName; }
		public override System.Collections.IList GetAsymmetricAlgorithmNames() { return ((System.Collections.IList)InvokeMethod(provider, "getAsymmetricAlgorithms", null)); }
		public override System.Collections.IList GetHashAlgorithmNames() { return ((System.Collections.IList)InvokeMethod(provider, "getHashAlgorithms", null)); }
		/// <summary>
		/// A provider without a TLS list method falls back to its ordinary hash list.
		/// </summary>
		public override System.Collections.IList GetTlsHashAlgorithmNames()
		{
			try
			{
				return ((System.Collections.IList)InvokeMethod(provider, "getTLSHashAlgorithms", null));
			}
			catch (CipherException)
			{
				return GetHashAlgorithmNames();
			}
		}
		public override System.Collections.IList GetKeyedHashAlgorithmNames() { return ((System.Collections.IList)InvokeMethod(provider, "getKeyedHashAlgorithms", null)); }
		public override System.Collections.IList GetRandomGeneratorNames() { return ((System.Collections.IList)InvokeMethod(provider, "getRandomNumberGenerators", null)); }
		public override System.Collections.IList GetSymmetricAlgorithmNames() { return ((System.Collections.IList)InvokeMethod(provider, "getSymmetricAlgorithms", null)); }
		public override AsymmetricCipher CreateAsymmetric(System.String e) { return ((AsymmetricCipher)InvokeFactory(provider, "getAsymmetricAlgorithm", e, "symmetric algorithm")); }
		public override DigestBase CreateHash(System.String e) { return ((DigestBase)InvokeFactory(provider, "getHashAlgorithm", e, "hash algorithm")); }
		public override DigestBase CreateTlsHash(System.String e)
		{
			try
			{
				return ((DigestBase)InvokeFactory(provider, "getHashAlgorithm", e, "tls hash algorithm"));
			}
			catch (CipherException)
			{
				return CreateHash(e);
			}
		}
		public override KeyedHashBase CreateKeyedHash(System.String e) { return ((KeyedHashBase)InvokeFactory(provider, "getKeyedHashAlgorithm", e, "keyed hash algorithm")); }
		public override System.Security.Cryptography.RandomNumberGenerator CreateRandomGenerator(System.String e) { return ((System.Security.Cryptography.RandomNumberGenerator)InvokeFactory(provider, "getRandomNumberGenerator", e, "random number generator")); }
		public override SymmetricCipher2 CreateSymmetric(System.String e) { return ((SymmetricCipher2)InvokeFactory(provider, "getSymmetricAlgorithm", e, "symmetric algorithm")); }
	}
}
