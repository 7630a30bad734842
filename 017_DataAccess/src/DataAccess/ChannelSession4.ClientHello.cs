/*
 * Builds the first handshake message a client session sends, in one of two layouts chosen by
 * ProcessPendingData. WriteHandshakeMessage writes an SSLv2-style hello behind a two-byte record
 * header, while BuildServerResponse writes a TLS hello with a length-prefixed session id, cipher
 * suites, compression methods and extensions. Both reset retryCount and the IV, take the version
 * from GetProtocolVersion and the suites from CacheEntry.LoadEntries, and log before sending.
 * WriteRecordHeader frames one type-length-value entry.
 */
using System;
using System.Collections;

namespace DataAccess
{
  internal sealed partial class ChannelSession4
  {
    private void WriteHandshakeMessage()
    {
      this.retryCount = 0;
      this.context.Iv = null;
      this.outputBuffer = new BinaryBuffer();
      this.context.Transform = this.CreateKeyStore() as CryptoKeyStore;
      BinaryBuffer message = new BinaryBuffer();
      // Placeholder for the two-byte record header, overwritten once the body length is known.
      message.WriteInt16(0);
      message.WriteByte((byte) 1);
      this.context.Transform.Revision = this.GetProtocolVersion();
      message.WriteInt16Value(this.context.Transform.Revision);
      this.WriteLine(this.BuildOutput());
      int[] cipherSuites = (int[]) CacheEntry.LoadEntries(this.Key, this.context.Transform.Revision, this.context.HasValue, this.Flags);
      byte[] sessionId = this.context.Transform.KeyData;
      if (sessionId == null)
        sessionId = DeferredResult.EmptyBytes;
      // In this layout each cipher spec takes three bytes and the challenge length is fixed at 16.
      message.WriteInt16(cipherSuites.Length * 3);
      message.WriteInt16(sessionId.Length);
      message.WriteInt16(16);
      int index;
      for (index = 0; index < cipherSuites.Length; ++index)
        message.WriteInt24(cipherSuites[index]);
      this.WriteLine(BuildEscapedText(cipherSuites));
      message.WriteAll(sessionId);
      // The first half of the nonce is zeroed and only its bytes 16 to 31 are sent as the
      // challenge.
      for (index = 0; index < 16; ++index)
        this.context.Transform.Nonce[index] = (byte) 0;
      message.WriteRange(this.context.Transform.Nonce, 16, 16);
      int header = message.GetLength() - 2;
      // Keeps 15 bits of length and sets the top bit; for example, 10 suites and no session id
      // give a 55-byte body and a header of 0x8037.
      header = header & 32767 | 32768;
      message.WriteInt16At(0, header);
      // outputBuffer keeps the message without its two-byte header.
      this.outputBuffer.WriteRange(message.GetBuffer(), 2, message.GetLength() - 2);
      this.WriteChunk(message);
      this.WriteLine(ResponseParser.DecodeStringFromTable(5, 851931208, '\u00D8'));
    }

    /// <summary>
    /// Starts the handshake of a session opened as the client: an SSLv2-compatible hello when SSL 3
    /// is enabled and TLS 1.3 is not, else a TLS hello (HandshakeSession.ProcessRecords is its twin).
    /// </summary>
    private void ProcessPendingData()
    {
      if (this.HasFlagA() && !this.HasFlagE())
        this.WriteHandshakeMessage();
      else
        this.BuildServerResponse();
    }

    private void BuildServerResponse()
    {
      this.retryCount = 0;
      this.context.Iv = null;
      // The existing outputBuffer and key store are kept only when the TLS 1.3 flag is set and any
      // current key store is authenticated; otherwise both start fresh.
      bool resume = this.outputBuffer != null && this.HasFlagE() && (this.context.Transform == null || this.context.Transform.IsAuthenticated);
      if (!resume)
      {
        this.outputBuffer = new BinaryBuffer();
        this.context.Transform = this.CreateKeyStore() as CryptoKeyStore;
      }
      BinaryBuffer message = this.CreateTokenBuffer(1) as BinaryBuffer;
      this.context.Transform.Revision = this.GetProtocolVersion();
      this.context.Transform.Version = this.context.Transform.Revision;
      message.WriteInt16Value(this.context.Transform.Revision);
      message.WriteAll(this.context.Transform.Nonce);
      this.WriteLine(this.BuildOutput());
      if (this.context.Transform.KeyData != null)
      {
        message.WriteByteValue(this.context.Transform.KeyData.Length);
        message.WriteAll(this.context.Transform.KeyData);
      }
      else
        message.WriteByteValue(0);
      // 772 is 0x0304, the TLS 1.3 version code, so with that flag TLS 1.3 suites are requested
      // whatever Revision holds.
      int[] cipherSuites = (int[]) CacheEntry.LoadEntries(this.Key, this.HasFlagE() ? 772 : this.context.Transform.Revision, this.context.HasValue, this.Flags);
      message.WriteInt16(cipherSuites.Length * 2);
      // SecondList is cleared and then refilled, so it holds exactly the suites offered in this
      // message.
      NextMonthRange2.ClearList<ArrayList>(this.context.SecondList, '\u00A4', 213);
      for (int index = 0; index < cipherSuites.Length; ++index)
      {
        message.WriteInt16(cipherSuites[index]);
        MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(this.context.SecondList, cipherSuites[index], 110, 95);
      }
      this.WriteLine(BuildEscapedText(cipherSuites));
      // A single compression method is offered, the null method 0.
      message.WriteByteValue(1);
      message.WriteByteValue(0);
      BinaryBuffer extensions = (BinaryBuffer) this.BuildLoginPacket();
      // When there are no extensions, both the extensions block and its length field are left out.
      if (extensions.GetLength() > 0)
      {
        message.WriteInt16(extensions.GetLength());
        message.WriteAll(extensions.ToArray());
      }
      this.LogHexDump(DaemonDataSourceFactory.ResolveName('\u0094', 8, 1485175739, typeof (CodeTable)), message.ToArray());
      this.FlushBuffer(message);
      this.WriteLine(TDS.Core.TDS_Token.DecodeCachedString(typeof (MelmeTro.core.ExprEval), 7, 1094137894));
    }

    private void WriteRecordHeader(BinaryBuffer buffer, int type, byte[] data, int lengthSize)
    {
      buffer.WriteInt16(type);
      // The outer length also counts the inner length prefix: five data bytes with lengthSize 1
      // give 6. Any lengthSize other than 1 writes a two-byte prefix.
      buffer.WriteInt16(data.Length + lengthSize);
      if (lengthSize == 1)
        buffer.WriteByteValue(data.Length);
      else
        buffer.WriteInt16(data.Length);
      buffer.WriteAll(data);
    }
  }
}
