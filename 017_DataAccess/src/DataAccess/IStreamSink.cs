/*
 * Sink with a flush mode, segment, int and string writes, BeginWrite and EndWrite, and string
 * presence and reset checks.
 */
namespace DataAccess {
  internal interface IStreamSink {
     void SetFlushMode(bool flush);
     void WriteSegment(byte[] buffer, int offset, int count);
     void WriteInt(int value);
     void BeginWrite();
     void EndWrite();
     void WriteString(string value);
     bool HasString(string value);
     void Reset();
     bool IsReset();
  }
}
