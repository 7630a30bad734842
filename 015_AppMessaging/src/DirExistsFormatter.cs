using System;
using System.IO;

namespace App.Messaging
{
	/// <summary>Returns truevalue when the directory named by the attribute value exists, and falsevalue otherwise.</summary>
	internal class DirExistsFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "([truevalue, falsevalue])]' desc='Returns truevalue when the directory named by the attribute value exists, and falsevalue otherwise.'><ns prefix=File name=http://schemas.example/formatters/file /><output desc='truevalue or falsevalue.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			return FormatterArgs.Choose(Directory.Exists(value), args, 0);
		}
	}
}
