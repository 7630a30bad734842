using System;
using System.Text;

namespace App.Messaging
{
	/// <summary>Returns random letters and digits, 8 by default.</summary>
	internal class RandomTextFormatter : ParameterlessFormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "([length])]' desc='Returns random letters and digits, 8 by default.'><ns prefix=String name=http://schemas.example/formatters/string /><output desc='The random text.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			int length = (int)FormatterArgs.GetDouble(args, 0, 8.0);
			const string characters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
			StringBuilder text = new StringBuilder();
			for (int index = 0; index < length; index++)
			{
				text.Append(characters[FormatterArgs.Random.Next(characters.Length)]);
			}
			return text.ToString();
		}
	}
}
