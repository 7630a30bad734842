namespace App.Messaging
{
	/// <summary>
	/// Base of the formatters that work on one value: the first value given is formatted. An
	/// attribute that does not exist (a null value) is an error unless the formatter takes no
	/// value (ParameterlessFormatterBase).
	/// </summary>
	internal abstract class FormatterBase
	{
		public string GetValue(string[] values, string[] args)
		{
			string value = (values == null || values.Length == 0) ? null : values[0];
			if (value == null && RequiresValue())
				throw new MirorelException("mirorel:format", "The attribute does not exist.");
			return Format(value, args);
		}

		protected virtual bool RequiresValue()
		{
			return true;
		}

		public abstract string Format(string value, string[] args);
	}
}
