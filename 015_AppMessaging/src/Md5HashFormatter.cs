using System;
using System.Text;

namespace App.Messaging
{
	/// <summary>Returns the MD5 hash of the attribute value (as UTF-8) in lower case hex.</summary>
	internal class Md5HashFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "()]' desc='Returns the MD5 hash of the attribute value (as UTF-8) in lower case hex.'><ns prefix=String name=http://schemas.example/formatters/string /><output desc='The hash.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			using (System.Security.Cryptography.MD5 hash = System.Security.Cryptography.MD5.Create())
			{
				return FormatterArgs.Hex(hash.ComputeHash(Encoding.UTF8.GetBytes(value)));
			}
		}
	}
}
