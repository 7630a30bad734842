/*
 * Passes 5 to the SymmetricCipher constructor, then sets a key size override of 128.
 */
namespace App.Messaging
{
	internal sealed class CipherEngine128 : SymmetricCipher
	{
		public CipherEngine128(object owner, object settings)
			: base(owner, settings, 5)
		{
			SetKeySizeOverride(128);
		}
	}
}
