using MelmeTro.core;

namespace MelmeTro.Formatters
{
	/// <summary>
	/// Base of the formatters that format one value: the first value given, null when none is
	/// given. A missing value is an error when the formatter requires one (as in
	/// App.Messaging.FormatterBase).
	/// </summary>
	public abstract class SingleValueFormatter : MIRORELFormatter
	{
		public string Format(string[] values, string[] parameters)
		{
			string value = values == null || values.Length == 0 ? null : values[0];
			if (value == null && RequiresValue())
			{
				throw new MIRORELException("mirorel:format", "The attribute does not exist.");
			}
			return Format(value, parameters);
		}

		protected virtual bool RequiresValue()
		{
			return false;
		}

		public abstract string Format(string value, string[] parameters);
	}
}
