/*
 * Keyed hash built on a resolved algorithm name, plus generic helpers that look up WMI property
 * data by name and stop a Windows service.
 */
using System.Management;
using System.ServiceProcess;

namespace DataAccess
{
	internal sealed class Md5KeyedHash : SecureKeyedHashBase
	{
		public Md5KeyedHash()
			: this((byte[])null)
		{
		}

		public Md5KeyedHash(byte[] key)
			: base(StringResolver.DecodeString(2L, null, 994126761, 6), key)
		{
		}

		static Md5KeyedHash()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal static PropertyData GetPropertyData<T, TName>(T properties, TName name, short key, char seed) where T : PropertyDataCollection where TName : class
		{
			// The name is cast through object to string, so any TName other than string throws
			// InvalidCastException.
			return ((PropertyDataCollection)properties)[(string)(object)name];
		}

		internal static void StopService<T>(T service, char key, short seed) where T : ServiceController
		{
			service.Stop();
		}
	}
}
