/*
 * Single-method contract that exposes a payload as a byte array.
 */
namespace DataAccess {
  internal interface IBlockPayloadSource {
     byte[] GetPayload();
  }
}
