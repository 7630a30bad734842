using System;
using System.Text;

namespace App.Messaging
{
	/// <summary>Returns the SHA-1 hash of the attribute value (as UTF-8) in lower case hex.</summary>
	internal class Sha1HashFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "()]' desc='Returns the SHA-1 hash of the attribute value (as UTF-8) in lower case hex.'><ns prefix=String name=http://schemas.example/formatters/string /><output desc='The hash.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			using (System.Security.Cryptography.SHA1 hash = System.Security.Cryptography.SHA1.Create())
			{
				return FormatterArgs.Hex(hash.ComputeHash(Encoding.UTF8.GetBytes(value)));
			}
		}
	}
}
