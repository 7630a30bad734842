/*
 * Receives encoded bytes as a range of a byte array.
 */
namespace DataAccess {
  internal interface IEncodedSink {
     void FireEncodedBytes(byte[] bytes, int offset, int count);
  }
}
