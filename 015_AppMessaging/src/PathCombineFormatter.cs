using System;
using System.IO;

namespace App.Messaging
{
	/// <summary>Joins the path in the parameter to the path in the attribute value.</summary>
	internal class PathCombineFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "(path)]' desc='Joins the path in the parameter to the path in the attribute value.'><ns prefix=File name=http://schemas.example/formatters/file /><output desc='The path.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			FormatterArgs.Require(this, args, 1);
			return Path.Combine(value, args[0]);
		}
	}
}
