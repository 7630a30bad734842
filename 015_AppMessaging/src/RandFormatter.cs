using System;

namespace App.Messaging
{
	/// <summary>Returns a random number between 0 (included) and 1 (excluded).</summary>
	internal class RandFormatter : ParameterlessFormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "()]' desc='Returns a random number between 0 (included) and 1 (excluded).'><ns prefix=Math name=http://schemas.example/formatters/math /><output desc='The random number.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			return StringUtil.FormatDouble(FormatterArgs.Random.NextDouble());
		}
	}
}
