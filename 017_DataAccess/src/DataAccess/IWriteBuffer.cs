/*
 * Single-method contract that accepts a chunk as a range of a byte array.
 */
namespace DataAccess {
  internal interface IWriteBuffer {
     void WriteChunk(byte[] buffer, int offset, int count);
  }
}
