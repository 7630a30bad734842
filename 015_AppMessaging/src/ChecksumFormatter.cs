using System;
using System.Text;

namespace App.Messaging
{
	/// <summary>Returns the CRC-32 of the attribute value (as UTF-8) in lower case hex.</summary>
	internal class ChecksumFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "()]' desc='Returns the CRC-32 of the attribute value (as UTF-8) in lower case hex.'><ns prefix=String name=http://schemas.example/formatters/string /><output desc='The checksum.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			byte[] data = Encoding.UTF8.GetBytes(value);
			Crc32 crc = new Crc32();
			crc.Update(data, 0, data.Length);
			return FormatterArgs.Hex(crc.GetValueBytes());
		}
	}
}
