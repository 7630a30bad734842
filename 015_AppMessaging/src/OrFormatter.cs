using System;

namespace App.Messaging
{
	/// <summary>Returns the OR of two values. The values on each side must be 1/0, yes/no or true/false.</summary>
	internal class OrFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "(value)]' desc='Returns the OR of two values. The values on each side must be 1/0, yes/no or true/false.'><ns prefix=Math name=http://schemas.example/formatters/math /><output desc='The binary OR of the two inputs.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			FormatterArgs.Require(this, args, 1);
			return (FormatterArgs.IsTrue(value) || FormatterArgs.IsTrue(args[0])) ? "true" : "false";
		}
	}
}
