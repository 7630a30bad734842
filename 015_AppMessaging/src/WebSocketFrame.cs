/*
 * Represents one WebSocket frame for both sending and receiving. The data constructor builds an
 * outgoing frame and stores any bytes beyond maxSize as continuation sub-frames, and ToBytes
 * serializes header, length, mask key and payload. Parse is a resumable state machine over a
 * buffer: parseState keeps its progress, so a caller can feed bytes as they arrive, and
 * continuation frames of a fragmented message are collected as child frames. protocolVersion 0
 * switches both directions to a legacy framing delimited by 0x00 and 0xFF bytes. Static helpers
 * build close frames and map close codes to text.
 */
using System;
using System.Runtime.Versioning;
namespace App.Messaging
{
  internal sealed class WebSocketFrame : CloneableBase
  {
    public const int ErrorCodeGeneral = 4000;
    public const int ErrorCodeSend = 4001;
    public const int ErrorCodeClose = 4002;
    public const int ErrorCodeInvalidPacket = 4003;
    public const int ModeNone = 0;
    public const int ModeText = 1;
    public const int ModeBinary = 2;
    public const int ModeFragment = 3;
    public const int ModeDefault = 0;
    public const int MaskKeyLength = 4;
    public const int ProtocolVersion = 13;
    public const int OpcodeContinuation = 0;
    public const int OpcodeText = 1;
    public const int OpcodeBinary = 2;
    public const int OpcodeClose = 8;
    public const int OpcodePing = 9;
    public const int OpcodePong = 10;
    public const int ReadyStateConnecting = 0;
    public const int ReadyStateOpen = 1;
    public const int ReadyStateClosing = 2;
    public const int StatusSwitchingProtocols = 101;
    public const int StatusBadRequest = 400;
    public const int StatusMethodNotAllowed = 405;
    public const int NoCloseCode = -1;
    public const int CloseNormal = 1000;
    public const int CloseGoingAway = 1001;
    public const int CloseProtocolError = 1002;
    public const int CloseUnsupportedData = 1003;
    public const int CloseNoStatusReceived = 1005;
    public const int CloseAbnormal = 1006;
    public const int CloseInvalidPayload = 1007;
    public const int ClosePolicyViolation = 1008;
    public const int CloseMessageTooBig = 1009;
    public const int CloseMandatoryExtension = 1010;
    public const int CloseInternalError = 1011;
    public const int CloseTlsHandshakeError = 1015;
    public const string HandshakeGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";
    public const int DefaultMaxFrameSize = 131072;
    /// <summary>
    /// Parse states are advanced in order within one call. Each stage returns early when its bytes
    /// are not all present and resumes from the saved state on the next call; 5 means continuation
    /// frames are being collected, and 6 means the message is complete.
    /// </summary>
    private const int StateStart = 0;
    private const int StateLength = 1;
    private const int StateExtendedLength = 2;
    private const int StateMask = 3;
    private const int StatePayload = 4;
    private const int StateFragments = 5;
    private const int StateComplete = 6;
    private int parseState;
    private bool isFinal;
    private bool rsv1;
    private bool rsv2;
    private bool rsv3;
    private int opcode;
    private bool isMasked;
    private long payloadLength;
    private byte[] maskKey = EmptyArrays.Bytes;
    private byte[] payload = EmptyArrays.Bytes;
    /// <summary>
    /// Continuation frames: built by the constructor for an oversized outgoing payload, or filled
    /// in by Parse for a fragmented incoming message.
    /// </summary>
    private ObjectList fragments = new ObjectList();
    private int protocolVersion = 13;
    public WebSocketFrame(){
    }

    public WebSocketFrame(int version, int frameOpcode, bool mask, byte[] data, int offset, int length, int maxSize){
      protocolVersion = version;
      opcode = frameOpcode;
      if (protocolVersion == 0) {
        payload = StringUtil2.CopyRange(data, offset, length);
        return;
      }
      // The first chunk stays in this frame and the rest become opcode-0 sub-frames with the same
      // mask setting, each with its own key, and the last one marked final. E.g. length 300000
      // with maxSize 131072 keeps 131072 here (not final), then sub-frames of 131072 and 37856
      // (final); maxSize 0 or less keeps everything in one frame.
      int chunk = maxSize > 0 ? System.Math.Min(length, maxSize) : length;
      payload = StringUtil2.CopyRange(data, offset, chunk);
      payloadLength = chunk;
      offset += chunk;
      length -= chunk;
      this.isMasked = mask;
      if (this.isMasked) {
        this.maskKey = CryptographyHelper.GenerateRandomBytes(4);
      }
      if (opcode != 0) {
        isFinal = length <= 0;
        WebSocketFrame last = null;
        while (length > 0) {
          chunk = maxSize > 0 ? System.Math.Min(length, maxSize) : length;
          last = new WebSocketFrame(protocolVersion, 0, this.isMasked, data, offset, chunk, maxSize);
          fragments.Add(last);
          offset += chunk;
          length -= chunk;
        }
        if (last != null) {
          last.isFinal = true;
        }
      }
    }

    public void Reset(){
      parseState = 0;
      isFinal = false;
      rsv1 = false;
      rsv2 = false;
      rsv3 = false;
      opcode = 0;
      this.isMasked = false;
      payloadLength = 0L;
      this.maskKey = EmptyArrays.Bytes;
      payload = EmptyArrays.Bytes;
      fragments.Clear();
    }

    /// <summary>
    /// Clears this frame's bytes and those of its latest sub-frame; together with GetLastPayload
    /// this hands out each piece of a streamed fragmented message once.
    /// </summary>
    public void ClearPayload(){
      payload = EmptyArrays.Bytes;
      if (GetSubFrameCount() > 0) {
        this.GetSubFrame(GetSubFrameCount() - 1).ClearPayload();
      }
    }

    public void SetFinal(bool value){
      isFinal = value;
    }

    /// <summary>
    /// True for a complete frame, or, while fragments are being collected, when this frame or its
    /// latest sub-frame still holds bytes.
    /// </summary>
    public bool HasPayload(){
      if (this.IsParseComplete()) {
        return true;
      }
      if (parseState == 5) {
        if (payload != null && payload.Length != 0) {
          return true;
        }
        if (GetSubFrameCount() > 0) {
          return this.GetSubFrame(GetSubFrameCount() - 1).HasPayload();
        }
      }
      return false;
    }

    public bool IsParseComplete(){
      return parseState == 6;
    }

    public string GetPayloadString(){
      return StringUtil2.DecodeUtf8(this.GetFullPayload());
    }

    public int GetOpcode(){
      return opcode;
    }

    public int GetSubFrameCount(){
      return fragments.GetCount();
    }

    public WebSocketFrame GetSubFrame(int index){
      return (WebSocketFrame)fragments.ItemAt(index);
    }

    public void SetOpcode(int value){
      opcode = value;
    }

    public byte[] GetFullPayload(){
      ByteBuffer4 buffer = new ByteBuffer4();
      buffer.Append(payload);
      for (int index = 0; index < fragments.GetCount(); index++) {
        buffer.Append(((WebSocketFrame)fragments.ItemAt(index)).GetFullPayload());
      }
      return buffer.ToArray();
    }

    /// <summary>
    /// Returns only this payload plus the latest sub-frame's; e.g. after "Hel" was delivered and
    /// cleared, a continuation carrying "lo" makes this return "lo".
    /// </summary>
    public byte[] GetLastPayload(){
      ByteBuffer4 buffer = new ByteBuffer4();
      buffer.Append(payload);
      if (GetSubFrameCount() > 0) {
        buffer.Append(this.GetSubFrame(GetSubFrameCount() - 1).GetFullPayload());
      }
      return buffer.ToArray();
    }

    /// <summary>
    /// A legacy close is the two bytes 0xFF 0x00; any other frame is 0x00, the payload, then 0xFF.
    /// </summary>
    private byte[] ToLegacyBytes(){
      if (opcode == 8) {
        return new byte[]{255, 0};
      }
      ByteBuffer4 buffer = new ByteBuffer4();
      buffer.AppendByte(0);
      buffer.Append(payload);
      buffer.AppendByte(255);
      return buffer.ToArray();
    }

    public byte[] ToBytes(){
      if (protocolVersion == 0) {
        return ToLegacyBytes();
      }
      ByteBuffer4 buffer = new ByteBuffer4();
      // First byte: FIN in bit 7, the three reserved bits in bits 6 to 4, and the opcode in the
      // low four bits.
      byte header = 0;
      if (isFinal) {
        header |= 128;
      }
      if (rsv1) {
        header |= 64;
      }
      if (rsv2) {
        header |= 32;
      }
      if (rsv3) {
        header |= 16;
      }
      header |= (byte)(opcode & 15);
      buffer.AppendByte(header);
      header = 0;
      byte[] extendedLength = null;
      if (this.isMasked) {
        header |= 128;
      }
      // Lengths up to 125 fit in the second byte; 126 to 65535 use marker 126 plus 2 big-endian
      // bytes; larger lengths use 127 plus 8 bytes. E.g. 200 is written as 126 followed by 00 C8.
      if (payloadLength > 65535L) {
        header |= 127;
        extendedLength = new byte[8];
        WriteBigEndian(payloadLength, extendedLength, 0, 8);
      } else if (payloadLength >= 126L) {
        header |= 126;
        extendedLength = new byte[2];
        WriteBigEndian(payloadLength, extendedLength, 0, 2);
      } else {
        header |= (byte)(payloadLength & 127L);
      }
      buffer.AppendByte(header);
      if (extendedLength != null) {
        buffer.Append(extendedLength);
      }
      // The payload array is XORed with the key in place, so after this call the payload field
      // holds masked bytes.
      if (this.isMasked) {
        buffer.Append(this.maskKey);
        for (int index = 0; index < payload.Length; index++) {
          payload[index] ^= this.maskKey[index % 4];
        }
      }
      buffer.Append(payload);
      return buffer.ToArray();
    }

    private int ParseLegacy(byte[] data, int offset){
      byte current;
      if (parseState == 0) {
        if (data.Length - offset < 1) {
          return offset;
        }
        // A first byte of 0x00 opens a text frame ended by 0xFF, 0xFF opens a length-prefixed
        // frame, and any other byte is rejected with 4003.
        current = data[offset++];
        isFinal = !IsBitSet(current, 7);
        if (isFinal && current != 0 || !isFinal && current != 255) {
          throw new CodedException(4003, "Invalid data packet.");
        }
        opcode = 1;
        this.isMasked = false;
        parseState = isFinal ? 4 : 2;
      }
      if (parseState == 2) {
        if (data.Length - offset < 1) {
          return offset;
        }
        current = data[offset++];
        payloadLength = 0L;
        // The length is read in 7-bit groups, high group first, while bit 7 is set; e.g. 0x81 0x05
        // gives 1*128+5 = 133. If the bytes run out, the returned offset backs up to the first
        // length byte with state 2 kept, so the length is read again next time.
        if (current != 0) {
          int position = offset;
          do {
            payloadLength = payloadLength * 128L + (current & 127);
            if (payloadLength > int.MaxValue) {
              throw new CodedException(4003, "Invalid data packet.");
            }
            if (!IsBitSet(current, 7)) {
              break;
            }
            if (position < data.Length) {
              current = data[position++];
            } else {
              return offset - 1;
            }
          } while (true);
          offset = position;
        }
        parseState = 4;
      }
      if (parseState == 4) {
        if (payloadLength > 0L) {
          if (data.Length - offset < payloadLength) {
            return offset;
          }
          payload = StringUtil2.CopyRange(data, offset, (int)payloadLength);
          offset += (int)payloadLength;
          parseState = 6;
        } else if (!isFinal) {
          opcode = 8;
          parseState = 6;
        } else {
          // Text bytes build up across calls until a 0xFF byte, which is consumed and completes
          // the frame.
          ByteBuffer4 buffer = new ByteBuffer4();
          buffer.Append(payload);
          for (; offset < data.Length && parseState == 4; offset++) {
            if ((data[offset] & 255) != 255) {
              buffer.AppendByte(data[offset]);
            } else {
              parseState = 6;
            }
          }
          payload = buffer.ToArray();
          if (parseState == 6) {
            payloadLength = buffer.GetLength();
          }
        }
      }
      return offset;
    }

    /// <summary>
    /// Returns the offset just past the consumed bytes, which is the consumed count when called
    /// with offset 0, as the connection does; null or empty input returns 0.
    /// </summary>
    public int Parse(byte[] data, int offset){
      if (data == null || data.Length == 0) {
        return 0;
      }
      if (protocolVersion == 0) {
        return ParseLegacy(data, offset);
      }
      byte current;
      if (parseState == 0) {
        if (data.Length - offset < 1) {
          return offset;
        }
        current = data[offset++];
        isFinal = IsBitSet(current, 7);
        rsv1 = IsBitSet(current, 6);
        rsv2 = IsBitSet(current, 5);
        rsv3 = IsBitSet(current, 4);
        opcode = current & 15;
        parseState = 1;
      }
      if (parseState == 1) {
        if (data.Length - offset < 1) {
          return offset;
        }
        current = data[offset++];
        this.isMasked = IsBitSet(current, 7);
        payloadLength = current & 127;
        parseState = 2;
      }
      if (parseState == 2) {
        // 126 and 127 mark a 2- or 8-byte big-endian length; values outside 0 to int.MaxValue are
        // rejected because the payload is copied into a single array.
        if (payloadLength >= 126L) {
          int size = payloadLength >= 127L ? 8 : 2;
          if (data.Length - offset < size) {
            return offset;
          }
          payloadLength = ReadBigEndian(data, offset, size);
          if (payloadLength < 0L || payloadLength > int.MaxValue) {
            throw new CodedException(4003, "Invalid data packet.");
          }
          offset += size;
        }
        if (this.isMasked) {
          parseState = 3;
        } else {
          parseState = 4;
        }
      }
      if (parseState == 3) {
        if (data.Length - offset < 4) {
          return offset;
        }
        this.maskKey = StringUtil2.CopyRange(data, offset, 4);
        offset += 4;
        parseState = 4;
      }
      if (parseState == 4) {
        // The whole payload must be present before any of it is taken, so this stage never splits
        // a frame across calls.
        if (data.Length - offset < payloadLength) {
          return offset;
        }
        payload = StringUtil2.CopyRange(data, offset, (int)payloadLength);
        offset += (int)payloadLength;
        if (this.isMasked) {
          for (int index = 0; index < payload.Length; index++) {
            payload[index] ^= this.maskKey[index % 4];
          }
        }
        // A final frame or a continuation frame is complete by itself, while a non-final data
        // frame goes on to collect continuations. E.g. text "Hel" with FIN clear, then a
        // continuation "lo" with FIN set: the first stops in state 5, the second is parsed into a
        // sub-frame and completes the message, and GetFullPayload yields "Hello".
        if (isFinal || opcode == 0) {
          parseState = 6;
        } else {
          parseState = 5;
        }
      }
      // Each call parses at most one continuation into the latest sub-frame, adding a new
      // sub-frame once the previous one is complete; the message completes only when a sub-frame
      // is both complete and final.
      if (parseState == 5) {
        WebSocketFrame fragment = null;
        if (fragments.GetCount() <= 0) {
          fragment = new WebSocketFrame();
          fragments.Add(fragment);
        } else {
          fragment = (WebSocketFrame)fragments.ItemAt(fragments.GetCount() - 1);
          if (fragment.IsParseComplete()) {
            fragment = new WebSocketFrame();
            fragments.Add(fragment);
          }
        }
        offset = fragment.Parse(data, offset);
        if (fragment.IsParseComplete() && fragment.isFinal) {
          parseState = 6;
        } else {
          return offset;
        }
      }
      return offset;
    }

    /// <summary>
    /// Unknown codes give an empty string.
    /// </summary>
    public static string GetCloseReason(int code){
      switch (code) {
      case 1000:
        return "Normal Closure";
      case 1001:
        return "Going Away";
      case 1002:
        return "Protocol Error";
      case 1003:
        return "Unsupported Data";
      case 1005:
        return "No Status Received";
      case 1006:
        return "Abnormal Closure";
      case 1007:
        return "Invalid Frame Payload Data";
      case 1008:
        return "Policy Violation";
      case 1009:
        return "Message Too Big";
      case 1010:
        return "Mandatory Extension Missing";
      case 1011:
        return "Internal Server Error";
      case 1015:
        return "TLS Handshake Error";
      default:
        return "";
      }
    }

    /// <summary>
    /// The payload is the code as two big-endian bytes followed by the UTF-8 reason, e.g. 1000
    /// gives 03 E8 and then "Normal Closure"; maxSize -1 keeps it in one frame.
    /// </summary>
    public static WebSocketFrame CreateCloseFrame(int version, int code, string reason, bool mask){
      ByteBuffer4 buffer = new ByteBuffer4();
      byte[] codeBytes = new byte[2];
      WriteBigEndian(code, codeBytes, 0, codeBytes.Length);
      buffer.Append(codeBytes);
      buffer.Append(StringUtil2.GetUtf8Bytes(reason));
      return new WebSocketFrame(version, 8, mask, buffer.ToArray(), 0, buffer.GetLength(), -1);
    }

    public static void WriteBigEndian(long value, byte[] target, int offset, int length){
      StringUtil2.WriteBigEndian(value, target, offset, length);
    }

    public static long ReadBigEndian(byte[] data, int offset, int length){
      return StringUtil2.ReadBigEndian(data, offset, length);
    }

    private static bool IsBitSet(byte value, int bit){
      return (value & 1 << bit) != 0;
    }

    /// <summary>
    /// Treats the range as UTF-8 when decoding and re-encoding it gives back the same bytes over
    /// the given length.
    /// </summary>
    public static bool IsValidUtf8(byte[] data, int offset, int length){
      byte[] roundTrip = StringUtil2.GetUtf8Bytes(StringUtil2.DecodeUtf8Range(data, offset, length));
      return ByteBuffer4.RegionEquals(data, offset, roundTrip, 0, length);
    }
  }
}
