/*
 * Passes 6 to the SymmetricCipher constructor, then sets a key size override of 2048.
 */
namespace App.Messaging
{
	internal sealed class CipherEngine2048 : SymmetricCipher
	{
		public CipherEngine2048(object owner, object settings)
			: base(owner, settings, 6)
		{
			SetKeySizeOverride(2048);
		}
	}
}
