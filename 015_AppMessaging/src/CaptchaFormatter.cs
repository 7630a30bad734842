using System;
using System.IO;

namespace App.Messaging
{
	/// <summary>Makes an image tag with the attribute value drawn as a distorted picture (a CAPTCHA), as a PNG data URL of the size (120x40 by default).</summary>
	internal class CaptchaFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "([width, height])]' desc='Makes an image tag with the attribute value drawn as a distorted picture (a CAPTCHA), as a PNG data URL of the size (120x40 by default).'><ns prefix=HTML name=http://schemas.example/formatters/html /><output desc='The HTML.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			int width = (int)FormatterArgs.GetDouble(args, 0, 120.0);
			int height = (int)FormatterArgs.GetDouble(args, 1, 40.0);
			using (System.Drawing.Bitmap image = new System.Drawing.Bitmap(width, height))
			{
				using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(image))
				using (System.Drawing.Font font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSerif, height / 2))
				{
					graphics.Clear(System.Drawing.Color.White);
					for (int line = 0; line < 8; line++)
					{
						graphics.DrawLine(System.Drawing.Pens.Gray, FormatterArgs.Random.Next(width), FormatterArgs.Random.Next(height), FormatterArgs.Random.Next(width), FormatterArgs.Random.Next(height));
					}
					for (int index = 0; index < value.Length; index++)
					{
						graphics.DrawString(value[index].ToString(), font, System.Drawing.Brushes.Black, index * width / Math.Max(1, value.Length), FormatterArgs.Random.Next(Math.Max(1, height / 3)));
					}
				}
				using (MemoryStream png = new MemoryStream())
				{
					image.Save(png, System.Drawing.Imaging.ImageFormat.Png);
					return "<img src=\"data:image/png;base64," + Convert.ToBase64String(png.ToArray()) + "\" />";
				}
			}
		}
	}
}
