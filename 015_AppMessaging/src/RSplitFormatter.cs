using System;

namespace App.Messaging
{
	/// <summary>Returns the part of the attribute value after the last separator (all of it when there is none).</summary>
	internal class RSplitFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "(separator)]' desc='Returns the part of the attribute value after the last separator (all of it when there is none).'><ns prefix=String name=http://schemas.example/formatters/string /><output desc='The part.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			FormatterArgs.Require(this, args, 1);
			int index = value.LastIndexOf(args[0], StringComparison.Ordinal);
			return index < 0 ? value : value.Substring(index + args[0].Length);
		}
	}
}
