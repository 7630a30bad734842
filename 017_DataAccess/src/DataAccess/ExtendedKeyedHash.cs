/*
 * Keyed hash that passes a resolved algorithm name and an optional key to the base class; if the
 * key is null, the base uses an empty key.
 */
namespace DataAccess
{
	internal sealed class ExtendedKeyedHash : SecureKeyedHashBase
	{
		public ExtendedKeyedHash()
			: this((byte[])null)
		{
		}

		public ExtendedKeyedHash(byte[] key)
			: base(DaemonDataSourceFactory.ResolveName('\u00C3', 1, 1485170895, typeof(ResultRowProcessor)), key)
		{
		}

		static ExtendedKeyedHash()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
