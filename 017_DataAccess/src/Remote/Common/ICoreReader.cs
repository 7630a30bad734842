using System.Text;
using MelmeTro.core.j2cs;

namespace Remote.Common {  
/// <summary>
/// Reads primitive values from a byte source in either byte order, so one protocol reader serves
/// both big endian and little endian wire formats.
/// </summary>
public interface ICoreReader {

 /// <summary>
 /// Check this before each read, since every read method consumes bytes from the source.
 /// </summary>
 bool HasMore();

  // Read 1 bytes interger value.
  int Read1Byte();

  // Read 2 bytes - big endian
  // Read 2 bytes - little endian
  int Read2Bytes_BE();
  /// <summary>
  /// Both widths return int, so a caller that needs a signed 16-bit value has to narrow the result
  /// itself.
  /// </summary>
  int Read2Bytes_LE();

  // Read 3 bytes - big endian
  // Read 3 bytes - little endian
  int Read3Bytes_BE();
  /// <summary>
  /// Three bytes fill at most 24 bits, so any int result fits the range 0 to 16777215.
  /// </summary>
  int Read3Bytes_LE();

  // Read 4 bytes - big endian
  // Read 4 bytes - little endian
  int Read4Bytes_BE();
  /// <summary>
  /// Byte order decides the value: the bytes 01 00 00 00 read as 16777216 big endian and as 1
  /// little endian.
  /// </summary>
  int Read4Bytes_LE();

  // Read 8 bytes - big endian
  // Read 8 bytes - little endian
  long Read8Bytes_BE();
  long Read8Bytes_LE();

  // Read float (big endian)
  // Read float (little endian)
  float ReadFloat_BE();
  float ReadFloat_LE();
  
  // Read double (big endian)
  // Read double (little endian)
  double ReadDouble_BE();
  double ReadDouble_LE();

  // Read n bytes to byte array
  // Read n bytes to string with charset encoding
  byte[] ReadBytes(int length);
  /// <summary>
  /// The length counts bytes, not characters, so with a multi-byte charset the string can hold
  /// fewer characters than length.
  /// </summary>
  string ReadString(int length, Encoding charset);
}

}
