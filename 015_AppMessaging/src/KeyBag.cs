/*
 * One still-encrypted key bag plus its alias and friendly name.
 */
namespace App.Messaging
{
	internal sealed class KeyBag
	{
		internal ShroudedKeyBag encryptedKey;

		internal string alias;

		internal string friendlyName;
		public KeyBag()
		{
			alias = "";
			friendlyName = "";
		}
	}
}
