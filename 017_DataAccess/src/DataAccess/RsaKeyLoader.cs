/*
 * Parses a byte-encoded key into two big numbers, Key and Salt, on a ConnectionSession2 base, then
 * calls Connect with the key name. Depending on tag bits, it either skips a nested string-and-null
 * element or unwraps a value whose first byte is dropped before the two integers are read.
 */
namespace DataAccess
{

	using System;
	using System.Runtime.InteropServices;

	internal sealed class RsaKeyLoader : ConnectionSession2
	{


		[StructLayout(LayoutKind.Auto)]
		internal struct BigIntegerParts
		{
			internal uint[] ModulusWords;

			internal uint[] ExponentWords;
		}

		static RsaKeyLoader()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public RsaKeyLoader(byte[] byteData, string keyName)
		{
			object reader = new ByteBuffer4(byteData);
			System.Array value = null;
			try
			{
				((ByteBuffer4)reader).ReadHeader();
				value = ((ByteBuffer4)reader).ReadBytes();
			}
			catch (Exception)
			{
				throw new AppException(280, MelmeTro.Formatters.toitalic.Ⴃ(991517202, '(', 7));
			}
			// In this branch the nested buffer is read only for its string and null, and the key
			// data comes from the next element of the outer reader. Errors here are not wrapped in
			// AppException.
			if ((((ByteBuffer4)reader).GetTag() & 16) == 16)
			{
				ByteBuffer4 inner = new ByteBuffer4((byte[])value);
				string header = ((ByteBuffer4)inner).ReadString();
				((ByteBuffer4)inner).ReadNull();
				value = ((ByteBuffer4)reader).ReadBytes();
			}
			// After the leading byte is dropped, the remaining bytes are parsed as a fresh
			// structure with its own header.
			if ((((ByteBuffer4)reader).GetTag() & 3) == 3)
			{
				int unusedBits = ((byte[])value)[0];
				reader = new ByteBuffer4(StringDecoder.SliceBytes((byte[])value, 1, ((byte[])value).Length - 1));
				((ByteBuffer4)reader).ReadHeader();
				value = ((ByteBuffer4)reader).ReadBytes();
			}
			if ((((ByteBuffer4)reader).GetTag() & 2) != 2)
			{
				throw new AppException(280, ReturnValueCommand.DecodeTableEntry(1079439460, 17, 6, 0L));
			}
			try
			{
				// Key and Salt are two consecutive integers, and a missing second one fails into
				// AppException code 280.
				this.Key = new BigNumber(1, value as byte[]);
				this.Salt = new BigNumber(1, ((ByteBuffer4)reader).ReadBytes());
			}
			catch (Exception)
			{
				throw new AppException(280, MelmeTro.Formatters.toitalic.Ⴃ(991517202, '°', 7));
			}
			this.Connect(keyName);
		}
	}
}
