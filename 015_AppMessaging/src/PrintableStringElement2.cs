/*
 * PrintableString element (tag 19) that keeps its text in Value. PostDecode sets Value from the
 * decoded Content, and Encode writes bytes obtained from Value, so Value is what callers read and
 * set.
 */
using System;
using System.Resources;

namespace App.Messaging
{
	/// <exclude/>
	internal sealed class PrintableStringElement2 : Asn1Element
	{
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
			buffer.WriteBytes(StringUtilities.mc(Value), ExpectedTag);
		}
		
		protected internal override void PostDecode() {
			Value = StringUtilities.Tx(Content);
		}
	} /*PrintableStringElement2*/
}
