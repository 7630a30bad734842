using System;

namespace App.Messaging
{
	/// <summary>Returns the 0-based index of the first element of the attribute array equal to the text, or -1.</summary>
	internal class ArrayFindFormatter : ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "(text)]' desc='Returns the 0-based index of the first element of the attribute array equal to the text, or -1.'><ns prefix=Array name=http://schemas.example/formatters/array /><output desc='The index.'/></mirorel:info>";
		}

		public string GetValue(string[] values, string[] args)
		{
			FormatterArgs.Require(this, args, 1);
			return StringUtil.IntToString(Array.IndexOf(values, args[0]));
		}
	}
}
