using System;

namespace App.Messaging
{
	/// <summary>Returns a new GUID in the format given (D by default).</summary>
	internal class GuidFormatter : ParameterlessFormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "([format])]' desc='Returns a new GUID in the format given (D by default).'><ns prefix=String name=http://schemas.example/formatters/string /><output desc='The GUID.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			return Guid.NewGuid().ToString(FormatterArgs.Get(args, 0, "D"));
		}
	}
}
