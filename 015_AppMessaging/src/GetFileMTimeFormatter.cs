using System;
using System.IO;

namespace App.Messaging
{
	/// <summary>Returns the time the file named by the attribute value was last written, in the output format (G by default).</summary>
	internal class GetFileMTimeFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "([outputformat])]' desc='Returns the time the file named by the attribute value was last written, in the output format (G by default).'><ns prefix=File name=http://schemas.example/formatters/file /><output desc='The time.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			return new DateValue(File.GetLastWriteTime(value)).Format(FormatterArgs.Get(args, 0, "G"));
		}
	}
}
