/*
 * Plain Asn1Element with the base tag 5 until something changes it.
 */
using System.Resources;

namespace App.Messaging
{
	/// <exclude/>
	internal class GenericElement : Asn1Element
	{
		
		public GenericElement() : base()
		{
		}
		
	} /*GenericElement*/
}
