using System;

namespace App.Messaging
{
	/// <summary>Returns truevalue when the attribute value is true (1, yes or true), and falsevalue (empty by default) otherwise.</summary>
	internal class IfTrueFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "(truevalue[, falsevalue])]' desc='Returns truevalue when the attribute value is true (1, yes or true), and falsevalue (empty by default) otherwise.'><ns prefix=String name=http://schemas.example/formatters/string /><output desc='truevalue or falsevalue.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			FormatterArgs.Require(this, args, 1);
			return FormatterArgs.IsTrue(value) ? args[0] : FormatterArgs.Get(args, 1, "");
		}
	}
}
