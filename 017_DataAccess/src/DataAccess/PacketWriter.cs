/*
 * Runs one stream's side of a framed, flow-controlled exchange over a ProtocolSession.
 * WriteSegments gathers raw bytes and cuts them into frames with a 9-byte header (a 3-byte length
 * and a 1-byte type). It sends each frame by its type to a Handle method, which checks
 * state.ErrorCode, passes names, values and flags to the session through SetParameter, and may
 * send back a frame of its own. PopulateResults, WriteChunk, WriteListPart and SendReset build
 * outgoing frames stamped with GetPosition and write them to the session. All of them share the
 * state field, which holds ErrorCode as a 0–6 stream phase, IsFatal, the send window in Length and
 * the receive window in Line.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using Community.CsharpSqlite;

namespace DataAccess {

  internal sealed class PacketWriter
  {
    /// <summary>
    /// Owner passed to the constructor. Every outgoing frame and every value handed out by the
    /// Handle methods goes through it, and the constructor reads its sizes at once, so a null owner
    /// fails during construction.
    /// </summary>
    private ProtocolSession session = null;

    /// <summary>
    /// Name/value entries kept by PopulateResults. Each call appends to the list and only
    /// ResetState empties it, so a later PopulateResults call passes the earlier entries to the
    /// session again.
    /// </summary>
    public ItemList Results;

    /// <summary>
    /// Holds incoming bytes between WriteSegments calls, so a later call can complete a frame that
    /// arrived split across reads.
    /// </summary>
    private ByteBuffer7 buffer;

    /// <summary>
    /// Per-stream state. ErrorCode is the phase (0–6) that every read and write method checks or
    /// advances. IsFatal is set once phase 6 is reached through a received reset, or when an end
    /// flag arrives in phase 6. Offset is the stream position. Length is the number of bytes this
    /// side may still send, and Line the number it will still accept before sending an update.
    /// </summary>
    private QueryException.FailureInfo state;

    /// <summary>
    /// Sets the position that every outgoing frame is stamped with and that HandleWindowUpdate
    /// compares against. The constructor starts it at 1.
    /// </summary>
    public void SetPosition(int position)
    {
      state.Offset = position;
    }

    public int GetPosition()
    {
      return state.Offset;
    }

    public ProtocolSession GetSource()
    {
      return session;
    }

    /// <summary>
    /// Starts in phase 0 with IsFatal false and position 1. The zero assignments to Line and Length
    /// are at once replaced by the session's current chunk size and window size.
    /// </summary>
    internal PacketWriter(ProtocolSession owner)
    {
      state.IsFatal = false;
      state.ErrorCode = 0;
      state.Offset = 1;
      state.Length = 0;
      state.Line = 0;
      Results = new ItemList();
      buffer = new ByteBuffer7();
      session = owner;
      state.Line = session.GetChunkSize();
      state.Length = session.GetWindowSize();
    }

    /// <summary>
    /// Maps an integer code to a string through lookup calls. Codes with their own string are
    /// 100–102, 200–207, 300–307, 400–417, 421–426, 449–450 and 500–510 except 508. Every other
    /// value, including 418–420, 427–448 and 508, gets the shared default.
    /// </summary>
    public static string ResolveName(int code)
    {
      switch (code)
      {
        case 100: return MelmeTro.core.ConnectionOption.DecodeString(code, 1116050177, 4);
        case 101: return MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'ø', 278923847);
        case 102: return ResponseParser.DecodeStringFromTable(3, 851921508, '\u0015');
        case 200: return ReturnValueCommand.DecodeTableEntry(1079453174, 27, 5, 4L);
        case 201: return StringResolver.DecodeString(4L, null, 994093626, 1);
        case 202: return MelmeTro.core.ConnectionOption.DecodeString(code, 1116050189, 5);
        case 203: return MelmeTro.core.MIMEPart.Ⴃ(null, 4, '1', 278923950);
        case 204: return ResponseParser.DecodeStringFromTable(5, 851921535, '\u0089');
        case 205: return TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.MelmeTroUtil), 2, 1094135551);
        case 206: return StringResolver.DecodeString(6L, null, 994093615, 2);
        case 207: return MelmeTro.core.ConnectionOption.DecodeString(4, 1116050231, 8);
        case 300: return MelmeTro.core.MIMEPart.Ⴃ(null, 0, '»', 278923914);
        case 301: return ResponseParser.DecodeStringFromTable(8, 851921409, '7');
        case 302: return StringResolver.DecodeString(13L, null, 994144071, 8);
        case 303: return StringResolver.DecodeString(0L, null, 994093657, 6);
        case 304: return MelmeTro.core.ConnectionOption.DecodeString(12, 1116050272, 4);
        case 305: return MelmeTro.core.MIMEPart.Ⴃ(null, 3, '\u009F', 278924023);
        case 306: return ResponseParser.DecodeStringFromTable(3, 851921375, '4');
        case 307: return TDS.Core.TDS_Token.DecodeCachedString(typeof(Sha224Algorithm2), 4, 1094135457);
        case 400: return StringResolver.DecodeString(15L, null, 994093691, 0);
        case 401: return MelmeTro.core.ConnectionOption.DecodeString(code, 1116050324, 3);
        case 402: return MelmeTro.core.MIMEPart.Ⴃ(null, 3, '\u0084', 278923971);
        case 403: return ResponseParser.DecodeStringFromTable(5, 851921384, '\u0008');
        case 404: return TDS.Core.TDS_Token.DecodeCachedString(typeof(NativeBinaryBuffer), 6, 1094135374);
        case 405: return StringResolver.DecodeString(10L, null, 994093673, 0);
        case 406: return MelmeTro.core.ConnectionOption.DecodeString(9, 1116050310, 0);
        case 407: return MelmeTro.core.MIMEPart.Ⴃ(null, 5, '\u0081', 278923986);
        case 408: return ResponseParser.DecodeStringFromTable(7, 851921382, 'µ');
        case 409: return TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.count), 1, 1094135365);
        case 410: return StringResolver.DecodeString(6L, null, 994093726, 8);
        case 411: return MelmeTro.core.ConnectionOption.DecodeString(code, 1116050355, 4);
        case 412: return MelmeTro.core.MIMEPart.Ⴃ(null, 0, '\u0087', 278924087);
        case 413: return ResponseParser.DecodeStringFromTable(5, 851921398, 'Ã');
        case 414: return TDS.Core.TDS_Token.DecodeCachedString(typeof(ColumnFormula), 0, 1094135409);
        case 415: return StringResolver.DecodeString(10L, null, 994093839, 0);
        case 416: return MelmeTro.core.ConnectionOption.DecodeString(code, 1116049481, 4);
        case 417: return MelmeTro.core.MIMEPart.Ⴃ(null, 8, 'k', 278924398);
        case 421: return ResponseParser.DecodeStringFromTable(8, 851921055, '»');
        case 422: return TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.JoiningRowCache), 1, 1094135702);
        case 423: return StringResolver.DecodeString(2L, null, 994093873, 1);
        case 424: return MelmeTro.core.ConnectionOption.DecodeString(6, 1116049512, 3);
        case 425: return MelmeTro.core.MIMEPart.Ⴃ(null, 4, '\u001C', 278924367);
        case 426: return ResponseParser.DecodeStringFromTable(1, 851920986, 'Ç');
        case 449: return TDS.Core.TDS_Token.DecodeCachedString(typeof(MetadataValueFormula), 1, 1094135737);
        case 450: return StringResolver.DecodeString(4L, null, 994093869, 4);
        case 500: return MelmeTro.core.ConnectionOption.DecodeString(code, 1116049586, 2);
        case 501: return MelmeTro.core.MIMEPart.Ⴃ(null, 5, 'ñ', 278924375);
        case 502: return ResponseParser.DecodeStringFromTable(0, 851957667, 'E');
        case 503: return ReturnValueCommand.DecodeTableEntry(1079453870, 30, 8, 4L);
        case 504: return TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.VdbeFrame), 6, 1094158654);
        case 505: return MelmeTro.core.ConnectionOption.DecodeString(8, 1116049568, 8);
        case 506: return MelmeTro.core.MIMEPart.Ⴃ(null, 2, '¨', 278924450);
        case 507: return ResponseParser.DecodeStringFromTable(2, 851920998, '\u008B');
        case 509: return TDS.Core.TDS_Token.DecodeCachedString(typeof(Md5Hasher2), 1, 1094135722);
        case 510: return StringResolver.DecodeString(4L, null, 994093895, 7);
        default: return TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.DbFactory), 6, 1094175642);
      }
    }

    /// <summary>
    /// Gives the label for a phase value, which is placed in the middle of state-error messages.
    /// Values 0–6 each have their own string and any other value gets the default.
    /// </summary>
    private string ResolveStateName(int value)
    {
      switch (value)
      {
        case 0: return ResponseParser.DecodeStringFromTable(7, 851939169, 'Ô');
        case 1: return ResponseParser.DecodeStringAlternate(5, 333549203, 'j');
        case 2: return DaemonDataSourceFactory.ResolveName('ü', 4, 1485169978, typeof(PagedStreamBuffer));
        case 3: return nsoftware.IPWorks.ECertMgr.Ⴍ(6, 4, 675232700);
        case 4: return ReturnValueCommand.DecodeTableEntry(1079441108, 7, 2, 6L);
        case 5: return MelmeTro.Formatters.toitalic.Ⴃ(991518549, 'Þ', 4);
        case 6: return ResponseParser.DecodeStringAlternate(4, 333549211, '9');
        default: return ReturnValueCommand.DecodeTableEntry(1079457172, 29, 3, 7L);
      }
    }

    /// <summary>
    /// Names a reset code for HandleReset's message. Codes 1–13 have their own string. Any other
    /// value, 0 included, is built by joining a label made from the number with a fixed suffix.
    /// </summary>
    private string GetErrorCodeName(int code)
    {
      switch (code)
      {
        case 1: return MelmeTro.core.ConnectionOption.DecodeString(7, 1116049639, 8);
        case 2: return MelmeTro.core.MIMEPart.Ⴃ(null, 8, 'Í', 278924516);
        case 3: return ResponseParser.DecodeStringFromTable(4, 851922910, '\u008B');
        case 4: return TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.now), 5, 1094135671);
        case 5: return StringResolver.DecodeString(6L, null, 994093932, 8);
        case 6: return MelmeTro.core.ConnectionOption.DecodeString(code, 1116049670, 0);
        case 7: return MelmeTro.core.MIMEPart.Ⴃ(null, 4, '\u0014', 278924531);
        case 8: return ResponseParser.DecodeStringFromTable(2, 851922941, '¡');
        case 9: return TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.utcnow), 5, 1094135580);
        case 10: return StringResolver.DecodeString(13L, null, 994093968, 2);
        case 11: return MelmeTro.core.ConnectionOption.DecodeString(code, 1116049719, 8);
        case 12: return MelmeTro.core.MIMEPart.Ⴃ(null, 5, 'N', 278924507);
        case 13: return ResponseParser.DecodeStringFromTable(0, 851922828, 'D');
        default: return QueryPreparationStatement.ConcatenateValues<string, string>(StringDecoder.IntToLabel(code), nsoftware.IPWorks.ECertMgr.Ⴍ(10, 6, 675232720), 494, 504) as string;
      }
    }

    /// <summary>
    /// Description that HandleReset pairs with GetErrorCodeName in its message. Codes 1–13 are
    /// distinct and all others share one default.
    /// </summary>
    private string DescribeErrorCode(int code)
    {
      switch (code)
      {
        case 1: return nsoftware.IPWorks.ECertMgr.Ⴍ(5, 2, 675232704);
        case 2: return ReturnValueCommand.DecodeTableEntry(1079441144, 3, 2, 3L);
        case 3: return MelmeTro.Formatters.toitalic.Ⴃ(991518561, 'º', 3);
        case 4: return ResponseParser.DecodeStringAlternate(5, 333549185, 'ô');
        case 5: return DaemonDataSourceFactory.ResolveName('S', 3, 1485169964, typeof(TableSyncOperation));
        case 6: return nsoftware.IPWorks.ECertMgr.Ⴍ(3, 5, 675232737);
        case 7: return ReturnValueCommand.DecodeTableEntry(1079441211, 27, 8, 6L);
        case 8: return MelmeTro.Formatters.toitalic.Ⴃ(991518378, 'Ô', 5);
        case 9: return ResponseParser.DecodeStringAlternate(5, 333549899, 'á');
        case 10: return DaemonDataSourceFactory.ResolveName('¡', 5, 1485170033, typeof(MelmeTro.core.XmlStreamCore.XMLElementStack));
        case 11: return nsoftware.IPWorks.ECertMgr.Ⴍ(9, 2, 675232291);
        case 12: return ReturnValueCommand.DecodeTableEntry(1079441279, 8, 6, 12L);
        case 13: return MelmeTro.Formatters.toitalic.Ⴃ(991518432, 'Ä', 8);
        default: return ReturnValueCommand.DecodeTableEntry(1079441148, 27, 6, 10L);
      }
    }

    /// <summary>
    /// Appends count bytes from data to the buffer, then takes out as many complete frames as the
    /// buffer holds and dispatches each by its type byte. A trailing partial frame stays buffered
    /// for the next call.
    /// </summary>
    public void WriteSegments(byte[] data, int count, bool flush)
    {
      // Zero or negative counts leave the buffer as it is and dispatch nothing.
      if (count <= 0)
        return;

      buffer.WriteAt(data, 0, count);

      // Nine bytes are the fixed header; with fewer, the length cannot be read yet.
      while (buffer.GetPosition() >= 9)
      {
        byte[] header = buffer.Slice(0, 9) as byte[];
        // Payload length taken from the first three header bytes. For example, a length of 5 needs
        // 14 buffered bytes before this frame is taken; with fewer, the loop stops and waits.
        int length = StringDecoder.ReadInt32Checked(header, 0, 3);
        if (length > buffer.GetPosition() - 9)
          break;

        // The fourth header byte selects the handler below.
        int type = header[3];
        byte[] frame = buffer.Slice(0, 9 + length) as byte[];
        // The frame is removed before its handler runs. A handler that throws therefore does not
        // leave it to be parsed again, and frames after it stay buffered.
        buffer.RemoveRange(0, 9 + length);

        // Types above 9 match no case, so such frames are dropped after removal.
        switch (type)
        {
          case 0:
          {
            LengthPrefixedPayload dataFrame = new LengthPrefixedPayload();
            dataFrame.Deserialize(frame);
            HandleData(dataFrame);
            break;
          }
          case 1:
          {
            // WirePacket, BufferedState and ArrayListSerializer receive this writer in their
            // constructors; the other frame types are built without it.
            WirePacket headersFrame = new WirePacket(this);
            headersFrame.Deserialize(frame);
            HandleHeaders(headersFrame);
            break;
          }
          case 2:
          {
            SessionState priorityFrame = new SessionState();
            priorityFrame.Deserialize(frame);
            HandlePriority(priorityFrame);
            break;
          }
          case 3:
          {
            SingleValueState resetFrame = new SingleValueState();
            resetFrame.Deserialize(frame);
            HandleReset(resetFrame);
            break;
          }
          case 4:
          {
            MultiValueState settingsFrame = new MultiValueState();
            settingsFrame.Deserialize(frame);
            HandleSettings(settingsFrame);
            break;
          }
          case 5:
          {
            BufferedState promiseFrame = new BufferedState(this);
            promiseFrame.Deserialize(frame);
            HandlePushPromise(promiseFrame);
            break;
          }
          case 6:
          {
            ByteArrayState pingFrame = new ByteArrayState();
            pingFrame.Deserialize(frame);
            HandlePing(pingFrame);
            break;
          }
          case 7:
          {
            OffsetState goAwayFrame = new OffsetState();
            goAwayFrame.Deserialize(frame);
            HandleGoAway(goAwayFrame);
            break;
          }
          case 8:
          {
            CursorSerializer updateFrame = new CursorSerializer();
            updateFrame.Deserialize(frame);
            HandleWindowUpdate(updateFrame);
            break;
          }
          case 9:
          {
            ArrayListSerializer continuationFrame = new ArrayListSerializer(this);
            continuationFrame.Deserialize(frame);
            HandleContinuation(continuationFrame);
            break;
          }
        }
      }
    }

    /// <summary>
    /// Sends a reset, then clears the phase, the buffer and Results. SendReset throws in phase 6,
    /// and in that case ResetState is skipped and the old state remains.
    /// </summary>
    public void Flush()
    {
      SendReset(new PayloadState());
      ResetState();
    }

    /// <summary>
    /// Sends a header frame for this stream. It checks the pairs and the phase, keeps the names
    /// that WirePacket.IsKnownName accepts, writes the frame, passes the kept entries to the
    /// session and then advances the phase.
    /// </summary>
    public void PopulateResults(ItemList headers, bool endStream)
    {
      // headers alternates name and value, so an odd count is rejected before anything is kept;
      // the message includes the count.
      if (headers.CountItems() % 2 != 0)
        throw new AppException(1, SqlExpression2.JoinStrings<object, object, object>(StringResolver.DecodeString(6L, null, 994094033, 0), (object) headers.CountItems(), ReturnValueCommand.DecodeTableEntry(1079441318, 27, 7, 14L), 250, 237));

      // Headers cannot be sent in phases 3, 5 and 6.
      if (state.ErrorCode == 3 || state.ErrorCode == 5 || state.ErrorCode == 6)
        throw new AppException(1, ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.Formatters.toitalic.Ⴃ(991518225, '\u0084', 8), ResolveStateName(state.ErrorCode), ReturnValueCommand.DecodeTableEntry(1079441318, 16, 7, 13L), 'ȱ', 603));

      // The step of 2 walks the name positions; each value sits at i + 1.
      for (int i = 0; i < headers.CountItems(); i += 2)
      {
        if (WirePacket.IsKnownName((string) headers.GetValueAt(i)))
          MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(Results, new ConnectionAlias((string) headers.GetValueAt(i), (string) headers.GetValueAt(i + 1)), 472, 489);
      }

      // The frame is marked complete only when endStream is true, and that mark decides the extra
      // phase step at the end.
      WirePacket packet = new WirePacket(this);
      packet.SetEnabled(true);
      packet.ResetFlags();
      if (endStream)
        packet.MarkComplete();
      packet.SetVersion(GetPosition());
      session.WriteBytes(packet.Serialize());

      session.AddNamedParameter(StringResolver.DecodeString(9L, null, 994094104, 6), MelmeTro.core.ConnectionOption.DecodeString(2, 1116035862, 0));
      // Only when the session reports at least one remaining byte are the kept entries passed on.
      // Each becomes one string parameter built from the name, after StringCleaner.ToLower, joined
      // to its value.
      if (session.GetRemainingBytes() >= 1)
      {
        // Walks all of Results, including entries kept by earlier calls.
        for (int i = 0; i < Results.CountItems(); i++)
        {
          string name = (string) (object) StringCleaner.ToLower<string>(((ConnectionAlias) Results.GetValueAt(i)).GetLabel(), 'ɓ', 'ɉ');
          string value = (string) ((ConnectionAlias) Results.GetValueAt(i)).GetTitle();
          session.AddStringParameter(ConditionNormalizer2.ConcatOrReplace<string, string, string>(name, ResponseParser.DecodeStringFromTable(3, 851956693, '\\'), value, 'é', 131), TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.core.ITelnetEvents), 0, 1094167483));
        }
      }

      // Phase steps after a send: 0 becomes 1 and 2 becomes 4. With the complete mark, 1 goes on
      // to 5 and 4 to 6. For example, a first call with endStream true moves the phase from 0 to 1
      // and then to 5.
      if (state.ErrorCode == 0)
        state.ErrorCode = 1;
      else if (state.ErrorCode == 2)
        state.ErrorCode = 4;

      if (packet.IsComplete())
      {
        if (state.ErrorCode == 1)
          state.ErrorCode = 5;
        else if (state.ErrorCode == 4)
          state.ErrorCode = 6;
      }
    }

    /// <summary>
    /// Sends a data frame for this stream. It waits until the window allows the send, and moves the
    /// phase on when this is the last chunk.
    /// </summary>
    public void WriteChunk(byte[] data, int offset, int count, bool endStream)
    {
      // Data may be sent only in phases 0, 1 and 4.
      if (state.ErrorCode == 2 || state.ErrorCode == 3 || state.ErrorCode == 5 || state.ErrorCode == 6)
        throw new AppException(1, ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.Formatters.toitalic.Ⴃ(991518283, '§', 5), ResolveStateName(state.ErrorCode), TDS.Core.TDS_Token.DecodeCachedString(typeof(TdsPacketWriter.ColumnMetadata), 6, 1094158632), '\u0380', 1002));

      LengthPrefixedPayload payload = new LengthPrefixedPayload();
      // endStream sets the flag that IsFlagSet reads back below to choose the write mode and the
      // phase step.
      if (endStream)
        payload.SetDirtyFlag();
      payload.SetKind(0);
      payload.SetVersion(GetPosition());
      payload.CopyFrom(data, offset, count);
      byte[] frame = payload.Serialize();

      // Calls session.Finish repeatedly until the stream window covers the whole payload. In this
      // class only HandleWindowUpdate raises state.Length, so the loop ends only once enough
      // window has been added.
      while (state.Length < payload.GetCount())
        session.Finish();

      // The last chunk is written with mode 1 and all others with mode 2.
      bool last = payload.IsFlagSet();
      if (last)
        session.WriteChunk(frame, 0, frame.Length, 1);
      else
        session.WriteChunk(frame, 0, frame.Length, 2);

      // Both the stream window and the session-wide ReceiveWindow shrink by the payload size. For
      // example, a 1000-byte payload with Length at 4000 leaves 3000.
      state.Length -= payload.GetCount();
      session.ReceiveWindow -= payload.GetCount();

      // As in PopulateResults, the last chunk moves phase 1 to 5 and phase 4 to 6. Phase 0 stays
      // as it is.
      if (last)
      {
        if (state.ErrorCode == 1)
          state.ErrorCode = 5;
        else if (state.ErrorCode == 4)
          state.ErrorCode = 6;
      }
    }

    /// <summary>
    /// Returns to phase 0 and empties the buffer and Results. IsFatal, the position and both
    /// windows are kept.
    /// </summary>
    public void ResetState()
    {
      state.ErrorCode = 0;
      buffer.Trim();
      NextMonthRange2.ClearList<ArrayList>(Results, '˗', 678);
    }

    /// <summary>
    /// Handles a received data frame. It passes the data and the end flag to the session, charges
    /// both receive windows, sends updates when they run low and applies the end flag to the phase.
    /// </summary>
    private void HandleData(LengthPrefixedPayload frame)
    {
      // A frame with version 0 is rejected.
      if (frame.GetVersion() == 0)
        throw new AppException(1, MelmeTro.core.ConnectionOption.DecodeString(14, 1116049732, 0));

      // Data is refused only after phase 6 has become fatal; no other phase is checked here.
      if (state.ErrorCode == 6 && state.IsFatal)
        throw new AppException(1, nsoftware.IPWorks.ECertMgr.Ⴍ(1, 4, 675232358));

      session.SetParameter(2, (object) frame.GetData());
      // Parameter 2 carries the data and parameter 3 the end flag, the same slot that
      // HandleHeaders uses for its complete flag.
      if (frame.IsFlagSet())
        session.SetParameter(3, (object) ResponseParser.DecodeStringAlternate(7, 333513045, '´'));

      // Empty frames change no window.
      if (frame.GetCount() > 0)
      {
        // The stream window Line and the session's BytesSent both shrink by the received size.
        state.Line -= frame.GetCount();
        session.BytesSent -= frame.GetCount();

        // Once the stream window is at or below half the chunk size, an update for the used amount
        // is sent with the frame's version and Line is refilled. For example, with a chunk size of
        // 16384 and Line at 16384, a 9000-byte frame leaves 7384. That is at most 8192, so an
        // increment of 9000 is sent.
        if (state.Line <= session.GetChunkSize() / 2)
        {
          CursorSerializer update = new CursorSerializer();
          update.SetPosition(session.GetChunkSize() - state.Line);
          update.SetVersion(frame.GetVersion());
          WriteListPart(update);
          state.Line = session.GetChunkSize();
        }

        // The same rule applied to the session total. This update gets no version set here.
        if (session.BytesSent <= session.GetChunkSize() / 2)
        {
          CursorSerializer update = new CursorSerializer();
          update.SetPosition(session.GetChunkSize() - session.BytesSent);
          WriteListPart(update);
          session.BytesSent = session.GetChunkSize();
        }
      }

      // The end flag moves phase 1 to 4 and makes phase 6 fatal; other phases stay as they are.
      // The updates above are sent before this step, so WriteListPart checks the phase as it was
      // before the flag.
      if (frame.IsFlagSet())
      {
        if (state.ErrorCode == 1)
          state.ErrorCode = 4;
        else if (state.ErrorCode == 6)
          state.IsFatal = true;
      }
    }

    /// <summary>
    /// Handles a received header frame. It passes each name/value pair to the session, signals the
    /// cancel and complete flags, then advances the phase.
    /// </summary>
    private void HandleHeaders(WirePacket frame)
    {
      if (frame.GetVersion() == 0)
        throw new AppException(1, nsoftware.IPWorks.ECertMgr.Ⴍ(6, 5, 675232359));

      // Headers are refused in phases 2 and 4 and after phase 6 has become fatal.
      if (state.ErrorCode == 2 || state.ErrorCode == 4 || (state.ErrorCode == 6 && state.IsFatal))
        throw new AppException(1, ConditionNormalizer2.ConcatOrReplace<string, string, string>(TDS.Core.TDS_Token.DecodeCachedString(typeof(JweEncrypter), 2, 1094131926), ResolveStateName(state.ErrorCode), ReturnValueCommand.DecodeTableEntry(1079441312, 17, 1, 13L), '<', 86));

      ItemList items = frame.GetItems() as ItemList;
      for (int i = 0; i < items.CountItems(); i++)
      {
        string label = ((ConnectionAlias) items.GetValueAt(i)).GetLabel();
        string value = (string) ((ConnectionAlias) items.GetValueAt(i)).GetTitle();
        // A new list holding label then value is built for each entry, so the session gets one
        // SetParameter(0, ...) call per pair.
        ItemList pair = new ItemList();
        MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(pair, label, 441, 392);
        MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(pair, value, 604, 621);
        session.SetParameter(0, (object) pair);
      }

      if (frame.IsCancelled())
        session.SetParameter(1, (object) ResponseParser.DecodeStringAlternate(3, 333513041, '\u0082'));

      if (frame.IsComplete())
        session.SetParameter(3, (object) ResponseParser.DecodeStringAlternate(6, 333513044, 'ì'));

      // Phase 0 becomes 1 and phase 3 becomes 5. With the complete flag, 1 moves on to 4 and phase
      // 6 becomes fatal. A complete frame received in phase 0 therefore ends in phase 4.
      if (state.ErrorCode == 0)
        state.ErrorCode = 1;
      else if (state.ErrorCode == 3)
        state.ErrorCode = 5;

      if (frame.IsComplete())
      {
        if (state.ErrorCode == 1)
          state.ErrorCode = 4;
        else if (state.ErrorCode == 6)
          state.IsFatal = true;
      }
    }

    /// <summary>
    /// Checks only the version; the frame's content has no effect.
    /// </summary>
    private void HandlePriority(SessionState frame)
    {
      if (frame.GetVersion() == 0)
        throw new AppException(1, nsoftware.IPWorks.ECertMgr.Ⴍ(5, 6, 675232356));
    }

    /// <summary>
    /// Writes a reset frame of kind 8 for this stream. Phases 1–5 move to 6 first and phase 0 stays
    /// 0. A writer already in phase 6 throws instead of sending again.
    /// </summary>
    private void SendReset(PayloadState frame)
    {
      if (state.ErrorCode == 6)
        throw new AppException(1, ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.Formatters.toitalic.Ⴃ(991518122, ' ', 7), ResolveStateName(state.ErrorCode), ReturnValueCommand.DecodeTableEntry(1079441312, 18, 1, 4L), 'c', 9));

      if (state.ErrorCode == 1 || state.ErrorCode == 2 || state.ErrorCode == 3 || state.ErrorCode == 4 || state.ErrorCode == 5)
        state.ErrorCode = 6;

      SingleValueState reset = new SingleValueState();
      reset.SetVersion(GetPosition());
      reset.SetKind(8);
      session.WriteBytes(reset.Serialize());
    }

    /// <summary>
    /// Handles a received reset. Any phase other than 0 or a fatal 6 becomes a fatal 6. A nonzero
    /// code is then raised as error 162, with the code's description and name in the message.
    /// </summary>
    private void HandleReset(SingleValueState frame)
    {
      if (frame.GetVersion() == 0)
        throw new AppException(1, MelmeTro.core.MIMEPart.Ⴃ(null, 4, '\u008B', 278925174));

      if (state.ErrorCode == 0 || (state.ErrorCode == 6 && state.IsFatal))
        throw new AppException(1, ConditionNormalizer2.ConcatOrReplace<string, string, string>(ReturnValueCommand.DecodeTableEntry(1079429236, 13, 7, 13L), ResolveStateName(state.ErrorCode), ReturnValueCommand.DecodeTableEntry(1079441321, 3, 8, 3L), 'Ȼ', 593));

      state.ErrorCode = 6;
      state.IsFatal = true;

      // A value of 0 ends the stream without an exception.
      if (frame.GetValue() != 0)
      {
        string[] parts = new string[5];
        parts[0] = ResponseParser.DecodeStringAlternate(8, 333549568, ']');
        parts[1] = DescribeErrorCode(frame.GetValue());
        parts[2] = StringResolver.DecodeString(0L, null, 994094384, 3);
        parts[3] = GetErrorCodeName(frame.GetValue());
        parts[4] = TDS.Core.TDS_Token.DecodeCachedString(typeof(LevelTag), 2, 1094158636);
        throw new AppException(162, nsoftware.IPWorksSSH.ESExec.ConcatValues(parts, 649, 682));
      }
    }

    /// <summary>
    /// Applies received settings to the session and answers with an acknowledgement frame. Settings
    /// are refused in phases 0, 2, 3 and 4 and after phase 6 has become fatal.
    /// </summary>
    private void HandleSettings(MultiValueState frame)
    {
      if (state.ErrorCode == 0 || state.ErrorCode == 2 || state.ErrorCode == 3 || state.ErrorCode == 4 || (state.ErrorCode == 6 && state.IsFatal))
        throw new AppException(1, ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.Formatters.toitalic.Ⴃ(991515396, 'Ï', 0), ResolveStateName(state.ErrorCode), ReturnValueCommand.DecodeTableEntry(1079441312, 2, 1, 8L), 'ˀ', 682));

      // A marked frame is itself an acknowledgement. It must carry no entries, or an error
      // numbered 6 is thrown with the count. It changes nothing and sends nothing.
      if (frame.IsMarked())
      {
        if (frame.GetCount() != 0)
          throw new AppException(6, SqlExpression2.JoinStrings<object, object, object>(MelmeTro.Formatters.toitalic.Ⴃ(991515462, 'v', 7), (object) frame.GetCount(), ResponseParser.DecodeStringFromTable(4, 851922577, 'T'), 804, 819));
        return;
      }

      // A value of -1 means the setting is absent. Each present value replaces one session
      // setting.
      if (frame.GetOffset() != -1)
        session.SetPacketLimit(frame.GetOffset());
      if (frame.GetPosition() != -1)
        session.SetOffset(frame.GetPosition());
      if (frame.GetLength() != -1)
        session.SetChunkSize(frame.GetLength());
      if (frame.GetCount5() != -1)
        session.SetWindowSize(frame.GetCount5());
      if (frame.GetIndex() != -1)
        session.SetBufferLimit(frame.GetIndex());
      if (frame.GetMarker() != -1)
        session.SetMaxPacket(frame.GetMarker());

      // The reply is a new frame marked by MarkDirty, with no values set here.
      MultiValueState ack = new MultiValueState();
      ack.MarkDirty();
      session.WriteBytes(ack.Serialize());
    }

    /// <summary>
    /// Handles a received promise frame. It needs a nonzero session offset, a nonzero version and
    /// phase 0, 1 or 5. It moves phase 0 to 3, then passes its header entries to the session one
    /// pair at a time.
    /// </summary>
    private void HandlePushPromise(BufferedState frame)
    {
      if (session.GetOffset() == 0)
        throw new AppException(1, TDS.Core.TDS_Token.DecodeCachedString(typeof(LongConverter), 8, 1094132295));

      if (frame.GetVersion() == 0)
        throw new AppException(1, ReturnValueCommand.DecodeTableEntry(1079429261, 29, 2, 14L));

      if (state.ErrorCode != 0 && state.ErrorCode != 1 && state.ErrorCode != 5)
        throw new AppException(1, ConditionNormalizer2.ConcatOrReplace<string, string, string>(DaemonDataSourceFactory.ResolveName('î', 2, 1485169772, typeof(BufferedStreamWriter)), ResolveStateName(state.ErrorCode), ReturnValueCommand.DecodeTableEntry(1079441321, 9, 8, 4L), 'ě', 369));

      if (state.ErrorCode == 0)
        state.ErrorCode = 3;

      ItemList items = frame.GetHeader() as ItemList;
      for (int i = 0; i < items.CountItems(); i++)
      {
        string label = ((ConnectionAlias) items.GetValueAt(i)).GetLabel();
        string value = (string) ((ConnectionAlias) items.GetValueAt(i)).GetTitle();
        ItemList pair = new ItemList();
        MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(pair, label, 1001, 984);
        MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(pair, value, 953, 904);
        session.SetParameter(0, (object) pair);
      }

      // The fourth flag is signalled to the session as parameter 1, the slot that header frames
      // use for their cancel flag.
      if (frame.IsFourthFlagSet())
        session.SetParameter(1, (object) ResponseParser.DecodeStringAlternate(5, 333513047, 'W'));
    }

    /// <summary>
    /// Handles a received ping. The version must be 0, the phase must not be 2, 3, 4 or a fatal 6,
    /// and the payload must be exactly 8 bytes. An unflagged ping is echoed back with the same
    /// buffer and the flag set. A flagged one ends here, so replies are not answered.
    /// </summary>
    private void HandlePing(ByteArrayState frame)
    {
      if (frame.GetVersion() != 0)
        throw new AppException(1, nsoftware.IPWorks.ECertMgr.Ⴍ(3, 7, 675230774));

      if (state.ErrorCode == 2 || state.ErrorCode == 3 || state.ErrorCode == 4 || (state.ErrorCode == 6 && state.IsFatal))
        throw new AppException(1, ConditionNormalizer2.ConcatOrReplace<string, string, string>(DaemonDataSourceFactory.ResolveName('b', 5, 1485169833, typeof(KeyTag)), ResolveStateName(state.ErrorCode), ReturnValueCommand.DecodeTableEntry(1079441321, 19, 8, 7L), 'ȍ', 615));

      // Wrong sizes raise error 6, with the actual and the expected count in the message.
      if (frame.GetCount() != 8)
      {
        object[] parts = new object[5];
        parts[0] = MelmeTro.core.ConnectionOption.DecodeString(8, 1116057162, 0);
        parts[1] = frame.GetCount();
        parts[2] = MelmeTro.Formatters.toitalic.Ⴃ(991515351, '%', 3);
        parts[3] = 8;
        parts[4] = MelmeTro.core.ConnectionOption.DecodeString(8, 1116023039, 5);
        throw new AppException(6, ArrayJoiner.JoinValues(parts, '˿', 'ʕ'));
      }

      if (frame.IsFlagSet())
        return;

      ByteArrayState ack = new ByteArrayState();
      ack.SetFlag();
      ack.SetBuffer(frame.GetBuffer());
      session.WriteBytes(ack.Serialize());
    }

    /// <summary>
    /// Handles a received frame that must have version 0. After that check the version is 0, so the
    /// phase check below runs only when the position is 0; otherwise the frame is ignored. Nothing
    /// here changes the state.
    /// </summary>
    private void HandleGoAway(OffsetState frame)
    {
      if (frame.GetVersion() != 0)
        throw new AppException(1, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.ICoreConnection), 5, 1094132687));

      if (frame.GetVersion() != state.Offset)
        return;

      if (state.ErrorCode == 0 || state.ErrorCode == 2 || state.ErrorCode == 3 || state.ErrorCode == 4 || (state.ErrorCode == 6 && state.IsFatal))
        throw new AppException(1, ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringFromTable(5, 851922500, '¶'), ResolveStateName(state.ErrorCode), ReturnValueCommand.DecodeTableEntry(1079441318, 0, 7, 3L), 'Ⱥ', 592));
    }

    /// <summary>
    /// Sends a window-update frame built by the caller; this is refused in phases 2 and 6.
    /// </summary>
    public void WriteListPart(CursorSerializer frame)
    {
      if (state.ErrorCode == 2 || state.ErrorCode == 6)
        throw new AppException(1, ConditionNormalizer2.ConcatOrReplace<string, string, string>(nsoftware.IPWorks.ECertMgr.Ⴍ(9, 7, 675230924), ResolveStateName(state.ErrorCode), ReturnValueCommand.DecodeTableEntry(1079441317, 0, 4, 2L), 'ɳ', 537));

      session.WriteBytes(frame.Serialize());
    }

    /// <summary>
    /// Handles a received window update. It checks the phase, requires a body of exactly 4 bytes
    /// and rejects a zero increment. It then credits the increment to the stream window when the
    /// version equals GetPosition, or to the session's ReceiveWindow when the version is 0. Other
    /// versions are ignored.
    /// </summary>
    private void HandleWindowUpdate(CursorSerializer frame)
    {
      if (state.ErrorCode == 0 || (state.ErrorCode == 6 && state.IsFatal))
        throw new AppException(1, ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.Formatters.toitalic.Ⴃ(991515148, '\u0006', 8), ResolveStateName(state.ErrorCode), ReturnValueCommand.DecodeTableEntry(1079441318, 13, 7, 11L), 'ȗ', 637));

      if (frame.GetCount() != 4)
      {
        object[] parts = new object[5];
        parts[0] = TDS.Core.TDS_Token.DecodeCachedString(typeof(FormulaAliasNormalizer), 0, 1094132611);
        parts[1] = frame.GetCount();
        parts[2] = nsoftware.IPWorks.ECertMgr.Ⴍ(15, 6, 675231497);
        parts[3] = 4;
        parts[4] = StringResolver.DecodeString(7L, null, 994094514, 8);
        throw new AppException(6, ArrayJoiner.JoinValues(parts, 'ů', 'ą'));
      }

      int increment = frame.GetPosition();
      if (increment == 0)
        throw new AppException(1, DaemonDataSourceFactory.ResolveName('\u0017', 1, 1485170645, typeof(ChunkWriter)));

      // The stream check comes first, so a position of 0 would send the increment to the stream
      // window, not the session. For example, an increment of 500 whose version matches the
      // position raises Length from 0 to 500. That lets a waiting WriteChunk go on once the window
      // covers its payload.
      if (frame.GetVersion() == GetPosition())
        state.Length += increment;
      else if (frame.GetVersion() == 0)
        session.ReceiveWindow += increment;
    }

    /// <summary>
    /// Handles the entries and flag of a continuation frame in the same way as HandleHeaders, but
    /// with a stricter phase check and no phase change.
    /// </summary>
    private void HandleContinuation(ArrayListSerializer frame)
    {
      if (frame.GetVersion() == 0)
        throw new AppException(1, TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.core.IOdataEvents), 8, 1094132550));

      // Refused in phases 0, 2, 3 and 4, and after phase 6 has become fatal.
      if (state.ErrorCode == 0 || state.ErrorCode == 2 || state.ErrorCode == 3 || state.ErrorCode == 4 || (state.ErrorCode == 6 && state.IsFatal))
        throw new AppException(1, ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringFromTable(7, 851922447, 'X'), ResolveStateName(state.ErrorCode), ReturnValueCommand.DecodeTableEntry(1079441321, 24, 8, 5L), '\r', 103));

      ItemList items = frame.GetList() as ItemList;
      for (int i = 0; i < items.CountItems(); i++)
      {
        string label = ((ConnectionAlias) items.GetValueAt(i)).GetLabel();
        string value = (string) ((ConnectionAlias) items.GetValueAt(i)).GetTitle();
        ItemList pair = new ItemList();
        MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(pair, label, 330, 379);
        MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(pair, value, 32, 17);
        session.SetParameter(0, (object) pair);
      }

      if (frame.HasFlagFour())
        session.SetParameter(1, (object) ResponseParser.DecodeStringAlternate(6, 333513044, 'U'));
    }

    /// <summary>
    /// Runs once before the first use of PacketWriter, so the resolver registration comes before
    /// any of its string lookups.
    /// </summary>
    static PacketWriter()
    {
      QueryNormalizer2.RegisterResourceResolver();
    }

  }

}
