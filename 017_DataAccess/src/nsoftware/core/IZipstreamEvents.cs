/*
 * Callbacks that deliver compressed and decompressed data as byte arrays.
 */
namespace nsoftware.core {
  public interface IZipstreamEvents {
     void FireCompressedData(byte[] data);
     void FireDecompressedData(byte[] data);
  }
}
