using System;

namespace App.Messaging
{
	/// <summary>Returns the name of the operating system the process runs on.</summary>
	internal class PlatformFormatter : ParameterlessFormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "()]' desc='Returns the name of the operating system the process runs on.'><ns prefix=String name=http://schemas.example/formatters/string /><output desc='The platform.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			return Environment.OSVersion.Platform.ToString();
		}
	}
}
