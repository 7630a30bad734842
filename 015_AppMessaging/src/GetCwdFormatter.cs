using System;

namespace App.Messaging
{
	/// <summary>Returns the current directory of the process.</summary>
	internal class GetCwdFormatter : ParameterlessFormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "()]' desc='Returns the current directory of the process.'><ns prefix=File name=http://schemas.example/formatters/file /><output desc='The directory.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			return Environment.CurrentDirectory;
		}
	}
}
