/*
 * Keyed-hash variant that fixes the algorithm name passed to the base.
 */
namespace DataAccess
{
	internal sealed class KeyedHashVariantA : KeyedHashAlgorithmBase
	{
		public KeyedHashVariantA()
			: this(null)
		{
		}

		/// <summary>
		/// The resolved name must be accepted by ValidateKey, otherwise construction throws.
		/// </summary>
		public KeyedHashVariantA(byte[] A_0)
			: base(ReturnValueCommand.DecodeTableEntry(1079458860, 7, 1, 6L), A_0)
		{
		}
		static KeyedHashVariantA(){
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
