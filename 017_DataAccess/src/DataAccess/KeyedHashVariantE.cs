/*
 * Keyed-hash variant that fixes the algorithm name passed to the base.
 */
namespace DataAccess
{
	internal sealed class KeyedHashVariantE : KeyedHashAlgorithmBase
	{
		public KeyedHashVariantE()
			: this(null)
		{
		}

		/// <summary>
		/// The resolved name must be accepted by ValidateKey, otherwise construction throws.
		/// </summary>
		public KeyedHashVariantE(byte[] A_0)
			: base(ResponseParser.DecodeStringAlternate(7, 333546370, '\u000F'), A_0)
		{
		}
		static KeyedHashVariantE(){
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
