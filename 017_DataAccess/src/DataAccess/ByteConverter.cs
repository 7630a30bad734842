/*
 * Static helpers convert between strings, byte arrays and integers: null-tolerant copying and
 * clamped slicing, big- and little-endian packing, encoding lookup by name with alias resolution,
 * delimiter splitting, and keyed or line-length transforms that each configure a fresh
 * ArchiveReader2, pump it and read back its output. LoadBytesWithOptions wraps a payload between a
 * header and a footer built from a label, and ReadAllBytesFromFile finds a payload between label
 * markers, falling back to treating the input as a file path. Many byte paths meet at DecodeText,
 * EncodeUtf8Bytes and LoadDefaultBytes, so changing the default encoding changes all of them. The
 * static fields are filled once by the static constructor. Failures inside the helpers are mostly
 * turned into ProtocolException or into ProtocolDefaults.EmptyBytes, depending on the method.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using MelmeTro.core.j2cs;

namespace DataAccess
{
  internal class ByteConverter : ProtocolDefaults
  {
    /// <summary>
    /// Filled once by the static constructor from LoadDefaultBytes; the field stays internal and
    /// writable, so any later assignment replaces the value for every user of the class.
    /// </summary>
    internal static byte[] SeedBytes;
    internal static byte[] FallbackBytes;
    /// <summary>
    /// Holds the four names decoded in the static constructor, in that order.
    /// </summary>
    internal static string[] LookupNames;
    internal JavaVector Items;

    /// <summary>
    /// Returns the same instance when it is not null, so callers never receive null; only null is
    /// replaced with the decoded default string.
    /// </summary>
    public static string EnsureText(string text)
    {
      if (text == null)
        return ResponseParser.DecodeStringAlternate(1, 333513043, '\u009C');
      return text;
    }

    /// <summary>
    /// Passes the same array through without copying; null becomes the shared
    /// ProtocolDefaults.EmptyBytes, so callers must not write into the result.
    /// </summary>
    public static byte[] EnsureBytes(byte[] data)
    {
      if (data == null)
        return ProtocolDefaults.EmptyBytes;
      return data;
    }

    /// <summary>
    /// Unlike EnsureBytes, a non-null input always yields a new array of the same length, so the
    /// caller can change the copy without touching the source.
    /// </summary>
    public static byte[] CopyBytes(byte[] data)
    {
      if (data == null)
        return ProtocolDefaults.EmptyBytes;
      return CopyRange(data, 0, data.Length);
    }

    /// <summary>
    /// Clamps the range instead of throwing. Example with a 10-byte array: offset -3 becomes 0;
    /// offset 12 becomes 10 and the count then drops to 0; offset 8 with count 5 copies only the 2
    /// bytes that remain.
    /// </summary>
    public static byte[] SliceBytes(byte[] data, int offset, int count)
    {
      if (data == null)
        return ProtocolDefaults.EmptyBytes;
      if (offset < 0)
        offset = 0;
      if (offset > data.Length)
        offset = data.Length;
      if (count < 0)
        count = 0;
      if (offset + count > data.Length)
        count = data.Length - offset;
      return CopyRange(data, offset, count);
    }

    /// <summary>
    /// Assumes the range is already valid; the public callers either clamp it first or pass the
    /// whole array.
    /// </summary>
    private static byte[] CopyRange(byte[] data, int offset, int count)
    {
      byte[] result = new byte[count];
      NetworkHelper.CopyBytes(data, offset, result, 0, count);
      return result;
    }

    /// <summary>
    /// Decodes the bytes with the default encoding, then turns that text back into bytes through
    /// TextToBytes. ReadAllBytesFromFile uses this on payloads that have no byte above 127.
    /// </summary>
    internal static byte[] ReencodeText(byte[] data) => TextToBytes(DecodeText(data));

    internal static byte[] TextToBytes(string text) => execmodel.OrSlice.ConvertBase64ToBytes<string>(text, 183, 134);

    internal static byte[] TransformAll(byte[] data) => TransformWithFlag(data, true);

    /// <summary>
    /// Passes data.Length without a null check, so a null array throws here rather than returning
    /// EmptyBytes.
    /// </summary>
    internal static byte[] TransformWithFlag(byte[] data, bool endOfInput) => TransformSpan(data, 0, data.Length, endOfInput);

    internal static string BytesToText(byte[] data) => DecodeText(TransformRange(data, 0, data.Length));

    internal static byte[] TransformRange(byte[] data, int offset, int count) => TransformSpan(data, offset, count, true);

    /// <summary>
    /// Fixes the line length at 76; LoadBytesWithOptions pumps the same kind of writer with 72 by
    /// default.
    /// </summary>
    internal static byte[] TransformSpan(byte[] data, int offset, int count, bool endOfInput) => TransformSpanMode(data, offset, count, endOfInput, 76);

    /// <summary>
    /// Configures a new ArchiveReader2 in a fixed order: flags, then input segment, position 1,
    /// buffer size, and only then PumpWorker. The result is read back through GetStopRequested. An
    /// AppException while pumping yields EmptyBytes instead of propagating, so an empty result
    /// cannot be told apart from empty input.
    /// </summary>
    internal static byte[] TransformSpanMode(byte[] data, int offset, int count, bool endOfInput, int lineLength)
    {
      ArchiveReader2 writer = new ArchiveReader2(null, new object());
      writer.SetFinalFlag(endOfInput);
      writer.SetFinalBlock(false);
      writer.StoreSegment(data, offset, count);
      writer.SetPosition(1);
      writer.SetBufferSize(lineLength);
      try
      {
        writer.PumpWorker();
      }
      catch (AppException)
      {
        return ProtocolDefaults.EmptyBytes;
      }
      return writer.GetStopRequested();
    }

    /// <summary>
    /// Text goes through the default encoding on both sides of the keyed run. UnscrambleTextWithKey
    /// below uses a different encoder on the way in and drops one trailing zero byte on the way
    /// out, so the two methods are not mirror images of each other.
    /// </summary>
    internal static string ScrambleTextWithKey(int key, string text) => DecodeText(XorBytesWithKey(key, EncodeUtf8Bytes(text)));

    internal static string UnscrambleTextWithKey(int key, string text) => DecodeTrimmedText(XorBytesWithKey(key, EncodeAsciiBytes(text)));

    internal static byte[] XorBytesWithKey(int key, byte[] data) => RunKeyedStream(key, data, 0, data.Length);

    /// <summary>
    /// Uses a different writer sequence from RunKeyedStreamMode: StoreOutput instead of
    /// StoreSegment, GetKeepAlive instead of PumpWorker, and GetActive for the result. The key is
    /// handed to SetPosition, where TransformSpanMode passes the constant 1. AppException again
    /// maps to EmptyBytes.
    /// </summary>
    internal static byte[] RunKeyedStream(int key, byte[] data, int offset, int count)
    {
      ArchiveReader2 writer = new ArchiveReader2(null, new object());
      writer.SetActive5(false);
      writer.StoreOutput(data, offset, count);
      writer.SetPosition(key);
      try
      {
        writer.GetKeepAlive();
      }
      catch (AppException)
      {
        return ProtocolDefaults.EmptyBytes;
      }
      return writer.GetActive();
    }

    public static string DecodeKeyedText(int key, string text) => DecodeText(ApplyKeyedBytes(key, EncodeUtf8Bytes(text)));

    internal static string ReadKeyedText(int key, string text) => DecodeTrimmedText(ApplyKeyedBytes(key, EncodeAsciiBytes(text)));

    /// <summary>
    /// Same decode as DecodeKeyedText, but the decoded text is then joined with two resolved
    /// strings through Concat, so the result is always longer than the plain decode.
    /// </summary>
    internal static string ReadKeyedTextChecked(int key, string text)
    {
      string decoded = DecodeText(ApplyKeyedBytes(key, EncodeUtf8Bytes(text)));
      return execmodel.CompilationResult.TargetRankComparator.Concat<string, string, string>(decoded, DaemonDataSourceFactory.ResolveName('\u0002', 6, 1485138184, typeof(SmimeCipherStream)), ResponseParser.DecodeStringAlternate(6, 333513044, 'ñ'), 879, 874);
    }

    internal static byte[] ApplyKeyedBytes(int key, byte[] data) => RunKeyedStreamMode(key, data, 0, data.Length, false);

    internal static byte[] ApplyKeyedBytesFlagged(int key, byte[] data, bool lowercase) => RunKeyedStreamMode(key, data, 0, data.Length, lowercase);

    internal static byte[] ApplyKeyedRange(int key, byte[] data, int offset, int count) => RunKeyedStreamMode(key, data, offset, count, false);

    /// <summary>
    /// The lowercase flag is passed to SetFinalBlock, and the key goes to SetPosition;
    /// FormatLongAsText uses key 8. The writer is pumped under the same AppException-to-EmptyBytes
    /// rule as the other transform runners.
    /// </summary>
    internal static byte[] RunKeyedStreamMode(int key, byte[] data, int offset, int count, bool lowercase)
    {
      ArchiveReader2 writer = new ArchiveReader2(null, new object());
      writer.SetIsLocked(false);
      writer.SetFinalBlock(lowercase);
      writer.StoreSegment(data, offset, count);
      writer.SetPosition(key);
      try
      {
        writer.PumpWorker();
      }
      catch (AppException)
      {
        return ProtocolDefaults.EmptyBytes;
      }
      return writer.GetStopRequested();
    }

    /// <summary>
    /// Packs up to four bytes into an int. Little-endian example: bytes 34 12 (hex) give 0x1234
    /// because byte i is shifted by 8*i. Big-endian example: bytes 12 34 give 0x1234 by shifting
    /// left before each OR. With more than four bytes, the big-endian loop keeps only the last
    /// four. The &amp; 255 masks each byte to its unsigned value.
    /// </summary>
    internal static int ReadVarInt(byte[] data, int offset, int count, bool littleEndian)
    {
      int result = 0;
      if (littleEndian)
      {
        for (int index = 0; index < count; index++)
          result |= (data[offset++] & 255) << 8 * index;
      }
      else
      {
        while (count-- > 0)
          result = result << 8 | data[offset++] & 255;
      }
      return result;
    }

    internal static int ReadVarIntRange(byte[] data, int offset, int count) => ReadVarInt(data, offset, count, false);

    /// <summary>
    /// Any failure, from the helpers or from the parse itself, is rethrown as ProtocolException
    /// code 202. The message joins a table string with ProtocolException.FormatException of the
    /// cause.
    /// </summary>
    internal static int ParseInt(string text)
    {
      try
      {
        return execmodel.ExistsExecutor.Evaluate<string>(EvdeFen.Functions.UPPER.Apply<string>(text, 81, 17), 'ʇ', 'ʲ');
      }
      catch (Exception ex)
      {
        string message = QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.DecodeStringFromTable(1, 851946205, 'Ë'), ProtocolException.FormatException(ex), 944, 934);
        throw new ProtocolException(202, message);
      }
    }

    /// <summary>
    /// Writes the fewest little-endian bytes that hold the value. The mask walks down from the top
    /// byte while that byte is zero. Example: 0x1234 drops two zero bytes and gives 34 12 (hex).
    /// Zero still yields one byte, and a negative value keeps all four because its top byte is set.
    /// </summary>
    internal static byte[] IntToBytes(int value)
    {
      int length = 4;
      uint mask = 4278190080u;
      while (length > 1 && (mask & (uint)value) == 0)
      {
        length--;
        mask >>= 8;
      }
      byte[] result = new byte[length];
      for (int index = 0; index < length; index++)
      {
        result[index] = (byte)value;
        value >>= 8;
      }
      return result;
    }

    /// <summary>
    /// Big-endian with a fixed width: the last array slot gets the lowest byte. The width first
    /// goes through ComputeSlot with 4. Example: value 0x0102 at width 2 gives 01 02.
    /// </summary>
    internal static byte[] IntToFixedBytes(int value, int length)
    {
      length = TableBuilder.ComputeSlot(length, 4, 425, 'ǈ');
      byte[] result = new byte[length];
      int index = 0;
      while (index < length)
      {
        result[length - index++ - 1] = (byte)(value & 255);
        value >>= 8;
      }
      return result;
    }

    /// <summary>
    /// The formatted text takes one of three branches by the Evaluate result: above 2, its first
    /// two characters are kept; exactly 2, it is returned as is; below 2, a decoded prefix built
    /// from the value is placed in front. Any exception becomes ProtocolException code 202.
    /// </summary>
    internal static string IntToHexString(int value)
    {
      string result;
      try
      {
        string text = MelmeTro.core.InfoConsts.ToUpperText<string>(FormatTimeText(value), 540, 'ȥ');
        if (execmodel.ExistsExecutor.Evaluate<string>(text, 'ɷ', 'Ƀ') > 2)
          result = Converter.GetSubstring(text, 0, 2);
        else if (execmodel.ExistsExecutor.Evaluate<string>(text, '͉', 'ͽ') >= 2)
          result = text;
        else
          result = QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.ConnectionOption.DecodeString(value, 1116023733, 5), text, 355, 373);
      }
      catch (Exception)
      {
        throw new ProtocolException(202, ResponseParser.DecodeStringFromTable(2, 851946212, 'Ü'));
      }
      return result;
    }

    internal static string BytesToTrimmedString(byte[] data) => BuildTextFromBytes(data, ReturnValueCommand.DecodeTableEntry(1079453763, 30, 4, 7L));

    /// <summary>
    /// Each byte goes through IntToHexString, and the separator goes only between items. Three
    /// bytes give three pieces and two separators, and an empty array gives empty buffer text. Null
    /// returns a decoded constant instead of throwing.
    /// </summary>
    internal static string BuildTextFromBytes(byte[] data, string separator)
    {
      if (data == null)
        return ResponseParser.DecodeStringAlternate(0, 333513042, 'Ô');
      ByteBuffer buffer = new ByteBuffer();
      for (int index = 0; index < data.Length; index++)
      {
        buffer.Append(IntToHexString(data[index]));
        if (index < data.Length - 1)
          buffer.Append(separator);
      }
      return ObjectHelper.ToText<object>(buffer, 83, 'd');
    }

    /// <summary>
    /// Runs ReadAllBytesFromFile with a fixed label, so the result is the payload between that
    /// label's markers, or the processed input when no marker is found.
    /// </summary>
    public static byte[] ProtectBytes(byte[] data) => ReadAllBytesFromFile(data, ResponseParser.DecodeStringFromTable(0, 851946226, 'l'));

    internal static byte[] LoadBytesFromSource(byte[] data, string label) => LoadBytesWithLimit(data, label, 5);

    internal static byte[] LoadBytesWithLimit(byte[] data, string label, int dashCount) => LoadBytesWithFallback(data, label, dashCount, ResponseParser.DecodeStringAlternate(4, 333513046, 'û'));

    internal static byte[] LoadBytesWithFallback(byte[] data, string label, int dashCount, string separator) => LoadBytesWithOptions(data, label, dashCount, 72, separator);

    /// <summary>
    /// Null or empty data returns EmptyBytes with no header or footer. dashes gets dashCount
    /// hyphens and padding gets 5 - dashCount spaces. For example, dashCount 3 gives 3 hyphens and
    /// 2 spaces, and the default 5 gives no padding spaces. The output is header, separator, data,
    /// an optional CRLF, then footer.
    /// </summary>
    internal static byte[] LoadBytesWithOptions(byte[] data, string label, int dashCount, int lineLength, string separator)
    {
      if (data == null || data.Length == 0)
        return ProtocolDefaults.EmptyBytes;
      // A null separator gets a default. A non-empty one that does not match the resolved string
      // gets a suffix added, so callers may pass it without that suffix.
      if (separator == null)
        separator = ResponseParser.DecodeStringAlternate(3, 333513041, '`');
      else if (execmodel.ExistsExecutor.Evaluate<string>(separator, 'Ξ', 'Ϊ') > 0 && !StringMatcher3.Matches<string, string>(separator, DaemonDataSourceFactory.ResolveName('\u0091', 3, 1485138189, typeof(RecordReader)), 'ɖ', 'ȷ'))
        separator = QueryPreparationStatement.ConcatenateValues<string, string>(separator, DaemonDataSourceFactory.ResolveName('ì', 4, 1485138186, typeof(MelmeTro.core.LangDictionary)), 361, 383);
      string dashes = ResponseParser.DecodeStringAlternate(1, 333513043, '¾');
      string padding = ResponseParser.DecodeStringAlternate(1, 333513043, ';');
      int index;
      for (index = 0; index < dashCount; index++)
        dashes = MelmeTro.core.SQLBrokerSettingsBuilder.AppendValue<object, object>(dashes, '-', 'Ǻ', 424);
      for (index = dashCount; index < 5; index++)
        padding = MelmeTro.core.SQLBrokerSettingsBuilder.AppendValue<object, object>(padding, ' ', '̂', 848);
      string[] parts = new string[7]
      {
        dashes,
        padding,
        StringResolver.DecodeString(3L, null, 994126792, 6),
        MelmeTro.core.InfoConsts.ToUpperText<string>(label, 354, 'ś'),
        padding,
        dashes,
        DaemonDataSourceFactory.ResolveName('ÿ', 4, 1485138186, typeof(EvdeFen.Sql.ISqlExprEvaluator))
      };
      byte[] header = LoadDefaultBytes(nsoftware.IPWorksSSH.ESExec.JoinAll(parts, 902, 933));
      parts = new string[7]
      {
        dashes,
        padding,
        ReturnValueCommand.DecodeTableEntry(1079389856, 27, 0, 9L),
        MelmeTro.core.InfoConsts.ToUpperText<string>(label, 72, 'q'),
        padding,
        dashes,
        DaemonDataSourceFactory.ResolveName('#', 6, 1485138184, typeof(SqlAssignment))
      };
      byte[] footer = LoadDefaultBytes(nsoftware.IPWorksSSH.ESExec.JoinAll(parts, 331, 360));
      // Despite its name, IsAsciiBytes returns true when it finds a byte above 127. Only then is
      // the data pumped through a writer with the given line length. Unlike TransformSpanMode,
      // there is no try here, so an AppException reaches the caller.
      if (IsAsciiBytes(data))
      {
        ArchiveReader2 writer = new ArchiveReader2(null, new object());
        writer.StoreSegment(data, 0, data.Length);
        writer.SetPosition(1);
        writer.SetBufferSize(lineLength);
        writer.PumpWorker();
        data = writer.GetStopRequested();
      }
      // A CRLF is added only when the data does not already end with one, so the footer always
      // starts on its own line without producing a blank line.
      byte[] lineEnd = ByteBuffer2.EndsWithBytes(data, ProtocolDefaults.CrLfBytes) ? ProtocolDefaults.EmptyBytes : ProtocolDefaults.CrLfBytes;
      return new ByteBuffer2().SetBytes(header).SetTextBytes(separator).SetBytes(data).SetBytes(lineEnd).SetBytes(footer).ToArray();
    }

    /// <summary>
    /// Scans only the first limit bytes, with limit computed by ComputeSlot from 5000 and the array
    /// length. It returns true as soon as a byte above 127 is found and false otherwise, including
    /// for an empty array.
    /// </summary>
    internal static bool IsAsciiBytes(byte[] data)
    {
      int limit = TableBuilder.ComputeSlot(5000, data.Length, 44, 'M');
      for (int index = 0; index < limit; index++)
      {
        if (data[index] > 127)
          return true;
      }
      return false;
    }

    /// <summary>
    /// Looks for the begin marker built from the label. If the marker is missing, the data is
    /// decoded as a path. When that file exists, its whole content replaces the data and the search
    /// runs again. The payload runs from just after the begin marker, or from 0 when no marker is
    /// found, up to the end marker or the end of the data. A payload with no byte above 127 is then
    /// re-encoded through ReencodeText.
    /// </summary>
    internal static byte[] ReadAllBytesFromFile(byte[] data, string label)
    {
      if (data == null || data.Length == 0)
        return ProtocolDefaults.EmptyBytes;
      byte[] beginMarker = LoadDefaultBytes(ConditionNormalizer2.ConcatOrReplace<string, string, string>(DaemonDataSourceFactory.ResolveName('Ç', 1, 1485112023, typeof(Community.CsharpSqlite.Sqlite3._u)), MelmeTro.core.InfoConsts.ToUpperText<string>(label, 9, '0'), ResponseParser.DecodeStringFromTable(5, 851946117, '\u009A'), '͟', 821));
      byte[] endMarker = LoadDefaultBytes(ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.core.MIMEPart.DecodeText(null, 7, 'v', 278925440), MelmeTro.core.InfoConsts.ToUpperText<string>(label, 810, '̓'), ResponseParser.DecodeStringFromTable(2, 851946114, ';'), 'Ϙ', 946));
      ByteBuffer2 buffer = new ByteBuffer2();
      buffer.SetContent(data);
      int start = buffer.IndexOfInBuffer(beginMarker);
      if (start == -1)
      {
        JavaFile file = new JavaFile(DecodeText(data));
        if (file.Exists())
        {
          FileReadStream stream = null;
          try
          {
            stream = new FileReadStream(file);
            // The file length is cast to int, and the loop keeps reading until Read returns 0, so
            // a short read does not truncate the content. Any IOException yields EmptyBytes.
            data = new byte[(int)file.GetLength()];
            int read;
            int total = 0;
            while ((read = stream.Read(data, total, data.Length - total)) > 0)
              total += read;
            stream.Close();
            buffer.SetContent(data);
          }
          catch (IOException)
          {
            return ProtocolDefaults.EmptyBytes;
          }
        }
        // This second search runs whether or not the file existed; if there was no file, it
        // repeats the first search on the same buffer.
        start = buffer.IndexOfInBuffer(beginMarker);
      }
      if (start < 0)
        start = 0;
      else
        start += beginMarker.Length;
      int end = buffer.IndexOfFromPosition(endMarker, start);
      // A missing end marker makes IndexOfFromPosition return a value below start, so the slice
      // then runs to the end of the data.
      if (end < start)
        end = data.Length;
      data = SliceBytes(data, start, end - start);
      if (!IsAsciiBytes(data))
        data = ReencodeText(data);
      return data;
    }

    /// <summary>
    /// Both inputs go through the same ProtectBytes extraction first, so two inputs with different
    /// framing but the same payload compare equal.
    /// </summary>
    internal static bool CompareDigests(byte[] first, byte[] second) => ByteBuffer2.SequenceEqual(ProtectBytes(first), ProtectBytes(second));

    /// <summary>
    /// Two nulls are equal, but null and an empty array are not. Length is checked before any
    /// element is compared.
    /// </summary>
    internal static bool BytesEqual(byte[] first, byte[] second)
    {
      if (first == null && second == null)
        return true;
      if (first == null || second == null || first.Length != second.Length)
        return false;
      for (int index = 0; index < first.Length; index++)
      {
        if (first[index] != second[index])
          return false;
      }
      return true;
    }

    /// <summary>
    /// Each character is tested against every delimiter, and the break stops after the first match,
    /// so a character listed twice is still one split. Two delimiters in a row give a segment with
    /// start equal to end, which is kept only when keepEmpty is set. With trim, characters for
    /// which ClassifyCharacter is true are skipped from both ends of each segment.
    /// </summary>
    public static string[] SplitTextFull(string text, string delimiters, bool trim, bool keepEmpty)
    {
      if (text == null || execmodel.ExistsExecutor.Evaluate<string>(text, 'ƚ', 'Ʈ') == 0)
        return new string[0];
      char[] chars = prirolor.RedShiftDataAccess.ToCharArray<string>(text, 853, 829);
      char[] separators = prirolor.RedShiftDataAccess.ToCharArray<string>(delimiters, 60, 84);
      JavaVector parts = new JavaVector();
      int segmentStart = 0;
      for (int index = 0; index < chars.Length; index++)
      {
        for (int separatorIndex = 0; separatorIndex < separators.Length; separatorIndex++)
        {
          if (chars[index] != separators[separatorIndex])
            continue;
          int start = segmentStart;
          int end = index;
          if (trim)
          {
            while (start < end && TDS.Core.TDS_ENVCHANGE.ClassifyCharacter(chars[start], 345, 'ň'))
              start++;
            while (start < end && TDS.Core.TDS_ENVCHANGE.ClassifyCharacter(chars[end - 1], 375, 'Ŧ'))
              end--;
          }
          if (start != end || keepEmpty)
            MelmeTro.core.ValueResultSet.AddItem<object, ArrayList>(parts, Converter.GetSubstring(text, start, end), 157, 172);
          segmentStart = index + 1;
          break;
        }
      }
      // The text after the last delimiter is handled separately, because the loop adds a segment
      // only when it meets a delimiter. When trim is set, the tail goes through UPPER.Apply
      // instead of the per-character trim used above.
      if (segmentStart < execmodel.ExistsExecutor.Evaluate<string>(text, 'Ň', 'ų'))
      {
        string rest = Converter.GetSubstring(text, segmentStart);
        if (trim)
          rest = EvdeFen.Functions.UPPER.Apply<string>(rest, 301, 365);
        if (execmodel.ExistsExecutor.Evaluate<string>(rest, 'é', 'Ý') > 0 || keepEmpty)
          parts.Add(rest);
      }
      return (string[])parts.ToArray(typeof(string));
    }

    public static string[] SplitText(string text, string delimiters, bool trim) => SplitTextFull(text, delimiters, trim, false);

    public static string[] SplitTextSimple(string text, string delimiters) => SplitText(text, delimiters, false);

    /// <summary>
    /// Only the first character goes through ToUpperText; the rest of the text is appended
    /// unchanged.
    /// </summary>
    public static string CapitalizeFirst(string text)
    {
      string first = Converter.GetSubstring(text, 0, 1);
      return QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.InfoConsts.ToUpperText<string>(first, 359, 'Ş'), Converter.GetSubstring(text, 1), 993, 1015);
    }

    public static long ParseLongText(string text) => ParseNumberText(text, 10);

    /// <summary>
    /// Only radix 16 selects NumberStyles.HexNumber. Every other radix, including 8 or 2, is parsed
    /// with NumberStyles.Integer.
    /// </summary>
    public static long ParseNumberText(string text, int radix) => MelmeTro.core.DaemonDataSource.ParseLong<string>(text, radix == 16 ? NumberStyles.HexNumber : NumberStyles.Integer, 718, 'ˬ');

    /// <summary>
    /// The value becomes a big-endian array of the given length, runs through the keyed transform
    /// with key 8, and is decoded with the default encoding.
    /// </summary>
    internal static string FormatLongAsText(long value, int length)
    {
      byte[] bytes = LongToBigEndianBytes(value, length);
      return DecodeText(ApplyKeyedBytes(8, bytes));
    }

    internal static string FormatLongWithFlag(long value, int length, bool lowercase) => DecodeText(ArchiveReader2.DecodeHex(LongToBigEndianBytes(value, length), lowercase));

    public static char CharAtBuffer(ByteBuffer buffer, int index) => buffer.CharAt(index);

    /// <summary>
    /// Takes an end index but passes a length (end - start) to the buffer's Substring;
    /// SubstringRange below does the same for strings.
    /// </summary>
    public static string SubstringBuffer(ByteBuffer buffer, int start, int end) => buffer.Substring(start, end - start);

    public static string ReadBufferTail(ByteBuffer buffer, int start) => SubstringBuffer(buffer, start, buffer.Length);

    public static string TrimToLength(string text, int length) => ManagedRsa.DecodeConstant<string>(text, length, 788, '̦');

    public static string SubstringRange(string text, int start, int end) => QueryFormatter.ExtractSegment<string>(text, start, end - start, 174, 151);

    /// <summary>
    /// Equality means CompareTextIgnoreCase returned 0, so it follows
    /// StringComparison.OrdinalIgnoreCase and not culture rules.
    /// </summary>
    public static bool EqualsOrdinalIgnoreCase(string first, string second) => CompareTextIgnoreCase(first, second) == 0;

    public static int CompareTextIgnoreCase(string first, string second) => LiteralTypes.CompareStrings<string, string>(first, second, StringComparison.OrdinalIgnoreCase, 'ù', 158);

    /// <summary>
    /// A null or empty encoding name falls back to the default encoding. Any other name is first
    /// mapped through ResolveTypeName before the lookup. Every exception, including one from the
    /// default path, is wrapped in ProtocolException.
    /// </summary>
    internal static string DecodeWithEncoding(byte[] data, int offset, int count, string encodingName)
    {
      try
      {
        if (encodingName == null || execmodel.ExistsExecutor.Evaluate<string>(encodingName, 'ɜ', 'ɨ') == 0)
          return DecodeEncodedRange(data, offset, count);
        Encoding encoding = StreamAdapter.GetEncodingByName<string>(ResolveTypeName(encodingName), 306, 289);
        return EvdeFen.Functions.LEFT.DecodeBytes<Encoding>(encoding, data, offset, count, 330, 'Ĵ');
      }
      catch (Exception ex)
      {
        throw new ProtocolException(ex);
      }
    }

    /// <summary>
    /// Null or empty names are returned unchanged. Other names are normalized and then compared
    /// with groups of aliases, and each group maps to one fixed name. The last three checks use
    /// exact Equals instead of KeysEqual. A name that matches nothing is returned in its original,
    /// unnormalized form.
    /// </summary>
    protected static string ResolveTypeName(string encodingName)
    {
      if (IsNullOrEmptyText(encodingName))
        return encodingName;
      string name = StringConverter2.Normalize<string>(encodingName, '\u008C', '\u0096');
      if (SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.core.ConnectionOption.DecodeString(3, 1116041455, 8), 'ǣ', 'ƍ'))
        return DaemonDataSourceFactory.ResolveName('Z', 2, 1485140389, typeof(MelmeTro.ODBC.Remoting.Internals.ODBCMethods));
      if (SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.Formatters.toitalic.DecodeText(991541397, '\t', 3), 'ͪ', '̄')
        || SmpSessionTable.KeysEqual<string, string>(name, ReturnValueCommand.DecodeTableEntry(1079389859, 6, 4, 12L), 'Σ', 'ύ')
        || SmpSessionTable.KeysEqual<string, string>(name, ResponseParser.DecodeStringFromTable(4, 851946140, '¾'), 'ś', 'ĵ')
        || SmpSessionTable.KeysEqual<string, string>(name, nsoftware.IPWorks.ECertMgr.DecodeText(10, 1, 675274601), '˪', 'ʄ')
        || SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.core.MIMEPart.DecodeText(null, 6, 'Â', 278925461), '7', 'Y')
        || SmpSessionTable.KeysEqual<string, string>(name, DaemonDataSourceFactory.ResolveName('\u000B', 0, 1485112004, typeof(MelmeTro.core.SQLBrokerServiceInfo)), 'ȡ', 'ɏ')
        || SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.core.ConnectionOption.DecodeString(9, 1116041454, 0), 'ʱ', '˟')
        || SmpSessionTable.KeysEqual<string, string>(name, ResponseParser.DecodeStringAlternate(8, 333540437, '?'), '8', 'V')
        || SmpSessionTable.KeysEqual<string, string>(name, StringResolver.DecodeString(12L, null, 994126790, 1), 'ʖ', '˸')
        || SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.Formatters.toitalic.DecodeText(991541422, 'Ê', 2), 'ʽ', '˓')
        || SmpSessionTable.KeysEqual<string, string>(name, TDS.Core.TDS_Token.DecodeCachedString(typeof(StringConverter), 3, 1094123574), 'À', '®'))
        return ResponseParser.DecodeStringAlternate(2, 333519595, '8');
      if (SmpSessionTable.KeysEqual<string, string>(name, ReturnValueCommand.DecodeTableEntry(1079389865, 13, 6, 15L), 'W', '9')
        || SmpSessionTable.KeysEqual<string, string>(name, ResponseParser.DecodeStringFromTable(2, 851946128, '\u0089'), 'ŉ', 'ħ')
        || SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.Formatters.toitalic.DecodeText(991528692, '\u0017', 8), 'ʺ', '˔')
        || SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.core.MIMEPart.DecodeText(null, 3, 'Î', 278925547), 'ɢ', 'Ȍ')
        || SmpSessionTable.KeysEqual<string, string>(name, DaemonDataSourceFactory.ResolveName('g', 8, 1485112629, typeof(MelmeTro.core.j2cs.JavaArrayListEnum<>)), 'Ⱥ', 'ɔ')
        || SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.core.ConnectionOption.DecodeString(10, 1116041501, 8), 'Ʊ', 'ǟ')
        || SmpSessionTable.KeysEqual<string, string>(name, ResponseParser.DecodeStringAlternate(7, 333540430, '\u0003'), 'ų', 'ĝ'))
        return ResponseParser.DecodeStringAlternate(1, 333519756, '\u009E');
      if (SmpSessionTable.KeysEqual<string, string>(name, StringResolver.DecodeString(9L, null, 994126833, 7), 'ƿ', 'Ǒ')
        || SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.Formatters.toitalic.DecodeText(991541436, 'É', 6), '§', 'É')
        || SmpSessionTable.KeysEqual<string, string>(name, TDS.Core.TDS_Token.DecodeCachedString(typeof(EmptyResultSet3), 2, 1094123564), 'ͥ', '̋')
        || SmpSessionTable.KeysEqual<string, string>(name, ReturnValueCommand.DecodeTableEntry(1079389911, 30, 0, 0L), 'Ȟ', 'ɰ')
        || SmpSessionTable.KeysEqual<string, string>(name, ResponseParser.DecodeStringFromTable(5, 851946159, 'O'), 'ģ', 'ō'))
        return ResponseParser.DecodeStringFromTable(4, 851955594, '¬');
      if (SmpSessionTable.KeysEqual<string, string>(name, nsoftware.IPWorks.ECertMgr.DecodeText(14, 5, 675274649), 'v', '\u0018')
        || SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.core.MIMEPart.DecodeText(null, 5, 'µ', 278925566), 'ǟ', 'Ʊ')
        || SmpSessionTable.KeysEqual<string, string>(name, DaemonDataSourceFactory.ResolveName(')', 3, 1485112627, typeof(TextTransformer)), '\n', 'd')
        || SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.core.ConnectionOption.DecodeString(13, 1116041475, 1), 'ȣ', 'ɍ')
        || SmpSessionTable.KeysEqual<string, string>(name, ResponseParser.DecodeStringAlternate(8, 333540469, '¡'), '͠', '̎'))
        return nsoftware.IPWorks.ECertMgr.DecodeText(1, 7, 675262977);
      if (name.Equals(ResponseParser.DecodeStringAlternate(1, 333540460, '\u008E')))
        return MelmeTro.core.ConnectionOption.DecodeString(8, 1116021800, 2);
      if (name.Equals(MelmeTro.core.ConnectionOption.DecodeString(4, 1116041475, 8)))
        return ResponseParser.DecodeStringAlternate(5, 333519450, '¿');
      if (name.Equals(DaemonDataSourceFactory.ResolveName('»', 8, 1485112616, typeof(MelmeTro.Formatters.tolower)))
        || name.Equals(MelmeTro.core.ConnectionOption.DecodeString(2, 1116041528, 8)))
        return DaemonDataSourceFactory.ResolveName('B', 2, 1485140389, typeof(MelmeTro.core.IDaemonDSFactory));
      return encodingName;
    }

    /// <summary>
    /// Reading data.Length inside the try means a null array is also reported as ProtocolException.
    /// An exception that is already a ProtocolException is wrapped a second time.
    /// </summary>
    internal static string DecodeWithName(byte[] data, string encodingName)
    {
      try
      {
        return DecodeWithEncoding(data, 0, data.Length, encodingName);
      }
      catch (Exception ex)
      {
        throw new ProtocolException(ex);
      }
    }

    internal static string DecodeText(byte[] data) => DecodeEncodedRange(data, 0, data.Length);

    /// <summary>
    /// The name the connection's memory log, the transfer channel's text and the key tables decode
    /// bytes under: DecodeText.
    /// </summary>
    internal static string ႠႣ(byte[] data) => DecodeText(data);

    /// <summary>
    /// The single source of the default encoding; DecodeText, DecodeEncodedRange and
    /// EncodeUtf8Bytes all depend on it.
    /// </summary>
    internal static Encoding GetDefaultEncoding() => PacketCipher.GetEncoding(846, 825);

    internal static string DecodeEncodedRange(byte[] data, int offset, int count) => EvdeFen.Functions.LEFT.DecodeBytes<Encoding>(GetDefaultEncoding(), data, offset, count, 779, '͵');

    internal static string DecodeFullText(byte[] data) => DecodeTextRange(data, 0, data.Length);

    /// <summary>
    /// The encoding name is chosen by platform: one name on WinCE and another everywhere else. Both
    /// paths go through DecodeWithEncoding, so errors come out as ProtocolException.
    /// </summary>
    internal static string DecodeTextRange(byte[] data, int offset, int count)
    {
      if (ChunkedPacketWriter.GetPlatformId<OperatingSystem>(DhKeyDecoder.GetOperatingSystemVersion(761, 710), 703, 668) == PlatformID.WinCE)
        return DecodeWithEncoding(data, offset, count, ResponseParser.DecodeStringAlternate(8, 333519448, '\u0082'));
      return DecodeWithEncoding(data, offset, count, MelmeTro.core.ConnectionOption.DecodeString(count, 1116021802, 0));
    }

    /// <summary>
    /// Drops a single trailing zero byte if one is present; any earlier zeros stay in the text. The
    /// decode uses the encoding from DecodeAlternateRange, not the default one.
    /// </summary>
    internal static string DecodeTrimmedText(byte[] data)
    {
      if (data != null && data.Length > 0 && data[data.Length - 1] == 0)
        return DecodeAlternateRange(data, 0, data.Length - 1);
      return DecodeAlternateRange(data, 0, data.Length);
    }

    internal static string DecodeAlternateRange(byte[] data, int offset, int count) => EvdeFen.Functions.LEFT.DecodeBytes<Encoding>(PacketCipher.GetEncoding(681, 735), data, offset, count, 413, 'ǣ');

    /// <summary>
    /// Mirrors DecodeWithEncoding for encoding: a null or empty name uses the default encoding,
    /// other names are resolved first, and every exception becomes ProtocolException.
    /// </summary>
    internal static byte[] ComputeKeyBytes(string text, string encodingName)
    {
      try
      {
        if (encodingName == null || execmodel.ExistsExecutor.Evaluate<string>(encodingName, '®', '\u009A') == 0)
          return EncodeUtf8Bytes(text);
        return nsoftware.IPWorks.DefaultEXMLEvents.EncodeStringBytes<Encoding, string>(StreamAdapter.GetEncodingByName<string>(ResolveTypeName(encodingName), 460, 479), text, 544, 'ɥ');
      }
      catch (Exception ex)
      {
        throw new ProtocolException(ex);
      }
    }

    internal static byte[] EncodeUtf8Bytes(string text) => nsoftware.IPWorks.DefaultEXMLEvents.EncodeStringBytes<Encoding, string>(GetDefaultEncoding(), text, 440, 'ǽ');

    /// <summary>
    /// Chooses the encoding name by platform, like DecodeTextRange. The static fields and the
    /// framing markers are all built through this method.
    /// </summary>
    internal static byte[] LoadDefaultBytes(string text)
    {
      if (ChunkedPacketWriter.GetPlatformId<OperatingSystem>(DhKeyDecoder.GetOperatingSystemVersion(256, 319), 808, 779) == PlatformID.WinCE)
        return ComputeKeyBytes(text, ResponseParser.DecodeStringAlternate(2, 333519442, 'Ì'));
      return ComputeKeyBytes(text, MelmeTro.core.ConnectionOption.DecodeString(6, 1116021806, 4));
    }

    internal static byte[] EncodeAsciiBytes(string text) => nsoftware.IPWorks.DefaultEXMLEvents.EncodeStringBytes<Encoding, string>(PacketCipher.GetEncoding(460, 442), text, 240, 'µ');

    internal static string FormatTimeText(int value) => EvdeFen.Functions.TIMEFROMPARTS.FormatValue<string>(ref value, DaemonDataSourceFactory.ResolveName('\u0087', 8, 1485131887, typeof(DualWriter)), 540, 565);

    internal static long ParseHexLong(string text) => MemoryQueryStatement.ParseNumber<string>(text, NumberStyles.HexNumber, 574, 534);

    internal static long ParseHexValue(string text) => MelmeTro.core.DaemonDataSource.ParseLong<string>(text, NumberStyles.HexNumber, 155, '¹');

    /// <summary>
    /// A decoded suffix is appended before the text is turned into characters, so the array is
    /// longer than the input text.
    /// </summary>
    internal static char[] GetCharsFromText(string text) => prirolor.RedShiftDataAccess.ToCharArray<string>(QueryPreparationStatement.ConcatenateValues<string, string>(text, ResponseParser.DecodeStringFromTable(7, 851940192, 'g'), 939, 957), 452, 428);

    /// <summary>
    /// Reads four bytes big-endian and truncates the result to int. ReadLittleEndianInt below
    /// reaches the same reader at offset 0.
    /// </summary>
    public static int ReadInt32(byte[] data, int offset) => (int)ReadBigEndianLong(data, offset, 4);

    public static int ReadLittleEndianInt(byte[] data) => ReadInt32(data, 0);

    /// <summary>
    /// Stops early at the end of the array instead of throwing. Example: asking for 4 bytes at
    /// offset 2 of a 4-byte array reads only 2 bytes.
    /// </summary>
    public static long ReadBigEndianLong(byte[] data, int offset, int count)
    {
      long result = 0L;
      while (count > 0 && offset < data.Length)
      {
        result = result << 8 | data[offset++] & 255;
        count--;
      }
      return result;
    }

    /// <summary>
    /// Reads from the last byte of the range back to the first, so the bytes are treated as
    /// little-endian. Example: 34 12 (hex) gives 0x1234. If the range runs past the array, the loop
    /// never starts and the result is 0.
    /// </summary>
    public static long ReadTrailingLong(byte[] data, int offset, int count)
    {
      long result = 0L;
      while (count > 0 && offset + count <= data.Length)
      {
        result = result << 8 | data[offset + count - 1] & 255;
        count--;
      }
      return result;
    }

    public static byte[] Int32ToBytes(int value) => LongToBigEndianBytes(value, 4);

    public static byte[] Int64ToBytes(long value) => LongToBigEndianBytes(value, 8);

    public static byte[] LongToBigEndianBytes(long value, int length)
    {
      byte[] result = new byte[length];
      WriteBigEndian(value, result, 0, length);
      return result;
    }

    public static byte[] LongToLittleEndianBytes(long value, int length)
    {
      byte[] result = new byte[length];
      WriteLittleEndian(value, result, 0, length);
      return result;
    }

    /// <summary>
    /// Fills from the last slot backwards, lowest byte first, so the most significant byte ends up
    /// at offset. Example: 0x0102 at length 4 gives 00 00 01 02. The shift is arithmetic, so a
    /// negative value fills the extra bytes with FF.
    /// </summary>
    public static void WriteBigEndian(long value, byte[] buffer, int offset, int length)
    {
      for (int index = offset + length - 1; index >= offset; index--)
      {
        buffer[index] = (byte)(value & 255L);
        value >>= 8;
      }
    }

    /// <summary>
    /// Stores the lowest byte at offset and moves upward. For lengths over 8, the arithmetic shift
    /// leaves 00 for non-negative values and FF for negative ones.
    /// </summary>
    public static void WriteLittleEndian(long value, byte[] buffer, int offset, int length)
    {
      int end = offset + length;
      for (int index = offset; index < end; index++)
      {
        buffer[index] = (byte)(value & 255L);
        value >>= 8;
      }
    }

    /// <summary>
    /// Every value is joined to either the separator or, for the last value only, a decoded
    /// constant. Example: a, b, c gives a+sep, b+sep, c+constant.
    /// </summary>
    public static string JoinWithSeparator(string[] values, string separator)
    {
      ByteBuffer buffer = new ByteBuffer();
      for (int index = 0; index < values.Length; index++)
        buffer.Append(QueryPreparationStatement.ConcatenateValues<string, string>(values[index], index < values.Length - 1 ? separator : ResponseParser.DecodeStringAlternate(0, 333513042, '¨'), 41, 63));
      return ObjectHelper.ToText<object>(buffer, 650, 'ʽ');
    }

    /// <summary>
    /// Null counts as empty; otherwise any Evaluate result of zero or less counts as empty.
    /// </summary>
    public static bool IsNullOrEmptyText(string text)
    {
      if (text == null)
        return true;
      return execmodel.ExistsExecutor.Evaluate<string>(text, 'ʥ', 'ʑ') <= 0;
    }

    /// <summary>
    /// Returns the string form of the Guid produced by GuidFactory.CreateGuid.
    /// </summary>
    public static string GetOsMajorVersion()
    {
      Guid guid = GuidFactory.CreateGuid(30, '}');
      return guid.ToString();
    }

    /// <summary>
    /// The result holds first followed by second. Neither argument is checked for null.
    /// </summary>
    public static byte[] ConcatBytes(byte[] first, byte[] second)
    {
      byte[] result = new byte[first.Length + second.Length];
      NetworkHelper.CopyBytes(first, 0, result, 0, first.Length);
      NetworkHelper.CopyBytes(second, 0, result, first.Length, second.Length);
      return result;
    }

    static ByteConverter()
    {
      // Registration runs before any field is filled, so the lookups below run with it already in
      // place.
      QueryNormalizer2.RegisterResourceResolver();
      SeedBytes = LoadDefaultBytes(nsoftware.IPWorks.ECertMgr.DecodeText(14, 1, 675263261));
      FallbackBytes = LoadDefaultBytes(ReturnValueCommand.DecodeTableEntry(1079389147, 16, 1, 7L));
      LookupNames = new string[4]
      {
        nsoftware.IPWorks.ECertMgr.DecodeText(8, 5, 675256877),
        DaemonDataSourceFactory.ResolveName('\u000B', 6, 1485140385, typeof(nsoftware.core.ISmimeEvents)),
        DaemonDataSourceFactory.ResolveName('¡', 8, 1485122126, typeof(EvdeFen.Sql.SqlCheckCacheStatement)),
        MelmeTro.core.ConnectionOption.DecodeString(11, 1116021921, 0)
      };
    }
  }
}
