/*
 * An ObjectIdentifier type that SafeBag2 uses for its bag-type field.
 */
namespace App.Messaging
{
	internal sealed class BagIdentifier : ObjectIdentifier
	{
	}
}
