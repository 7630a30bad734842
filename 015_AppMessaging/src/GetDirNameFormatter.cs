using System;
using System.IO;

namespace App.Messaging
{
	/// <summary>Returns the directory part of the path in the attribute value.</summary>
	internal class GetDirNameFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "()]' desc='Returns the directory part of the path in the attribute value.'><ns prefix=File name=http://schemas.example/formatters/file /><output desc='The directory.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			return Path.GetDirectoryName(value) ?? "";
		}
	}
}
