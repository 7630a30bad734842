using System;
using System.Text;
using System.IO;

namespace App.Messaging
{
	/// <summary>Replaces every character of the attribute value that a file name cannot hold with the replacement (an underscore by default).</summary>
	internal class ToFileNameFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "([replacement])]' desc='Replaces every character of the attribute value that a file name cannot hold with the replacement (an underscore by default).'><ns prefix=File name=http://schemas.example/formatters/file /><output desc='The file name.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			string replacement = FormatterArgs.Get(args, 0, "_");
			StringBuilder name = new StringBuilder();
			foreach (char character in value)
			{
				if (Array.IndexOf(Path.GetInvalidFileNameChars(), character) >= 0)
				{
					name.Append(replacement);
				}
				else
				{
					name.Append(character);
				}
			}
			return name.ToString();
		}
	}
}
