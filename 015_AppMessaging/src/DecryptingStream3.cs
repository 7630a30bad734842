/*
 * Decrypts entry data byte by byte: each ciphertext byte is XORed with Keys.A(), and the resulting
 * plaintext is passed to Keys.v. The constructor consumes the 12-byte encryption header first, so
 * a wrong password fails before any entry data is read.
 */
namespace App.Messaging
{
	internal sealed class DecryptingStream3 : ByteStream2
	{
		internal ByteStream2 BaseStream;
		internal TraditionalEncryption Keys;
		internal long Crc;
		internal long ModifiedTime;
		public DecryptingStream3(ByteStream2 source, byte[] password, long crc, long modifiedTime)
		{
			BaseStream = source;
			Keys = new TraditionalEncryption(password);
			Crc = crc;
			ModifiedTime = modifiedTime;
			VerifyHeader();
		}
		private  void  VerifyHeader()
		{
			for (int i = 0; i < 12; i++)
			{
				int value = BaseStream.ReadByte();
				if (i == 11)
				{
					// According to zip specs, we should only need to verify one byte, but
					// 7zip actually verifies two.
					byte check = (byte) (value ^ Keys.A());
					byte crcCheck = (byte) (Crc >> 24);
					byte timeCheck = (byte) (ModifiedTime >> 8);
					// The check passes when the decrypted last header byte equals bits 24 to 31 of
					// Crc or bits 8 to 15 of ModifiedTime.
					if (check != crcCheck && check != timeCheck)
						throw new MailException(105, "The password supplied is incorrect.");
				}
				// Every header byte, including the checked last one, goes through Keys.v so that
				// the key state is in step for the first data byte.
				Keys.v((byte) (value ^ Keys.A()));

			}
		}
		public  override int ReadByte()
		{
			int value = BaseStream.ReadByte();
			if (value == - 1)
				return - 1;
			int plain = (value & 255) ^ Keys.A();
			Keys.v((byte) plain);
			return plain & 255;
		}
		public  override int Read(byte[] buffer, int offset, int count)
		{
			int read = BaseStream.Read(buffer, offset, count);
			for (int i = 0; i < read; i++)
			{
				// Only the bytes actually read are decrypted in place, so a short read processes
				// just that many.
				buffer[offset + i] = (byte) ((buffer[offset + i] & 255) ^ Keys.A());
				Keys.v(buffer[offset + i]);
			}
			return read;
		}
	}
}
