/*
 * Parses MIME-style multipart data into a top-level part plus a list of child parts, and writes
 * them back out with headers, delimiters and per-part encoding. Every load and save runs through
 * Dispatch, which selects an action number; the actions read from a file path, a byte array or a
 * supplied stream, and write to one of the same. Decoding (ProcessStream) records each part's
 * start offset and length in the source rather than copying bodies. DecodePart later reopens that
 * source, based on lastAction, to decode one part on demand. Progress and header events go to an
 * optional event sink given at construction.
 */
using System;
using System.Collections;
using System.IO;

namespace DataAccess {
  internal sealed class MimeSession : ConnectionHandler2 {
    /// <summary>
    /// Shared by all instances; BuildHeaderText draws from it to build a boundary name when the
    /// top-level part has none.
    /// </summary>
    private static Random random;
    /// <summary>
    /// Holds the Source and Target streams for one encode or decode at a time; both are set to null
    /// again in the finally blocks of DecodePart and WritePart.
    /// </summary>
    private ArchiveReader2 codec;
    /// <summary>
    /// Non-zero while Perform is running an action, so that a second action started meanwhile is
    /// rejected.
    /// </summary>
    private int currentAction;
    /// <summary>
    /// Action number of the last completed Perform; DecodePart uses it to know how to reopen the
    /// data that was parsed.
    /// </summary>
    private int lastAction;
    /// <summary>
    /// Part limit for parsing; -1 means no limit.
    /// </summary>
    private int maxParts;
    private bool includeHeaders;
    /// <summary>
    /// Raw header block that the next ParseHeaders call will read; empty makes ProcessStream read
    /// the header block from the stream itself.
    /// </summary>
    private byte[] headerBytes;
    /// <summary>
    /// Sum of part lengths plus one, used to split the 0–100 progress range between parts while
    /// encoding.
    /// </summary>
    private long totalSize;
    private int progress;
    private bool quotedPrintableOption;
    /// <summary>
    /// When true, EncodeMessage writes a CRLF between the top-level headers and the first
    /// delimiter.
    /// </summary>
    private bool writeSeparatorLine;
    /// <summary>
    /// Child parts found by parsing or added by the caller, in order.
    /// </summary>
    private ItemList parts;
    private MelmeTro.Formatters.yuirte.ConnectionState2 state;

    static MimeSession() {
      QueryNormalizer2.RegisterResourceResolver();
      random = new Random();
    }

    /// <summary>
    /// The first argument becomes the event sink only if it implements IMimeEvents; otherwise
    /// events are not raised. ResetState then overwrites most of these fields, but it leaves the
    /// event sink and CacheKey as set here.
    /// </summary>
    public MimeSession(object a, object b) : base(b) {
      state = new MelmeTro.Formatters.yuirte.ConnectionState2();
      codec = null;
      currentAction = 0;
      lastAction = 0;
      state.ConnectionString = MelmeTro.core.MIMEPart.Ⴃ(null, 5, '1', 278951885);
      maxParts = 100;
      state.IsOpen = false;
      includeHeaders = false;
      state.IsBuffered = false;
      headerBytes = DataChannelBase.EmptyBytes;
      state.RowBuffer = DataChannelBase.EmptyBytes;
      totalSize = 0L;
      progress = 0;
      state.IsDirty = false;
      quotedPrintableOption = false;
      writeSeparatorLine = true;
      state.ServerName = ResponseParser.DecodeStringAlternate(8, 333513050, 'â');
      parts = new ItemList();
      state.Options = null;
      state.Parameters = null;
      state.Arguments = null;
      state.MimeEvents = null;
      state.IsEnabled = false;
      state.IsReadOnly = false;
      state.IsCached = false;
      state.IsLoaded = false;
      state.CacheKey = ResponseParser.DecodeStringAlternate(1, 333513043, '¸');
      if (a is nsoftware.core.IMimeEvents) {
        state.MimeEvents = (nsoftware.core.IMimeEvents)a;
      }
      ResetState();
    }

    /// <summary>
    /// Builds a new codec and a new empty top-level part. Because the event sink and CacheKey are
    /// left as they are, StopThreads keeps them.
    /// </summary>
    private void ResetState() {
      codec = new ArchiveReader2(null, new object());
      currentAction = 0;
      lastAction = 0;
      state.ConnectionString = MelmeTro.core.MIMEPart.Ⴃ(null, 8, ';', 278951872);
      maxParts = 100;
      state.IsOpen = false;
      includeHeaders = false;
      state.IsBuffered = false;
      headerBytes = DataChannelBase.EmptyBytes;
      state.RowBuffer = DataChannelBase.EmptyBytes;
      totalSize = 0L;
      progress = 0;
      state.IsDirty = false;
      quotedPrintableOption = false;
      writeSeparatorLine = true;
      state.ServerName = ResponseParser.DecodeStringAlternate(8, 333513050, 'A');
      parts = new ItemList();
      state.Parameters = null;
      state.Arguments = null;
      state.IsEnabled = false;
      state.IsReadOnly = false;
      state.IsCached = false;
      state.IsLoaded = false;
      state.Options = CreatePart();
    }

    public void StopThreads() {
      ResetState();
    }

    public void SetCompressed(bool a) {
      state.IsDirty = a;
    }

    public bool GetKeepAlive() {
      return state.IsDirty;
    }

    public bool GetStatusDetail() {
      return state.IsReadOnly;
    }

    public void SetSecured(bool a) {
      state.IsReadOnly = a;
    }

    public bool GetActive() {
      return state.IsCached;
    }

    public void SetAsync(bool a) {
      state.IsCached = a;
    }

    public bool GetStopRequested() {
      return state.IsLoaded;
    }

    public void SetEncoded(bool a) {
      state.IsLoaded = a;
    }

    /// <summary>
    /// Option getter/setter by name. For each known name, a query with no separator returns the
    /// current value as text; otherwise the parsed value is stored and the fixed string at the end
    /// is returned. Unknown names go to the base class. One option is stored inverted, as the
    /// negation of the compressed flag.
    /// </summary>
    protected internal override string ReadValue(QueryParser a) {
      if (a.ContainsValue(ReturnValueCommand.DecodeTableEntry(1079327614, 3, 3, 5L))) {
        if (a.HasNoSeparator())
          return GetHeaderValue();
        SetFilePath(a.GetSourceText());
      } else if (a.ContainsValue(ResponseParser.DecodeStringFromTable(6, 851909264, 'C'))) {
        if (a.HasNoSeparator())
          return SubExpressionWrapper.ToText<object>(GetStatusText(), 'ǉ', 394);
        SetMaxParts(a.GetCharCount());
      } else if (a.ContainsValue(ResponseParser.DecodeStringFromTable(5, 851909612, '\u0095'))) {
        if (a.HasNoSeparator())
          return SubExpressionWrapper.ToText<object>(includeHeaders, 'ö', 181);
        includeHeaders = a.ValidateTokens();
      } else if (a.ContainsValue(ResponseParser.DecodeStringAlternate(8, 333559456, '\u001E'))) {
        if (a.HasNoSeparator())
          return SubExpressionWrapper.ToText<object>(state.IsEnabled, 'ŭ', 302);
        state.IsEnabled = a.ValidateTokens();
      } else if (a.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(6, 1116066710, 3))) {
        if (a.HasNoSeparator())
          return SubExpressionWrapper.ToText<object>(GetKeepAlive(), 'ɒ', 529);
        SetCompressed(a.ValidateTokens());
      } else if (a.ContainsValue(ResponseParser.DecodeStringAlternate(7, 333558641, 'O'))) {
        if (a.HasNoSeparator())
          return SubExpressionWrapper.ToText<object>(!GetKeepAlive(), 'f', 37);
        SetCompressed(!a.ValidateTokens());
      } else if (a.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(7, 1116066694, 5))) {
        if (a.HasNoSeparator())
          return SubExpressionWrapper.ToText<object>(IsSecuredFlag(), '˘', 667);
        SetSecuredFlag(a.ValidateTokens());
      } else if (a.ContainsValue(ResponseParser.DecodeStringFromTable(2, 851909289, 'b'))) {
        if (a.HasNoSeparator())
          return SubExpressionWrapper.ToText<object>(IsEncodedFlag(), 'Ɓ', 450);
        SetEncodedFlag(a.ValidateTokens());
      } else if (a.ContainsValue(StringResolver.DecodeString(1L, null, 994087546, 3))) {
        if (a.HasNoSeparator())
          return SubExpressionWrapper.ToText<object>(quotedPrintableOption, 'Į', 365);
        quotedPrintableOption = a.ValidateTokens();
      } else if (a.ContainsValue(ResponseParser.DecodeStringAlternate(1, 333560078, '\u000E'))) {
        if (a.HasNoSeparator())
          return SubExpressionWrapper.ToText<object>(GetStatusDetail(), 'ɂ', 513);
        SetSecured(a.ValidateTokens());
      } else if (a.ContainsValue(nsoftware.IPWorks.ECertMgr.Ⴍ(10, 5, 675237108))) {
        if (a.HasNoSeparator())
          return SubExpressionWrapper.ToText<object>(GetActive(), 'ʛ', 728);
        SetAsync(a.ValidateTokens());
      } else if (a.ContainsValue(MelmeTro.Formatters.toitalic.Ⴃ(991504473, '¸', 8))) {
        if (a.HasNoSeparator())
          return SubExpressionWrapper.ToText<object>(GetStopRequested(), 'Ă', 321);
        SetEncoded(a.ValidateTokens());
      } else if (a.ContainsValue(DaemonDataSourceFactory.ResolveName('[', 3, 1485154873, typeof(SqlExpression3)))) {
        if (a.HasNoSeparator())
          return state.CacheKey;
        state.CacheKey = a.GetSourceValue();
      } else if (a.ContainsValue(MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'f', 278953614))) {
        if (!a.HasNoSeparator())
          return base.ReadValue(a);
        if (state.Options != null)
          return string.Concat(state.Options.dvg);
        return ResponseParser.DecodeStringAlternate(6, 333513044, '¨');
      } else {
        return base.ReadValue(a);
      }
      return ResponseParser.DecodeStringAlternate(0, 333513042, 'v');
    }

    /// <summary>
    /// Example: with 5 parts and a = 3, the list is trimmed from index 3. With a = -1 nothing is
    /// trimmed, and ProcessStream stops counting against the limit.
    /// </summary>
    public void SetMaxParts(int a) {
      maxParts = a;
      if (parts.CountItems() > a && a != -1) {
        parts.TrimFrom(a);
      }
    }

    public int GetStatusText() {
      return maxParts;
    }

    /// <summary>
    /// Empties the parts list and replaces the top-level part, which drops any body bytes it held;
    /// Perform restores them afterwards.
    /// </summary>
    public void GetWorkerThread() {
      NextMonthRange2.ClearList<ArrayList>(parts, 'Ș', 617);
      state.Options = CreatePart();
    }

    /// <summary>
    /// Each of these wrappers runs one Perform action: 1 parses a file named by the body bytes, 2
    /// parses the body bytes, 3 encodes to a file, 4 encodes into the body bytes, 5 clears, 6
    /// parses the input stream, 7 encodes to the output stream.
    /// </summary>
    public void PumpWorker() {
      Dispatch(1);
    }

    public void GetCounter() {
      Dispatch(2);
    }

    /// <summary>
    /// The stream must report mark support, because parsing seeks it backwards afterwards; an
    /// IOException from that check is also reported as error 290.
    /// </summary>
    public void SetInputStream(ByteStream a) {
      try {
        if (!a.MarkSupported()) {
          throw new AppException(290, nsoftware.IPWorks.ECertMgr.Ⴍ(1, 5, 675237686));
        }
      } catch (IOException ex) {
        throw new AppException(ex, 290, nsoftware.IPWorks.ECertMgr.Ⴍ(9, 1, 675237682));
      }
      state.Parameters = a;
      Dispatch(6);
    }

    public void Flush() {
      Dispatch(3);
    }

    public void Close() {
      Dispatch(4);
    }

    public void SetOutputStream(ByteStream a) {
      state.Arguments = a;
      Dispatch(7);
    }

    public void Abort() {
      Dispatch(5);
    }

    public void SetFilePath(string a) {
      state.ServerName = StringDecoder.CopyString(a);
    }

    public string GetHeaderValue() {
      return state.ServerName;
    }

    public string GetCurrentName() {
      return state.Options.ႠႭ();
    }

    public void ReadText(string a) {
      state.Options.ႠႣ(a);
    }

    public string GetCurrentValue() {
      return state.Options.ႠႠ();
    }

    /// <summary>
    /// Writes only when the new value differs from the current one, which avoids a redundant update
    /// of the part.
    /// </summary>
    public void SetPartHeader(string a) {
      if (!SmpSessionTable.KeysEqual<string, string>(a, state.Options.ႠႠ(), '\u034F', '̡')) {
        state.Options.ႳႥႥ(a);
      }
    }

    public string GetCurrentType() {
      return state.Options.ႠႰ();
    }

    public void SetHeaderName(string a) {
      if (!SmpSessionTable.KeysEqual<string, string>(a, state.Options.ႠႰ(), 'ų', 'ĝ')) {
        state.Options.ႠႥ(a);
      }
    }

    /// <summary>
    /// After a parse from a file or from memory (actions 1 or 2), the top-level body is decoded
    /// into memory first; a decoding failure yields an empty array instead of an exception. After
    /// any other action the stored bytes are returned as they are.
    /// </summary>
    public byte[] GetMessageBytes() {
      if (lastAction == 2 || lastAction == 1) {
        byte[] data;
        try {
          DecodePart(state.Options, false);
          data = state.Options.dvc;
        } catch (AppException) {
          data = DataChannelBase.EmptyBytes;
        }
        return data;
      }
      return state.Options.dvc;
    }

    public void SetBody(byte[] a) {
      state.Options.dvc = a != null ? a : DataChannelBase.EmptyBytes;
    }

    public ItemList GetPartList() {
      return state.Options.ႭႣႭ();
    }

    public string GetPartText() {
      return state.Options.ႭႣႷ();
    }

    public void SetCharset(string a) {
      state.Options.ႣႭႰ(a);
    }

    public bool IsSecuredFlag() {
      return state.IsOpen;
    }

    public void SetSecuredFlag(bool a) {
      state.IsOpen = a;
    }

    public bool IsEncodedFlag() {
      return state.IsBuffered;
    }

    public void SetEncodedFlag(bool a) {
      state.IsBuffered = a;
    }

    public ItemList GetPartsHolder() {
      return parts;
    }

    /// <summary>
    /// Throws error 202 for an index outside 0..count-1; every per-part accessor below goes through
    /// this check.
    /// </summary>
    public ConnectionBase GetPart(int a) {
      if (a < 0 || a >= parts.CountItems()) {
        throw new AppException(202, ResponseParser.DecodeStringFromTable(7, 851909214, 'Ù'));
      }
      return (ConnectionBase)parts.GetValueAt(a);
    }

    public void SetPartValue(int a, string b) {
      GetPart(a).ႠႤ(b);
    }

    public void SetPartName(int a, string b) {
      GetPart(a).ႳႥႥ(b);
    }

    public void SetPartType(int a, string b) {
      GetPart(a).ႠႥ(b);
    }

    public void SetPartFileName(int a, string b) {
      GetPart(a).ႠႷ(b);
    }

    public void SetPartLength(int a, int b) {
      GetPart(a).ႠႨ(b);
    }

    /// <summary>
    /// Reopens the parsed source according to lastAction and decodes the byte range from a.dvg for
    /// a.dvh bytes. With b true the output goes to the file at ServerName; otherwise it goes into
    /// a.dvc. If lastAction is not 1, 2 or 6, source stays null.
    /// </summary>
    public void DecodePart(ConnectionBase a, bool b) {
      ByteStream source = null;
      int startAvailable = 0;
      FileLocator file = null;
      try {
        bool closeSource = true;
        switch (lastAction) {
          case 1: {
            try {
              string path;
              // The body bytes hold a path, read with the cursor's charset when one is set and
              // with the default decoding otherwise; this matches how Perform action 1 opened it.
              if (execmodel.ExistsExecutor.ParseOrLength<string>(Cursor.GetCharset(), 'X', 'l') <= 0) {
                path = StringDecoder.DecodeDefault(state.RowBuffer);
              } else {
                path = StringDecoder.DecodeWithCharset(state.RowBuffer, Cursor.GetCharset());
              }
              source = new BufferedStreamWrapper(new FileBuffer(path));
            } catch (IOException) {
              throw new AppException(303, ConditionNormalizer2.ConcatOrReplace<string, string, string>(TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.BoundaryStatus), 7, 1094147192), StringDecoder.DecodeDefault(state.Options.dvc), TDS.Core.TDS_Token.DecodeCachedString(typeof(IEncodedSink), 2, 1094186479), 'ʜ', 758));
            }
            break;
          }
          case 2:
            source = new MemoryWrapper(state.RowBuffer);
            break;
          // A caller-owned stream is not closed. Its Available count is saved here so the finally
          // block can restore its position.
          case 6:
            source = state.Parameters;
            try {
              startAvailable = state.Parameters.Available();
            } catch (IOException) {
            }
            closeSource = false;
            break;
        }
        codec.Source = new WrappedStreamReader(source, a.dvg, a.dvh, closeSource);
        if (b) {
          try {
            file = FileLocator.FromPath(state.ServerName);
            codec.Target = new DelegatingStream(new FileInputStream(file));
          } catch (IOException) {
            throw new AppException(306, ResponseParser.DecodeStringAlternate(2, 333560276, 'Ø'));
          }
        } else {
          codec.Target = new MemoryBuffer();
        }
        try {
          // The part's encoding code picks the decoder: 1 is quoted-printable (the option is
          // passed along), 2 is a chunk decoder, and 5 reads one value and then uu-decodes lines.
          // Any other code is copied raw in 64 KB blocks.
          switch (a.ႠႨ()) {
            case 1:
              codec.DecodeHexStream(quotedPrintableOption);
              break;
            case 2:
              codec.DecodeChunk();
              break;
            case 5:
              codec.ReadNextValue();
              codec.DecodeUuEncodedLines();
              break;
            default: {
              byte[] buffer = new byte[65536];
              int length;
              while ((length = codec.Source.Read(buffer)) > 0) {
                codec.Target.Write(buffer, 0, length);
              }
              break;
            }
          }
        } catch (IOException) {
          throw new AppException(304, ResponseParser.DecodeStringAlternate(7, 333560306, '^'));
        }
        if (b) {
          a.ႣႭႳ(file.GetDirectory());
        } else {
          a.dvc = ((MemoryBuffer)codec.Target).ToArray();
        }
      } finally {
        if (codec.Source != null && lastAction != 6) {
          try {
            codec.Source.CloseStream();
          } catch (IOException) {
          }
        }
        if (codec.Target != null) {
          try {
            codec.Target.CloseStream();
          } catch (IOException) {
          }
        }
        // Moves the stream back by as many bytes as Available dropped. Example: 1000 available at
        // the start and 400 now gives Seek(-600).
        if (lastAction == 6 && state.Parameters != null) {
          try {
            state.Parameters.Seek(state.Parameters.Available() - startAvailable);
          } catch (IOException) {
          }
        }
        codec.Source = null;
        codec.Target = null;
      }
    }

    public void SetPartCharset(int a, string b) {
      GetPart(a).ႣႭႳ(b);
    }

    /// <summary>
    /// Returns the part's raw, undecoded bytes, sliced out of the top-level body using the part's
    /// start offset and length; the longs are cast to int.
    /// </summary>
    public byte[] GetPartBytes(int a) {
      ConnectionBase part = GetPart(a);
      return StringDecoder.SliceBytes(state.Options.dvc, (int)part.dvg, (int)part.dvh);
    }

    public byte[] GetPartData(int a) {
      return GetPart(a).ႭႣႳ();
    }

    public void SetPartData(int a, byte[] b) {
      GetPart(a).ႣႭႠ(b);
    }

    public void SetPartEncoding(int a, string b) {
      GetPart(a).ႣႭႰ(b);
    }

    public int GetPartLength(int a) {
      return GetPart(a).ႭႣႠ();
    }

    public int GetPartCount() {
      return parts.CountItems();
    }

    public void AdvanceIndex(int a) {
      // Drops every part at index a and after.
      if (!(a >= 0 || a < maxParts)) {
        throw new AppException(280, DaemonDataSourceFactory.ResolveName('ã', 3, 1485154849, typeof(BaseWriter.ColumnInfo2)));
      }
      parts.TrimFrom(a);
    }

    /// <summary>
    /// Parses b bytes from a. The stream is wrapped to report progress from 0 to 100, and the
    /// reader first stops at a blank line. Top-level headers come from headerBytes if Perform set
    /// them, or else from the stream.
    /// </summary>
    internal void ProcessStream(ByteStream a, long b) {
      ThrottledStream source = new ThrottledStream(a, b, 0, 100, this, Payload);
      BufferedReadStream reader = new BufferedReadStream(source, DataChannelBase.DoubleCrLf);
      if (headerBytes.Length == 0) {
        ByteBuffer7 headerBuffer = new ByteBuffer7();
        headerBuffer.AppendAllBytes(reader.ReadBytes());
        headerBuffer.WriteBuffer(DataChannelBase.CrLfBytes);
        headerBytes = headerBuffer.ToArray();
      }
      // When the flag is on, a specific top-level header must, once normalized, equal a fixed
      // value, or error 281 is thrown. The default before any match is a fixed string.
      ParseHeaders(state.Options);
      if (state.IsEnabled) {
        ItemList headers = state.Options.ႭႣႭ();
        string encoding = ResponseParser.DecodeStringAlternate(4, 333513046, '!');
        for (int i = 0; i < headers.CountItems(); i++) {
          KeyValueEntry header = (KeyValueEntry)headers.GetItem(i);
          if (header.MatchesName(MelmeTro.core.MIMEPart.Ⴃ(null, 6, '2', 278951873))) {
            encoding = header.GetValue();
            encoding = EvdeFen.Functions.UPPER.TrimText<string>(PatternMatcher3.ReplacePattern(encoding, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.htmldecode), 7, 1094147168), ResponseParser.DecodeStringAlternate(3, 333513041, '\n')), 476, 412);
            break;
          }
        }
        if (!SmpSessionTable.KeysEqual<string, string>(encoding, MelmeTro.Formatters.toitalic.Ⴃ(991547724, '?', 7), 'Ɇ', 'Ȩ')) {
          throw new AppException(281, DaemonDataSourceFactory.ResolveName('%', 6, 1485154829, typeof(Sha224Algorithm)));
        }
      }
      // Offsets are measured in the reader: dvg is where the body starts, just after the header
      // block.
      state.Options.dvg = reader.GetPosition();
      // With no boundary name the message is a single part: its body runs from dvg to b, and the
      // top-level part itself is added to the list.
      if (execmodel.ExistsExecutor.ParseOrLength<string>(GetCurrentName(), 'ƫ', 'Ɵ') == 0) {
        state.Options.dvh = b - state.Options.dvg;
        MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(parts, state.Options, 90, 107);
      } else {
        // Skips ahead to the first delimiter. The top-level part's length then covers the text
        // before it, minus the boundary name length plus 2.
        reader.SetCompleted(true);
        reader.SetInputBuffer(StringDecoder.GetBytes(QueryPreparationStatement.ConcatenateValues<string, string>(DaemonDataSourceFactory.ResolveName('Ä', 6, 1485143889, typeof(SegmentHolder)), GetCurrentName(), 573, 555)));
        reader.ReadString(Cursor);
        state.Options.dvh = reader.GetPosition() - state.Options.dvg - (execmodel.ExistsExecutor.ParseOrLength<string>(GetCurrentName(), 'ō', 'Ź') + 2);
        string delimiter = QueryPreparationStatement.ConcatenateValues<string, string>(DaemonDataSourceFactory.ResolveName('ë', 7, 1485143888, typeof(Community.CsharpSqlite.Sqlite3.dxStep)), GetCurrentName(), 653, 667);
        int delimiterLength = execmodel.ExistsExecutor.ParseOrLength<string>(delimiter, 'χ', 'ϳ') + 2;
        // Each loop reads one part's header block, then searches for the next delimiter. Example:
        // with dvg 120, the delimiter found at position 500 and delimiterLength 20, the part body
        // is 360 bytes.
        while (true) {
          reader.SetCompleted(false);
          reader.SetInputBuffer(DataChannelBase.DoubleCrLf);
          byte[] chunk = reader.ReadBytes();
          // When the flag is on and the first read is empty, one more block is read. If it does
          // not start with the marker string it is given a leading CRLF, so the header test below
          // still recognises it.
          if (chunk.Length == 0 && IsEncodedFlag()) {
            chunk = reader.ReadBytes();
            if (chunk.Length > 0 && !ByteBuffer7.StartsWith(chunk, StringDecoder.GetBytes(DaemonDataSourceFactory.ResolveName('Ñ', 0, 1485143895, typeof(KeyStreamGenerator))))) {
              if (!ByteBuffer7.StartsWith(chunk, DataChannelBase.CrLfBytes)) {
                ByteBuffer7 prefixed = new ByteBuffer7(DataChannelBase.CrLfBytes);
                prefixed.WriteBuffer(chunk);
                chunk = prefixed.ToArray();
              }
            }
          }
          // A chunk starting with this marker ends parsing.
          if (ByteBuffer7.StartsWith(chunk, StringDecoder.GetBytes(DaemonDataSourceFactory.ResolveName('X', 2, 1485143893, typeof(NativeApi.BindParameterDelegate))))) {
            break;
          }
          ConnectionBase part = CreateEmptyPart();
          // A header chunk must begin with CRLF, the line ending that follows the delimiter.
          // Otherwise the part is parsed with no headers.
          if (ByteBuffer7.StartsWith(chunk, DataChannelBase.CrLfBytes)) {
            ByteBuffer7 headerBuffer = new ByteBuffer7();
            headerBuffer.WriteBytes(chunk, 2, chunk.Length - 2);
            headerBuffer.WriteBuffer(DataChannelBase.CrLfBytes);
            headerBytes = headerBuffer.ToArray();
          } else {
            headerBytes = DataChannelBase.EmptyBytes;
          }
          ParseHeaders(part);
          part.dvg = reader.GetPosition();
          reader.SetCompleted(true);
          reader.SetInputBuffer(StringDecoder.EncodeDefault(delimiter));
          if (reader.HasMoreData()) {
            part.dvh = reader.GetPosition() - part.dvg - delimiterLength;
            NotifyPart(part);
            // Stops after the list reaches maxParts, unless the limit is -1.
            if (maxParts != -1 && parts.CountItems() >= maxParts) {
              break;
            }
          } else {
            // If the data ends without a closing delimiter, error 282 is thrown, unless the flag
            // read by GetActive is on. In that case the rest of the data becomes the final part.
            if (!GetActive()) {
              throw new AppException(282, DaemonDataSourceFactory.ResolveName('\u009F', 2, 1485154909, typeof(PacketSerializer)));
            }
            part.dvh = reader.GetPosition() - part.dvg;
            NotifyPart(part);
            break;
          }
        }
      }
      try {
        // Moves the source back by reader.GetLength() bytes once parsing ends.
        a.Seek(-reader.GetLength());
      } catch (IOException ex) {
        throw new AppException(ex);
      }
    }

    protected internal ConnectionBase CreatePart() {
      return new ConnectionBase(false, this);
    }

    protected internal ConnectionBase CreateEmptyPart() {
      return new ConnectionBase(false, this);
    }

    internal void SetBoundaryPrefix(string a) {
      state.ConnectionString = a;
    }

    /// <summary>
    /// Builds the header lines for a part. For the top-level part it also creates a boundary name
    /// when there is none (the prefix plus encoded random bytes), sets a fixed value when the
    /// current one differs, and inserts a fixed header at position 0 if it is missing.
    /// </summary>
    private string BuildHeaderText(ConnectionBase a) {
      if (a == state.Options && execmodel.ExistsExecutor.ParseOrLength<string>(GetCurrentName(), '͋', 'Ϳ') == 0) {
        ReadText(QueryPreparationStatement.ConcatenateValues<string, string>(state.ConnectionString, StringDecoder.DecodeAll(StringDecoder.EncryptBytes(1, StringDecoder.Int32ToBytes(TableWriter.NextValue<Random>(random, 338, 292)))), 777, 799));
      }
      if (a == state.Options && !SmpSessionTable.KeysEqual<string, string>(a.ႠႠ(), ResponseParser.DecodeStringAlternate(7, 333513045, '\u0081'), 'ƺ', 'ǔ')) {
        a.ႳႥႥ(TDS.Core.TDS_Token.DecodeCachedString(typeof(ProtocolDefaults), 8, 1094141846));
      }
      TextBuffer text = new TextBuffer();
      ItemList headers = a.ႭႣႭ();
      if (a == state.Options) {
        ItemList current = a.ႭႣႭ();
        if (!QueryParser3.Contains(current, MelmeTro.core.MIMEPart.Ⴃ(null, 8, '\u000F', 278951887))) {
          current.InsertItem(new KeyValueEntry(MelmeTro.core.MIMEPart.Ⴃ(null, 2, '\u0086', 278951877), MelmeTro.Formatters.toitalic.Ⴃ(991547720, 'C', 3)), 0);
        }
      }
      for (int i = 0; i < headers.CountItems(); i++) {
        KeyValueEntry header = (KeyValueEntry)headers.GetItem(i);
        string name = QueryPreparationStatement.ConcatenateValues<string, string>(header.GetName(), MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'ª', 278957397), 371, 357);
        // With the compressed flag set, header lines are given no width limit; otherwise the limit
        // is 70.
        if (state.IsDirty) {
          text.Append(Cursor.EncodeHeader(name, header.GetValue(), int.MaxValue));
        } else {
          text.Append(Cursor.EncodeHeader(name, header.GetValue(), 70));
        }
        text.Append(DaemonDataSourceFactory.ResolveName('\u0086', 6, 1485138184, typeof(LookupTables.FixedBlock6)));
      }
      return text.ToText();
    }

    /// <summary>
    /// Parses headerBytes into name/value pairs and decodes each value. Each header is reported to
    /// the event sink, with -1 for top-level headers and parts.CountItems() - 1 for the others. The
    /// list is then handed to the part.
    /// </summary>
    private void ParseHeaders(ConnectionBase a) {
      string text = Cursor.DecodeBytes(headerBytes);
      ItemList headers = new ItemList();
      QueryParser3.Parse(headers, text);
      for (int i = 0; i < headers.CountItems(); i++) {
        KeyValueEntry header = (KeyValueEntry)headers.GetItem(i);
        header.SetValue(Cursor.DecodeHeaderValue(header.GetValue()));
      }
      int index = parts.CountItems() - 1;
      if (a == state.Options) {
        index = -1;
      }
      for (int i = 0; i < headers.CountItems(); i++) {
        KeyValueEntry header = (KeyValueEntry)headers.GetItem(i);
        FireHeaderEvent(index, header.GetName(), StringDecoder.GetBytes(header.GetValue()));
      }
      a.ႤႼ(headers, true, a == state.Options);
      // When CacheKey lists entries and one of them, lower-cased, matches the part's value plus a
      // fixed suffix, the value is replaced by the rest of that entry. Example: for a 3-character
      // value, the entry's text from index 4 is used.
      if (execmodel.ExistsExecutor.ParseOrLength<string>(state.CacheKey, 'Ĵ', 'Ā') > 0
          && execmodel.ExistsExecutor.ParseOrLength<string>(a.ႤႳ, 'Ƥ', 'Ɛ') > 0
          && EvdeFen.Functions.ACOS.Contains<string, string>(StringConverter2.ToLowerOrFullPath<string>(state.CacheKey, 'å', 'ÿ'), QueryPreparationStatement.ConcatenateValues<string, string>(StringConverter2.ToLowerOrFullPath<string>(a.ႤႳ, 'Ť', 'ž'), ResponseParser.DecodeStringFromTable(5, 851956691, '\u0017'), 242, 228), 'è', 156)) {
        string[] entries = StringDecoder.SplitStringNoEmpty(state.CacheKey, ReturnValueCommand.DecodeTableEntry(1079453872, 17, 1, 5L), true);
        for (int i = 0; i < entries.Length; i++) {
          if (StringMatcher3.Matches<string, string>(StringConverter2.ToLowerOrFullPath<string>(entries[i], '͚', '̀'), QueryPreparationStatement.ConcatenateValues<string, string>(StringConverter2.ToLowerOrFullPath<string>(a.ႤႳ, '˩', '˳'), ResponseParser.DecodeStringFromTable(4, 851956690, '#'), 546, 564), 'ʷ', '˗')) {
            a.ႤႳ = entries[i].Substring(a.ႤႳ.Length + 1);
            break;
          }
        }
      }
    }

    private void WritePartAt(ByteStream a, int b) {
      WritePart(a, GetPart(b));
    }

    /// <summary>
    /// Body source priority: a stream set on the part, then the in-memory body if the part's path
    /// is empty, then the file at that path. Only the source is closed; the target belongs to the
    /// caller.
    /// </summary>
    private void WritePart(ByteStream a, ConnectionBase b) {
      try {
        ByteStream source;
        if (b.ႭႣႤ() != null) {
          source = b.ႭႣႤ();
        } else if (execmodel.ExistsExecutor.ParseOrLength<string>(b.ႭႣႥ(), 'ư', 'Ƅ') <= 0) {
          source = new MemoryWrapper(b.dvc);
        } else {
          try {
            source = new BufferedStreamWrapper(new FileBuffer(b.ႭႣႥ()));
          } catch (IOException) {
            throw new AppException(4, ConditionNormalizer2.ConcatOrReplace<string, string, string>(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.lfind), 0, 1094147199), b.ႭႣႥ(), MelmeTro.Formatters.toitalic.Ⴃ(991506381, 'É', 0), 'ϵ', 927));
          }
        }
        int length = b.ႭႣႠ();
        // Gives this part a share of the progress range in proportion to its length. Example:
        // parts of 49 and 50 bytes make totalSize 100, so the shares are 49 and 50 and progress
        // ends at 99.
        int share = (int)(length * 100L / totalSize);
        codec.Source = new ThrottledStream(source, length, progress, progress + share, this, Payload);
        codec.Target = a;
        progress += share;
        try {
          // Encoding code 1 writes quoted-printable and 2 uses the chunk encoder; any other code
          // is copied raw in 20000-byte blocks.
          switch (b.ႠႨ()) {
            case 1:
              codec.EncodeQuotedPrintable();
              break;
            case 2:
              codec.EncodeChunk();
              break;
            default: {
              byte[] buffer = new byte[20000];
              int count;
              while ((count = codec.Source.Read(buffer)) > 0) {
                codec.Target.Write(buffer, 0, count);
              }
              break;
            }
          }
        } catch (IOException) {
          throw new AppException(304, ResponseParser.DecodeStringAlternate(4, 333560305, 'é'));
        }
      } finally {
        if (codec.Source != null) {
          try {
            codec.Source.CloseStream();
          } catch (IOException) {
          }
        }
        codec.Source = null;
        codec.Target = null;
      }
    }

    internal void SetReady2(bool a) {
      writeSeparatorLine = a;
    }

    private static void WriteAll(ByteStream a, byte[] b) {
      WriteRange(a, b, 0, b.Length);
    }

    /// <summary>
    /// Any exception from the write is wrapped as error 304.
    /// </summary>
    private static void WriteRange(ByteStream a, byte[] b, int c, int d) {
      try {
        a.Write(b, c, d);
      } catch (Exception ex) {
        throw new AppException(ex, 304, ResponseParser.DecodeStringAlternate(7, 333560306, 'g'));
      }
    }

    /// <summary>
    /// BuildHeaderText is called even when headers are not written, because it also creates the
    /// boundary name that the delimiter needs. Layout per part: CRLF, headers, CRLF, body, CRLF,
    /// delimiter; a closing string follows the last part.
    /// </summary>
    private void EncodeMessage(ByteStream a) {
      string headerText = BuildHeaderText(state.Options);
      if (includeHeaders) {
        WriteAll(a, StringDecoder.EncodeDefault(headerText));
      }
      if (parts.CountItems() <= 0) {
        return;
      }
      if (writeSeparatorLine) {
        WriteAll(a, DataChannelBase.CrLfBytes);
      }
      byte[] delimiter = StringDecoder.EncodeDefault(QueryPreparationStatement.ConcatenateValues<string, string>(DaemonDataSourceFactory.ResolveName('\u0082', 3, 1485143892, typeof(HashTransform)), GetCurrentName(), 713, 735));
      WriteAll(a, delimiter);
      progress = 0;
      // Starting at 1 keeps the division in WritePart from reaching zero when every part is empty.
      totalSize = 1L;
      for (int i = 0; i < parts.CountItems(); i++) {
        totalSize += GetPartLength(i);
      }
      for (int i = 0; i < parts.CountItems(); i++) {
        ConnectionBase part = GetPart(i);
        WriteAll(a, DataChannelBase.CrLfBytes);
        WriteAll(a, StringDecoder.EncodeDefault(BuildHeaderText(part)));
        WriteAll(a, DataChannelBase.CrLfBytes);
        WritePartAt(a, i);
        WriteAll(a, DataChannelBase.CrLfBytes);
        WriteAll(a, delimiter);
      }
      WriteAll(a, StringDecoder.EncodeDefault(MelmeTro.core.ConnectionOption.DecodeString(2, 1116066732, 7)));
    }

    public void Dispatch(int a) {
      Perform(a);
    }

    /// <summary>
    /// Rejects a new action with error 284 while another one is running. lastAction is set and
    /// currentAction cleared in the finally block, so this happens even when the action fails.
    /// </summary>
    private void Perform(int a) {
      object syncRoot = Payload;
      QueryParser3.Release<object>(syncRoot, 904, 940);
      try {
        if (currentAction != 0) {
          throw new AppException(284, DaemonDataSourceFactory.ResolveName('A', 3, 1485165945, typeof(CommandRunner)));
        }
        currentAction = a;
      } finally {
        QueryParser3.Release<object>(syncRoot, 189, 152);
      }
      ByteStream input = null;
      ByteStream output = null;
      try {
        try {
          switch (a) {
            case 1: {
              // Order matters here: the body and the header text are read before GetWorkerThread
              // replaces the top-level part. The saved body is then put back on the new part.
              state.RowBuffer = state.Options.dvc;
              string path;
              if (execmodel.ExistsExecutor.ParseOrLength<string>(Cursor.GetCharset(), 'u', 'A') <= 0) {
                headerBytes = StringDecoder.GetBytes(GetPartText());
                path = StringDecoder.DecodeDefault(state.RowBuffer);
              } else {
                headerBytes = StringDecoder.EncodeWithCharset(GetPartText(), Cursor.GetCharset());
                path = StringDecoder.DecodeWithCharset(state.RowBuffer, Cursor.GetCharset());
              }
              input = new BufferedStreamWrapper(new FileBuffer(path));
              GetWorkerThread();
              state.Options.dvc = state.RowBuffer;
              ProcessStream(input, new FileLocator(path).Size());
              break;
            }
            case 2:
              state.RowBuffer = state.Options.dvc;
              if (execmodel.ExistsExecutor.ParseOrLength<string>(Cursor.GetCharset(), '{', 'O') <= 0) {
                headerBytes = StringDecoder.GetBytes(GetPartText());
              } else {
                headerBytes = StringDecoder.EncodeWithCharset(GetPartText(), Cursor.GetCharset());
              }
              input = new MemoryWrapper(state.Options.dvc);
              GetWorkerThread();
              state.Options.dvc = state.RowBuffer;
              ProcessStream(input, state.RowBuffer.Length);
              break;
            case 3:
              // The top-level body bytes are read as the output file path.
              output = new DelegatingStream(new FileInputStream(StringDecoder.DecodeDefault(state.Options.dvc)));
              EncodeMessage(output);
              break;
            case 4:
              output = new MemoryBuffer();
              EncodeMessage(output);
              // The encoded message replaces the top-level body.
              state.Options.dvc = ((MemoryBuffer)output).ToArray();
              break;
            case 5:
              GetWorkerThread();
              break;
            case 6:
              state.RowBuffer = state.Options.dvc;
              if (execmodel.ExistsExecutor.ParseOrLength<string>(Cursor.GetCharset(), 'ɛ', 'ɯ') <= 0) {
                headerBytes = StringDecoder.GetBytes(GetPartText());
              } else {
                headerBytes = StringDecoder.EncodeWithCharset(GetPartText(), Cursor.GetCharset());
              }
              input = state.Parameters;
              GetWorkerThread();
              state.Options.dvc = state.RowBuffer;
              // The number of bytes to parse is what the stream reports as Available at this
              // point.
              ProcessStream(input, input.Available());
              break;
            case 7:
              output = state.Arguments;
              EncodeMessage(output);
              break;
          }
        } catch (IOException) {
          throw new AppException(303, ResponseParser.DecodeStringAlternate(2, 333560210, '¨'));
        }
      } finally {
        // Action 6's input stream belongs to the caller and is left open.
        if (input != null && a != 6) {
          try {
            input.CloseStream();
          } catch (IOException) {
          }
        }
        if (output != null) {
          try {
            output.CloseStream();
          } catch (IOException) {
          }
        }
        lastAction = a;
        currentAction = 0;
      }
    }

    /// <summary>
    /// Raises the event only when an event sink was given at construction.
    /// </summary>
    public void FireHeaderEvent(int a, string b, byte[] c) {
      if (state.MimeEvents != null) {
        state.MimeEvents.FireHeader(a, b, c);
      }
    }

    public void FireProgressEvent(int a) {
      if (state.MimeEvents != null) {
        state.MimeEvents.FireProgress(a);
      }
    }

    /// <summary>
    /// Appends the finished part; ProcessStream checks maxParts against this list after each call.
    /// </summary>
    public void NotifyPart(ConnectionBase a) {
      MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(parts, a, 404, 421);
    }
  }
}
