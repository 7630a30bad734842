using System;
using System.Globalization;
using System.IO;

namespace App.Messaging
{
	/// <summary>Returns the date represented by the attribute value as a Windows file time.</summary>
	internal class ToFileTimeFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "([inputformat])]' desc='Returns the date represented by the attribute value as a Windows file time.'><ns prefix=Date name=http://schemas.example/formatters/date /><output desc='The file time.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			DateValue date = StringUtil.ToDateValue(value, DateValue.Now(), FormatterArgs.Get(args, 0, null));
			return date.GetValue().ToFileTime().ToString(CultureInfo.InvariantCulture);
		}
	}
}
