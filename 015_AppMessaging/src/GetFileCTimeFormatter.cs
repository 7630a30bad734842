using System;
using System.IO;

namespace App.Messaging
{
	/// <summary>Returns the creation time of the file named by the attribute value, in the output format (G by default).</summary>
	internal class GetFileCTimeFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "([outputformat])]' desc='Returns the creation time of the file named by the attribute value, in the output format (G by default).'><ns prefix=File name=http://schemas.example/formatters/file /><output desc='The time.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			return new DateValue(File.GetCreationTime(value)).Format(FormatterArgs.Get(args, 0, "G"));
		}
	}
}
