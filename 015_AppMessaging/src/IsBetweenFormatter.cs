using System;

namespace App.Messaging
{
	/// <summary>Returns truevalue when the attribute value lies between min and max (both included), and falsevalue otherwise.</summary>
	internal class IsBetweenFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "(min, max[, truevalue, falsevalue])]' desc='Returns truevalue when the attribute value lies between min and max (both included), and falsevalue otherwise.'><ns prefix=Math name=http://schemas.example/formatters/math /><output desc='truevalue or falsevalue.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			FormatterArgs.Require(this, args, 2);
			return FormatterArgs.Choose(FormatterArgs.Compare(value, args[0]) >= 0 && FormatterArgs.Compare(value, args[1]) <= 0, args, 2);
		}
	}
}
