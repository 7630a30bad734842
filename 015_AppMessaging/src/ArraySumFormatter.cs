using System;

namespace App.Messaging
{
	/// <summary>Returns the sum of the attribute array elements, unparsable elements counted as 0.</summary>
	internal class ArraySumFormatter : ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "()]' desc='Returns the sum of the attribute array elements, unparsable elements counted as 0.'><ns prefix=Array name=http://schemas.example/formatters/array /><output desc='A double value.'/></mirorel:info>";
		}

		public string GetValue(string[] values, string[] args)
		{
			double sum = 0.0;
			foreach (string element in values)
			{
				sum += StringUtil.ParseDouble(element, 0.0);
			}
			return StringUtil.FormatDouble(sum);
		}
	}
}
