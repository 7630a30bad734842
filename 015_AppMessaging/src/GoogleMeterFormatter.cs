using System;

namespace App.Messaging
{
	/// <summary>Makes an image tag showing the attribute value (0 to 100) on a meter from the Google chart API, with the label and the size (200x100 by default).</summary>
	internal class GoogleMeterFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "([label, size])]' desc='Makes an image tag showing the attribute value (0 to 100) on a meter from the Google chart API, with the label and the size (200x100 by default).'><ns prefix=HTML name=http://schemas.example/formatters/html /><output desc='The HTML.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			return "<img src=\"https://chart.googleapis.com/chart?cht=gom&chs=" + FormatterArgs.Get(args, 1, "200x100") + "&chd=t:" + Uri.EscapeDataString(value) + "&chl=" + Uri.EscapeDataString(FormatterArgs.Get(args, 0, value)) + "\" />";
		}
	}
}
