using System;

namespace App.Messaging
{
	/// <summary>Returns truevalue when the attribute does not exist or is empty, and falsevalue otherwise.</summary>
	internal class EmptyFormatter : ParameterlessFormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "([truevalue, falsevalue])]' desc='Returns truevalue when the attribute does not exist or is empty, and falsevalue otherwise.'><ns prefix=String name=http://schemas.example/formatters/string /><output desc='truevalue or falsevalue.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			return FormatterArgs.Choose(value == null || value.Length == 0, args, 0);
		}
	}
}
