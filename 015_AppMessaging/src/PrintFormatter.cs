using System;

namespace App.Messaging
{
	/// <summary>Returns the parameter, whatever the attribute value.</summary>
	internal class PrintFormatter : ParameterlessFormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "(text)]' desc='Returns the parameter, whatever the attribute value.'><ns prefix=String name=http://schemas.example/formatters/string /><output desc='The parameter.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			return FormatterArgs.Get(args, 0, "");
		}
	}
}
