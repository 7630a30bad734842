/*
 * Provides the shared base for data channels: static setup that builds CR/LF byte constants and a
 * global ready flag from runtime lookups and platform checks, plus per-instance payload, flag
 * bits, a cursor for code page and server name, and deferred error storage. A subclass builds it
 * with a non-null payload, then routes option strings through ReadText/ReadValue, which either
 * report or change the ready flag, the cached value, the crypto provider, the server name or the
 * code page. Errors are recorded with ReportException and raised later with ThrowPendingError.
 * Dispose and the finalizer both end in the OnDisposing hook.
 */
namespace DataAccess {
  internal class DataChannelBase : System.IDisposable {
    protected static bool Initialized;
    public static byte[] EmptyBytes;
    public static char[] EmptyChars;
    public static byte[] CrBytes;
    public static byte[] LfBytes;
    public static byte[] CrLfBytes;
    public static byte[] DoubleCrLf;
    /// <summary>
    /// Filled once by the static constructor; KeyBytes is derived from it there, so it must be
    /// assigned first.
    /// </summary>
    public static string LookupKey;
    public static byte[] KeyBytes;
    public static string ResourceName;
    /// <summary>
    /// Global ready flag. It defaults to true and is replaced by the platform check result when
    /// static setup succeeds.
    /// </summary>
    public static bool CachedReady;
    public static bool CachedValue;
    internal bool IsAttached;
    internal int RetryCount;
    internal bool IsBlocked;
    internal bool IsPending;
    internal bool IsConnected;
    internal int StateCode;
    internal bool HasData;
    internal bool CanRead;
    internal bool CanWrite;
    internal bool IsSecure;
    internal bool IsEndOfStream;
    internal ByteBuffer6 ReadBuffer;
    internal ByteBuffer6 WriteBuffer;
    internal int BufferSize;
    internal ByteBuffer6 HeaderBuffer;
    internal ByteBuffer6 TrailerBuffer;
    internal ByteBuffer6 ChunkBuffer;
    internal ByteBuffer6 OutputBuffer;
    internal string ServerName;
    internal bool IsOpen;

    public static bool IsInitialized() {
      return Initialized;
    }

    public static bool IsFlagSet() {
      // True only when static setup succeeded and none of the four platform checks in
      // IsNonNtPlatform match.
      return Initialized && !IsNonNtPlatform();
    }

    /// <summary>
    /// Returns true as soon as one check matches: helper-supplied platform values are tested
    /// against Win32NT, Win32S and Win32Windows, then Environment.OSVersion is tested against
    /// WinCE.
    /// </summary>
    public static bool IsNonNtPlatform() {
      if (ChunkedPacketWriter.GetPlatform<System.OperatingSystem>(DhKeyDecoder.GetOperatingSystemVersion(424, 407), 852, 887) == System.PlatformID.Win32NT) {
        return true;
      }
      if (ChunkedPacketWriter.GetPlatform<System.OperatingSystem>(DhKeyDecoder.GetOperatingSystemVersion(280, 295), 139, 168) == System.PlatformID.Win32S) {
        return true;
      }
      if (DhKeyDecoder.GetOperatingSystemVersion(484, 475).Platform == System.PlatformID.Win32Windows) {
        return true;
      }
      return System.Environment.OSVersion.Platform == System.PlatformID.WinCE;
    }

    public static void SetReady(bool a) {
      // Enabling is refused with code 702 when setup succeeded and no platform check matched.
      // Disabling is always stored.
      if (a && IsInitialized() && !IsNonNtPlatform()) {
        throw new AppException(702, StringResolver.DecodeString(8L, null, 994126592, 5));
      }
      CachedReady = a;
    }

    static DataChannelBase() {
      // Runs before any decoded string is resolved below, since those lookups follow it.
      QueryNormalizer2.RegisterResourceResolver();
      Initialized = false;
      EmptyBytes = new byte[0];
      EmptyChars = new char[0];
      CrBytes = new byte[1];
      LfBytes = new byte[1];
      CrLfBytes = new byte[2];
      DoubleCrLf = new byte[4];
      CachedReady = true;
      CachedValue = false;
      // The arrays hold carriage return (13) and line feed (10), so DoubleCrLf is 13,10,13,10.
      CrBytes[0] = 13;
      LfBytes[0] = 10;
      CrLfBytes[0] = 13;
      CrLfBytes[1] = 10;
      DoubleCrLf[0] = 13;
      DoubleCrLf[1] = 10;
      DoubleCrLf[2] = 13;
      DoubleCrLf[3] = 10;
      LookupKey = DaemonDataSourceFactory.ResolveName('È', 7, 1485138185, typeof(MelmeTro.core.UidHelper));
      KeyBytes = StringDecoder.GetBytes(LookupKey);
      ResourceName = TDS.Core.TDS_Token.DecodeCachedString(typeof(ProxyFormula), 4, 1094167587);
      // Every failure of this call is swallowed, so static setup continues whatever it throws.
      try {
        MelmeTro.Formatters.islower.Resolve<string>(ResponseParser.DecodeStringAlternate(4, 333513046, '\u00AD'), 'Ʀ', 503);
      } catch (System.Exception) {}
      try {
        // Only a TypeLoadException is swallowed here. Any other exception escapes the static
        // constructor and surfaces as a TypeInitializationException on first use of the class.
        if (MelmeTro.Formatters.toutc.Lookup<string>(MelmeTro.core.ConnectionOption.DecodeString(14, 1116041350, 7), 'ƹ', 497) != null) {
          Initialized = true;
          // Initialized becomes true only when the lookup returns non-null. Otherwise CachedReady
          // keeps its default of true.
          CachedReady = IsNonNtPlatform();
        }
      } catch (System.TypeLoadException) {}
    }

    public void SetStatusBit(bool a) {
      if (a) {
        Flags |= 1;
      } else {
        // -2 is every bit except bit 0, so this clears bit 0 and keeps the rest; for example,
        // Flags 7 becomes 6.
        Flags &= -2;
      }
    }

    public void SetFlags(int a) {
      Flags = a;
    }

    public bool IsActive() {
      // True when any flag bit is set or the global ready flag is off.
      return Flags != 0 || !CachedReady;
    }

    public bool Closed = false;
    /// <summary>
    /// Field initializers run before the constructor body, so Cursor already exists when the
    /// constructor calls SetCodePage.
    /// </summary>
    protected internal ConfigReader2 Cursor = new ConfigReader2(false);
    protected internal AppException PendingError = null;
    protected internal AppException PendingFault = null;
    protected internal bool IsDisposed = false;
    protected internal object Payload = null;
    protected internal int Flags = 0;

    protected internal DataChannelBase(object a) {
      SetPayload(a);
      // Both calls are virtual, so subclass overrides run here before the subclass constructor
      // body has executed.
      this.SetCodePage(this.GetCodePage());
    }

    ~DataChannelBase() {
      try {
        Dispose();
      } catch {}
    }

    public void Dispose() {
      try {
        // OnDisposing receives true only on the first call; IsDisposed is set in the finally
        // block, so every later call passes false.
        this.OnDisposing(!IsDisposed);
      }
      finally {
        IsDisposed = true;
        QueryParser3.Release<object>(this, 249, 223);
      }
    }

    public virtual void OnDisposing(bool a) {}

    public object GetPayload() {
      return Payload;
    }

    public void SetPayload(object a) {
      // A null payload is rejected with code 202, so Payload stays non-null after construction.
      if (a == null) {
        throw new AppException(202, ResponseParser.DecodeStringAlternate(5, 333539974, ','));
      }
      Payload = a;
    }

    protected internal virtual int GetCodePage() {
      // Mode 1 is chosen only when the helper reports code page 932; any other code page gives 0.
      if (EncodingAwareValueReader.GetCodePage<System.Text.Encoding>(StringDecoder.GetHeaderSeparator(), '\u0381', 907) == 932) {
        return 1;
      }
      return 0;
    }

    public virtual void OnSecureChanged(bool a) {}

    public virtual bool SupportsSecure() {
      bool a = false;
      return a;
    }

    public virtual void SetCodePage(int a) {
      Cursor.SetMode(a);
    }

    public virtual int GetPosition() {
      return Cursor.GetCrLf();
    }

    public virtual void SetServerName(string a) {
      Cursor.ToBytesFromText(a);
    }

    public virtual string GetServerName() {
      return Cursor.GetQuoteString();
    }

    public virtual void ReportException(System.Exception a) {
      // The update is bracketed by two Release calls on the payload. The second sits in finally,
      // so it runs even if wrapping the exception throws.
      object b = Payload;
      QueryParser3.Release<object>(b, 953, 925);
      try {
        if (a == null) {
          PendingError = null;
        } else if (PendingError == null) {
          AppException m = a as AppException;
          PendingError = m != null ? m : new AppException(a);
        }
      }
      finally {
        QueryParser3.Release<object>(b, 31, 58);
      }
    }

    protected internal AppException GetPendingError() {
      return PendingError;
    }

    protected internal void ThrowPendingError() {
      object a = Payload;
      QueryParser3.Release<object>(a, 639, 603);
      try {
        // The stored error is cleared in finally before the throw leaves, so each stored error is
        // raised once. With both set, the first call throws PendingError and the next throws
        // PendingFault.
        if (PendingError != null) {
          try {
            throw PendingError;
          } finally {
            PendingError = null;
          }
        }
        if (PendingFault != null) {
          try {
            throw PendingFault;
          } finally {
            PendingFault = null;
          }
        }
      } finally {
        QueryParser3.Release<object>(a, 543, 570);
      }
    }

    /// <summary>
    /// Each branch matches an option name. When HasNoSeparator is true, the current value is
    /// returned as text; otherwise the new value is applied, and control falls through to the fixed
    /// return at the end.
    /// </summary>
    protected internal virtual string ReadValue(QueryParser a) {
      if (a.ContainsValue(ResponseParser.DecodeStringFromTable(8, 851946372, '¶'))) {
        if (a.HasNoSeparator()) {
          return SubExpressionWrapper.ToText<object>(CachedReady, 'ǒ', 401);
        }
        SetReady(a.ValidateTokens());
      } else if (a.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.ConnectionStringBuilder), 6, 1094167394)) || a.ContainsValue(ResponseParser.DecodeStringFromTable(6, 851953007, '.'))) {
        if (a.HasNoSeparator()) {
          // This option reports and sets the inverse of the ready flag.
          return SubExpressionWrapper.ToText<object>(!CachedReady, '˫', 680);
        }
        SetReady(!a.ValidateTokens());
      } else if (a.ContainsValue(MelmeTro.core.MIMEPart.DecodeString(null, 7, 'v', 278982618))) {
        if (a.HasNoSeparator()) {
          return SubExpressionWrapper.ToText<object>(CachedValue, 'Ȋ', 585);
        }
        CachedValue = a.ValidateTokens();
        // The crypto provider is reinitialised whenever the cached value is set.
        CryptoProvider.InitializeFromFlag(CachedValue);
      } else if (a.ContainsValue(StringResolver.DecodeString(0L, null, 994126710, 0))) {
        if (a.HasNoSeparator()) {
          return CryptoProvider.GetInstance().GetProviderName();
        }
        CryptoProvider.ResolveInstance(a.GetSourceText());
      } else if (a.ContainsValue(ResponseParser.DecodeStringFromTable(0, 851957632, 'F')) || a.ContainsValue(ResponseParser.DecodeStringFromTable(0, 851944726, '\u0006'))) {
        if (a.HasNoSeparator()) {
          return this.GetServerName();
        }
        SetServerName(a.GetSourceValue());
      } else if (a.ContainsValue(DaemonDataSourceFactory.ResolveName('4', 3, 1485111884, typeof(MelmeTro.core.DaemonDataSource)))) {
        if (a.HasNoSeparator()) {
          return SubExpressionWrapper.ToText<object>(GetPosition(), '8', 123);
        }
        this.SetCodePage(a.GetCharCount());
      } else if (a.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(10, 1116023913, 6)) && a.HasNoSeparator()) {
        return MelmeTro.core.ConnectionOption.DecodeString(7, 1116023965, 3);
      } else {
        // Unrecognised options raise code 202, with the parser's value embedded in the message.
        throw new AppException(202, MelmeTro.core.ConnectionOption.DecodeString(9, 1116041399, 7) + a.GetValue() + TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.BaseValue.ObjectOperand), 6, 1094186475));
      }
      return ResponseParser.DecodeStringAlternate(4, 333513046, '²');
    }

    public string ReadText(string a) {
      return this.ReadValue(new QueryParser(a));
    }

    public void AssignError(AppException a) {
      if (a != null) {
        FireError(a.GetCode(), a.GetDescription());
      } else {
        // A null error is reported as code 0 with a default message.
        FireError(0, ReturnValueCommand.DecodeTableEntry(1079453174, 11, 5, 2L));
      }
    }

    public virtual void FireError(int a, string b) {}

    public int GetValueLength(string a) {
      int b = execmodel.ExistsExecutor.GetLength<string>(a, 'ǫ', 'ǟ');
      return b;
    }

    public virtual int CompareOrdinal(string a, string b) {
      int c = LiteralTypes.Compare<string, string>(a, b, System.StringComparison.Ordinal, '\u009B', 252);
      return c;
    }

    public virtual int CompareIgnoreCase(string a, string b) {
      // Both strings are normalised by the same helper before the ordinal comparison.
      return CompareOrdinal(StringConverter2.Normalize<string>(a, 'Ě', 'Ā'), StringConverter2.Normalize<string>(b, 'd', '~'));
    }

    public virtual int CompareSubstring(string a, string b, int c) {
      // Each prefix length comes from ComputeSlot applied to the string length and c. Only that
      // many leading characters are compared.
      int d = TableBuilder.ComputeSlot(execmodel.ExistsExecutor.GetLength<string>(a, 'X', 'l'), c, 272, 'ű');
      int e = TableBuilder.ComputeSlot(execmodel.ExistsExecutor.GetLength<string>(b, 'Û', 'ï'), c, 713, 'ʨ');
      return CompareOrdinal(StringDecoder.Substring(StringConverter2.Normalize<string>(a, '*', '0'), 0, d), StringDecoder.Substring(b.ToLower(), 0, e));
    }

    public virtual int CompareSubstringOrdinal(string a, string b, int c) {
      int d = TableBuilder.ComputeSlot(execmodel.ExistsExecutor.GetLength<string>(a, '[', 'o'), c, 41, 'H');
      int e = TableBuilder.ComputeSlot(execmodel.ExistsExecutor.GetLength<string>(b, '̶', '̂'), c, 284, 'Ž');
      return CompareOrdinal(StringDecoder.Substring(a, 0, d), StringDecoder.Substring(b, 0, e));
    }

    public int ParseNumber(string a) {
      // Null or empty input gives 0 without parsing.
      if (a == null || execmodel.ExistsExecutor.GetLength<string>(a, 'ǰ', 'Ǆ') == 0) {
        return 0;
      }
      int b = 0;
      int c = 0;
      // b skips one leading sign, and c then scans the run of digits that follows.
      if ('-' == EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(a, 0, 'Á', 175)) {
        b++;
      } else if ('+' == EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(a, 0, 'e', 11)) {
        b++;
      }
      c = b;
      while (c < execmodel.ExistsExecutor.GetLength<string>(a, 'Ć', 'Ĳ')
        && EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(a, c, '\u03A2', 972) >= '0'
        && EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(a, c, 'ʌ', 738) <= '9') {
        c++;
      }
      int e;
      try {
        // A leading '-' moves b back so the sign is parsed too. For "-42x", b is 1 and c is 3,
        // then b becomes 0 and "-42" parses to -42.
        if ('-' == EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(a, 0, '\0', 110)) {
          b--;
        }
        e = int.Parse(StringDecoder.Substring(a, b, c));
      } catch (System.Exception) {
        e = 0;
      }
      return e;
    }

    public static string FormatNumber(int a) {
      return SubExpressionWrapper.ToText<object>(a, 'Ε', 982);
    }
  }
}
