/*
 * Codec contract that reads into and writes from byte ranges, takes an AppException handler, and
 * has reset, flag and finish controls.
 */
namespace DataAccess {
  internal interface IBlockCodec {
     int ReadCodec(byte[] buffer, int offset, int count);
     void WriteCodec(byte[] buffer, int offset, int count, int start, int length);
     void WriteCodecBytes(byte[] buffer);
     void AttachCodec(AppException handler);
     void ResetCodec();
     void SetCodecFlag(bool flag);
     void FinishCodec();
  }
}
