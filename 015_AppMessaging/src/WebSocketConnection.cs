/*
 * Runs a WebSocket client on top of the HTTP requester. ConnectOrDisconnect(true) sends the
 * upgrade GET with headers from AppendHeaders, checks the reply with ValidateHandshake and then
 * switches to frame mode. readyState drives the rest: ProcessBytes passes bytes to the base HTTP
 * parser or to WebSocketFrame parsing depending on it, and the send methods require it to be open.
 * Outgoing messages are split into frames of at most maxFrameSize bytes and written by SendFrame,
 * which lets one sender proceed at a time. Incoming data, close handshakes and status changes are
 * reported to the owner through IWebSocketEvents.
 */
using System;
namespace App.Messaging
{
  internal sealed class WebSocketConnection : HttpRequester2
  {
    private IWebSocketEvents events;
    private int messageType;
    private bool sending;
    private ByteStream messageHandler;
    private bool bufferMessage;
    private int bytesSent;
    /// <summary>
    /// Values are 0 connecting, 1 open, 2 closing and 3 closed; 3 is also the starting and reset
    /// value.
    /// </summary>
    private int readyState = 3;
    private string origin = "";
    private string subProtocol = "";
    private int maxFrameSize = 131072;
    private WebSocketFrame frame = new WebSocketFrame();
    private ByteBuffer4 inBuffer = new ByteBuffer4();
    /// <summary>
    /// closeCode and closeReason describe the close in progress. disconnectCode and
    /// disconnectReason are set through the property handler for the next close started by this
    /// side, and -1 means unset.
    /// </summary>
    private int closeCode = 1000;
    private string closeReason = WebSocketFrame.GetCloseReason(1000);
    private int disconnectCode = -1;
    private string disconnectReason = "";
    /// <summary>
    /// AppendHeaders generates a new value for each handshake and ValidateHandshake checks the
    /// reply against it, so the two must run in that order on the same connection.
    /// </summary>
    private string secKey = "";
    public WebSocketConnection(object owner, object settings): base(owner, settings){
      if (owner is IWebSocketEvents) {
        events = (IWebSocketEvents)owner;
      }
      this.ResetState();
    }

    private void ResetState(){
      readyState = 3;
      this.messageType = 0;
      origin = "";
      subProtocol = "";
      maxFrameSize = 131072;
      frame.Reset();
      inBuffer.Reset();
      sending = false;
      closeCode = 1000;
      closeReason = WebSocketFrame.GetCloseReason(1000);
      disconnectCode = -1;
      disconnectReason = "";
      secKey = "";
      this.messageHandler = null;
      bufferMessage = false;
      bytesSent = 0;
      SetFollowRedirects(1);
      this.SetKeepAlive(true);
      defaultScheme = schemeHttp = "WS";
      schemeHttps = "WSS";
    }

    public bool GetDestinationStream(){
      if (readyState == 0) {
        return GetSourceAddress();
      }
      return GetSourceAddress() && readyState == 1;
    }

    public void ConnectOrDisconnect(bool connect){
      if (connect) {
        if (readyState == 1) {
          throw new CodedException(104, "Already connected. If you want to reconnect, close the current connection first.");
        }
        bytesSent = 0;
        readyState = 0;
        SetFollowRedirects(1);
        this.SetKeepAlive(true);
        // Perform(1) sends the upgrade request; the status code and text are then parsed from the
        // stored status line.
        Perform(1);
        int statusCode = IntValue.ParseInt(ParseStatusCode(this.GetStatusLine()));
        string statusText = ParseStatusText(this.GetStatusLine());
        if (statusCode == 101) {
          // A 101 reply whose headers fail validation is answered with a close frame carrying
          // 1002, and readyState is left at 2 instead of opening.
          if (!this.ValidateHandshake()) {
            statusCode = 1002;
            statusText = WebSocketFrame.GetCloseReason(1002);
            OnStatus(4003, "Invalid handshake packet.");
            OnDeliverSm("Websocket connection broken.", statusCode, statusText, "");
            this.SendFrame(WebSocketFrame.CreateCloseFrame(13, statusCode, statusText, true));
            readyState = 2;
            return;
          }
          SetReadMode(false, (long)this.GetProtocolId());
          OnDeliverSm("Websocket connection complete.", 0, "OK", "");
          NotifyStatus(0, "OK");
          // readyState must be 1 before ProcessBytes is called with no data, so that it parses any
          // frame bytes held in inBuffer while the handshake response was read.
          readyState = 1;
          ProcessBytes(AuthenticatorSettings.EmptyBytes, false);
          ((ChannelHost)this).SetUsePlatformClient(true);
          OnIdle();
          return;
        }
        readyState = 3;
        OnDeliverSm("Websocket connection broken.", statusCode, statusText, "");
        return;
      }
      if (readyState != 1) {
        return;
      }
      readyState = 2;
      try {
        // The one-shot disconnect settings are used up here; e.g. DisconnectStatusCode 1001 with
        // an empty description sends 1001 "Going Away", and both settings then go back to -1 and
        // empty.
        closeCode = disconnectCode > -1 ? disconnectCode : 1000;
        closeReason = IsEmpty(disconnectReason) ? WebSocketFrame.GetCloseReason(closeCode) : disconnectReason;
        disconnectCode = -1;
        disconnectReason = "";
        try {
          this.SendFrame(WebSocketFrame.CreateCloseFrame(13, closeCode, closeReason, true));
        } catch (CodedException error) {
          // A send failure is rethrown as code 4002; the outer finally still sets state 3.
          throw new CodedException(4002, error.GetText());
        }
        // Pumps events until ProcessBytes handles the peer's close reply and sets state 3, or
        // until the base connection check fails.
        while (GetSourceAddress() && readyState == 2) {
          DoEvents();
          ((AuthenticatorSettings)this).Pause();
        }
      } finally {
        readyState = 3;
      }
    }

    public int GetDecryptedKeyName(){
      return this.messageType;
    }

    public void SetMessageType(int type){
      this.messageType = type;
    }

    public override void SendBytes(byte[] data, int offset, int length){
      if (data == null || data.Length == 0) {
        return;
      }
      if (readyState != 1) {
        throw new CodedException(1117, "Action impossible while not connected.");
      }
      // messageType 0 picks text (opcode 1) when the bytes survive a UTF-8 round trip and binary
      // (2) otherwise; 1 and 2 force text or binary; any other value is used as the opcode itself.
      // bytesSent stays 0 until SendFrame returns, so a failed send leaves it at 0.
      int opcode = 2;
      switch (this.messageType) {
      case 0:
        if (WebSocketFrame.IsValidUtf8(data, offset, length)) {
          opcode = 1;
        } else {
          opcode = 2;
        }
        break;
      case 1:
        opcode = 1;
        break;
      case 2:
        opcode = 2;
        break;
      default:
        opcode = this.messageType;
        break;
      }
      bytesSent = 0;
      this.SendFrame(new WebSocketFrame(13, opcode, true, data, offset, length, maxFrameSize));
      bytesSent = length;
    }

    public string IsWrapped(){
      return origin;
    }

    public void SetAuthorizationValue(string value){
      origin = value;
    }

    public string GetTargetFilePath(){
      return subProtocol;
    }

    public void ReadText(string value){
      subProtocol = value;
    }

    public int GetResponse(){
      return bytesSent;
    }

    public void ConnectTo(string url){
      SetUrl(url);
      ConnectOrDisconnect(true);
    }

    public void GetTimeout2(){
      ConnectOrDisconnect(false);
    }

    public void SendText(string text){
      if (IsEmpty(text)) {
        return;
      }
      if (readyState != 1) {
        throw new CodedException(1117, "Action impossible while not connected.");
      }
      bytesSent = 0;
      byte[] data = StringUtil2.GetUtf8Bytes(text);
      this.SendFrame(new WebSocketFrame(13, 1, true, data, 0, data.Length, maxFrameSize));
      bytesSent = data.Length;
    }

    public void SetMessageHandler(ByteStream handler){
      this.messageHandler = handler;
    }

    public void GetLevel(){
      base.Reinitialize();
      this.ResetState();
    }

    /// <summary>
    /// Handles named properties. A get returns the value as text, while a set stores it and falls
    /// through to return an empty string. StatusLine, TransferredData and URL are only read here,
    /// and unknown names go to the base. A new MaxFrameSize changes the split size of later sends.
    /// </summary>
    protected internal override string GetContentText(ConfigRequest request){
      if (request.IsProperty("StatusLine")) {
        if (request.IsGet()) {
          return this.GetStatusLine();
        }
      } else if (request.IsProperty("TransferredData")) {
        if (request.IsGet()) {
          return StringUtil2.ToLatin1String(this.GetResponseBody());
        }
      } else if (request.IsProperty("MaxFrameSize")) {
        if (request.IsGet()) {
          return string.Concat((object)maxFrameSize);
        }
        maxFrameSize = request.GetIntValue();
      } else if (request.IsProperty("DisconnectStatusCode")) {
        if (request.IsGet()) {
          return string.Concat((object)disconnectCode);
        }
        disconnectCode = request.GetIntValue();
      } else if (request.IsProperty("DisconnectStatusDescription")) {
        if (request.IsGet()) {
          return disconnectReason;
        }
        disconnectReason = request.GetStringValue();
      } else if (request.IsProperty("BufferMessage")) {
        if (request.IsGet()) {
          return bufferMessage.ToString() ?? "";
        }
        bufferMessage = request.GetBoolValue();
      } else if (request.IsProperty("URL")) {
        if (request.IsGet()) {
          return this.GetUrl() ?? "";
        }
      } else {
        return base.GetContentText(request);
      }
      return "";
    }

    protected internal override void OnReset(){
    }

    protected internal override void AppendHeaders(TextBuffer2 headers){
      headers.Append("Upgrade: websocket").Append("\r\n");
      headers.Append("Connection: Upgrade").Append("\r\n");
      secKey = StringUtil2.ToBase64(CryptographyHelper.GenerateRandomBytes(16));
      headers.Append("Sec-WebSocket-Key: " + secKey).Append("\r\n");
      headers.Append(string.Concat((object)"Sec-WebSocket-Version: ", (object)13)).Append("\r\n");
      if (!IsEmpty(subProtocol)) {
        headers.Append("Sec-WebSocket-Protocol: " + subProtocol).Append("\r\n");
      }
      // Origin falls back to the literal text "null" when none is set.
      headers.Append("Origin: " + (IsEmpty(origin) ? "null" : origin)).Append("\r\n");
    }

    public override void ProcessBytes(byte[] data, bool isLast){
      try {
        int state = readyState;
        // While connecting, once responseState is 3, bytes are held in inBuffer instead of going
        // to the base parser, with the header separator appended after the last chunk. The open
        // branch parses them after the upgrade.
        if (state == 0) {
          if (responseState == 3) {
            inBuffer.Append(data);
            if (isLast) {
              inBuffer.Append(AuthenticatorSettings.HeaderSeparator);
            }
          } else {
            base.ProcessBytes(data, isLast);
          }
        } else if (state == 1 || state == 2) {
          // Frames are parsed from the front of inBuffer and the consumed bytes are removed. A
          // partly received frame stays in the same WebSocketFrame, which resumes from its saved
          // state on the next call.
          inBuffer.Append(data);
          int consumed = 0;
          do {
            consumed = frame.Parse(inBuffer.ToArray(), 0);
            inBuffer.RemoveRange(0, consumed);
            if (!frame.IsParseComplete() && !frame.HasPayload()) {
              break;
            }
            // With bufferMessage false, partial data of a fragmented message is delivered as soon
            // as it arrives; with it true, only complete messages are delivered.
            if (frame.IsParseComplete() || !bufferMessage) {
              int opcode = frame.GetOpcode();
              if (opcode == 9) {
                byte[] pingPayload = frame.GetFullPayload();
                // A ping is answered at once by a pong (opcode 10) carrying the same payload, kept
                // in one frame because maxSize is -1.
                this.SendFrame(new WebSocketFrame(13, 10, true, pingPayload, 0, pingPayload.Length, -1));
              } else if (opcode == 8) {
                // If this side is already closing, this close frame is the peer's reply: the
                // stored code and reason are reported and the connection is dropped.
                if (readyState == 2) {
                  this.FinishClose(closeCode, closeReason);
                  readyState = 3;
                  CloseConnection(false, false);
                } else {
                  // The peer started the close. Its code comes from the first two payload bytes
                  // and its reason from the rest, e.g. payload 03 E8 plus text gives 1000 with
                  // that text, and a normal-closure frame is sent back.
                  readyState = 2;
                  closeCode = 1000;
                  closeReason = WebSocketFrame.GetCloseReason(closeCode);
                  byte[] closePayload = frame.GetFullPayload();
                  if (closePayload != null && closePayload.Length != 0) {
                    closeCode = (int)WebSocketFrame.ReadBigEndian(closePayload, 0, 2);
                    closeReason = StringUtil2.DecodeUtf8Range(closePayload, 2, closePayload.Length - 2);
                    if (IsEmpty(closeReason)) {
                      closeReason = WebSocketFrame.GetCloseReason(closeCode);
                    }
                  }
                  try {
                    this.SendFrame(WebSocketFrame.CreateCloseFrame(13, 1000, WebSocketFrame.GetCloseReason(1000), true));
                  } catch (System.Exception) {
                  } finally {
                    this.FinishClose(closeCode, closeReason);
                    readyState = 3;
                    CloseConnection(false, false);
                  }
                }
              } else {
                byte[] message = null;
                if (frame.IsParseComplete()) {
                  message = frame.GetFullPayload();
                } else {
                  message = frame.GetLastPayload();
                }
                // Pong payloads are not written to messageHandler but still raise DataIn; failures
                // writing to the handler are reported, not thrown.
                if (frame.GetOpcode() != 10) {
                  try {
                    if (this.messageHandler != null) {
                      this.messageHandler.Write(message);
                    }
                  } catch (System.Exception error) {
                    ReportError(error);
                  }
                }
                if (message != null && message.Length != 0) {
                  OnDataReceived(frame.GetOpcode(), message, frame.IsParseComplete());
                }
              }
              // A finished message resets the frame. An unfinished one only clears the delivered
              // bytes, so the next GetLastPayload returns just new data.
              if (frame.IsParseComplete()) {
                frame.Reset();
              } else {
                frame.ClearPayload();
              }
            }
            if (consumed <= 0) {
              break;
            }
          } while (inBuffer.GetLength() > 0);
        } else {
          base.ProcessBytes(data, isLast);
        }
      } catch (System.Exception error) {
        // Parse and dispatch errors are reported through ReportError instead of reaching the
        // caller.
        ReportError(error is CodedException ? (CodedException)error : new CodedException(error));
      }
    }

    public override void SendStream(ByteStream source, bool closeSource){
      if (readyState != 1) {
        throw new CodedException(1117, "Action impossible while not connected.");
      }
      try {
        // Without a blocking connection, streaming requires IsFinished() to be non-zero; otherwise
        // it throws 702.
        if (!connection.GetBlocking() && ((BaseCodec)this).IsFinished() == 0) {
          throw new CodedException(702, "This operation cannot be performed in a non-blocking manner.");
        }
        byte[] buffer = new byte[maxFrameSize];
        int read = -1;
        WebSocketFrame pending = null;
        int pendingLength = 0;
        int opcode = 2;
        // Types 0 and 2 stream as binary and type 1 as text; other types keep the binary default.
        int type = this.messageType;
        switch (type) {
        case 0:
        case 2:
          opcode = 2;
          break;
        case 1:
          opcode = this.messageType;
          break;
        }
        bytesSent = 0;
        // One frame is held back so that the last chunk can be marked final. Each new chunk first
        // sends the pending frame as non-final, and after the first frame the opcode is 0
        // (continuation). E.g. 300000 bytes with maxFrameSize 131072, read in full chunks, go out
        // as 131072 and 131072 non-final, then 37856 final, and bytesSent ends at 300000.
        while ((read = source.Read(buffer, 0, buffer.Length)) > 0) {
          lock (((AuthenticatorSettings)this).SyncRoot) {
            if (pending != null) {
              pending.SetFinal(false);
              this.SendFrame(pending);
              bytesSent += pendingLength;
            }
            pending = new WebSocketFrame(13, opcode, true, buffer, 0, read, -1);
            pendingLength = read;
            opcode = 0;
          }
        }
        if (pending != null) {
          pending.SetFinal(true);
          this.SendFrame(pending);
          bytesSent += pendingLength;
        }
        return;
      } catch (System.IO.IOException error) {
        // Read failures become code 305; the finally closes the source when closeSource is set and
        // ignores errors from closing.
        throw new CodedException(305, "Cannot read from stream: " + CodedException.GetMessage(error));
      }
      finally {
        try {
          if (closeSource && source != null) {
            source.Close();
          }
        } catch (System.IO.IOException) {
        }
      }
    }

    /// <summary>
    /// Checks, ignoring case, that Upgrade contains websocket, Connection contains upgrade, and
    /// Sec-WebSocket-Accept contains the base64 form of secKey plus the handshake GUID after
    /// StringUtil2.Encode mode 7. A returned Sec-WebSocket-Protocol must appear within the
    /// requested subProtocol, which is then replaced by the server's value; if none was requested,
    /// any returned one fails.
    /// </summary>
    private bool ValidateHandshake(){
      CertificateEntry2 header = HeaderParser.FindHeader(requestHeaders, "Upgrade");
      if (header == null) {
        return false;
      }
      string value = header.GetValue().ToLower();
      if (value.IndexOf("websocket") < 0) {
        return false;
      }
      header = HeaderParser.FindHeader(requestHeaders, "Connection");
      if (header == null) {
        return false;
      }
      value = header.GetValue().ToLower();
      if (value.IndexOf("upgrade") < 0) {
        return false;
      }
      byte[] expected = StringUtil2.GetLatin1Bytes(secKey + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11");
      expected = StringUtil2.Encode(7, expected);
      header = HeaderParser.FindHeader(requestHeaders, "Sec-WebSocket-Accept");
      if (header == null) {
        return false;
      }
      value = header.GetValue().ToLower();
      if (value.IndexOf(StringUtil2.ToBase64(expected).ToLower()) < 0) {
        return false;
      }
      header = HeaderParser.FindHeader(requestHeaders, "Sec-WebSocket-Protocol");
      if (header != null) {
        value = header.GetValue().ToLower();
        if (IsEmpty(subProtocol) || subProtocol.ToLower().IndexOf(value) < 0) {
          return false;
        }
        subProtocol = header.GetValue();
      }
      return true;
    }

    private void SendFrame(WebSocketFrame outgoing){
      if (outgoing == null) {
        return;
      }
      // Waits, pumping events, until the sending flag is free, so frames of different messages do
      // not interleave. The frame and then each sub-frame are written under SyncRoot; a write
      // failure closes the connection and throws 4001, and the finally always releases the flag.
      while (true) {
        lock (((AuthenticatorSettings)this).SyncRoot) {
          if (!sending) {
            sending = true;
            break;
          }
        }
        DoEvents();
      }
      try {
        lock (((AuthenticatorSettings)this).SyncRoot) {
          try {
            SendData(outgoing.ToBytes(), 1);
          } catch (System.Exception error) {
            CloseConnection(false, false);
            string message = "Error sending packet: " + CodedException.GetMessage(error);
            throw new CodedException(error, 4001, message);
          }
        }
        for (int index = 0; index < outgoing.GetSubFrameCount(); index++) {
          lock (((AuthenticatorSettings)this).SyncRoot) {
            try {
              SendData(outgoing.GetSubFrame(index).ToBytes(), 1);
            } catch (System.Exception error) {
              CloseConnection(false, false);
              string message = "Error sending packet: " + CodedException.GetMessage(error);
              throw new CodedException(error, 4001, message);
            }
          }
        }
      }
      finally {
        sending = false;
      }
    }

    public void NotifyStatus(int code, string description){
      if (events != null) {
        events.FireConnected(code, description);
      }
    }

    public override void OnDeliverSm(string connectionEvent, int statusCode, string description, string extra){
      if (events != null) {
        events.FireConnectionStatus(connectionEvent, statusCode, description);
      }
    }

    public void OnDataReceived(int dataType, byte[] data, bool isComplete){
      if (events != null) {
        events.FireDataIn(dataType, data, isComplete);
      }
    }

    public void FinishClose(int code, string description){
      OnDeliverSm("Websocket disconnected.", code, description, "");
      if (events != null) {
        events.FireDisconnected(code, description);
      }
    }

    /// <summary>
    /// When closing, the stored code and reason are reported; when connecting or open, the drop is
    /// reported as 1001 Going Away; when already closed, nothing is reported. The state always ends
    /// at 3.
    /// </summary>
    public override void OnDisconnected(int code, string description){
      if (readyState == 2) {
        this.FinishClose(closeCode, closeReason);
      } else if (readyState != 3) {
        this.FinishClose(1001, WebSocketFrame.GetCloseReason(1001));
      }
      readyState = 3;
    }

    public override void OnStatus(int code, string description){
      if (events != null) {
        events.FireError(code, description);
      }
    }

    public override void NotifyHeader(string field, string value){
      if (events != null) {
        events.FireHeader(field, value);
      }
    }

    public override void OnIdle(){
      if (readyState != 1) {
        return;
      }
      if (events != null) {
        events.FireReadyToSend();
      }
    }

    public override void NotifyRedirect(string location, bool[] accept){
      if (events != null) {
        events.FireRedirect(location, accept);
      }
    }

    public override void NotifyCookie(string name, string value, string expires, string domain, string path, bool secure){
      if (events != null) {
        events.FireSetCookie(name, value, expires, domain, path, secure);
      }
    }

    private static bool IsEmpty(string value){
      return value == null || !(value.Length > 0);
    }
  }
}
