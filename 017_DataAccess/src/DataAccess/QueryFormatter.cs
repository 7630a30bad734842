using System;
using System.Runtime.InteropServices;

namespace DataAccess
{
	[Serializable]
	internal sealed partial class QueryFormatter : BufferedWriter
	{
		[StructLayout(LayoutKind.Auto)]
		internal struct ItemBuffer
		{
			internal MelmeTro.core.j2cs.JavaArrayList<string> Items;
		}

		public QueryFormatter()
		{
		}

		static QueryFormatter()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public override string Describe()
		{
			string msgId = ReturnValueCommand.DecodeTableEntry(1079493943, 22, 7, 9L);
			return msgId as string;
		}

		public string AppendFormatted(string command, params object[] values)
		{
			string entered = Enter(MelmeTro.core.Utilities.ToLowerCaseInvariant(command));
			// The lowered command is passed to Enter, but the original casing is what gets written
			// before the entered value.
			Output.Append(command).Append(ReturnValueCommand.DecodeTableEntry(1079453766, 25, 1, 0L)).Append(entered).Append(DaemonDataSourceFactory.ResolveName('È', 3, 1485143610, typeof(ModuleLoader)));
			AppendValues(command, values);
			return entered;
		}

		public BufferedWriter AppendValues(string command, params object[] values)
		{
			// The leading text is skipped only when the command matches one of two decoded
			// keywords; every other command gets it.
			if (!SmpSessionTable.KeysEqual<string, string>(command, ResponseParser.DecodeStringFromTable(1, 851948416, '\u0017'), '̫', 'ͅ')
				&& !SmpSessionTable.KeysEqual<string, string>(command, nsoftware.IPWorks.ECertMgr.DecodeText(7, 5, 675280763), 'ɱ', 'ȟ'))
			{
				Output.Append(DaemonDataSourceFactory.ResolveName('\u0018', 5, 1485126909, typeof(MelmeTro.core.HTTPReceiver)));
			}
			Output.Append(command).Append(ReturnValueCommand.DecodeTableEntry(1079457837, 26, 0, 13L));

			// A null or empty value list still writes the command and the closing text, just with
			// nothing between them.
			if (values != null && values.Length > 0)
			{
				for (int index = 0; index < values.Length; index++)
				{
					// The separator goes before every value but the first, so three values yield
					// two separators.
					if (index > 0)
					{
						Output.Append(ResponseParser.DecodeStringAlternate(0, 333517662, 'a'));
					}

					object value = values[index];
					// Null is checked first because the type tests below would all fail on it and
					// fall through to a raw append.
					if (value == null)
					{
						Output.Append(ResponseParser.DecodeStringFromTable(0, 851952760, 'è'));
					}
					else if (value is string || value is PathTokenizer)
					{
						string text = ValueConverter.GetValueOr<object>(value, 135, '°');
						// Two decoded keywords are written through Append2 instead of
						// AppendTagged, so they are emitted unlike ordinary text.
						if (SmpSessionTable.KeysEqual<string, string>(text, MelmeTro.core.MIMEPart.DecodeText(null, 2, '\u0096', 278984384), '̡', '\u034F')
							|| SmpSessionTable.KeysEqual<string, string>(text, DaemonDataSourceFactory.ResolveName('û', 2, 1485126901, typeof(BufferedStream)), 'Ş', 'İ'))
						{
							Append2(ValueConverter.GetValueOr<object>(value, 78, 'y'));
						}
						else
						{
							AppendTagged(ValueConverter.GetValueOr<object>(value, 999, 'ϐ'));
						}
					}
					else if (value is bool)
					{
						// Flags are converted to text and cleaned before writing, rather than
						// appended as the raw boolean.
						Append2(StringCleaner.Clean<string>(ValueConverter.GetValueOr<object>(value, 612, 'ɓ'), 'Ͼ', 'Ϥ'));
					}
					else if (value is DefaultOptions)
					{
						Append2(((DefaultOptions)value).DefaultPrefix);
					}
					else
					{
						// Any other type is appended as is, using its own string form.
						Output.Append(value);
					}
				}
			}

			// Closing text is always written, even when no values were given.
			Output.Append(MelmeTro.core.ConnectionOption.DecodeString(7, 1116023036, 6));
			return this;
		}
	}
}
