/*
 * Keyed-hash variant that fixes the algorithm name passed to the base.
 */
namespace DataAccess
{
	internal sealed class KeyedHashVariantG : KeyedHashAlgorithmBase
	{
		public KeyedHashVariantG()
			: this(null)
		{
		}

		/// <summary>
		/// The resolved name must be accepted by ValidateKey, otherwise construction throws.
		/// </summary>
		public KeyedHashVariantG(byte[] A_0)
			: base(MelmeTro.Formatters.toitalic.Ⴃ(991511225, 'L', 3), A_0)
		{
		}
		static KeyedHashVariantG(){
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
