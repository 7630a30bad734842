using System;
using System.Globalization;
using System.IO;

namespace App.Messaging
{
	/// <summary>Writes the Windows file time in the attribute value as a date in the output format (G by default).</summary>
	internal class FromFileTimeFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "([outputformat])]' desc='Writes the Windows file time in the attribute value as a date in the output format (G by default).'><ns prefix=Date name=http://schemas.example/formatters/date /><output desc='The date.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			long fileTime;
			if (!long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out fileTime))
			{
				throw new MirorelException(StringUtil.GetFormatterName(this), "The value is not a file time.");
			}
			return new DateValue(DateTime.FromFileTime(fileTime)).Format(FormatterArgs.Get(args, 0, "G"));
		}
	}
}
