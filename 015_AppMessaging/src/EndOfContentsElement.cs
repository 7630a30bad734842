/*
 * Element that accepts any tag when decoded. After completion it adopts the tag it actually read,
 * so re-encoding reproduces that tag.
 */
using System.Resources;

namespace App.Messaging
{
	// AsnUnknown
	
	internal sealed class EndOfContentsElement : Asn1Element
	{
		public EndOfContentsElement() : base()
		{
			this.IncludeHeader = false;
		}
		
		protected internal override void PostDecode()
		{
			AdoptActualTag();
		}

	} /*EndOfContentsElement*/
}
