namespace DataAccess
{
	internal sealed partial class QueryBuilder : CommandBase2
	{
		public void FireEndPrefixMapping(string str)
		{
		}

		public void FireError(int code, string str)
		{
		}

		public void FireEvalEntity(string name, string[] args)
		{
		}

		public void FireIgnorableWhitespace(string str)
		{
		}

		public void FireMeta(string str)
		{
		}

		public void FirePI(string str)
		{
		}

		public void FireSpecialSection(string sectionType, string str)
		{
		}

		public void FireStartElement(string name, string localName, string qname, bool hasAttributes)
		{
		}

		public void FireStartPrefixMapping(string str, string str1)
		{
		}

		/// <summary>
		/// Builds the connection text in a fixed order: opening piece, password, host name, then
		/// the extra parameters and the connection name only when set. Each piece is appended onto
		/// the one before it, so changing the order changes the output.
		/// </summary>
		private string BuildFormattedValue(SessionOptions options)
		{
			string result = ResponseParser.Encode(8, 333513050, 'Þ');
			result = string.Concat(new string[]
			{
				result,
				ReturnValueCommand.CreateSized(1079453761, 25, 6, 4L),
				this.FormatItem(options.Password),
				options.HostName,
				DaemonDataSourceFactory.ResolveName('Å', 7, 1485138575, typeof(BatchQueryCommand))
			});

			// A null list and an empty list are both skipped here, so no empty parameter group is
			// written.
			if (options.ExtraParameters != null && options.ExtraParameters.Size() > 0)
			{
				result = string.Concat(result, ReturnValueCommand.CreateSized(1079453767, 25, 0, 13L), this.FormatItem(ResponseParser.Encode(8, 333513050, 'Õ')), TDS.Core.TDS_Token.DecodeCachedString(typeof(ArgumentHolder), 2, 1094186665));
				for (int i = 0; i < options.ExtraParameters.Size(); i++)
				{
					// The separator goes only between items, never before the first one, so a
					// single item is written without it.
					if (i != 0)
						result = QueryPreparationStatement.ConcatenateValues<string, string>(result, ResponseParser.Encode(2, 333517660, '\\'), 783, 793);
					result = QueryPreparationStatement.ConcatenateValues<string, string>(result, (string)options.ExtraParameters.ElementAt(i), 223, 201);
				}
				result = QueryPreparationStatement.ConcatenateValues<string, string>(result, DaemonDataSourceFactory.ResolveName('\t', 2, 1485138570, typeof(MelmeTro.core.SpecialFolders)), 120, 110);
			}

			// The connection name is left out only when it is null; an empty string is still
			// appended.
			if (options.ConnectionName != null)
			{
				result = string.Concat(new string[]
				{
					result,
					ReturnValueCommand.CreateSized(1079453765, 23, 2, 3L),
					this.FormatItem(ResponseParser.Encode(2, 333513040, 'v')),
					ReturnValueCommand.CreateSized(1079498189, 26, 4, 12L),
					options.ConnectionName,
					DaemonDataSourceFactory.ResolveName('|', 4, 1485138572, typeof(AesProvider))
				});
			}

			return result;
		}

		/// <summary>
		/// Wraps the value between a fixed prefix and suffix. A null value adds nothing between
		/// them, because string.Concat treats null as empty.
		/// </summary>
		private string FormatItem(string value)
		{
			string prefix = MelmeTro.Formatters.toitalic.Decode(991535698, '@', 1);
			return QueryPreparationStatement.ConcatenateValues<string, string>(string.Concat(prefix, value), MelmeTro.Formatters.toitalic.Decode(991530519, '\u008D', 7), 331, 349);
		}

		public string GetName()
		{
			return LastKey;
		}

		public string GetValue()
		{
			return Category;
		}
	}
}
