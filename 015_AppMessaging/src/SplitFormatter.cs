using System;

namespace App.Messaging
{
	/// <summary>Splits the attribute value at the separator and returns the part at the 0-based index (empty when there is none).</summary>
	internal class SplitFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "(separator, index)]' desc='Splits the attribute value at the separator and returns the part at the 0-based index (empty when there is none).'><ns prefix=String name=http://schemas.example/formatters/string /><output desc='The part.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			FormatterArgs.Require(this, args, 2);
			string[] parts = value.Split(new string[] { args[0] }, StringSplitOptions.None);
			int index = (int)FormatterArgs.GetDouble(args, 1, 0.0);
			return index >= 0 && index < parts.Length ? parts[index] : "";
		}
	}
}
