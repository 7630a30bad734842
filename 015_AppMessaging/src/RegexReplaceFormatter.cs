using System;
using System.Text.RegularExpressions;

namespace App.Messaging
{
	/// <summary>Replaces every match of the regular expression in the attribute value with the replacement.</summary>
	internal class RegexReplaceFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "(pattern, replacement)]' desc='Replaces every match of the regular expression in the attribute value with the replacement.'><ns prefix=String name=http://schemas.example/formatters/string /><output desc='The string.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			FormatterArgs.Require(this, args, 2);
			return Regex.Replace(value, args[0], args[1]);
		}
	}
}
