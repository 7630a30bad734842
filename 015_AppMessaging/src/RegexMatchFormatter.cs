using System;
using System.Text.RegularExpressions;

namespace App.Messaging
{
	/// <summary>Returns truevalue when the regular expression matches the attribute value, and falsevalue otherwise.</summary>
	internal class RegexMatchFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "(pattern[, truevalue, falsevalue])]' desc='Returns truevalue when the regular expression matches the attribute value, and falsevalue otherwise.'><ns prefix=String name=http://schemas.example/formatters/string /><output desc='truevalue or falsevalue.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			FormatterArgs.Require(this, args, 1);
			return FormatterArgs.Choose(Regex.IsMatch(value, args[0]), args, 1);
		}
	}
}
