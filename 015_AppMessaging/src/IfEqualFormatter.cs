using System;

namespace App.Messaging
{
	/// <summary>Returns truevalue when the attribute value equals the first parameter, and falsevalue (the attribute value by default) otherwise.</summary>
	internal class IfEqualFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "(value, truevalue[, falsevalue])]' desc='Returns truevalue when the attribute value equals the first parameter, and falsevalue (the attribute value by default) otherwise.'><ns prefix=String name=http://schemas.example/formatters/string /><output desc='truevalue or falsevalue.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			FormatterArgs.Require(this, args, 2);
			return value.Equals(args[0]) ? args[1] : FormatterArgs.Get(args, 2, value);
		}
	}
}
