using System;
using System.Globalization;
using System.IO;

namespace App.Messaging
{
	/// <summary>Returns the size in bytes of the file named by the attribute value.</summary>
	internal class GetFileSizeFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "()]' desc='Returns the size in bytes of the file named by the attribute value.'><ns prefix=File name=http://schemas.example/formatters/file /><output desc='The size.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			return new FileInfo(value).Length.ToString(CultureInfo.InvariantCulture);
		}
	}
}
