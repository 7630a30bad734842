using System;
using System.Text.RegularExpressions;

namespace App.Messaging
{
	/// <summary>Returns the first match of the regular expression in the attribute value, or the group of it with the number given (empty when there is no match).</summary>
	internal class MatchFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "(pattern[, group])]' desc='Returns the first match of the regular expression in the attribute value, or the group of it with the number given (empty when there is no match).'><ns prefix=String name=http://schemas.example/formatters/string /><output desc='The match.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			FormatterArgs.Require(this, args, 1);
			Match match = Regex.Match(value, args[0]);
			return match.Success ? match.Groups[(int)FormatterArgs.GetDouble(args, 1, 0.0)].Value : "";
		}
	}
}
