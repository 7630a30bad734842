using System;

namespace App.Messaging
{
	/// <summary>Returns the number of elements of the attribute array.</summary>
	internal class CountFormatter : ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "()]' desc='Returns the number of elements of the attribute array.'><ns prefix=Array name=http://schemas.example/formatters/array /><output desc='The count.'/></mirorel:info>";
		}

		public string GetValue(string[] values, string[] args)
		{
			return StringUtil.IntToString(values == null ? 0 : values.Length);
		}
	}
}
