/*
 * An OptionalTaggedSequence type with no members of its own.
 */
namespace App.Messaging
{
	internal sealed class SecretBagValue : OptionalTaggedSequence
	{
	}
}
