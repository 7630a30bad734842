/*
 * Parses a byte-encoded key into P, InverseQ, D and Exponent and leaves Q null, so the
 * LoadComponents call at the end builds Footer but not Header. The three integers may sit inside a
 * nested string-plus-bytes element (tag bit 16). The element after them may be a wrapper whose
 * first byte is dropped before its contents are read (tag bits 3). Unlike DsaPrivateKeyLoader,
 * this parser reads no integer straight after the header.
 */
namespace DataAccess
{

	using System;
	using System.Security.Cryptography;

	internal sealed class RsaCrtKeyLoader : KeyComponentsBase
	{
		static RsaCrtKeyLoader()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal RsaCrtKeyLoader(byte[] byteData, string keyName)
		{
			try
			{
				object reader = new ByteBuffer4(byteData);
				// sequence is the same buffer as reader unless the bit-16 branch swaps in a nested
				// one. The three integer reads then come from whichever buffer holds them.
				ByteBuffer4 sequence = (ByteBuffer4)reader;
				System.Array value = null;
				try
				{
					((ByteBuffer4)reader).ReadHeader();
					value = ((ByteBuffer4)reader).ReadBytes();
				}
				catch (Exception)
				{
					System.IConvertible message;
					message = MelmeTro.Formatters.toitalic.Ⴃ(991517204, '^', 1);
					throw new AppException(280, (string)(object)message);
				}
				if ((((ByteBuffer4)reader).GetTag() & 16) == 16)
				{
					ByteBuffer4 inner = new ByteBuffer4((byte[])value);
					string header = ((ByteBuffer4)inner).ReadString();
					sequence = new ByteBuffer4(((ByteBuffer4)inner).ReadBytes());
					value = ((ByteBuffer4)sequence).ReadBytes();
				}
				if ((((ByteBuffer4)sequence).GetTag() & 2) != 2)
				{
					throw new AppException(280, TDS.Core.TDS_Token.DecodeCachedString(typeof(ColumnPushOptimizer), 8, 1094134989));
				}
				// The first three integers become P, InverseQ and D, in order. The next element is
				// then read from the outer reader.
				this.P = new BigNumber(1, (byte[])value);
				this.InverseQ = new BigNumber(1, ((ByteBuffer4)sequence).ReadBytes());
				this.D = new BigNumber(1, ((ByteBuffer4)sequence).ReadBytes());
				value = ((ByteBuffer4)reader).ReadBytes();
				// With tag bits 3, the leading byte is read and skipped, and a new reader covers
				// the remaining Length - 1 bytes. For example, a 5-byte value yields a 4-byte
				// buffer. An empty value throws at index 0 and ends up in the catch below.
				if ((((ByteBuffer4)reader).GetTag() & 3) == 3)
				{
					int unusedBits = ((byte[])value)[0];
					reader = new ByteBuffer4(StringDecoder.SliceBytes((byte[])value, 1, ((byte[])value).Length - 1));
					value = ((ByteBuffer4)reader).ReadBytes();
				}
				if ((((ByteBuffer4)reader).GetTag() & 2) != 2)
				{
					throw new AppException(280, TDS.Core.TDS_Token.DecodeCachedString(typeof(QueryNormalizer3), 3, 1094134982));
				}
				this.Exponent = new BigNumber(1, (byte[])value);
			}
			catch (Exception)
			{
				System.ICloneable message;
				message = MelmeTro.Formatters.toitalic.Ⴃ(991517201, 'õ', 4);
				throw new AppException(280, message as string);
			}
			this.LoadComponents(keyName);
		}
	}
}
