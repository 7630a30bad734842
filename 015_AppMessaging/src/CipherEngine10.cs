/*
 * Sealed SymmetricCipher that only passes 10 to the base constructor.
 */
namespace App.Messaging
{
	internal sealed class CipherEngine10 : SymmetricCipher
	{
		public CipherEngine10(object owner, object settings)
			: base(owner, settings, 10)
		{
		}
	}
}
