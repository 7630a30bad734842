using System;

namespace App.Messaging
{
	/// <summary>Writes the date represented by the attribute value in the output format (G by default).</summary>
	internal class ToDateFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "([outputformat, inputformat])]' desc='Writes the date represented by the attribute value in the output format (G by default).'><ns prefix=Date name=http://schemas.example/formatters/date /><output desc='The date.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			DateValue date = StringUtil.ToDateValue(value, DateValue.Now(), FormatterArgs.Get(args, 1, null));
			return date.Format(FormatterArgs.Get(args, 0, "G"));
		}
	}
}
