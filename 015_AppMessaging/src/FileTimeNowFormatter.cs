using System;
using System.Globalization;
using System.IO;

namespace App.Messaging
{
	/// <summary>Returns the current time as a Windows file time.</summary>
	internal class FileTimeNowFormatter : ParameterlessFormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "()]' desc='Returns the current time as a Windows file time.'><ns prefix=Date name=http://schemas.example/formatters/date /><output desc='The file time.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			return DateTime.Now.ToFileTime().ToString(CultureInfo.InvariantCulture);
		}
	}
}
