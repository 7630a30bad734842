/*
 * Single-method contract that reports a long length.
 */
namespace DataAccess {
  internal interface ILengthProvider {
     long GetLength();
  }
}
