using System;

namespace App.Messaging
{
	/// <summary>Returns truevalue when the attribute value is not empty and holds only upper case letters, and falsevalue otherwise.</summary>
	internal class IsUpperFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "([truevalue, falsevalue])]' desc='Returns truevalue when the attribute value is not empty and holds only upper case letters, and falsevalue otherwise.'><ns prefix=String name=http://schemas.example/formatters/string /><output desc='truevalue or falsevalue.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			return FormatterArgs.Choose(value.Length > 0 && FormatterArgs.All(value, char.IsUpper), args, 0);
		}
	}
}
