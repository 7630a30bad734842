/*
 * Keyed hash that passes a resolved algorithm name and an optional key to the base; the
 * parameterless constructor supplies a null key.
 */
namespace DataAccess
{
	internal sealed class TruncatedKeyedHash : SecureKeyedHashBase
	{
		public TruncatedKeyedHash()
			: this((byte[])null)
		{
		}

		public TruncatedKeyedHash(byte[] key)
			: base(ReturnValueCommand.DecodeTableEntry(1079448491, 27, 8, 15L), key)
		{
		}

		static TruncatedKeyedHash()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
