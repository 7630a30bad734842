using System;
using System.Globalization;

namespace App.Messaging
{
	/// <summary>Writes the attribute value, a number of bytes, in B, KB, MB, GB or TB.</summary>
	internal class ReadableSizeFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "()]' desc='Writes the attribute value, a number of bytes, in B, KB, MB, GB or TB.'><ns prefix=Math name=http://schemas.example/formatters/math /><output desc='The size.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			double number = StringUtil.ParseDouble(value, 0.0);
			string[] units = new string[] { "B", "KB", "MB", "GB", "TB" };
			int unit = 0;
			while (Math.Abs(number) >= 1024.0 && unit < units.Length - 1)
			{
				number /= 1024.0;
				unit++;
			}
			return number.ToString(unit == 0 ? "0" : "0.##", CultureInfo.InvariantCulture) + " " + units[unit];
		}
	}
}
