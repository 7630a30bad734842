using System;

namespace App.Messaging
{
	/// <summary>Returns truevalue when the attribute value differs from the parameter, and falsevalue otherwise.</summary>
	internal class NotEqualsFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "(value[, truevalue, falsevalue])]' desc='Returns truevalue when the attribute value differs from the parameter, and falsevalue otherwise.'><ns prefix=String name=http://schemas.example/formatters/string /><output desc='truevalue or falsevalue.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			FormatterArgs.Require(this, args, 1);
			return FormatterArgs.Choose(FormatterArgs.Compare(value, args[0]) != 0, args, 1);
		}
	}
}
