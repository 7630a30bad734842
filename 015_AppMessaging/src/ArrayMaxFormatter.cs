using System;

namespace App.Messaging
{
	/// <summary>Returns the largest numeric element of the attribute array.</summary>
	internal class ArrayMaxFormatter : ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "()]' desc='Returns the largest numeric element of the attribute array.'><ns prefix=Array name=http://schemas.example/formatters/array /><output desc='A double value.'/></mirorel:info>";
		}

		public string GetValue(string[] values, string[] args)
		{
			return StringUtil.FormatDouble(FormatterArgs.Sorted(values)[values.Length - 1]);
		}
	}
}
