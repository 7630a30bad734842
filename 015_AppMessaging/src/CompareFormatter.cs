using System;
using System.Globalization;

namespace App.Messaging
{
	/// <summary>Compares the attribute value with the parameter: -1 when it sorts before, 0 when equal, 1 when after.</summary>
	internal class CompareFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "(value[, ignorecase])]' desc='Compares the attribute value with the parameter: -1 when it sorts before, 0 when equal, 1 when after.'><ns prefix=String name=http://schemas.example/formatters/string /><output desc='-1, 0 or 1.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			FormatterArgs.Require(this, args, 1);
			int result = string.Compare(value, args[0], FormatterArgs.IsTrue(FormatterArgs.Get(args, 1, "false")), CultureInfo.InvariantCulture);
			return StringUtil.IntToString(Math.Sign(result));
		}
	}
}
