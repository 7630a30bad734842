/*
 * Decrypts entry data in the traditional ZIP scheme as it is read. Each ciphertext byte is XORed
 * with Keys.NextKeyByte, and the resulting plain byte is passed to Keys.UpdateKeys, so bytes must
 * be consumed strictly in order. The constructor reads and checks the 12-byte encryption header
 * before any data is returned.
 */
using System.Runtime.CompilerServices;
using App.Messaging;

namespace App.Messaging
{
  internal sealed class DecryptingStream : ByteStream
  {
    internal ByteStream BaseStream;

    internal IEncryptor Keys;

    internal long Crc;

    internal long DosTime;

    public DecryptingStream(ByteStream source, byte[] password, long crc, long dosTime)
    {
      BaseStream = source;
      Keys = new IEncryptor(password);
      Crc = crc;
      DosTime = dosTime;
      this.VerifyHeader();
    }

    /// <summary>
    /// Only the last header byte is checked. Once decrypted, it must equal the top byte of the CRC
    /// or bits 8 to 15 of the DOS time, otherwise the password is rejected with code 105.
    /// </summary>
    private void VerifyHeader()
    {
      for (int index = 0; index < 12; index++)
      {
        int value = BaseStream.ReadByte();
        if (index == 11)
        {
          byte check = (byte)(value ^ Keys.NextKeyByte());
          byte crcCheck = (byte)(Crc >> 24);
          byte timeCheck = (byte)(DosTime >> 8);
          if (check != crcCheck && check != timeCheck)
          {
            throw new CodedException(105, "The password supplied is incorrect.");
          }
        }
        Keys.UpdateKeys((byte)(value ^ Keys.NextKeyByte()));
      }
    }

    public override int ReadByte()
    {
      int value = BaseStream.ReadByte();
      if (value == -1)
      {
        return -1;
      }
      int decrypted = (value & 0xFF) ^ Keys.NextKeyByte();
      Keys.UpdateKeys((byte)decrypted);
      return decrypted & 0xFF;
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
      int read = BaseStream.Read(buffer, offset, count);
      for (int index = 0; index < read; index++)
      {
        buffer[offset + index] = (byte)((buffer[offset + index] & 0xFF) ^ Keys.NextKeyByte());
        Keys.UpdateKeys(buffer[offset + index]);
      }
      return read;
    }
  }
}
