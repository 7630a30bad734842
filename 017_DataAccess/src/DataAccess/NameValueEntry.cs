/*
 * Parses text made of name=value pairs into an ItemList of NameValueEntry objects and finds values
 * in such a list by name. SplitPairs scans the characters with a two-state loop and trims each
 * name and value with TrimRange. A second pass strips a marker from names and appends continuation
 * entries to the entry before them. A third pass runs PercentDecode on the values flagged in the
 * second pass. Each entry keeps its value and decode flag in a ReaderSettings object, plus an
 * optional charset and language taken from the value.
 */
namespace DataAccess
{
	internal sealed class NameValueEntry {
	private string name;

	private string charset;

	private string language;

	/// <summary>
	/// Holds the entry's value in Text and, in Flag, whether DecodeValue must percent-decode it.
	/// </summary>
	private Remote.Common.CoreReader.ReaderSettings settings;

	/// <summary>
	/// Characters accepted by ClassifyCharacter are dropped from both ends, then at most one quote
	/// from each end; a range that shrinks to nothing yields an empty string.
	/// </summary>
	private static string TrimRange(char[] chars, int start, int end, bool trimSpace, bool trimQuotes) {
		if (trimSpace)
		{
			while (start < chars.Length && TDS.Core.TDS_ENVCHANGE.ClassifyCharacter(chars[start], 574, 'ȯ'))
			{
				start++;
			}
			while (end > start && TDS.Core.TDS_ENVCHANGE.ClassifyCharacter(chars[end - 1], 254, 'ï'))
			{
				end--;
			}
		}
		if (trimQuotes && start < end)
		{
			if (chars[start] == '"')
			{
				start++;
			}
			if (start < end && chars[end - 1] == '"')
			{
				end--;
			}
		}
		return new string(chars, start, end - start);
	}

	/// <summary>
	/// Same as SplitPairs with ';' as the separator.
	/// </summary>
	public static ItemList ParseSegments(string a)
	{
		return SplitPairs(a, ';');
	}

	/// <summary>
	/// For example, the bytes "a%2Fb" come out as a, 0x2F, b, and the buffer turns them into text
	/// using the given encoding.
	/// </summary>
	private static string PercentDecode(string text, string encoding, string language) {
		byte[] bytes = StringDecoder.EncodeDefault(text);
		ByteBuffer7 buffer = new ByteBuffer7();
		buffer.SetEncoding(encoding);
		int index = 0;
		while (index < bytes.Length)
		{
			byte current = bytes[index++];
			// Each '%' takes the next two bytes as one hex byte when both exist; other bytes pass
			// through as they are.
			if (current == '%' && index + 1 < bytes.Length)
			{
				current = ArchiveReader2.ReadHexByte(bytes, index);
				index += 2;
			}
			buffer.WriteInt(current);
		}
		return buffer.GetAllText();
	}

	/// <summary>
	/// State 0 reads a name up to '='; a ';' seen first drops the pending text, so a name with no
	/// '=' is lost. State 1 reads the value up to a separator outside double quotes. For example,
	/// a=1;b="x;y" gives a and b, and b's value keeps the inner ';'.
	/// </summary>
	public static ItemList SplitPairs(string text, char separator) {
		ItemList list = new ItemList();
		int state = 0;
		int start = 0;
		int index = 0;
		string entryName = ResponseParser.DecodeStringAlternate(1, 333513043, '(');
		string entryValue = ResponseParser.DecodeStringAlternate(7, 333513045, '¿');
		bool inQuotes = false;
		char[] chars = new char[0];
		if (text != null && execmodel.ExistsExecutor.ParseOrLength<string>(text, '\u008E', 'º') > 0)
		{
			chars = prirolor.RedShiftDataAccess.ToCharArray<string>(text, 902, 1006) as char[];
			start = index = 0;
			for (; index < chars.Length; index++)
			{
				char current = chars[index];
				if (state == 0)
				{
					if (current == '=')
					{
						entryName = TrimRange(chars, start, index, true, false);
						start = index + 1;
						state = 1;
					}
					else if (current == ';')
					{
						start = index + 1;
					}
				}
				else if (state == 1)
				{
					if (current == '"')
					{
						inQuotes = !inQuotes;
					}
					else if (current == separator && !inQuotes)
					{
						entryValue = TrimRange(chars, start, index, true, true);
						list.AppendItem(new NameValueEntry(entryName, entryValue));
						start = index + 1;
						state = 0;
					}
				}
			}
			// A value that runs to the end of the text has no closing separator, so it is stored
			// here.
			if (state == 1)
			{
				entryValue = TrimRange(chars, start, index, true, true);
				list.AppendItem(new NameValueEntry(entryName, entryValue));
			}
		}

		string prefix = ResponseParser.DecodeStringAlternate(5, 333513047, 'w');
		NameValueEntry previous = null;
		for (int i = 0; i < list.CountItems(); i++)
		{
			NameValueEntry entry = (NameValueEntry)list.GetItem(i);
			string currentName = entry.GetName();
			string currentValue = entry.GetValue();
			int marker = IndexEncoder.IndexOfSequence<string, string>(currentName, ReturnValueCommand.DecodeTableEntry(1079440792, 14, 4, 1L), 41, 54);
			// A name carrying the marker starts a run: later entries whose names match prefix are
			// joined onto it.
			if (marker > 0)
			{
				prefix = StringDecoder.Substring(currentName, 0, marker + 1);
				previous = entry;
				entry.SetName(StringDecoder.Substring(currentName, 0, marker));
			}
			if (StringMatcher3.Matches<string, string>(currentName, ResponseParser.DecodeStringFromTable(2, 851956682, separator), 'ˑ', 'ʰ'))
			{
				if (marker < 0)
				{
					entry.SetName(StringDecoder.Substring(currentName, 0, execmodel.ExistsExecutor.ParseOrLength<string>(currentName, 'Ĳ', 'Ć') - 1));
				}
				int first = UploadSession.FindIndex<string>(currentValue, '\'', 0, 'ɕ', 581);
				int second = UploadSession.FindIndex<string>(currentValue, '\'', first + 1, 'ǲ', 482);
				// A value shaped like utf-8''abc, with a non-empty charset before the first
				// apostrophe and a second apostrophe after it, is split into charset, language and
				// the text after the second apostrophe, which is abc here.
				if (first > 0 && second > first)
				{
					string charsetText = StringDecoder.Substring(currentValue, 0, first);
					string languageText = StringDecoder.Substring(currentValue, first + 1, second);
					currentValue = StringDecoder.SubstringFrom(currentValue, second + 1);
					entry.charset = charsetText;
					entry.language = languageText;
				}
				// Decoding is deferred to the last loop so continuation pieces are joined before
				// any value is decoded.
				entry.settings.Flag = true;
				entry.SetValue(currentValue);
			}
			if (previous != null && marker < 0)
			{
				if (StringMatcher3.Matches<string, string>(currentName, prefix, 'Ϭ', 'Ό'))
				{
					previous.SetValue(QueryPreparationStatement.ConcatenateValues<string, string>(previous.GetValue(), currentValue, 749, 763));
					// Removing the entry shifts the next one into slot i, so i is stepped back to
					// examine it.
					list.RemoveIndex(i);
					i--;
				}
				else
				{
					previous = null;
					prefix = ResponseParser.DecodeStringAlternate(1, 333513043, separator);
					// The run has ended, so this entry is examined again with previous cleared and
					// cannot be joined by mistake.
					i--;
				}
			}
		}

		for (int i = 0; i < list.CountItems(); i++)
		{
			NameValueEntry entry = (NameValueEntry)list.GetItem(i);
			if (entry.settings.Flag)
			{
				entry.DecodeValue();
			}
		}
		return list;
	}

	/// <summary>
	/// Matching ignores case and stops at the first hit.
	/// </summary>
	public static bool ContainsKey(ItemList a, string b) {
		for (int i = 0; i < a.CountItems(); i++)
		{
			NameValueEntry entry = (NameValueEntry)a.GetItem(i);
			if (entry.MatchesName(b))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// With duplicate names the first entry wins; when nothing matches, a fixed decoded string is
	/// returned.
	/// </summary>
	public static string LookupValue(ItemList a, string b) {
		for (int i = 0; i < a.CountItems(); i++)
		{
			NameValueEntry entry = (NameValueEntry)a.GetItem(i);
			if (entry.MatchesName(b))
			{
				return entry.GetValue();
			}
		}
		return ResponseParser.DecodeStringAlternate(7, 333513045, '¼');
	}

	/// <summary>
	/// The defaults set first are overwritten at once by the arguments, and Flag starts false, so a
	/// new entry is never decoded unless the parser flags it.
	/// </summary>
	public NameValueEntry(string a, string b) {
		settings = new Remote.Common.CoreReader.ReaderSettings();
		name = ResponseParser.DecodeStringAlternate(2, 333513040, 'ã');
		settings.Text = ResponseParser.DecodeStringAlternate(3, 333513041, 'H');
		settings.Flag = false;
		name = a;
		settings.Text = b;
	}

	public void SetName(string a) {
		name = a;
	}

	public string GetName() {
		return name;
	}

	public void SetValue(string a) {
		settings.Text = a;
	}

	public string GetValue() {
		return settings.Text;
	}

	public bool MatchesName(string a) {
		return StringDecoder.EqualsIgnoreCase(a, name);
	}

	public override string ToString() {
		return EvdeFen.Functions.MINUTE.Concat4<string, string, string, string>(name, ResponseParser.DecodeStringFromTable(0, 851954674, '`'), settings.Text, StringResolver.DecodeString(13L, null, 994163253, 3), '*', '6');
	}

	private void DecodeValue() {
		if (settings.Flag)
		{
			settings.Text = PercentDecode(settings.Text, charset, language);
		}
	}

	/// <summary>
	/// Runs once, before the type is first used.
	/// </summary>
	static NameValueEntry() {
		QueryNormalizer2.RegisterResourceResolver();
	}

	internal sealed class TableBinding {
		internal execmodel.IDataAccessExt DataAccess;

		internal EvdeFen.Sql.SqlTable Table;

		internal TableBinding() {
		}
	}

	internal sealed class ScanRange {
		internal BTreeCore Tokens;

		internal int Start;

		internal int Length;

		internal ScanRange() {
		}
	}
}

}
