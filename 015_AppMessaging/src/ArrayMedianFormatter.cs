using System;

namespace App.Messaging
{
	/// <summary>Returns the median of the numeric attribute array elements.</summary>
	internal class ArrayMedianFormatter : ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "()]' desc='Returns the median of the numeric attribute array elements.'><ns prefix=Array name=http://schemas.example/formatters/array /><output desc='A double value.'/></mirorel:info>";
		}

		public string GetValue(string[] values, string[] args)
		{
			double[] numbers = FormatterArgs.Sorted(values);
			int middle = numbers.Length / 2;
			return StringUtil.FormatDouble(numbers.Length % 2 == 1 ? numbers[middle] : (numbers[middle - 1] + numbers[middle]) / 2.0);
		}
	}
}
