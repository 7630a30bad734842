/*
 * Time element that holds its text in Time and takes tag 23 or 24 according to the text length;
 * the header tag check is off by default.
 */
using System;
using System.Globalization;
using System.Resources;

namespace App.Messaging
{
	internal sealed class TimeElement : Asn1Element
	{
		internal String Time="";
		
		public TimeElement() : base()
		{
			ExpectedTag = 23;
			SetIncludeHeader(false);
		}
		
		public TimeElement(String time) : base()
		{
			ExpectedTag = 23;
			this.Time = time;
			SetIncludeHeader(false);
		}

		public new void CheckTag()
		{
			// Overwrites Time with the current UTC time; the 13-character yyMMddHHmmssZ form takes
			// tag 23 and the four-digit-year form takes tag 24.
			Time = FormatCurrentTime();
			if(Time.Length == 13) {
				ExpectedTag = 23;
			}
			else {
				ExpectedTag = 24;
			}
		}
		
		private static String FormatCurrentTime()
		{
			String utcTime = DateTime.UtcNow.ToString("yyMMddHHmmss", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "Z";
			String generalizedTime = DateTime.UtcNow.ToString("yyyyMMddHHmmss", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "Z";
			if(DateTime.UtcNow.Year < 2050) return utcTime;
			return generalizedTime;
		}

		public override void Encode(Asn1Buffer buffer)
			{buffer.WriteBytes(StringUtilities.ToBytes(this.Time), ExpectedTag);}
		
		protected internal override void PostDecode()
		{
			// Keeping the tag that was read lets either form encode back under its own tag.
			this.Time = StringUtilities.ToText(Content); ExpectedTag = ActualTag;
		}
		
	} /*TimeElement*/
}
