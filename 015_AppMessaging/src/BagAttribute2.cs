/*
 * Names the AttributeEntry type that BagAttributeSet2 holds and creates.
 */
namespace App.Messaging
{
	internal sealed class BagAttribute2 : AttributeEntry
	{
	}
}
