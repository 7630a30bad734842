using System;

namespace App.Messaging
{
	/// <summary>Returns the last characters of the attribute value, as many as the length.</summary>
	internal class RSubstringFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "(length)]' desc='Returns the last characters of the attribute value, as many as the length.'><ns prefix=String name=http://schemas.example/formatters/string /><output desc='The substring.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			FormatterArgs.Require(this, args, 1);
			int length = Math.Max(0, Math.Min(value.Length, (int)FormatterArgs.GetDouble(args, 0, 0.0)));
			return value.Substring(value.Length - length);
		}
	}
}
