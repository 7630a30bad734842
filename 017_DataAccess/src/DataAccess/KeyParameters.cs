/*
 * Public fields default to zero or null; the static constructor calls
 * QueryNormalizer2.RegisterResourceResolver before first use.
 */
namespace DataAccess
{
	internal sealed class KeyParameters
	{
		static KeyParameters()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public int Version = 0;

		public byte[] Modulus = null;

		public byte[] Exponent = null;

		public byte[] PrivateExponent = null;

		public CryptoContext AuxiliaryData = null;
	}
}
