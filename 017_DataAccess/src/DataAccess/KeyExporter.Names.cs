using System;

namespace DataAccess
{
	/// <summary>
	/// KeyExporter is ConfigTables' twin over the MessageBase elements. Its name table (Cache) and
	/// armour pattern (DsaWriter) are ConfigTables' own; the time, name-table and size helpers
	/// forward to ConfigTables, and the name parser and writer are ParseTree and RenderTree over
	/// NameSequence.
	/// </summary>
	internal sealed partial class KeyExporter
	{
		protected internal static MelmeTro.core.j2cs.JavaHashtable Cache = ConfigTables.LookupTable;

		public static PatternMatcher3 DsaWriter = new PatternMatcher3(ConfigTables.DefaultValue, 6);

		// DecryptBlock runs its decryptors one at a time under this lock.
		private static readonly object syncRoot = new object();

		public static DateTime ParseDate(int tag, string text)
		{
			return ConfigTables.ParseDate(tag, text);
		}

		public static string LookupValue(string text)
		{
			return ConfigTables.LookupValue(text);
		}

		public static string NormalizeValue(string text)
		{
			return ConfigTables.NormalizeValue(text);
		}

		public static int ComputePaddedLength(byte[] data)
		{
			return ConfigTables.PaddedLength(data);
		}

		// The key store reader's file read (status 2): a missing file gives no bytes.
		public static byte[] DecompressToBytes(string path)
		{
			return ConfigTables.ReadFileBytes(path);
		}

		/// <summary>
		/// Bytes as hex pairs, each followed by the separator, bytesPerLine to a line and each line
		/// indented (the key listings' form; KeyCodec.HexDump in 015).
		/// </summary>
		public static string FormatBytes(byte[] data, string indent, string separator, bool upperCase, int bytesPerLine, string lineBreak)
		{
			System.Text.StringBuilder text = new System.Text.StringBuilder();
			for (int index = 0; index < data.Length; index++)
			{
				if (index % bytesPerLine == 0)
				{
					text.Append(indent);
				}
				text.Append(data[index].ToString(upperCase ? "X2" : "x2")).Append(separator);
				if ((index + 1) % bytesPerLine == 0 && index + 1 < data.Length)
				{
					text.Append(lineBreak);
				}
			}
			return text.Append(lineBreak).ToString();
		}

		/// <summary>
		/// The extensions as the certificate's extension list: identifier, value, and critical only
		/// when the flag is present and not zero (as ConfigTables.ToJavaVector reads them).
		/// </summary>
		public static ItemList BuildResults(ValueBuilder extensions)
		{
			ItemList results = new ItemList();
			for (int i = 0; i < extensions.GetCount(); i++)
			{
				DataRow2 row = (DataRow2)extensions.GetChild(i);
				bool critical = row.Critical.IsEnabled() && row.Critical.Buffer[0] != 0;
				results.Add(new MaskedTextSettings(row.Identifier.Title, row.Value.Buffer, critical));
			}
			return results;
		}

		public static NameSequence ParseRecord(string text)
		{
			return ConfigTables.ParseTree(text);
		}

		public static string ToText(NameSequence names)
		{
			return ConfigTables.RenderTree(names);
		}

		/// <summary>
		/// The name as name=value pairs (ConfigTables.RenderTree); with reverse set the last
		/// relative name comes first (015's KeyCodec.FormatNameAttributes).
		/// </summary>
		public static string BuildString(NameSequence names, bool reverse)
		{
			string result = ResponseParser.DecodeStringAlternate(1, 333513043, 'w');
			int count = names.GetCount();
			for (int row = 0; row < count; row++)
			{
				TableWriter entries = (TableWriter)names.GetChild(reverse ? count - 1 - row : row);
				for (int column = 0; column < entries.GetCount(); column++)
				{
					ConverterSequence entry = (ConverterSequence)entries.GetChild(column);
					string name = entry.Primary.Title;
					string value;
					// Level 30 (a BMPString) is decoded with a named encoding, all others with the
					// default decoding.
					if (entry.Secondary.Length == 30)
					{
						value = StringDecoder.DecodeWithCharset(entry.Secondary.Buffer, ResponseParser.DecodeStringFromTable(0, 851941831, '\u0085'));
					}
					else
					{
						value = StringDecoder.DecodeDefault(entry.Secondary.Buffer);
					}
					if (IndexEncoder.IndexOfSequence<string, string>(value, nsoftware.IPWorks.ECertMgr.DecodeString(0, 0, 675265674), 521, 534) >= 0)
					{
						value = ConditionNormalizer2.ConcatOrReplace<string, string, string>(StringResolver.DecodeString(14L, null, 994163254, 0), value, StringResolver.DecodeString(15L, null, 994163253, 3), 'ĺ', 336);
					}
					if (LookupValue(name) != null)
					{
						name = LookupValue(name);
					}
					result = nsoftware.IPWorksSSH.ESExec.Concat(new string[] { result, result.Length > 0 ? ResponseParser.DecodeStringAlternate(5, 333517659, 'f') : ResponseParser.DecodeStringAlternate(0, 333513042, '\\'), name, ResponseParser.DecodeStringAlternate(2, 333513745, '\u000E'), value }, 658, 689);
				}
			}
			return result;
		}
	}
}
