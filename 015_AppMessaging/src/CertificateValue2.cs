/*
 * A NullElement type that CertBagContent decodes as its explicitly tagged value.
 */
namespace App.Messaging
{
	internal sealed class CertificateValue2 : NullElement
	{
	}
}
