/*
 * Stream operations: a flag, byte writes, seek, flush, reset, close and an open check, plus a text
 * write with a matching text presence check.
 */
namespace DataAccess {
  internal interface IStreamOperations {
     void SetStreamFlag(bool flag);
     void WriteStreamBytes(byte[] buffer, int offset, int count);
     void SeekStream(int position);
     void FlushStream();
     void ResetStream();
     void WriteStreamText(string text);
     bool HasStreamText(string text);
     void CloseStream();
     bool IsStreamOpen();
  }
}
