/*
 * Wraps a handshake header and a key codec, exposing header values with fixed fallbacks when the
 * header is empty and running a verification step that records its outcome in an integer state.
 * ExecuteCommand compares the supplied codec's serialized state with the header's first 8 key
 * bytes, then calls VerifyMessage. Clone rebuilds a session through CopyRecords and then restores
 * the state. The text getters reuse the two buffers held in layout.
 */
using System;

namespace DataAccess
{
  internal sealed class ReaderSession : RecordBase, ICloneable
  {
    private KeyParameterCodec keyCodec = new KeyParameterCodec();
    /// <summary>
    /// Values set here: 1 at start and after CopyRecords, 0 on a key mismatch, 2 after
    /// verification, 4 when the header is empty.
    /// </summary>
    private int state = 1;
    private BufferedByteReader.LayoutRecord layout;

    public ReaderSession()
    {
      this.layout.Header = new HandshakeSession2();
      this.layout.First = new ByteBuffer6() as ByteBuffer6;
      this.layout.Second = new ByteBuffer6() as ByteBuffer6;
      ((Envelope2) this.layout.Header).Reset();
      ((Envelope2) this.keyCodec).Reset();
    }

    /// <summary>
    /// Appends the separator and quote string of source and handshake into this session's own codec
    /// and header. A null source skips only the codec part. State is forced back to 1.
    /// </summary>
    internal void CopyRecords(KeyParameterCodec source, HandshakeSession2 handshake)
    {
      if (source != null)
        ((Envelope2) this.keyCodec).AppendBytes2(((Envelope2) source).GetHeaderSeparator(), ((Envelope2) source).GetQuoteString());
      this.layout.Header.AppendBytes2(((Envelope2) handshake).GetHeaderSeparator(), ((Envelope2) handshake).GetQuoteString());
      this.state = 1;
    }

    public bool IsReady()
    {
      bool flag = this.layout.Header.GetOsMajorVersion() == 32L;
      return flag;
    }

    public HandshakeSession2 GetCrLf()
    {
      object header = this.layout.Header;
      return (HandshakeSession2) header;
    }

    public KeyParameterCodec GetCommandBuffer()
    {
      Envelope2 envelope = (Envelope2) this.keyCodec;
      return (KeyParameterCodec) envelope;
    }

    /// <summary>
    /// When the header is empty, this getter and the next three return fixed values instead of
    /// reading the header.
    /// </summary>
    public long GetOsMajorVersion()
    {
      long num;
      if (PayloadCodec.IsEmpty(this.layout.Header))
        num = CryptoHelpers2.GetCurrentTimestamp();
      else
        num = this.layout.Header.GetElapsedTicks();
      return num;
    }

    public int ReadNextSize()
    {
      int num;
      if (PayloadCodec.IsEmpty(this.layout.Header))
        num = 1;
      else
        num = this.layout.Header.GetHeaderSeparator();
      return num;
    }

    public int GetHeaderSeparator()
    {
      int num;
      if (PayloadCodec.IsEmpty(this.layout.Header))
        num = 2;
      else
        num = this.layout.Header.Process();
      return num;
    }

    public int GetQuoteString()
    {
      int num;
      if (PayloadCodec.IsEmpty(this.layout.Header))
        num = 31;
      else
        num = this.layout.Header.GetOsMajorVersion();
      return num;
    }

    /// <summary>
    /// Encodes a copy of the header's blob bytes into First, which is cleared on every call, so
    /// earlier text from this buffer is overwritten.
    /// </summary>
    public string GetBlobText()
    {
      this.layout.First.Clear();
      ByteBuffer6 buffer = new ByteBuffer6();
      buffer.AppendBytes(this.layout.Header.GetBlobBytes());
      CryptoHelpers2.WriteEncodedBlock(buffer.GetBytes(), buffer.GetLength(), this.layout.First);
      return this.layout.First.GetText() as string;
    }

    public int GetState()
    {
      return this.state;
    }

    public void SetState(int value)
    {
      this.state = value;
    }

    /// <summary>
    /// Encodes the first 8 header key bytes into Second, which is cleared on each call.
    /// </summary>
    public string ReadString()
    {
      this.layout.Second.Clear();
      CryptoHelpers2.WriteEncodedBlock(this.layout.Header.GetKeyBytes(), 8, this.layout.Second);
      return this.layout.Second.GetText() as string;
    }

    public int GetRowCount()
    {
      return this.layout.Header.GetCountValue();
    }

    public void FillRecord(ByteBuffer6 target)
    {
      target.AppendText(this.layout.Header.GetStringValue());
    }

    public bool IsLengthExceeded(long limit)
    {
      bool flag = this.layout.Header.GetElapsedTicks() > limit;
      return flag;
    }

    public void ExecuteCommand(KeyParameterCodec codec)
    {
      // States 2 and 4 are final, so repeated calls have no effect.
      if (this.state == 2 || this.state == 4)
        return;
      if (PayloadCodec.IsEmpty(this.layout.Header))
      {
        this.state = 4;
        return;
      }
      ByteBuffer6 keyBuffer = new ByteBuffer6();
      codec.WriteStateTo(keyBuffer);
      // Only the first 8 key bytes are compared. A mismatch sets state 0, which allows a later
      // retry.
      if (!keyBuffer.ContentEquals(this.layout.Header.GetKeyBytes(), 8))
      {
        this.state = 0;
        return;
      }
      // A failed verification throws instead of setting a state, so state keeps its previous
      // value.
      if (!this.layout.Header.VerifyMessage(codec, (Envelope2) this.keyCodec))
        throw new AppException(119, TDS.Core.TDS_Token.DecodeCachedString(typeof (HavingClauseRewriter.ColumnAliasMatcher), 2, 1094148745));
      this.state = 2;
    }

    public override object Clone()
    {
      RecordBase recordBase = (RecordBase) new ReaderSession();
      ((ReaderSession) recordBase).CopyRecords(this.keyCodec, this.layout.Header);
      ((ReaderSession) recordBase).SetState(this.state);
      object obj = (object) (ReaderSession) recordBase;
      return obj;
    }

    static ReaderSession()
    {
      QueryNormalizer2.RegisterResourceResolver();
    }
  }
}
