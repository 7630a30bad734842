/*
 * Reads bytes into a caller's buffer range or all at once, and reports a long length.
 */
namespace DataAccess {
  internal interface IBlockReader {
     void ReadInto(byte[] buffer, int offset, int count);
     byte[] ReadAll();
     long ReadLength();
  }
}
