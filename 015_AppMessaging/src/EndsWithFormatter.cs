using System;

namespace App.Messaging
{
	/// <summary>Returns truevalue when the attribute value ends with the suffix, and falsevalue otherwise.</summary>
	internal class EndsWithFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "(suffix[, truevalue, falsevalue])]' desc='Returns truevalue when the attribute value ends with the suffix, and falsevalue otherwise.'><ns prefix=String name=http://schemas.example/formatters/string /><output desc='truevalue or falsevalue.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			FormatterArgs.Require(this, args, 1);
			return FormatterArgs.Choose(value.EndsWith(args[0], StringComparison.Ordinal), args, 1);
		}
	}
}
