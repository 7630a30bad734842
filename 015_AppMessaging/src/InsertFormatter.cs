using System;

namespace App.Messaging
{
	/// <summary>Inserts the text into the attribute value at the 0-based index.</summary>
	internal class InsertFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "(index, text)]' desc='Inserts the text into the attribute value at the 0-based index.'><ns prefix=String name=http://schemas.example/formatters/string /><output desc='The string.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			FormatterArgs.Require(this, args, 2);
			int index = Math.Max(0, Math.Min(value.Length, (int)FormatterArgs.GetDouble(args, 0, 0.0)));
			return value.Insert(index, args[1]);
		}
	}
}
