using System;

namespace App.Messaging
{
	/// <summary>Joins the elements of the attribute array with the separator (a comma by default).</summary>
	internal class ImplodeFormatter : ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "([separator])]' desc='Joins the elements of the attribute array with the separator (a comma by default).'><ns prefix=Array name=http://schemas.example/formatters/array /><output desc='The joined string.'/></mirorel:info>";
		}

		public string GetValue(string[] values, string[] args)
		{
			return string.Join(FormatterArgs.Get(args, 0, ","), values);
		}
	}
}
