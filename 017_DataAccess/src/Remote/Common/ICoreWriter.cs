using System.Text;

namespace Remote.Common {
/// <summary>
/// Writes primitive values in either byte order; a value must be written in the same order the
/// reader will use.
/// </summary>
public interface ICoreWriter {

  // Write 1 bytes interger value.
  void Write1Byte(int val);

  // Write 2 bytes - little endian
  // Write 2 bytes - big endian
  void Write2Bytes_LE(int val);
  /// <summary>
  /// Only the low two bytes of the int are part of the written value.
  /// </summary>
  void Write2Bytes_BE(int val);

  // Write 3 bytes - little endian
  // Write 3 bytes - big endian
  void Write3Bytes_LE(int val);
  /// <summary>
  /// Only the low three bytes of the int are part of the written value.
  /// </summary>
  void Write3Bytes_BE(int val);

  // Write 4 bytes - little endian
  // Write 4 bytes - big endian
  void Write4Bytes_LE(int val);
  void Write4Bytes_BE(int val);

  // Write 8 bytes - little endian
  // Write 8 bytes - big endian
  void Write8Bytes_LE(long val);
  void Write8Bytes_BE(long val);

  // Write float (little endian)
  // Write float (big endian)
  void WriteFloat_LE(float val);
  void WriteFloat_BE(float val);

  // Write double (little endian)
  // Write double (big endian)
  void WriteDouble_LE(double val);
  void WriteDouble_BE(double val);

  // Write byte array
  // Write string with charset encoding
  void WriteBytes(byte[] val);
  /// <summary>
  /// Returns an int, unlike the other writes, so the caller can learn the size of the encoded
  /// string, which depends on the charset.
  /// </summary>
  int WriteString(string val, Encoding charset);
}

}
