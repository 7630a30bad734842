/*
 * OCTET STRING variant with tag 22, reusing its raw-byte content and encoding.
 */
using System.Resources;

namespace App.Messaging
{
	/// <exclude/>
	internal sealed class IA5StringElement : OctetStringElement2
	{
		
		public IA5StringElement() : base()
		{
			ExpectedTag = 22;
		}
	} /*IA5StringElement*/
}
