namespace DataAccess {

  /// <summary>
  /// Per-connection state: a stack of owning threads, timing fields for timeouts and polling,
  /// settings read and written by name, and optional logging of traffic to a file and to an
  /// in-memory buffer.
  /// </summary>
  internal class ConnectionBuffer : DeferredResult {

    private static bool defaultState;

    internal static string[] DefaultKeys;
    protected internal ServiceConfigurator Owner;
    protected internal int Position;
    protected internal long Deadline;
    protected internal bool IsEnabled2;
    protected internal int Interval;
    protected internal int Index;
    protected internal long Start2;
    protected internal System.Threading.Thread Worker;
    protected internal bool IsBusy;
    private bool active;
    private string filePath;
    protected internal ByteBuffer2 Writer;
    private string tag;
    private MelmeTro.Formatters.capitalizeall.ConnectionBufferState state = new MelmeTro.Formatters.capitalizeall.ConnectionBufferState();
    internal int Offset;
    internal int Limit;
    internal bool Paused;
    internal bool Closing;
    internal bool Flushed;
    internal bool Disposed;
    internal string Hostname;
    internal MelmeTro.core.j2cs.CoreStream Stream;
    internal bool Connected;
    internal bool Busy;
    internal bool Reading;
    internal bool Writing;
    internal int Retries;
    internal bool Verbose;
    internal bool Secure;
    internal string UserName;
    internal int Port;
    internal int ChunkSize;
    internal bool Compressed;

    internal ConnectionBuffer(object owner) : base(owner) {
      Owner = null;
      Position = 0;
      Deadline = 0L;
      IsEnabled2 = false;
      Interval = 1000;
      Index = 0;
      Start2 = 0L;
      Worker = null;
      state.Workers = new MelmeTro.core.j2cs.JavaVector();
      IsBusy = false;
      active = true;
      state.StateValue = false;
      state.Flag = true;
      filePath = ResponseParser.DecodeStringAlternate(1, 333513043, '\u0091');
      state.LogStream = null;
      Writer = null;
      tag = ResponseParser.DecodeStringAlternate(1, 333513043, 'ý');
      CachedText = ResponseParser.DecodeStringAlternate(4, 333513046, 'Î');
      try {
        // The initial state depends on whether a synchronization context is found; if that check
        // throws, the static default is used, and a ProtocolException from that fallback is
        // ignored.
        OnStateChanged(BufferedStreamWrapper.GetSyncContext(200, 145) != null);
      } catch (System.Exception) {
        try {
          OnStateChanged(defaultState);
        } catch (ProtocolException) {
        }
      }
    }

    protected internal void SetActive(bool value) {
      active = value;
    }

    protected internal bool IsActive() {
      return active;
    }

    protected internal void SetBusy(bool value) {
      IsBusy = value;
    }

    protected internal bool IsBusy2() {
      return IsBusy;
    }

    /// <summary>
    /// Ownership moves to the current thread only while the buffer is active; when it is inactive
    /// this does nothing.
    /// </summary>
    internal void Drain() {
      if (active) {
        SwitchThread(NetworkHelper.GetThread());
      }
    }

    /// <summary>
    /// The previous owner is pushed even when it is null, so PopThread can restore the exact
    /// earlier owner, including none.
    /// </summary>
    internal void SwitchThread(System.Threading.Thread thread) {
      if (Worker != thread) {
        state.Workers.AddElement(Worker);
        Worker = thread;
      }
    }

    /// <summary>
    /// With the stack empty the owner becomes null, so an unmatched pop clears ownership rather
    /// than failing.
    /// </summary>
    internal void PopThread() {
      if (state.Workers.Size() > 0) {
        Worker = (System.Threading.Thread)state.Workers.ElementAt(state.Workers.Size() - 1);
        state.Workers.RemoveIndex(state.Workers.Size() - 1);
      } else {
        Worker = null;
      }
    }

    public string GetValue2() {
      return tag;
    }

    public void SetTag(string value) {
      tag = value;
    }

    public string GetShiftJisFlag() {
      return (string)CachedText;
    }

    public void SetName(string value) {
      CachedText = value;
    }

    protected internal override string ReadSettingValue(MelmeTro.core.ConfigSetting setting) {
      if (setting.Matches(nsoftware.IPWorks.ECertMgr.Ⴍ(12, 2, 675273934))) {
        if (setting.IsQuery()) {
          return SubExpressionWrapper.ToText<object>(IsActive(), 'ʖ', 725);
        }
        SetActive(setting.GetValueAsBoolean());
      } else if (setting.Matches(MelmeTro.Formatters.toitalic.Ⴃ(991541580, '\u009C', 2))) {
        if (setting.IsQuery()) {
          return SubExpressionWrapper.ToText<object>(GetEnabled(), 'ˮ', 685);
        }
        SetEnabled(setting.GetValueAsBoolean());
      } else if (setting.Matches(DaemonDataSourceFactory.ResolveName('}', 2, 1485111999, typeof(CipherStream)))) {
        if (setting.IsQuery()) {
          return SubExpressionWrapper.ToText<object>(IsBusy2(), 'X', 27);
        }
        SetBusy(setting.GetValueAsBoolean());
      } else if (setting.Matches(ReturnValueCommand.DecodeTableEntry(1079389721, 21, 2, 13L))) {
        if (setting.IsQuery()) {
          return SubExpressionWrapper.ToText<object>(Interval == 1, 'ȗ', 596);
        }
        // Interval is 1 ms when the setting is true and 1000 ms otherwise; the query reports true
        // only for exactly 1.
        Interval = setting.GetValueAsBoolean() ? 1 : 1000;
      } else if (setting.Matches(MelmeTro.Formatters.toitalic.Ⴃ(991541589, '\u0096', 5))) {
        if (setting.IsQuery()) {
          return SubExpressionWrapper.ToText<object>(IsEndOfData(), '\u0346', 773);
        }
        OnStateChanged(setting.GetValueAsBoolean());
      } else if (setting.Matches(StringResolver.DecodeString(14L, null, 994150538, 5))) {
        if (setting.IsQuery()) {
          return GetFilePath();
        }
        SetFilePath(setting.GetValueAsString());
      } else if (setting.Matches(ReturnValueCommand.DecodeTableEntry(1079389749, 0, 6, 13L))) {
        if (setting.IsQuery()) {
          if (Writer != null) {
            return ByteConverter.DecodeText(Writer.ToArray());
          }
          return ResponseParser.DecodeStringAlternate(4, 333513046, '[');
        }
        // The comparison ignores case. Any other value drops the memory buffer together with what
        // it held.
        if (ByteConverter.EqualsOrdinalIgnoreCase(setting.GetValue(), ResponseParser.DecodeStringAlternate(2, 333519850, 'w'))) {
          Writer = new ByteBuffer2();
        } else {
          Writer = null;
        }
      } else if (setting.Matches(DaemonDataSourceFactory.ResolveName('\u0089', 6, 1485111983, typeof(TftpTransfer)))) {
        if (setting.IsQuery()) {
          return SubExpressionWrapper.ToText<object>(IsFlagSet(), 'Ő', 275);
        }
        SetFlag(setting.GetValueAsBoolean());
      } else if (setting.Matches(ReturnValueCommand.DecodeTableEntry(1079389735, 2, 3, 15L))) {
        if (setting.IsQuery()) {
          return GetValue2();
        }
        SetTag(setting.GetValueAsString());
      } else if (setting.Matches(ResponseParser.DecodeStringAlternate(3, 333540011, 'x'))) {
        if (setting.IsQuery()) {
          return GetShiftJisFlag();
        }
        SetName(setting.GetValueAsString());
      } else {
        return base.ReadSettingValue(setting);
      }

      // Every setting this class handles returns this same string after a write; unmatched names
      // go to the base class.
      return ResponseParser.DecodeStringAlternate(1, 333513043, '¿');
    }

    public virtual void SetEnabled(bool value) {
      IsEnabled2 = value;
    }

    public virtual bool GetEnabled() {
      return IsEnabled2;
    }

    public void SetFilePath(string value) {
      filePath = value;
    }

    public string GetFilePath() {
      return filePath;
    }

    public virtual void SetPosition(int value) {
      // Holding the lock on CurrentValue while closing it lets threads waiting in Wait react to
      // the new Position at once.
      lock (CurrentValue) {
        Position = value;
        NetworkHelper.PulseAll(CurrentValue);
      }
    }

    public int GetPosition() {
      return Position;
    }

    public void SetCount2(int value) {
      Index = value;
      this.UpdateStart();
    }

    public int GetCount2() {
      return Index;
    }

    public bool IsFlagSet() {
      return state.Flag;
    }

    public void SetFlag(bool value) {
      state.Flag = value;
    }

    internal void Stop() {
      lock (CurrentValue) {
        if (IsBusy) {
          this.Drain();
        }

        this.UpdateDeadline();
        PendingException = null;
      }
    }

    internal virtual void UpdateDeadline() {
      this.UpdateStart();
      // A zero Position turns off the deadline, and UpdateTimeout then falls back to its fixed
      // wait.
      Deadline = Position == 0 ? 0L : TimeHelper.GetUnixTimeMilliseconds();
    }

    internal virtual void UpdateStart() {
      // A zero Index leaves Start2 at 0, which means no start time is recorded.
      Start2 = Index == 0 ? 0L : TimeHelper.GetUnixTimeMilliseconds();
    }

    public virtual void Flush() {
      this.FinishFlush();
    }

    /// <summary>
    /// A ProtocolException is recorded as pending and waiters are released, so the next Wait or
    /// ThrowPending call throws it.
    /// </summary>
    internal virtual void FinishFlush() {
      lock (CurrentValue) {
        CaptureException(new ProtocolException(301, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.ValueComparer), 2, 1094123769)));
        NetworkHelper.PulseAll(CurrentValue);
      }
    }

    private object GetStaticPropertyValue() {
      object version = KeyVersionLoader.GetRuntimeVersion('΅', 962);
      object[] parts = new object[5];
      parts[0] = MelmeTro.Formatters.toitalic.Ⴃ(991534302, '¶', 7);
      parts[1] = EvdeFen.Sql.TransformEventArgs.Ⴓ<System.Version>((System.Version)version, 'ˡ', 'ʗ');
      parts[2] = TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.CheckConstraint), 0, 1094158638);
      parts[3] = ArchiveResourceLoader.FormatVersionPart<System.Version>(version as System.Version, 192, 246);
      parts[4] = ResponseParser.DecodeStringAlternate(1, 333540703, '\u0091');
      string typeName = ArrayJoiner.JoinValues(parts, '\u0096', 'ü');
      System.Type type = MelmeTro.Formatters.toutc.GetTypeByName<string>(typeName, 'ο', 1015) as System.Type;
      if (type == null) {
        return null;
      }

      System.Reflection.PropertyInfo property = MelmeTro.Formatters.rsubstring.GetPropertyInfo<string, System.Type>(type, MelmeTro.Formatters.toitalic.Ⴃ(991552925, '|', 8), 'Š', 'ĝ') as System.Reflection.PropertyInfo;
      if (property == null) {
        return null;
      }

      return property.GetValue(null, null);
    }

    /// <summary>
    /// Any exception from the reflection lookup is treated as the property not being there.
    /// </summary>
    private object TryGetStaticPropertyValue() {
      try {
        return GetStaticPropertyValue();
      } catch {
      }

      return null;
    }

    /// <summary>
    /// FinishFlush runs only on an explicit dispose, and only if the object has not already been
    /// disposed.
    /// </summary>
    public override void DisposeManaged(bool disposing) {
      if (disposing && !IsDisposed) {
        this.FinishFlush();
      }
    }

    /// <summary>
    /// Asking for true is kept only while the static property lookup finds nothing; any non-null
    /// value forces the flag back to false.
    /// </summary>
    public override void OnStateChanged(bool value) {
      lock (CurrentValue) {
        state.StateValue = value;
        if (value) {
          state.StateValue = TryGetStaticPropertyValue() == null;
        }
      }
    }

    public override bool IsEndOfData() {
      return state.StateValue;
    }

    /// <summary>
    /// The timeout argument is not used. The deadline is renewed only when it is already running
    /// and the enabled flag is off.
    /// </summary>
    public virtual void CheckTimeout(int timeout) {
      this.UpdateStart();
      if (!IsEnabled2 && Deadline != 0L) {
        this.UpdateDeadline();
      }
    }

    public void GetCount() {
      this.Wait(50);
    }

    internal void UpdateTimeout() {
      // Remaining wait is the deadline plus Position times Interval minus now; for example
      // Deadline 10000, Position 3, Interval 1000 and now 12500 gives 500 ms. A value below zero
      // makes Wait throw, and with no deadline the wait is a fixed 100 ms.
      int timeout = Deadline == 0L ? 100 : (int)(Deadline + (Position * Interval) - TimeHelper.GetUnixTimeMilliseconds());
      this.Wait(timeout);
    }

    /// <summary>
    /// Throws on a negative timeout. Pending errors are rethrown both before and after waiting, so
    /// an error captured during the wait comes out of this call.
    /// </summary>
    internal virtual void Wait(int timeout) {
      lock (CurrentValue) {
        if (timeout < 0) {
          throw new ProtocolException(201, TDS.Core.TDS_Token.DecodeCachedString(typeof(HandlerRegistry.RouterHandler), 5, 1094166367));
        }

        base.ThrowPending();
        // Messages are pumped only when the state flag is set and a message loop is running, which
        // keeps a UI thread responsive while it waits.
        if (state.StateValue && BufferEncoder.IsMessageLoopActive('ǰ', 428)) {
          RasException.PumpMessages('Ͻ', 963);
        }

        if (timeout > 0) {
          // Each call waits on CurrentValue for at most 20 ms, so callers that loop get back
          // control often enough to recheck pending errors.
          NetworkHelper.Wait(CurrentValue, timeout > 20 ? 20 : timeout);
        }

        base.ThrowPending();
      }
    }

    /// <summary>
    /// The previous log file is closed first. A file is opened for append only when the path is
    /// non-empty, and the memory buffer is cleared whether or not a file is opened.
    /// </summary>
    internal void OpenFile() {
      CloseFile();
      if (execmodel.ExistsExecutor.ParseOrLength<string>(filePath, 'Ϣ', 'ϖ') > 0) {
        try {
          state.LogStream = new FileWriteStream(filePath, true, System.IO.FileShare.ReadWrite);
        } catch (System.IO.IOException) {
          throw new ProtocolException(303, ResponseParser.DecodeStringFromTable(3, 851946388, '\u0019'));
        }
      }

      if (Writer != null) {
        Writer.ResetBuffer();
      }
    }

    /// <summary>
    /// A failing close is ignored, and the handle is always cleared so a later OpenFile starts
    /// fresh.
    /// </summary>
    internal void CloseFile() {
      if (state.LogStream == null) {
        return;
      }

      try {
        state.LogStream.Close();
      } catch (System.IO.IOException) {
      } finally {
        state.LogStream = null;
      }
    }

    /// <summary>
    /// Data goes to every sink that is present; an IO failure on the file becomes a
    /// ProtocolException and the memory buffer is then skipped.
    /// </summary>
    internal void WriteBytes(byte[] data) {
      if (state.LogStream != null) {
        try {
          state.LogStream.Write(data);
        } catch (System.IO.IOException) {
          throw new ProtocolException(304, ResponseParser.DecodeStringFromTable(6, 851946417, 'þ'));
        }
      }

      if (Writer != null) {
        Writer.SetBytes(data);
      }
    }

    internal void Send(int direction, byte[] buffer, int offset, int count) {
      SendFormatted(direction, buffer, offset, count, ResponseParser.DecodeStringAlternate(4, 333513046, '\u0098'));
    }

    /// <summary>
    /// Returns when there is no sink, or when there are no bytes and the label is empty. Direction
    /// 0 writes its own prefix and suffix; direction 1 writes a prefix first, and any other
    /// direction writes no prefix at all.
    /// </summary>
    internal void SendFormatted(int direction, byte[] buffer, int offset, int count, string label) {
      if (state.LogStream == null && Writer == null) {
        return;
      }

      if (count <= 0 && execmodel.ExistsExecutor.ParseOrLength<string>(label, 'ˊ', '˾') <= 0) {
        return;
      }

      if (direction == 0) {
        this.WriteBytes(ByteConverter.EncodeUtf8Bytes(StringResolver.DecodeString(11L, null, 994126694, 1)));
        WriteEncoded(ByteConverter.SliceBytes(buffer, offset, count));
        WriteEncoded(ByteConverter.LoadDefaultBytes(label));
        this.WriteBytes(ByteConverter.EncodeUtf8Bytes(ResponseParser.DecodeStringFromTable(5, 851953293, '¡')));
      } else {
        if (direction == 1) {
          this.WriteBytes(ByteConverter.EncodeUtf8Bytes(ResponseParser.DecodeStringFromTable(2, 851946350, 'V')));
        }

        WriteEncoded(ByteConverter.SliceBytes(buffer, offset, count));
        WriteEncoded(ByteConverter.LoadDefaultBytes(label));
        this.WriteBytes(ByteConverter.EncodeUtf8Bytes(ResponseParser.DecodeStringFromTable(5, 851953293, '7')));
      }
    }

    internal void WriteEncoded(byte[] data) {
      byte[] single = new byte[1];
      for (int index = 0; index < data.Length; index++) {
        char ch = (char)data[index];
        // Only CR, LF and bytes from space through 'z' are copied as they are; every other byte
        // value, including '|', '~', DEL and all bytes of 128 and above, takes the octal branch.
        if (ch == '\n' || ch == '\r' || (ch >= ' ' && ch <= 'z')) {
          // These characters get a prefix written before them so that they come out escaped in the
          // log.
          if (ch == '\\' || ch == '$' || ch == '"' || ch == '{' || ch == '}' || ch == '[' || ch == ']') {
            this.WriteBytes(ByteConverter.EncodeUtf8Bytes(TDS.Core.TDS_Token.DecodeCachedString(typeof(RsaPublicKeyDecoder), 2, 1094167589)));
          }

          single[0] = data[index];
          this.WriteBytes(single);
        } else {
          int value = data[index];
          object[] parts = new object[4];
          parts[0] = TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.GETDATE), 3, 1094167588);
          // The byte is split into three octal digits, most significant first; for example 200
          // gives 3, 1, 0 and 10 is never seen here because LF is passed through.
          parts[1] = value >> 6 & 7;
          parts[2] = value >> 3 & 7;
          parts[3] = value & 7;
          this.WriteBytes(ByteConverter.EncodeUtf8Bytes(ArrayJoiner.JoinValues(parts, 'ȩ', 'Ƀ')));
        }
      }
    }

    static ConnectionBuffer() {
      QueryNormalizer2.RegisterResourceResolver();
      defaultState = true;
      DefaultKeys = new string[] {
        ReturnValueCommand.DecodeTableEntry(1079389776, 26, 4, 7L),
        MelmeTro.core.ConnectionOption.DecodeString(5, 1116041425, 0),
        ReturnValueCommand.DecodeTableEntry(1079389790, 24, 3, 3L)
      };
    }
  }
}
