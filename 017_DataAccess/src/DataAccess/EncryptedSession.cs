using System;
namespace DataAccess
{
	/// <summary>
	/// Reads a key from encoded bytes, unwrapping an outer wrapper layer first when one is present,
	/// then hands the parts to Connect.
	/// </summary>
	internal sealed class EncryptedSession : ConnectionSession2
	{
		public EncryptedSession(byte[] data, string name)
		{
			ByteBuffer4 reader = new ByteBuffer4(data);
			try
			{
				reader.ReadHeader();
				reader.ReadInteger();
			}
			catch (Exception)
			{
				throw new AppException(280, MelmeTro.Formatters.toitalic.Ⴃ(991517203, '\u0093', 6));
			}
			byte[] array = reader.ReadBytes();
			// Flag 16 marks a wrapped layer; flag 4 inside it marks one more level that must be
			// opened the same way.
			if ((reader.GetTag() & 16) == 16)
			{
				ByteBuffer4 inner = new ByteBuffer4(array);
				inner.ReadString();
				inner.ReadNull();
				array = reader.ReadBytes();
				if ((reader.GetTag() & 4) == 4)
				{
					reader = new ByteBuffer4(array);
					reader.ReadHeader();
					reader.ReadInteger();
					array = reader.ReadBytes();
				}
			}
			// Only flag 2 input carries the key part sequence read below; anything else is
			// rejected.
			if ((reader.GetTag() & 2) != 2)
			{
				throw new AppException(280, ReturnValueCommand.DecodeTableEntry(1079439457, 25, 3, 6L));
			}
			try
			{
				// Parts are read in a fixed order, Key through Checksum; the leading 1 makes each
				// one non-negative.
				Key = new BigNumber(1, array);
				Salt = new BigNumber(1, reader.ReadBytes());
				Nonce = new BigNumber(1, reader.ReadBytes());
				Tag = new BigNumber(1, reader.ReadBytes());
				Token = new BigNumber(1, reader.ReadBytes());
				Digest = new BigNumber(1, reader.ReadBytes());
				Signature = new BigNumber(1, reader.ReadBytes());
				Checksum = new BigNumber(1, reader.ReadBytes());
			}
			catch (Exception)
			{
				throw new AppException(280, MelmeTro.Formatters.toitalic.Ⴃ(991517207, '\u001C', 2));
			}
			Connect(name);
		}
		static EncryptedSession()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
