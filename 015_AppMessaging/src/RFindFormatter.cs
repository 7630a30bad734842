using System;

namespace App.Messaging
{
	/// <summary>Returns the 0-based position of the last occurrence of the parameter in the attribute value, or -1 when it is not found.</summary>
	internal class RFindFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "(text)]' desc='Returns the 0-based position of the last occurrence of the parameter in the attribute value, or -1 when it is not found.'><ns prefix=String name=http://schemas.example/formatters/string /><output desc='The position.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			FormatterArgs.Require(this, args, 1);
			return StringUtil.IntToString(value.LastIndexOf(args[0], StringComparison.Ordinal));
		}
	}
}
