/*
 * Appends a byte range, reads the buffer back and reports its long length.
 */
namespace DataAccess {
  internal interface IBufferStream {
     void WriteBuffer(byte[] buffer, int offset, int count);
     byte[] ReadBuffer();
     long GetLength();
  }
}
