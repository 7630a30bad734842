using System;

namespace App.Messaging
{
	/// <summary>Returns the part of the attribute value that starts at the 0-based position, of the length (all to the end by default).</summary>
	internal class SubstringFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "(start[, length])]' desc='Returns the part of the attribute value that starts at the 0-based position, of the length (all to the end by default).'><ns prefix=String name=http://schemas.example/formatters/string /><output desc='The substring.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			FormatterArgs.Require(this, args, 1);
			int start = Math.Max(0, Math.Min(value.Length, (int)FormatterArgs.GetDouble(args, 0, 0.0)));
			int length = Math.Min(value.Length - start, (int)FormatterArgs.GetDouble(args, 1, value.Length - start));
			return value.Substring(start, Math.Max(0, length));
		}
	}
}
