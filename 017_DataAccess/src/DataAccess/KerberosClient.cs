/*
 * Wraps a Kerberos object from an external library, kept in a TypeRouter.KerberosHolder, and
 * forwards each call to it. Instance methods act on the one object created in the constructor.
 * Static methods call static members of that Kerberos type, so they change its type-level settings
 * rather than any holder. Several results come back as object or IComparable and are narrowed with
 * as.
 */
using System;


namespace DataAccess
{
	internal sealed class KerberosClient
	{
		private TypeRouter.KerberosHolder holder;

		/// <summary>
		/// Runs once, before the first instance is built or any static method is called, so the
		/// resolver is registered before the library type is touched.
		/// </summary>
		static KerberosClient()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public KerberosClient()
		{
			this.holder = new TypeRouter.KerberosHolder();
			this.holder.Kerberos = null;
			this.holder.Kerberos = new nsoftware.Sys.Internal.Public.Kerberos();
		}

		/// <summary>
		/// Disposes the wrapped object, which every other instance method uses, so this call
		/// belongs after them.
		/// </summary>
		public void ReleaseResources()
		{
			this.holder.Kerberos.Dispose();
		}

		public static void SetCacheCredentials(bool a)
		{
			nsoftware.Sys.Internal.Public.Kerberos.SetCacheCredentials(a);
		}

		public static bool GetCacheCredentials()
		{
			bool result;
			result = nsoftware.Sys.Internal.Public.Kerberos.GetCacheCredentials();
			return result;
		}

		public static void ReleaseCachedCredentials()
		{
			nsoftware.Sys.Internal.Public.Kerberos.ReleaseCachedCredentials();
		}

		public static int GetCredentialExpiration()
		{
			int result;
			result = nsoftware.Sys.Internal.Public.Kerberos.GetCredentialExpiration();
			return result;
		}

		public static void SetCredentialExpiration(int a)
		{
			nsoftware.Sys.Internal.Public.Kerberos.SetCredentialExpiration(a);
		}

		public bool IsKerberos()
		{
			bool result;
			result = this.holder.Kerberos.IsKerberos();
			return result;
		}

		public void SetProtocol(string protocol)
		{
			this.holder.Kerberos.SetProtocol(protocol);
		}

		public void SetCredentials(string a, string a1, string a2)
		{
			this.holder.Kerberos.SetCredentials(a, a1, a2);
		}

		public void AcquireCredentials(string a, bool a1)
		{
			this.holder.Kerberos.AcquireCredentials(a, a1);
		}

		public string GetUserName()
		{
			// Any result that is not a string comes back as null through the as cast.
			object userName = this.holder.Kerberos.GetUserName();
			return userName as string;
		}

		public IntPtr GetTokenHandle()
		{
			IntPtr tokenHandle = this.holder.Kerberos.GetTokenHandle();
			return tokenHandle;
		}

		public void CloseTokenHandle(IntPtr a)
		{
			this.holder.Kerberos.CloseTokenHandle(a);
		}

		public bool Authenticate(string a, bool a1, bool a2, byte[] a3, out byte[] a4)
		{
			bool result;
			result = this.holder.Kerberos.Authenticate(a, a1, a2, a3, out a4);
			return result;
		}

		public byte[] Sign(byte[] a)
		{
			object obj = this.holder.Kerberos.Sign(a);
			byte[] result = obj as byte[];
			return result;
		}

		public void VerifySignature(byte[] a, byte[] a1)
		{
			this.holder.Kerberos.VerifySignature(a, a1);
		}

		public string GetDefaultRealm(string a)
		{
			IComparable comparable;
			comparable = this.holder.Kerberos.GetDefaultRealm(a);
			string result = comparable as string;
			return result;
		}
	}
}
