/*
 * Has the same shape as IBlockCodec: block read, range and whole-array writes, a sink, flush, flag
 * and reset, but its sink type is ProtocolException.
 */
namespace DataAccess {
  internal interface IStreamBuffer {
     int ReadBlock(byte[] buffer, int offset, int count);
     void WriteRange(byte[] buffer, int offset, int count, int start, int length);
     void WriteAll(byte[] buffer);
     void AttachBuffer(ProtocolException sink);
     void FlushBuffer();
     void SetBufferFlag(bool flag);
     void ResetBuffer();
  }
}
