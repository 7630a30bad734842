using System;
using System.IO;

namespace App.Messaging
{
	/// <summary>Returns truevalue when the path in the attribute value lies under the parent directory, and falsevalue otherwise.</summary>
	internal class IsChildFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "(parent[, truevalue, falsevalue])]' desc='Returns truevalue when the path in the attribute value lies under the parent directory, and falsevalue otherwise.'><ns prefix=File name=http://schemas.example/formatters/file /><output desc='truevalue or falsevalue.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			FormatterArgs.Require(this, args, 1);
			string parent = Path.GetFullPath(args[0]).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			return FormatterArgs.Choose(Path.GetFullPath(value).StartsWith(parent, StringComparison.OrdinalIgnoreCase), args, 1);
		}
	}
}
