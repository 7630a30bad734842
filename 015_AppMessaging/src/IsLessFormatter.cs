using System;

namespace App.Messaging
{
	/// <summary>Returns truevalue when the attribute value is less than the parameter (as numbers when both are numeric), and falsevalue otherwise.</summary>
	internal class IsLessFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "(value[, truevalue, falsevalue])]' desc='Returns truevalue when the attribute value is less than the parameter (as numbers when both are numeric), and falsevalue otherwise.'><ns prefix=Math name=http://schemas.example/formatters/math /><output desc='truevalue or falsevalue.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			FormatterArgs.Require(this, args, 1);
			return FormatterArgs.Choose(FormatterArgs.Compare(value, args[0]) < 0, args, 1);
		}
	}
}
