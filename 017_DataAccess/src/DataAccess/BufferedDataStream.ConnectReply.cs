/*
 * Runs a connection handshake with two paths. SendLogin is a stage machine driven by this.Stage:
 * it is fed one chunk at a time through TokenReader, parses a status line, then header lines, then
 * length-counted or hex-length sections, and once these are consumed it sends an authenticated
 * text request and waits for a second status line. ReceiveResponse, SendErrorPacket,
 * ValidateResponse, SendPacketHeader and SendCombinedBuffers build or check fixed binary frames.
 * Both paths share PendingInput, PacketId, ExpectedLength, BytesRead and state.IsClosed, and
 * finish by calling Initialize.
 */
using System;

namespace DataAccess
{
  internal partial class BufferedDataStream : ConnectionBuffer, ICertificateHolder, IMessageSender
  {
    void SendLogin (byte[] a, bool b)
    {
      // The chunk is loaded even when b is false, but the stages below only run when b is true.
      this.TokenReader.LoadContent (a);
      if (b) {
        string line = ResponseParser.DecodeStringAlternate (3, 333513041, 'ÿ');
        int first = 0;
        int second = 0;
        string code = ResponseParser.DecodeStringAlternate (8, 333513050, 'S');
        string reason = ResponseParser.DecodeStringAlternate (8, 333513050, '½');
        int status;
        string name;
        string value;
        string scheme;
        bool finished = false;
        // Stages: 1 first status line, 2 headers, 3 counting section bytes, 6 reading a hex
        // length, 4 status line after the authenticated request, 5 discarding lines until an empty
        // chunk.
        switch (this.Stage) {
          case 1:
            line = this.TokenReader.ToEncodedText ();
            // The code is the text between the first separator and the next one found after it;
            // the reason is everything after the second separator.
            first = IndexEncoder.IndexOfSequence<string, string> (line, ReturnValueCommand.DecodeTableEntry (1079453763, 1, 4, 14L), 422, 441);
            second = FormulaAliasRewriter.IndexOfFrom<string, string> (line, ReturnValueCommand.DecodeTableEntry (1079453765, 6, 2, 10L), first + 1, 672, 733);
            code = MelmeTro.core.j2cs.Converter.GetSubstring (line, first + 1, second);
            reason = MelmeTro.core.j2cs.Converter.GetSubstring (line, second + 1);
            status = execmodel.ExistsExecutor.ParseOrLength<string> (EvdeFen.Functions.UPPER.TrimText<string> (code, 998, 934), 'Ϟ', 'ϫ');
            // A code starting with '2' goes to stage 5, and 401 or 407 go to stage 2. Any other
            // code releases the stream, reports error 118 and throws.
            if (status == 401 || status == 407 || EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string> (code, 0, 'Ʃ', 455) == '2') {
              this.TokenReader.ResetBuffer ();
              this.Stage = (EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string> (code, 0, 'ο', 977) == '2' ? 5 : 2);
            } else {
              this.Load (false, false);
              this.OnError (118, line);
              object[] parts = new object[4];
              parts[0] = MelmeTro.core.ConnectionOption.DecodeString (13, 1116050799, 7);
              parts[1] = status;
              parts[2] = ReturnValueCommand.DecodeTableEntry (1079453763, 4, 4, 15L);
              parts[3] = reason;
              throw new ProtocolException (118, (string) ArrayJoiner.JoinValues (parts, 'Ζ', 'ϼ'));
            }
            break;
          case 2:
            line = this.TokenReader.ToEncodedText ();
            name = HeaderParser2.ExtractHeaderName (line);
            value = HeaderParser2.ExtractHeaderValue (line);
            if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase (name, MelmeTro.core.ConnectionOption.DecodeString (10, 1116050810, 1))) {
              this.ExpectedLength = execmodel.ExistsExecutor.ParseOrLength<string> (EvdeFen.Functions.UPPER.TrimText<string> (value, 743, 679), 'y', 'L');
              this.BytesRead = 0;
            } else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase (name, StringResolver.DecodeString (10L, null, 994093549, 3))) {
              scheme = this.GetServerName ();
              // When the value yields a larger result than the server name plus one, the text past
              // that offset becomes the current token's text.
              if (execmodel.ExistsExecutor.ParseOrLength<string> (value, 'ɳ', 'ɇ') > execmodel.ExistsExecutor.ParseOrLength<string> (scheme, 'ĳ', 'ć') + 1) {
                this.state.CurrentToken.SetText (MelmeTro.core.j2cs.Converter.GetSubstring (value, execmodel.ExistsExecutor.ParseOrLength<string> (scheme, 'ė', 'ģ') + 1));
              }
            } else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase (name, TDS.Core.TDS_Token.DecodeCachedString (typeof (execmodel.NotExecutor), 8, 1094134802))) {
              if (execmodel.ExistsExecutor.ParseOrLength<string> (value, 'ͭ', '͙') > 0 && MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase (value, StringResolver.DecodeString (13L, null, 994093587, 8))) {
                this.state.IsClosed = true;
              }
            }
            // An empty chunk ends the headers. A flagged header jumps to hex-length reading,
            // otherwise byte counting starts; a zero expected length finishes at once.
            if (b && a.Length == 0) {
              this.Stage = (this.state.IsClosed ? 6 : 3);
              this.TokenReader.ResetBuffer ();
              if (this.Stage == 3 && this.ExpectedLength == 0) {
                finished = true;
              }
            }
            break;
          case 3:
            // Each chunk adds its reader position plus two. For example, with ExpectedLength 10,
            // chunks at positions 3 and 5 give 5 and then 12, which ends counting.
            this.BytesRead += this.TokenReader.GetPosition () + 2;
            this.TokenReader.ResetBuffer ();
            if (this.BytesRead >= this.ExpectedLength) {
              // A flagged section that is fully counted goes back to stage 6 for the next hex
              // length, unless the length was zero or less.
              if (!this.state.IsClosed || this.ExpectedLength <= 0) {
                finished = true;
              } else {
                this.Stage = 6;
              }
            }
            break;
          case 4:
            line = this.TokenReader.ToEncodedText ();
            first = IndexEncoder.IndexOfSequence<string, string> (line, ReturnValueCommand.DecodeTableEntry (1079453762, 25, 5, 13L), 756, 747);
            second = FormulaAliasRewriter.IndexOfFrom<string, string> (line, ReturnValueCommand.DecodeTableEntry (1079453766, 25, 1, 15L), first + 1, 589, 560);
            code = MelmeTro.core.j2cs.Converter.GetSubstring (line, first + 1, second);
            reason = MelmeTro.core.j2cs.Converter.GetSubstring (line, second + 1);
            // Only a code starting with '2' is accepted here, and there is no second chance for
            // other codes as there is in stage 1.
            if (EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string> (code, 0, 'Γ', 1021) == '2') {
              this.TokenReader.ResetBuffer ();
              this.Stage = 5;
            } else {
              this.Load (false, false);
              this.OnError (118, this.state.CurrentToken.ToEncodedText ());
              throw new ProtocolException (118, string.Concat (TDS.Core.TDS_Token.DecodeCachedString (typeof (HashState2), 5, 1094134795), code, ReturnValueCommand.DecodeTableEntry (1079453763, 23, 4, 11L), reason));
            }
            break;
          case 5:
            this.TokenReader.ResetBuffer ();
            // Lines are dropped until an empty chunk arrives, which completes the handshake.
            if (b && a.Length == 0) {
              this.Initialize ();
            }
            break;
          case 6:
            // A non-empty line is parsed as hexadecimal, so "1A" sets ExpectedLength to 26. A
            // parsed zero returns here as stage 3 and finishes on the next chunk. Empty lines keep
            // the stage at 6.
            if (this.TokenReader.GetPosition () > 0) {
              this.ExpectedLength = MemoryQueryStatement.ParseNumber<string> (EvdeFen.Functions.UPPER.TrimText<string> (this.TokenReader.ToEncodedText (), 596, 532), System.Globalization.NumberStyles.HexNumber, 332, 356);
              this.BytesRead = 0;
              this.Stage = 3;
            }
            this.TokenReader.ResetBuffer ();
            break;
        }
        // finished is only set in stages 2 and 3, so the authenticated request is sent at most
        // once per pass through those stages.
        if (finished) {
          string response = (string) this.Authenticate (this.GetServerName (), this.reader.GetUser (), this.reader.GetDatabase (), this.GetText2 (), this.state.CurrentToken.ToEncodedText ());
          object[] request = new object[11];
          request[0] = ResponseParser.DecodeStringAlternate (5, 333548265, '6');
          request[1] = this.GetText2 ();
          request[2] = ResponseParser.DecodeStringFromTable (1, 851956695, ':');
          request[3] = this.GetCursor ();
          request[4] = StringResolver.DecodeString (7L, null, 994093330, 7);
          request[5] = this.GetServerName ();
          request[6] = ReturnValueCommand.DecodeTableEntry (1079453767, 5, 0, 3L);
          request[7] = response;
          request[8] = MelmeTro.Formatters.toitalic.Ⴃ (991516899, '7', 8);
          request[9] = this.BuildConnectionString ();
          request[10] = DaemonDataSourceFactory.ResolveName ('*', 2, 1485138188, typeof (Md5Hasher2));
          this.SendPacket (ByteConverter.EncodeUtf8Bytes (ArrayJoiner.JoinValues (request, '\u001E', 't') as string));
          this.state.IsClosed = false;
          // The counters and the flag are cleared so that stage 4 starts fresh.
          this.BytesRead = (this.ExpectedLength = 0);
          this.Stage = 4;
        }
      }
    }
    void ReceiveResponse ()
    {
      // The first byte of the encoded address selects the path; any value other than 1 triggers a
      // re-resolution, and a failure becomes ProtocolException 118.
      byte[] address = (byte[]) this.EncodeText (this.PendingInput);
      if (address [0] != 1) {
        try {
          this.PendingInput = NetworkHelper.ResolveAddressText (this.PendingInput, this.IsEstablished ());
          address = (byte[]) this.EncodeText (this.PendingInput);
        } catch (Exception) {
          throw new ProtocolException (118, MelmeTro.core.MIMEPart.Ⴃ (null, 1, '\u0005', 278923657));
        }
      }
      byte[] user = ByteConverter.EncodeUtf8Bytes (this.reader.GetUser ());
      // The layout is two fixed bytes, PacketId big-endian in bytes 2–3, four address bytes taken
      // from offset 1, then the user bytes and a zero. User "ab" gives 11 bytes. Only the low 16
      // bits of PacketId survive the byte casts, so 1080 is written as 4 and 56.
      byte[] request = new byte[user.Length + 9];
      request [0] = 4;
      request [1] = 1;
      request [2] = (byte) (this.PacketId >> 8);
      request [3] = (byte) (this.PacketId & 255);
      TimeHelper.CopyBlock (address, 1, request, 4, 4);
      TimeHelper.CopyBlock (user, 0, request, 8, user.Length);
      request [request.Length - 1] = 0;
      this.SendPacket (request);
    }
    void ValidateResponse (byte[] a, bool b)
    {
      // A second reply byte of 90 is the only success case. Any other value throws, and the reply
      // must hold at least two bytes.
      if (a [1] == 90) {
        this.Initialize ();
        return;
      }
      object reason;
      try {
        // The reason text is looked up in FullNames at a[1] - 90. If the lookup throws, for
        // example on a value below 90 or beyond the table, a generic fallback text is used
        // instead.
        reason = SqlExpression2.JoinStrings<object, object, object> ((object) a [1], MelmeTro.core.MIMEPart.Ⴃ (null, 6, 'ñ', 278957396), BufferedDataStream.FullNames[a [1] - 90], 437, 418);
      } catch (Exception) {
        reason = MelmeTro.core.SQLBrokerSettingsBuilder.Concat2<object, object> ((object) a [1], MelmeTro.core.MIMEPart.Ⴃ (null, 6, 'l', 278923761), '©', 251);
      }
      throw new ProtocolException (118, nsoftware.IPWorks.ECertMgr.Ⴍ (0, 6, 675233513) + (reason as string) + TDS.Core.TDS_Token.DecodeCachedString (typeof (Community.CsharpSqlite.SQLiteClient.SqliteCommand), 4, 1094158634));
    }
    void SendErrorPacket ()
    {
      // Any ProtocolException with code 118 from ReceiveResponse falls back to this host-name
      // form; other codes propagate.
      try {
        this.ReceiveResponse ();
      } catch (ProtocolException error) {
        if (error.GetCode () != 118) {
          throw;
        }
        byte[] user = ByteConverter.EncodeUtf8Bytes (this.reader.GetUser ());
        byte[] host = (byte[]) this.EncodeText (this.PendingInput);
        int length = host.Length;
        // The address bytes are written as 0,0,0,1, followed by the user, a zero, the encoded host
        // from offset 2 and a final zero. User "ab" with a 7-byte host gives 8+2+1+5+1 = 17 bytes,
        // and the host must encode to at least two bytes.
        byte[] request = new byte[8 + user.Length + 1 + (length - 2) + 1];
        request [0] = 4;
        request [1] = 1;
        request [2] = (byte) (this.PacketId >> 8);
        request [3] = (byte) (this.PacketId & 255);
        request [4] = request [5] = request [6] = 0;
        request [7] = 1;
        TimeHelper.CopyBlock (user, 0, request, 8, user.Length);
        request [8 + user.Length] = 0;
        TimeHelper.CopyBlock (host, 2, request, 9 + user.Length, length - 2);
        request [request.Length - 1] = 0;
        this.SendPacket (request);
      }
    }
    void SendPacketHeader ()
    {
      // The frame is fixed; every call sends the same four bytes.
      byte[] greeting = new byte[4];
      greeting [0] = 5;
      greeting [1] = 2;
      greeting [2] = 0;
      greeting [3] = 2;
      this.SendPacket (greeting);
    }
    void SendCombinedBuffers ()
    {
      byte[] user = ByteConverter.EncodeUtf8Bytes (this.reader.GetUser ());
      byte[] password = ByteConverter.EncodeUtf8Bytes (this.reader.GetDatabase ());
      // Each length is written as a single byte, so a length above 255 wraps (300 becomes 44)
      // while every byte is still copied.
      byte[] request = new byte[3 + user.Length + password.Length];
      request [0] = 1;
      request [1] = (byte) user.Length;
      TimeHelper.CopyBlock (user, 0, request, 2, user.Length);
      request [2 + user.Length] = (byte) password.Length;
      TimeHelper.CopyBlock (password, 0, request, 3 + user.Length, password.Length);
      this.SendPacket (request);
    }
  }
}
