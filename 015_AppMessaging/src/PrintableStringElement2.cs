/*
 * String element with default tag 19: Encode writes the bytes of Value, and once decoding
 * completes, PostDecode replaces Value with the text of Content.
 */
using System;
using System.Resources;

namespace App.Messaging
{
	/// <exclude/>
	internal sealed class PrintableStringElement2 : Asn1Element
	{
		/// <summary>
		/// Encoded with StringUtilities.ToBytes and decoded with StringUtilities.ToText.
		/// </summary>
		internal String Value="";
		
		public PrintableStringElement2() : base()
		{
			ExpectedTag = 19;
		}
		
		public PrintableStringElement2(String value) : base()
		{
			ExpectedTag = 19; Value = value;
		}
		
		public override void Encode(Asn1Buffer buffer) {
			buffer.WriteBytes(StringUtilities.ToBytes(Value), ExpectedTag);
		}
		
		protected internal override void PostDecode() {
			Value = StringUtilities.ToText(Content);
		}
	} /*PrintableStringElement2*/
}
