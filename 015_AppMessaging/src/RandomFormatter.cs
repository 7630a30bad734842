using System;

namespace App.Messaging
{
	/// <summary>Returns a random integer between min (0 by default) and max (included, int.MaxValue - 1 by default).</summary>
	internal class RandomFormatter : ParameterlessFormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "([min, max])]' desc='Returns a random integer between min (0 by default) and max (included, int.MaxValue - 1 by default).'><ns prefix=Math name=http://schemas.example/formatters/math /><output desc='The random number.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			int min = (int)FormatterArgs.GetDouble(args, 0, 0.0);
			int max = (int)FormatterArgs.GetDouble(args, 1, int.MaxValue - 1);
			return StringUtil.IntToString(FormatterArgs.Random.Next(min, max + 1));
		}
	}
}
