namespace DataAccess {
  /// <summary>
  /// GetValue is a long, so an unsigned 32-bit checksum fits.
  /// </summary>
  internal interface IBlockReader {
     void Update(byte[] buffer, int offset, int count);
     byte[] GetBytes();
     long GetValue();
  }
}
