using System;

namespace App.Messaging
{
	/// <summary>Writes the integer attribute value in the radix given (2 to 36).</summary>
	internal class ToRadixFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "(radix)]' desc='Writes the integer attribute value in the radix given (2 to 36).'><ns prefix=Math name=http://schemas.example/formatters/math /><output desc='The digits.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			long number = (long)StringUtil.ParseDouble(value, 0.0);
			int radix = (int)FormatterArgs.GetDouble(args, 0, 10.0);
			if (radix < 2 || radix > 36)
			{
				throw new MirorelException(StringUtil.GetFormatterName(this), "The radix must be between 2 and 36.");
			}
			const string digits = "0123456789abcdefghijklmnopqrstuvwxyz";
			bool negative = number < 0;
			ulong rest = negative ? (ulong)(-number) : (ulong)number;
			string result = "";
			do
			{
				result = digits[(int)(rest % (ulong)radix)] + result;
				rest /= (ulong)radix;
			} while (rest > 0);
			return negative ? "-" + result : result;
		}
	}
}
