/*
 * Keyed-hash variant that fixes the algorithm name passed to the base.
 */
namespace DataAccess
{
	internal sealed class KeyedHashVariantC : KeyedHashAlgorithmBase
	{
		public KeyedHashVariantC()
			: this(null)
		{
		}

		/// <summary>
		/// The resolved name must be accepted by ValidateKey, otherwise construction throws.
		/// </summary>
		public KeyedHashVariantC(byte[] A_0)
			: base(ReturnValueCommand.DecodeTableEntry(1079448485, 23, 6, 9L), A_0)
		{
		}
		static KeyedHashVariantC(){
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
