/*
 * Groups four byte arrays, each null until assigned. The static constructor registers a resource
 * resolver before the type is first used.
 */
namespace DataAccess
{
	internal sealed class KeyMaterial
	{
		public byte[] Salt = null;
		public byte[] Iv = null;
		public byte[] Nonce = null;
		public byte[] Padding = null;

		static KeyMaterial()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
