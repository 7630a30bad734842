using System;

namespace App.Messaging
{
	/// <summary>Removes count characters (all to the end by default) from the attribute value, starting at the 0-based index.</summary>
	internal class RemoveFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "(index[, count])]' desc='Removes count characters (all to the end by default) from the attribute value, starting at the 0-based index.'><ns prefix=String name=http://schemas.example/formatters/string /><output desc='The string.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			FormatterArgs.Require(this, args, 1);
			int index = Math.Max(0, Math.Min(value.Length, (int)FormatterArgs.GetDouble(args, 0, 0.0)));
			int count = Math.Min(value.Length - index, (int)FormatterArgs.GetDouble(args, 1, value.Length - index));
			return value.Remove(index, Math.Max(0, count));
		}
	}
}
