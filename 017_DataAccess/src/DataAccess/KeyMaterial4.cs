/*
 * Holds four byte arrays, all null until a caller assigns them.
 */
namespace DataAccess
{
	internal sealed class KeyMaterial4
	{
		public byte[] Key = null;
		public byte[] Iv = null;
		public byte[] Salt = null;
		public byte[] Nonce = null;
		/// <summary>
		/// Runs QueryNormalizer2.RegisterResourceResolver before the type is first used.
		/// </summary>
		static KeyMaterial4(){
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
