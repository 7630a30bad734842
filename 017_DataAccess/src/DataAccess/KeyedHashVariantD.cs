/*
 * Keyed-hash variant that fixes the algorithm name passed to the base.
 */
namespace DataAccess
{
	internal sealed class KeyedHashVariantD : KeyedHashAlgorithmBase
	{
		public KeyedHashVariantD()
			: this(null)
		{
		}

		/// <summary>
		/// The name comes from ResolveName; if ValidateKey rejects it, construction throws.
		/// </summary>
		public KeyedHashVariantD(byte[] A_0)
			: base(DaemonDataSourceFactory.ResolveName('Ç', 1, 1485170895, typeof(nsoftware.IPWorksSSL.EHTTPS)), A_0)
		{
		}
		static KeyedHashVariantD(){
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
