/*
 * Error with code mirorel:item and a message saying the item cannot be modified.
 */
namespace App.Messaging
{
	internal sealed class ReadOnlyItemException : MirorelException
	{
		internal ReadOnlyItemException() : base("mirorel:item", "This item cannot be modified.")
		{
		}
	}
}
