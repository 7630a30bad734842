/*
 * An AlgorithmIdentifierWithParameters type that SafeBag2 decodes as one kind of bag value.
 */
namespace App.Messaging
{
	internal sealed class ShroudedKeyBag : AlgorithmIdentifierWithParameters
	{
	}
}
