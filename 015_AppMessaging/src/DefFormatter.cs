using System;

namespace App.Messaging
{
	/// <summary>Returns the attribute value, or the default when the attribute does not exist or is empty.</summary>
	internal class DefFormatter : ParameterlessFormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "(default)]' desc='Returns the attribute value, or the default when the attribute does not exist or is empty.'><ns prefix=String name=http://schemas.example/formatters/string /><output desc='The value.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			FormatterArgs.Require(this, args, 1);
			return value == null || value.Length == 0 ? args[0] : value;
		}
	}
}
