/*
 * Single-method contract that hands out a byte array.
 */
namespace DataAccess {
  internal interface IBytesProvider {
     byte[] GetBytes();
  }
}
