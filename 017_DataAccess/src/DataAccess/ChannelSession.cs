/*
 * Keeps one stream's state over a framed binary connection: it splits incoming bytes into frames,
 * checks each frame against the current state, and sends outgoing frames through the
 * CommandExecutor2 it was built with. ReadPacket buffers raw bytes in state.Mode, cuts out whole
 * frames with a 9-byte header and dispatches them by type byte to the Handle methods. Those
 * methods pass decoded content back to the connection through ProcessRequest. The send paths
 * (ProcessBatch, Feed, SendReset, SendSettings, SendWindowUpdate) write serialized frames and move
 * the same state.Depth value. Flow control is kept in sendWindow and receiveWindow, and the
 * session's settings are stored in a SettingsSerializer that the peer can update.
 */
using System;
using System.Collections;

namespace DataAccess
{
  /// <summary>
  /// state.Depth holds a stream state from 0 to 6, and every send and handle method first checks
  /// it. The allowed values differ per method, and a disallowed value throws ProtocolException with
  /// code 1. Depth moves only forward (0 to 1 or 3, then 4 or 5, then 6), except that Flush puts it
  /// back to 0. StateName turns the current value into the text of the error message.
  /// </summary>
  internal sealed class ChannelSession
  {
    /// <summary>
    /// Receives every outgoing frame (WriteEncoded, ႰႤ) and every decoded result of an incoming
    /// frame (ProcessRequest with kinds 0 to 3).
    /// </summary>
    private CommandExecutor2 connection;
    /// <summary>
    /// Session settings, given fixed defaults in the constructor. HandleSettings overwrites them
    /// with peer values, and WriteFields and HandleData read them.
    /// </summary>
    private SettingsSerializer settings;
    /// <summary>
    /// Becomes true only while Depth is 6, when a closing data or headers frame or a reset arrives.
    /// After that, almost every handler rejects further frames.
    /// </summary>
    private bool streamReset;
    /// <summary>
    /// Bytes the session may still send. It starts at 0, is raised only by HandleWindowUpdate for
    /// this stream's id and is lowered by Feed, so Feed cannot send data before a matching window
    /// update has been handled.
    /// </summary>
    private int sendWindow;
    /// <summary>
    /// Bytes the peer may still send before this session grants more. HandleData lowers it and tops
    /// it up again.
    /// </summary>
    private int receiveWindow;
    /// <summary>
    /// Entries gathered by ProcessBatch. Within this class, only Flush passes the list to a
    /// clearing call.
    /// </summary>
    public MelmeTro.core.j2cs.JavaVector Results;
    public TableBuilder Notifier;
    /// <summary>
    /// Depth is the stream state, Index is the id stamped on outgoing frames, and Mode is the
    /// receive buffer that ReadPacket fills and drains.
    /// </summary>
    private JsonWriter3.JsonWriterState state;

    /// <summary>
    /// The static constructor runs once, before the first use of the type, so
    /// RegisterResourceResolver is called before any string lookup below.
    /// </summary>
    static ChannelSession()
    {
      QueryNormalizer2.RegisterResourceResolver();
    }

    public SettingsSerializer GetBuffer() => this.settings;

    /// <summary>
    /// Returns state.Index, which is 1 after construction. It is the id written into outgoing
    /// frames and compared against incoming window updates.
    /// </summary>
    public int GetState() => this.state.Index;

    /// <summary>
    /// Fields are first given neutral values and then the fixed settings defaults. This leaves
    /// Depth at 0 (no frame sent or received yet), both windows at 0 and an empty receive buffer.
    /// </summary>
    internal ChannelSession(CommandExecutor2 a)
    {
      this.state = new JsonWriter3.JsonWriterState();
      this.connection = (CommandExecutor2) null;
      this.settings = new SettingsSerializer();
      this.streamReset = false;
      this.state.Depth = 0;
      this.state.Index = 1;
      this.sendWindow = 0;
      this.receiveWindow = 0;
      this.Results = new MelmeTro.core.j2cs.JavaVector();
      this.Notifier = new TableBuilder();
      this.state.Mode = new ByteBuffer2();
      this.connection = a;
      this.settings.SetOffset(4096);
      this.settings.SetLimit(0);
      this.settings.SetPrecision(100);
      this.settings.SetMode((int) ushort.MaxValue);
      this.settings.SetSize(16384);
      this.settings.SetScale(32768);
      // The receive window starts from the value GetScale reports after SetScale(32768) above.
      // HandleData later compares against that same value and resets to it.
      this.receiveWindow = this.settings.GetScale();
    }

    /// <summary>
    /// Maps selected integer codes to fixed strings. Codes without a case, for example 418 to 420
    /// or anything below 100, all return the default string.
    /// </summary>
    public static string FormatCode(int a)
    {
      switch (a)
      {
        case 100:
          return MelmeTro.core.ConnectionOption.DecodeString(a, 1116050189, 8);
        case 101:
          return MelmeTro.core.MIMEPart.Ⴃ((string) null, 0, '\u0084', 278923840);
        case 102:
          return ResponseParser.DecodeStringFromTable(2, 851921509, 'R');
        case 200:
          return ReturnValueCommand.DecodeTableEntry(1079453169, 2, 2, 5L);
        case 201:
          return StringResolver.DecodeString(15L, null, 994093624, 3);
        case 202:
          return MelmeTro.core.ConnectionOption.DecodeString(15, 1116050190, 6);
        case 203:
          return MelmeTro.core.MIMEPart.Ⴃ((string) null, 0, '\u0091', 278923946);
        case 204:
          return ResponseParser.DecodeStringFromTable(2, 851921528, '¶');
        case 205:
          return TDS.Core.TDS_Token.DecodeCachedString(typeof (CursorException), 3, 1094135550);
        case 206:
          return StringResolver.DecodeString(11L, null, 994093611, 6);
        case 207:
          return MelmeTro.core.ConnectionOption.DecodeString(9, 1116050232, 7);
        case 300:
          return MelmeTro.core.MIMEPart.Ⴃ((string) null, 4, '\u0007', 278923918);
        case 301:
          return ResponseParser.DecodeStringFromTable(3, 851921418, 'Ã');
        case 302:
          return StringResolver.DecodeString(3L, null, 994144075, 4);
        case 303:
          return StringResolver.DecodeString(6L, null, 994093656, 7);
        case 304:
          return MelmeTro.core.ConnectionOption.DecodeString(8, 1116050277, 1);
        case 305:
          return MelmeTro.core.MIMEPart.Ⴃ((string) null, 5, 'a', 278924017);
        case 306:
          return ResponseParser.DecodeStringFromTable(2, 851921374, '\u0006');
        case 307:
          return TDS.Core.TDS_Token.DecodeCachedString(typeof (MelmeTro.Formatters.startswith2), 0, 1094135461);
        case 400:
          return StringResolver.DecodeString(1L, null, 994093690, 1);
        case 401:
          return MelmeTro.core.ConnectionOption.DecodeString(a, 1116050321, 6);
        case 402:
          return MelmeTro.core.MIMEPart.Ⴃ((string) null, 6, 'Þ', 278923974);
        case 403:
          return ResponseParser.DecodeStringFromTable(2, 851921391, 'Ü');
        case 404:
          return TDS.Core.TDS_Token.DecodeCachedString(typeof (SqlQueryAnalyzer), 3, 1094135371);
        case 405:
          return StringResolver.DecodeString(14L, null, 994093679, 6);
        case 406:
          return MelmeTro.core.ConnectionOption.DecodeString(a, 1116050307, 5);
        case 407:
          return MelmeTro.core.MIMEPart.Ⴃ((string) null, 3, 'P', 278923988);
        case 408:
          return ResponseParser.DecodeStringFromTable(8, 851921385, 'Æ');
        case 409:
          return TDS.Core.TDS_Token.DecodeCachedString(typeof (CursorSession), 2, 1094135366);
        case 410:
          return StringResolver.DecodeString(13L, null, 994093716, 2);
        case 411:
          return MelmeTro.core.ConnectionOption.DecodeString(a, 1116050358, 1);
        case 412:
          return MelmeTro.core.MIMEPart.Ⴃ((string) null, 2, 'Ã', 278924085);
        case 413:
          return ResponseParser.DecodeStringFromTable(4, 851921399, '\u0089');
        case 414:
          return TDS.Core.TDS_Token.DecodeCachedString(typeof (EncryptorListWriter), 8, 1094135417);
        case 415:
          return StringResolver.DecodeString(5L, null, 994093836, 3);
        case 416:
          return MelmeTro.core.ConnectionOption.DecodeString(a, 1116049482, 7);
        case 417:
          return MelmeTro.core.MIMEPart.Ⴃ((string) null, 4, '»', 278924386);
        case 421:
          return ResponseParser.DecodeStringFromTable(8, 851921055, '\u0091');
        case 422:
          return TDS.Core.TDS_Token.DecodeCachedString(typeof (EvdeFen.Sql.SqlExpressionList), 6, 1094135697);
        case 423:
          return StringResolver.DecodeString(14L, null, 994093873, 1);
        case 424:
          return MelmeTro.core.ConnectionOption.DecodeString(a, 1116049515, 0);
        case 425:
          return MelmeTro.core.MIMEPart.Ⴃ((string) null, 1, '}', 278924362);
        case 426:
          return ResponseParser.DecodeStringFromTable(5, 851920990, '<');
        case 449:
          return TDS.Core.TDS_Token.DecodeCachedString(typeof (execmodel.CancelWatcher), 1, 1094135737);
        case 451:
          return StringResolver.DecodeString(8L, null, 994093866, 3);
        case 500:
          return MelmeTro.core.ConnectionOption.DecodeString(a, 1116049590, 6);
        case 501:
          return MelmeTro.core.MIMEPart.Ⴃ((string) null, 8, '[', 278924378);
        case 502:
          return ResponseParser.DecodeStringFromTable(8, 851957675, '\u0092');
        case 503:
          return ReturnValueCommand.DecodeTableEntry(1079453856, 31, 6, 6L);
        case 504:
          return TDS.Core.TDS_Token.DecodeCachedString(typeof (CacheStatement2), 6, 1094158654);
        case 505:
          return MelmeTro.core.ConnectionOption.DecodeString(5, 1116049580, 4);
        case 506:
          return MelmeTro.core.MIMEPart.Ⴃ((string) null, 1, ' ', 278924449);
        case 507:
          return ResponseParser.DecodeStringFromTable(6, 851920994, '\u00A0');
        case 508:
          return TDS.Core.TDS_Token.DecodeCachedString(typeof (Community.CsharpSqlite.Sqlite3.dxClose), 2, 1094135721);
        case 510:
          return StringResolver.DecodeString(2L, null, 994093888, 0);
        default:
          return TDS.Core.TDS_Token.DecodeCachedString(typeof (Community.CsharpSqlite.Sqlite3.SelectDest), 7, 1094175643);
      }
    }

    /// <summary>
    /// Gives the label of a Depth value that the ProtocolException messages below use. Cases cover
    /// 0 to 6, and any other value gets the default label.
    /// </summary>
    private string StateName(int a)
    {
      switch (a)
      {
        case 0:
          return ResponseParser.DecodeStringFromTable(6, 851939168, '"');
        case 1:
          return ResponseParser.DecodeStringAlternate(0, 333549206, 'Ñ');
        case 2:
          return DaemonDataSourceFactory.ResolveName(':', 1, 1485169983, typeof (ConfigLoader));
        case 3:
          return nsoftware.IPWorks.ECertMgr.Ⴍ(a, 6, 675232702);
        case 4:
          return ReturnValueCommand.DecodeTableEntry(1079441105, 19, 7, 9L);
        case 5:
          return MelmeTro.Formatters.toitalic.Ⴃ(991518549, '\'', 4);
        case 6:
          return ResponseParser.DecodeStringAlternate(7, 333549208, 'l');
        default:
          return ReturnValueCommand.DecodeTableEntry(1079457168, 24, 7, 12L);
      }
    }

    /// <summary>
    /// Gives the detail text of a reset code for HandleReset's error message. Codes 1 to 13 have
    /// fixed texts. Any other code is formatted through FormatTimeText and joined with a fixed
    /// suffix, so unknown values still produce a message instead of throwing.
    /// </summary>
    private string ErrorDetail(int a)
    {
      switch (a)
      {
        case 1:
          return MelmeTro.core.ConnectionOption.DecodeString(a, 1116049644, 3);
        case 2:
          return MelmeTro.core.MIMEPart.Ⴃ((string) null, 4, '>', 278924520);
        case 3:
          return ResponseParser.DecodeStringFromTable(7, 851922909, 'V');
        case 4:
          return TDS.Core.TDS_Token.DecodeCachedString(typeof (MelmeTro.Formatters.pathcombine), 4, 1094135670);
        case 5:
          return StringResolver.DecodeString(15L, null, 994093920, 4);
        case 6:
          return MelmeTro.core.ConnectionOption.DecodeString(9, 1116049670, 0);
        case 7:
          return MelmeTro.core.MIMEPart.Ⴃ((string) null, 3, '\u0081', 278924532);
        case 8:
          return ResponseParser.DecodeStringFromTable(5, 851922938, 'Ã');
        case 9:
          return TDS.Core.TDS_Token.DecodeCachedString(typeof (DsaKeyAdapter), 5, 1094135580);
        case 10:
          return StringResolver.DecodeString(2L, null, 994093973, 7);
        case 11:
          return MelmeTro.core.ConnectionOption.DecodeString(a, 1116049724, 3);
        case 12:
          return MelmeTro.core.MIMEPart.Ⴃ((string) null, 1, 'ç', 278924511);
        case 13:
          return ResponseParser.DecodeStringFromTable(6, 851922826, '\u008F');
        default:
          return QueryPreparationStatement.ConcatenateValues<string, string>(ByteConverter.FormatTimeText(a), nsoftware.IPWorks.ECertMgr.Ⴍ(12, 5, 675232723), 76, 90) as string;
      }
    }

    /// <summary>
    /// Gives the name of a reset code for HandleReset's error message. Codes 1 to 13 have fixed
    /// names, and all other codes share the default.
    /// </summary>
    private string ErrorName(int a)
    {
      switch (a)
      {
        case 1:
          return nsoftware.IPWorks.ECertMgr.Ⴍ(3, 8, 675232714);
        case 2:
          return ReturnValueCommand.DecodeTableEntry(1079441145, 12, 3, 6L);
        case 3:
          return MelmeTro.Formatters.toitalic.Ⴃ(991518563, 'ä', 1);
        case 4:
          return ResponseParser.DecodeStringAlternate(1, 333549189, '{');
        case 5:
          return DaemonDataSourceFactory.ResolveName('Ä', 6, 1485169961, typeof (ParseStack));
        case 6:
          return nsoftware.IPWorks.ECertMgr.Ⴍ(a, 6, 675232738);
        case 7:
          return ReturnValueCommand.DecodeTableEntry(1079441200, 0, 3, 3L);
        case 8:
          return MelmeTro.Formatters.toitalic.Ⴃ(991518383, '\u008C', 0);
        case 9:
          return ResponseParser.DecodeStringAlternate(0, 333549902, 'Ý');
        case 10:
          return DaemonDataSourceFactory.ResolveName('û', 8, 1485170044, typeof (MelmeTro.core.IPBlocker));
        case 11:
          return nsoftware.IPWorks.ECertMgr.Ⴍ(7, 0, 675232289);
        case 12:
          return ReturnValueCommand.DecodeTableEntry(1079441274, 2, 3, 12L);
        case 13:
          return MelmeTro.Formatters.toitalic.Ⴃ(991518447, '×', 7);
        default:
          return ReturnValueCommand.DecodeTableEntry(1079441148, 2, 6, 8L);
      }
    }

    /// <summary>
    /// Bytes can arrive split at any point, so they are first appended to state.Mode, and frames
    /// are taken out only once fully buffered. Any partial frame stays buffered for the next call.
    /// An empty array returns at once without touching the buffer.
    /// </summary>
    public void ReadPacket(byte[] a, bool b)
    {
      if (a.Length <= 0)
        return;
      this.state.Mode.AddBytes(a, 0, a.Length);
      // Each pass handles one frame. The 9-byte header carries the body length in bytes 0 to 2 and
      // the type in byte 3. For example, a length of 4 needs 13 buffered bytes: with 20 buffered,
      // 13 are removed and 7 remain, and since 7 is less than 9 the loop ends.
      while (this.state.Mode.GetPosition() >= 9)
      {
        byte[] header = this.state.Mode.GetRange(0, 9) as byte[];
        int length = ByteConverter.ReadVarIntRange(header, 0, 3);
        // The body is not fully here yet. The loop stops without consuming anything, so the header
        // is parsed again on the next call.
        if (length > this.state.Mode.GetPosition() - 9)
          break;
        int type = (int) header[3];
        // The full frame, header included, is copied out before it is removed from the buffer.
        // Each deserializer gets the bytes starting at the header.
        byte[] frame = this.state.Mode.GetRange(0, 9 + length) as byte[];
        this.state.Mode.RemoveRange(0, 9 + length);
        // Type bytes above 9 match no case. Those frames have already been removed from the
        // buffer, so they are dropped silently.
        switch (type)
        {
          case 0:
            PayloadBuffer data = new PayloadBuffer();
            data.Deserialize(frame);
            this.HandleData(data);
            break;
          case 1:
            EncodedMessage headers = new EncodedMessage(this);
            headers.Deserialize(frame);
            this.HandleHeaders(headers);
            break;
          case 2:
            ByteFieldSerializer priority = new ByteFieldSerializer();
            priority.FromBytes(frame);
            this.HandlePriority(priority);
            break;
          case 3:
            IntFieldSerializer reset = new IntFieldSerializer();
            reset.FromBytes(frame);
            this.HandleReset(reset);
            break;
          case 4:
            SettingsSerializer peerSettings = new SettingsSerializer();
            peerSettings.FromBytes(frame);
            this.HandleSettings(peerSettings);
            break;
          case 5:
            ByteArraySerializer promise = new ByteArraySerializer(this);
            promise.FromBytes(frame);
            this.HandlePushPromise(promise);
            break;
          case 6:
            ArraySerializer ping = new ArraySerializer();
            ping.FromBytes(frame);
            this.HandlePing(ping);
            break;
          case 7:
            BufferSerializer goAway = new BufferSerializer();
            goAway.FromBytes(frame);
            this.HandleGoAway(goAway);
            break;
          case 8:
            IntRecord windowUpdate = new IntRecord();
            windowUpdate.Deserialize(frame);
            this.HandleWindowUpdate(windowUpdate);
            break;
          case 9:
            BufferedRecord continuation = new BufferedRecord(this);
            continuation.Deserialize(frame);
            this.HandleContinuation(continuation);
            break;
        }
      }
    }

    /// <summary>
    /// Hands a fixed string to the connection, then sends this session's settings frame and a
    /// window update. SendSettings throws in Depth 2, 3, 5 and 6, and SendWindowUpdate throws in
    /// Depth 2 and 6, so this works only while the stream is still at Depth 0, 1 or 4.
    /// </summary>
    public void WriteFields()
    {
      this.connection.ႠႤ(TDS.Core.TDS_Token.DecodeCachedString(typeof (EvdeFen.Functions.UPPER), 2, 1094135557));
      SettingsSerializer localSettings = new SettingsSerializer();
      localSettings.SetPrecision(this.settings.GetPrecision());
      localSettings.SetMode(this.settings.GetScale());
      this.SendSettings(localSettings);
      IntRecord windowUpdate = new IntRecord();
      // The window update carries the full GetScale value as its increment.
      windowUpdate.SetState(this.settings.GetScale());
      this.SendWindowUpdate(windowUpdate);
    }

    /// <summary>
    /// Sends a reset frame and then clears the stream through Flush, which ends at Depth 0 whatever
    /// SendReset set. At Depth 6, SendReset throws first and Flush is not reached.
    /// </summary>
    public void InitializeSession()
    {
      this.SendReset(new MessageBase2());
      this.Flush();
    }

    /// <summary>
    /// The list a holds names and values alternately, so its size must be even: a list of 5 entries
    /// throws with code 1. Sending is refused at Depth 3, 5 and 6. When b is true the frame is
    /// marked as the last one, which closes this side of the stream.
    /// </summary>
    public void ProcessBatch(MelmeTro.core.j2cs.JavaVector a, bool b)
    {
      if (a.Size() % 2 != 0)
        throw new ProtocolException(1, SqlExpression2.JoinStrings<object, object, object>(StringResolver.DecodeString(1L, null, 994094033, 0), (object) a.Size(), ReturnValueCommand.DecodeTableEntry(1079441314, 27, 3, 5L), 171, 188));
      if (this.state.Depth == 3 || this.state.Depth == 5 || this.state.Depth == 6)
        throw new ProtocolException(1, ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.Formatters.toitalic.Ⴃ(991518234, '\u000C', 3), this.StateName(this.state.Depth), ReturnValueCommand.DecodeTableEntry(1079441314, 17, 3, 7L), 'Ħ', 332));
      for (int index = 0; index < a.Size(); index += 2)
      {
        // Names for which IsKnownName is true are skipped. Every other pair is stored in Results
        // as a ConnectionInfo4 built from the name and the following value.
        if (!EncodedMessage.IsKnownName((string) a.Get(index)))
          MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(this.Results, new ConnectionInfo4((string) a.Get(index), (string) a.Get(index + 1)), 452, 501);
      }
      EncodedMessage message = new EncodedMessage(this);
      message.SetIncludeHeader(true);
      message.MarkPadded();
      if (b)
        message.MarkLast();
      message.ႠႷ(this.GetState());
      this.connection.WriteEncoded(message.Serialize());
      this.connection.LogWarning(StringResolver.DecodeString(8L, null, 994094104, 6), MelmeTro.core.ConnectionOption.DecodeString(5, 1116035856, 6));
      // Logs every entry in Results, including any left from earlier calls that Flush has not
      // cleared. The values of authorization and proxy-authorization names are replaced with
      // asterisks before they reach the log.
      if (this.connection.GetLogLevel() >= 1)
      {
        for (int index = 0; index < this.Results.Size(); ++index)
        {
          ConnectionInfo4 header = (ConnectionInfo4) this.Results.Get(index);
          string headerName = StringCleaner.ToLower<string>(header.GetCredentialValue(), ':', ' ') as string;
          string headerValue = header.GetCredentialName() as string;
          if (string.Equals(headerName, "authorization", StringComparison.OrdinalIgnoreCase) || string.Equals(headerName, "proxy-authorization", StringComparison.OrdinalIgnoreCase))
            headerValue = "****";
          this.connection.LogError(ConditionNormalizer2.ConcatOrReplace<string, string, string>(headerName, ResponseParser.DecodeStringFromTable(5, 851956691, '\u0012'), headerValue, '˥', 655), TDS.Core.TDS_Token.DecodeCachedString(typeof (ShellChannel), 6, 1094167485));
        }
      }
      // Sending opens the stream: 0 becomes 1, and 2 becomes 4. A last frame then moves it on: 1
      // becomes 5, and 4 becomes 6. For example, Depth 0 with b true ends at 5.
      if (this.state.Depth == 0)
        this.state.Depth = 1;
      else if (this.state.Depth == 2)
        this.state.Depth = 4;
      if (!message.IsLast())
        return;
      if (this.state.Depth == 1)
        this.state.Depth = 5;
      else if (this.state.Depth == 4)
        this.state.Depth = 6;
    }

    /// <summary>
    /// Sends c bytes of a, starting at offset b, as one data frame. It is refused at Depth 2, 3, 5
    /// and 6. When d is true the frame carries the end flag.
    /// </summary>
    public void Feed(byte[] a, int b, int c, bool d)
    {
      if (this.state.Depth == 2 || this.state.Depth == 3 || this.state.Depth == 5 || this.state.Depth == 6)
        throw new ProtocolException(1, ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.Formatters.toitalic.Ⴃ(991518282, '=', 4), this.StateName(this.state.Depth), TDS.Core.TDS_Token.DecodeCachedString(typeof (Community.CsharpSqlite.Sqlite3.dxProfile), 7, 1094158633), 'ū', 257));
      PayloadBuffer frame = new PayloadBuffer();
      if (d)
        frame.SetFlagBit();
      frame.ႠႰ(0);
      frame.ႠႷ(this.GetState());
      frame.FillBuffer(a, b, c);
      byte[] bytes = (byte[]) frame.Serialize();
      // Waits by calling UpdateTimeout again and again until sendWindow covers the frame size from
      // ႠႤ. Only HandleWindowUpdate raises sendWindow, so the wait ends only after a window update
      // with this stream's id has been handled.
      while (this.sendWindow < ((MessageBase2) frame).ႠႤ())
        ((ConnectionBuffer) this.connection).UpdateTimeout();
      // The end flag is read back from the serialized frame, and the last argument of ႰႤ is 1 for
      // a closing frame and 2 otherwise.
      bool endStream = frame.IsFlagSet();
      if (endStream)
        this.connection.ႰႤ(bytes, 0, bytes.Length, 1);
      else
        this.connection.ႰႤ(bytes, 0, bytes.Length, 2);
      // The send window is reduced by the size just sent. For example, a window of 1000 minus a
      // 300-byte frame leaves 700 for the next Feed.
      this.sendWindow -= ((MessageBase2) frame).ႠႤ();
      if (!endStream)
        return;
      // A closing frame moves Depth 1 to 5 and Depth 4 to 6, as in ProcessBatch.
      if (this.state.Depth == 1)
        this.state.Depth = 5;
      else if (this.state.Depth == 4)
        this.state.Depth = 6;
    }

    /// <summary>
    /// Puts the stream back to Depth 0, empties the receive buffer, and clears Notifier and
    /// Results. streamReset, sendWindow and receiveWindow are left as they are.
    /// </summary>
    public void Flush()
    {
      this.state.Depth = 0;
      this.state.Mode.ResetBuffer();
      this.Notifier.PopulateEntries();
      NextMonthRange2.ClearList<ArrayList>(this.Results, 'ɤ', 533);
    }

    /// <summary>
    /// Data frames need a nonzero id. They are accepted only at Depth 1, 5 or 6, and at Depth 6
    /// only until streamReset has been set.
    /// </summary>
    private void HandleData(PayloadBuffer a)
    {
      if (((MessageBase2) a).ႠႠ() == 0)
        throw new ProtocolException(1, MelmeTro.core.ConnectionOption.DecodeString(12, 1116049729, 5));
      if (!((this.state.Depth == 1 || this.state.Depth == 5 || this.state.Depth == 6) && (this.state.Depth != 6 || !this.streamReset)))
        throw new ProtocolException(1, nsoftware.IPWorks.ECertMgr.Ⴍ(2, 4, 675232358));
      // The body goes to the connection as kind 2, and a set end flag adds a kind 3 notice.
      this.connection.ProcessRequest(2, (object) a.GetBuffer());
      if (a.IsFlagSet())
        this.connection.ProcessRequest(3, (object) ResponseParser.DecodeStringAlternate(6, 333513044, 'ê'));
      // The receive window is granted again only when it has fallen to half of GetScale or less.
      // With a scale of 32768 and 20000 bytes received, 12768 is left, which is at most 16384, so
      // an update of 20000 is sent and the window goes back to 32768.
      if (((MessageBase2) a).ႠႤ() > 0)
      {
        this.receiveWindow -= ((MessageBase2) a).ႠႤ();
        if (this.receiveWindow <= this.settings.GetScale() / 2)
        {
          IntRecord update = new IntRecord();
          update.SetState(this.settings.GetScale() - this.receiveWindow);
          // The same update object is written twice: first as built, then after ႠႷ sets it to the
          // data frame's ႠႠ value.
          this.SendWindowUpdate(update);
          ((MessageBase2) update).ႠႷ(((MessageBase2) a).ႠႠ());
          this.SendWindowUpdate(update);
          this.receiveWindow = this.settings.GetScale();
        }
      }
      // A closing data frame moves Depth 1 to 4. At Depth 6 it sets streamReset instead, after
      // which further data frames are rejected.
      if (!a.IsFlagSet())
        return;
      if (this.state.Depth == 1)
        this.state.Depth = 4;
      else if (this.state.Depth == 6)
        this.streamReset = true;
    }

    /// <summary>
    /// Headers frames need a nonzero id. They are rejected at Depth 2 and 4, and at Depth 6 once
    /// streamReset is set.
    /// </summary>
    private void HandleHeaders(EncodedMessage a)
    {
      if (a.ႠႠ() == 0)
        throw new ProtocolException(1, nsoftware.IPWorks.ECertMgr.Ⴍ(0, 8, 675232362));
      if (!(this.state.Depth != 2 && this.state.Depth != 4 && (this.state.Depth != 6 || !this.streamReset)))
        throw new ProtocolException(1, ConditionNormalizer2.ConcatOrReplace<string, string, string>(TDS.Core.TDS_Token.DecodeCachedString(typeof (TlsSession), 5, 1094131921), this.StateName(this.state.Depth), ReturnValueCommand.DecodeTableEntry(1079441313, 25, 0, 2L), '̲', 856));
      MelmeTro.core.j2cs.JavaVector items = a.GetItems() as MelmeTro.core.j2cs.JavaVector;
      // Each decoded item goes to the connection as its own two-element list, name first and value
      // second, under kind 0.
      for (int index = 0; index < items.Size(); ++index)
      {
        object name = ((ConnectionInfo4) items.Get(index)).GetCredentialValue();
        object value = ((ConnectionInfo4) items.Get(index)).GetCredentialName();
        MelmeTro.core.j2cs.JavaVector pair = new MelmeTro.core.j2cs.JavaVector();
        MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(pair, name as string, 104, 89);
        MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(pair, value as string, 939, 922);
        this.connection.ProcessRequest(0, (object) pair);
      }
      if (a.IsPadded())
        this.connection.ProcessRequest(1, (object) ResponseParser.DecodeStringAlternate(8, 333513050, '#'));
      if (a.IsLast())
        this.connection.ProcessRequest(3, (object) ResponseParser.DecodeStringAlternate(1, 333513043, '\u0085'));
      // Received headers open the stream (0 becomes 1) or move a stream at Depth 3 to 5. If the
      // frame is also the last one, 1 then becomes 4. For example, Depth 0 with a last headers
      // frame ends at 4.
      if (this.state.Depth == 0)
        this.state.Depth = 1;
      else if (this.state.Depth == 3)
        this.state.Depth = 5;
      if (!a.IsLast())
        return;
      if (this.state.Depth == 1)
        this.state.Depth = 4;
      else if (this.state.Depth == 6)
        this.streamReset = true;
    }

    /// <summary>
    /// Only checks that the frame has a nonzero id. A valid priority frame changes no state.
    /// </summary>
    private void HandlePriority(ByteFieldSerializer a)
    {
      if (a.ႠႠ() == 0)
        throw new ProtocolException(1, nsoftware.IPWorks.ECertMgr.Ⴍ(14, 5, 675232359));
    }

    /// <summary>
    /// Refused at Depth 6. Depth 1 to 5 moves to 6, and Depth 0 is left as it is. The frame carries
    /// this session's id and the value 8.
    /// </summary>
    private void SendReset(MessageBase2 a)
    {
      if (this.state.Depth == 6)
        throw new ProtocolException(1, ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.Formatters.toitalic.Ⴃ(991518124, 'w', 1), this.StateName(this.state.Depth), ReturnValueCommand.DecodeTableEntry(1079441314, 22, 3, 12L), 'ġ', 331));
      if (this.state.Depth == 1 || this.state.Depth == 2 || this.state.Depth == 3 || this.state.Depth == 5 || this.state.Depth == 4)
        this.state.Depth = 6;
      IntFieldSerializer reset = new IntFieldSerializer();
      reset.ႠႷ(this.GetState());
      reset.SetValue(8);
      this.connection.WriteEncoded(reset.ToBytes());
    }

    /// <summary>
    /// Reset frames need a nonzero id. They are refused at Depth 0 and after streamReset at Depth
    /// 6. Depth 1 to 5 moves to 6, and a reset arriving at Depth 6 sets streamReset.
    /// </summary>
    private void HandleReset(IntFieldSerializer a)
    {
      if (a.ႠႠ() == 0)
        throw new ProtocolException(1, MelmeTro.core.MIMEPart.Ⴃ((string) null, 3, 'g', 278925169));
      if (this.state.Depth == 0 || this.state.Depth == 6 && this.streamReset)
        throw new ProtocolException(1, ConditionNormalizer2.ConcatOrReplace<string, string, string>(ReturnValueCommand.DecodeTableEntry(1079429234, 24, 1, 0L), this.StateName(this.state.Depth), ReturnValueCommand.DecodeTableEntry(1079441313, 1, 0, 0L), 'θ', 978));
      if (this.state.Depth == 2 || this.state.Depth == 3 || this.state.Depth == 5 || this.state.Depth == 4 || this.state.Depth == 1)
        this.state.Depth = 6;
      else if (this.state.Depth == 6)
        this.streamReset = true;
      // Value 0 ends quietly after the state change. Any other value throws with code 162, and the
      // message is built from ErrorName and ErrorDetail for that value.
      if (a.GetValue() == 0)
        return;
      throw new ProtocolException(162, nsoftware.IPWorksSSH.ESExec.ConcatValues(new string[5]
      {
        ResponseParser.DecodeStringAlternate(3, 333549579, '\u00A0'),
        this.ErrorName(a.GetValue()),
        StringResolver.DecodeString(10L, null, 994094391, 4),
        this.ErrorDetail(a.GetValue()),
        TDS.Core.TDS_Token.DecodeCachedString(typeof (OrderByExpressionNormalizer), 2, 1094158636)
      }, 527, 556));
    }

    /// <summary>
    /// Refused at Depth 2, 3, 5 and 6. Otherwise the settings frame is written as given.
    /// </summary>
    private void SendSettings(SettingsSerializer a)
    {
      if (this.state.Depth == 2 || this.state.Depth == 3 || this.state.Depth == 5 || this.state.Depth == 6)
        throw new ProtocolException(1, ConditionNormalizer2.ConcatOrReplace<string, string, string>(StringResolver.DecodeString(2L, null, 994094372, 6), this.StateName(this.state.Depth), ReturnValueCommand.DecodeTableEntry(1079441317, 16, 4, 13L), 'Ė', 380));
      this.connection.WriteEncoded(a.ToBytes());
    }

    /// <summary>
    /// Peer settings are accepted only at Depth 1, 5, or 6 before streamReset. A frame with the
    /// flag set is an acknowledgement: it must have size 0, or it throws with code 6, and it
    /// changes nothing.
    /// </summary>
    private void HandleSettings(SettingsSerializer a)
    {
      if (this.state.Depth == 0 || this.state.Depth == 2 || this.state.Depth == 3 || this.state.Depth == 4 || this.state.Depth == 6 && this.streamReset)
        throw new ProtocolException(1, ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.Formatters.toitalic.Ⴃ(991515404, '|', 8), this.StateName(this.state.Depth), ReturnValueCommand.DecodeTableEntry(1079441321, 5, 8, 11L), 'ė', 381));
      if (a.IsFlagSet())
      {
        if (((MessageBase2) a).ႠႤ() != 0)
          throw new ProtocolException(6, SqlExpression2.JoinStrings<object, object, object>(MelmeTro.Formatters.toitalic.Ⴃ(991515465, '\u0084', 8), (object) ((MessageBase2) a).ႠႤ(), ResponseParser.DecodeStringFromTable(4, 851922577, 'ç'), 497, 486));
        return;
      }
      // A field read as -1 is absent and leaves the stored value alone. Each present field
      // overwrites a stored setting.
      if (a.GetOffset() != -1)
        this.settings.SetOffset(a.GetOffset());
      if (a.GetLimit() != -1)
        this.settings.SetLimit(a.GetLimit());
      if (a.GetPrecision() != -1)
        this.settings.SetPrecision(a.GetPrecision());
      if (a.GetScale() != -1)
        this.settings.SetMode(a.GetScale());
      if (a.GetMode() != -1)
        this.settings.SetSize(a.GetMode());
      if (a.GetSize() != -1)
        this.settings.SetScale(a.GetSize());
      // Each accepted settings frame without the flag is answered with a new frame that has only
      // the flag set.
      SettingsSerializer ack = new SettingsSerializer();
      ack.SetFlag();
      this.connection.WriteEncoded(ack.ToBytes());
    }

    /// <summary>
    /// Refused while the stored limit is 0. The constructor sets it to 0, so this frame is accepted
    /// only after HandleSettings has stored a nonzero limit. It also needs a nonzero id and Depth
    /// 0, 1 or 5.
    /// </summary>
    private void HandlePushPromise(ByteArraySerializer a)
    {
      if (this.settings.GetLimit() == 0)
        throw new ProtocolException(1, TDS.Core.TDS_Token.DecodeCachedString(typeof (ClientSession2), 2, 1094132301));
      if (a.ႠႠ() == 0)
        throw new ProtocolException(1, ReturnValueCommand.DecodeTableEntry(1079429255, 7, 8, 1L));
      if (!(this.state.Depth == 1 || this.state.Depth == 5 || this.state.Depth == 0))
        throw new ProtocolException(1, ConditionNormalizer2.ConcatOrReplace<string, string, string>(DaemonDataSourceFactory.ResolveName('Î', 6, 1485169768, typeof (execmodel.VariableBoundary.LessOrEqualLessThan)), this.StateName(this.state.Depth), ReturnValueCommand.DecodeTableEntry(1079441319, 5, 6, 0L), 'Ĺ', 339));
      // At Depth 0 the frame moves the stream to 3. At Depth 1 or 5 it leaves Depth unchanged.
      if (this.state.Depth == 0)
        this.state.Depth = 3;
      MelmeTro.core.j2cs.JavaVector items = a.GetVector() as MelmeTro.core.j2cs.JavaVector;
      for (int index = 0; index < items.Size(); ++index)
      {
        object name = ((ConnectionInfo4) items.Get(index)).GetCredentialValue();
        object value = ((ConnectionInfo4) items.Get(index)).GetCredentialName();
        MelmeTro.core.j2cs.JavaVector pair = new MelmeTro.core.j2cs.JavaVector();
        MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(pair, name as string, 577, 624);
        MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(pair, value as string, 890, 843);
        this.connection.ProcessRequest(0, (object) pair);
      }
      // A frame with checksum enabled adds a kind 1 notice after the pairs.
      if (a.IsChecksumEnabled())
        this.connection.ProcessRequest(1, (object) ResponseParser.DecodeStringAlternate(5, 333513047, 'Æ'));
    }

    /// <summary>
    /// Ping frames must carry id 0 and a body of exactly 8 bytes. A wrong size throws with code 6,
    /// and the same Depth rule as settings applies.
    /// </summary>
    private void HandlePing(ArraySerializer a)
    {
      if (a.ႠႠ() != 0)
        throw new ProtocolException(1, nsoftware.IPWorks.ECertMgr.Ⴍ(5, 0, 675230769));
      if (this.state.Depth == 0 || this.state.Depth == 2 || this.state.Depth == 3 || this.state.Depth == 4 || this.state.Depth == 6 && this.streamReset)
        throw new ProtocolException(1, ConditionNormalizer2.ConcatOrReplace<string, string, string>(DaemonDataSourceFactory.ResolveName('a', 5, 1485169833, typeof (JavaVectorQuery)), this.StateName(this.state.Depth), ReturnValueCommand.DecodeTableEntry(1079441318, 10, 7, 14L), '̲', 856));
      if (a.ႠႤ() != 8)
        throw new ProtocolException(6, ArrayJoiner.JoinValues(new object[5]
        {
          (object) MelmeTro.core.ConnectionOption.DecodeString(11, 1116057165, 7),
          (object) a.ႠႤ(),
          (object) MelmeTro.Formatters.toitalic.Ⴃ(991515356, '\u008A', 8),
          (object) 8,
          (object) MelmeTro.core.ConnectionOption.DecodeString(4, 1116023036, 6)
        }, 'ȱ', 'ɛ'));
      // Frames already marked ready are not answered. Any other ping is answered with an activated
      // ping that carries the same payload.
      if (a.IsReady())
        return;
      ArraySerializer ack = new ArraySerializer();
      ack.Activate();
      ack.SetPayload(a.GetPayload());
      this.connection.WriteEncoded(ack.ToBytes());
    }

    /// <summary>
    /// Needs id 0 and an accepted Depth, and otherwise does nothing. Neither the state nor the
    /// connection is changed.
    /// </summary>
    private void HandleGoAway(BufferSerializer a)
    {
      if (a.ႠႠ() != 0)
        throw new ProtocolException(1, TDS.Core.TDS_Token.DecodeCachedString(typeof (EvdeFen.Functions.LEFT), 3, 1094132681));
      if (this.state.Depth == 0 || this.state.Depth == 2 || this.state.Depth == 3 || this.state.Depth == 4 || this.state.Depth == 6 && this.streamReset)
        throw new ProtocolException(1, ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringFromTable(4, 851922501, 'Õ'), this.StateName(this.state.Depth), ReturnValueCommand.DecodeTableEntry(1079441317, 17, 4, 2L), '×', 189));
    }

    /// <summary>
    /// Refused at Depth 2 and 6, so HandleData's updates fail once the stream has reached Depth 6.
    /// </summary>
    private void SendWindowUpdate(IntRecord a)
    {
      if (this.state.Depth == 2 || this.state.Depth == 6)
        throw new ProtocolException(1, ConditionNormalizer2.ConcatOrReplace<string, string, string>(nsoftware.IPWorks.ECertMgr.Ⴍ(13, 6, 675230925), this.StateName(this.state.Depth), ReturnValueCommand.DecodeTableEntry(1079441319, 9, 6, 9L), 'ǣ', 393));
      this.connection.WriteEncoded(a.Serialize());
    }

    /// <summary>
    /// Rejected at Depth 0 and after streamReset at Depth 6. The body must be exactly 4 bytes, or
    /// it throws with code 6, and an increment of 0 throws with code 1.
    /// </summary>
    private void HandleWindowUpdate(IntRecord a)
    {
      if (this.state.Depth == 0 || this.state.Depth == 6 && this.streamReset)
        throw new ProtocolException(1, ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.Formatters.toitalic.Ⴃ(991515137, 'a', 5), this.StateName(this.state.Depth), ReturnValueCommand.DecodeTableEntry(1079441314, 13, 3, 5L), 'Ϥ', 910));
      if (a.ႠႤ() != 4)
        throw new ProtocolException(6, ArrayJoiner.JoinValues(new object[5]
        {
          (object) TDS.Core.TDS_Token.DecodeCachedString(typeof (EvdeFen.Functions.FDMONTH), 4, 1094132615),
          (object) a.ႠႤ(),
          (object) nsoftware.IPWorks.ECertMgr.Ⴍ(7, 1, 675231502),
          (object) 4,
          (object) StringResolver.DecodeString(10L, null, 994094527, 5)
        }, 'Ǩ', 'Ƃ'));
      int increment = a.GetState();
      if (increment == 0)
        throw new ProtocolException(1, DaemonDataSourceFactory.ResolveName('r', 2, 1485170646, typeof (TDS.Core.TDSDataReader)));
      // Updates for another id pass the checks but are ignored. Only the matching id grows
      // sendWindow, which releases Feed's wait: a window of 0 plus an increment of 500 lets a
      // 500-byte frame through.
      if (a.ႠႠ() != this.GetState())
        return;
      this.sendWindow += increment;
    }

    /// <summary>
    /// Continuation frames need a nonzero id and the same Depth rule as settings. Their pairs are
    /// forwarded like headers, but Depth is not changed.
    /// </summary>
    private void HandleContinuation(BufferedRecord a)
    {
      if (a.ႠႠ() == 0)
        throw new ProtocolException(1, TDS.Core.TDS_Token.DecodeCachedString(typeof (nsoftware.IPWorks.IEXMLEvents), 1, 1094132559));
      if (this.state.Depth == 0 || this.state.Depth == 2 || this.state.Depth == 3 || this.state.Depth == 4 || this.state.Depth == 6 && this.streamReset)
        throw new ProtocolException(1, ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringFromTable(4, 851922444, 'ê'), this.StateName(this.state.Depth), ReturnValueCommand.DecodeTableEntry(1079441321, 21, 8, 4L), 'ö', 156));
      MelmeTro.core.j2cs.JavaVector items = a.GetVector() as MelmeTro.core.j2cs.JavaVector;
      for (int index = 0; index < items.Size(); ++index)
      {
        object name = ((ConnectionInfo4) items.Get(index)).GetCredentialValue();
        object value = ((ConnectionInfo4) items.Get(index)).GetCredentialName();
        MelmeTro.core.j2cs.JavaVector pair = new MelmeTro.core.j2cs.JavaVector();
        MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(pair, name as string, 307, 258);
        MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(pair, value as string, 917, 932);
        this.connection.ProcessRequest(0, (object) pair);
      }
      // A set flag adds a kind 1 notice after the pairs.
      if (a.IsFlagSet())
        this.connection.ProcessRequest(1, (object) ResponseParser.DecodeStringAlternate(4, 333513046, 'c'));
    }
  }
}
