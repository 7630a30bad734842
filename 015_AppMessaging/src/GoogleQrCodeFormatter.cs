using System;

namespace App.Messaging
{
	/// <summary>Makes an image tag showing the attribute value as a QR code from the Google chart API, of the size in pixels (150 by default).</summary>
	internal class GoogleQrCodeFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "([size])]' desc='Makes an image tag showing the attribute value as a QR code from the Google chart API, of the size in pixels (150 by default).'><ns prefix=HTML name=http://schemas.example/formatters/html /><output desc='The HTML.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			int size = (int)FormatterArgs.GetDouble(args, 0, 150.0);
			return "<img src=\"https://chart.googleapis.com/chart?cht=qr&chs=" + size + "x" + size + "&chl=" + Uri.EscapeDataString(value) + "\" />";
		}
	}
}
