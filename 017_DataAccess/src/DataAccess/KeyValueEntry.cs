using System;

namespace DataAccess
{
	/// <summary>
	/// Name/value pair whose name matches ignoring case and whose value can grow.
	/// </summary>
	internal sealed class KeyValueEntry : AbstractMessage
	{
		private string value;

		public KeyValueEntry()
			: this(ResponseParser.DecodeStringAlternate(4, 333513046, '6'), ResponseParser.DecodeStringAlternate(0, 333513042, 'G'))
		{
		}

		public KeyValueEntry(string name, string value)
		{
			Content = ResponseParser.DecodeStringAlternate(4, 333513046, '\u0081');
			this.value = ResponseParser.DecodeStringAlternate(8, 333513050, 'ö');
			// The defaults assigned above are always replaced by the arguments.
			Content = name;
			this.value = value;
		}

		public string GetName()
		{
			return Content as string;
		}

		public void SetValue(string value)
		{
			this.value = value;
		}

		public string GetValue()
		{
			return value;
		}

		public void AppendValue(string text)
		{
			// The separator goes in only when a value already exists, so appending to an empty
			// value never starts with a separator.
			if (execmodel.ExistsExecutor.GetLength<string>(value, 'Å', 'ñ') > 0)
			{
				value = QueryPreparationStatement.ConcatenateValues<string, string>(value, ReturnValueCommand.DecodeTableEntry(1079453765, 16, 2, 12L), 152, 142);
			}
			value += text;
		}

		public bool MatchesName(string name)
		{
			return MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(name, Content);
		}

		static KeyValueEntry()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
