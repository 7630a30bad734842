/*
 * An ObjectIdentifier type used as the identifier field of CertBagContent.
 */
namespace App.Messaging
{
	internal sealed class CertBagIdentifier : ObjectIdentifier
	{
	}
}
