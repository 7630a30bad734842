namespace DataAccess;

/// <summary>
/// Record whose value type is fixed in state.Position; every accessor and writer checks that type
/// first and throws on a mismatch.
/// </summary>
internal class StreamFormatter : Envelope2
{
  protected internal int Depth;
  private MelmeTro.Formatters.regexmatch.MatchState state;

  public StreamFormatter()
  {
    this.state = new MelmeTro.Formatters.regexmatch.MatchState();
    this.state.Owner = new ByteBuffer6();
    this.state.Position = 0;
    // Depth sets how many tab characters ToString puts before the value; it starts at one level.
    this.Depth = 1;
  }

  public void Configure(int mode, int valueType)
  {
    this.SetMode(mode);
    // valueType picks the only accessor family that will work on this record: 1 text, 2 timestamp,
    // 3 and 4 byte blocks, 5 flag, 6 four-byte integer.
    this.state.Position = valueType;
  }

  public void ConfigureWithFlag(int mode, int valueType, bool flag)
  {
    this.Activate(mode, flag);
    this.state.Position = valueType;
  }

  public new string GetMode()
  {
    this.ExpectType(1);
    // The shared buffer is cleared so text from an earlier call is not carried into this result.
    this.state.Owner.Clear();
    CryptoHelpers2.WriteSlice(this.state.Owner, base.GetHeaderSeparator() as byte[], 0, base.GetQuoteString());
    return (string) this.state.Owner.GetText();
  }

  public void WriteString(string value)
  {
    ByteBuffer6 buffer = new ByteBuffer6();
    this.ExpectType(1);
    CryptoHelpers2.WriteStringBytes(buffer, value);
    this.AppendBytes2(buffer.GetBytes(), buffer.GetLength());
    // Each writer calls ResetPhase only after its bytes have been appended.
    this.ResetPhase();
  }

  public new long BeginRead()
  {
    this.ExpectType(2);
    this.ResetPosition();
    // With no stored data this returns the current timestamp, not zero, so an empty record reads
    // as "now".
    return this.HasMoreData() ? this.ReadMilliseconds() : CryptoHelpers2.GetCurrentTimestamp();
  }

  public void WriteInt64(long value)
  {
    ByteBuffer6 buffer = new ByteBuffer6();
    this.ExpectType(2);
    Envelope2.WriteMilliseconds(buffer, value);
    this.AppendBytes2(buffer.GetBytes(), buffer.GetLength());
    this.ResetPhase();
  }

  public new int GetOsMajorVersion()
  {
    this.ExpectType(6);
    this.ResetPosition();
    // Reads a four-byte integer, matching the width used by WriteInt32.
    return base.ReadValue(4);
  }

  public void WriteInt32(int value)
  {
    ByteBuffer6 buffer = new ByteBuffer6();
    this.ExpectType(6);
    Envelope2.WriteInt(buffer, value, 4);
    this.AppendBytes2(buffer.GetBytes(), buffer.GetLength());
    this.ResetPhase();
  }

  public new byte[] IsMarked()
  {
    this.ExpectType(3);
    return base.GetHeaderSeparator() as byte[];
  }

  public void WriteBytes(byte[] data, int length)
  {
    this.ExpectType(3);
    this.AppendBytes2(data, length);
    this.ResetPhase();
  }

  public new byte[] Reset()
  {
    this.ExpectType(4);
    return base.GetHeaderSeparator() as byte[];
  }

  public new int GetQuoteString()
  {
    this.ExpectType(4);
    return base.GetQuoteString();
  }

  public void WriteBlock(byte[] data, int length)
  {
    this.ExpectType(4);
    this.AppendBytes2(data, length);
    this.ResetPhase();
  }

  public new bool GetHeaderSeparator()
  {
    this.ExpectType(5);
    // An empty payload reads as false; otherwise only the first byte counts, and any nonzero value
    // means true.
    if (base.GetQuoteString() < 1)
      return false;
    return (base.GetHeaderSeparator() as byte[])[0] > 0;
  }

  public void WriteBoolean(bool value)
  {
    ByteBuffer6 buffer = new ByteBuffer6();
    // The flag is encoded as one byte, 1 or 0, and exactly one byte is appended.
    buffer.AppendByte(value ? (byte) 1 : (byte) 0);
    this.ExpectType(5);
    this.AppendBytes2(buffer.GetBytes(), 1);
    this.ResetPhase();
  }

  /// <summary>
  /// Thrown with code 111 whenever the caller uses an accessor that does not match the configured
  /// type.
  /// </summary>
  private void ExpectType(int valueType)
  {
    if (valueType != this.state.Position)
      throw new AppException(111, nsoftware.IPWorks.ECertMgr.DecodeString(15, 8, 675239304));
  }

  public override string ToString()
  {
    // The base call writes its own description into Output first; this method appends the indented
    // value after it.
    base.ToString();
    this.Output.AppendText(DaemonDataSourceFactory.ResolveName('\u009A', 0, 1485138190, typeof (SessionChannel)));
    int depth = this.Depth;
    // Post-decrement writes exactly Depth tabs; a zero or negative Depth writes none.
    while (depth-- > 0)
      this.Output.Append('\t');
    switch (this.state.Position)
    {
      case 1:
        this.Output.AppendText(DaemonDataSourceFactory.ResolveName('×', 4, 1485160144, typeof (CursorSession)));
        this.Output.AppendText(this.GetMode());
        break;
      case 2:
        this.Output.AppendText(StringResolver.DecodeString(0L, null, 994114148, 1));
        CryptoHelpers2.WriteTimestampValue(this.BeginRead(), nsoftware.IPWorks.ECertMgr.DecodeString(0, 0, 675232933), this.Output);
        break;
      case 3:
        this.Output.AppendText(MelmeTro.Formatters.toitalic.DecodeString(991506463, '\u000E', 6));
        CryptoHelpers2.WriteEncodedBlock(this.IsMarked(), 8, this.Output);
        break;
      case 4:
        this.Output.AppendText(ResponseParser.DecodeStringAlternate(6, 333564685, 'N'));
        CryptoHelpers2.WriteEncodedBlock(this.Reset(), this.GetQuoteString(), this.Output);
        break;
      case 5:
        this.Output.AppendText(nsoftware.IPWorks.ECertMgr.DecodeString(5, 1, 675239060));
        this.Output.AppendText(this.GetHeaderSeparator() ? nsoftware.IPWorks.ECertMgr.DecodeString(4, 1, 675263343) : MelmeTro.core.MIMEPart.DecodeString(null, 0, '\u0098', 278968238));
        break;
      case 6:
        this.Output.AppendText(MelmeTro.core.ConnectionOption.DecodeString(5, 1116077117, 0));
        this.Output.Append(this.GetOsMajorVersion());
        break;
      default:
        this.Output.AppendText(MelmeTro.core.ConnectionOption.DecodeString(14, 1116077536, 7));
        break;
    }
    // Output holds the text from the base call plus everything appended here.
    return (string) this.Output.GetText();
  }

  static StreamFormatter() => QueryNormalizer2.RegisterResourceResolver();
}
