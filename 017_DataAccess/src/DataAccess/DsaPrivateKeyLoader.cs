/*
 * Parses a byte-encoded key into the P, InverseQ, D and Q fields of KeyComponentsBase, and
 * sometimes Exponent, then hands off to LoadComponents with the key name. A ByteBuffer4 reader
 * walks the outer structure. A tag with bit 16 set sends parsing into a nested string-plus-bytes
 * element, and a later tag with bit 4 set swaps the outer reader for one over that element. Any
 * parsing failure surfaces as AppException code 280.
 */
namespace DataAccess
{
	using System;

	internal sealed class DsaPrivateKeyLoader : KeyComponentsBase
	{

		static DsaPrivateKeyLoader()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal DsaPrivateKeyLoader(byte[] byteData, string keyName)
		{
			try
			{
				// reader is typed object because it can be replaced by a nested buffer further
				// down. sequence starts as this same buffer and only differs once the bit-16
				// branch runs.
				object reader = new ByteBuffer4(byteData);
				ByteBuffer4 sequence = (ByteBuffer4)reader;
				int version;
				// A failure reading the header or the leading integer gets its own message here,
				// but the outer catch replaces that message.
				try
				{
					((ByteBuffer4)reader).ReadHeader();
					version = ((ByteBuffer4)reader).ReadInteger();
				}
				catch (Exception)
				{
					System.Collections.Generic.IEnumerable<char> message;
					message = MelmeTro.Formatters.toitalic.Ⴃ(991517200, 'P', 5);
					throw new AppException(280, message as string);
				}
				object value = ((ByteBuffer4)reader).ReadBytes();
				// With bit 16 set, the string is skipped and the three integers are read from the
				// bytes after it, not from the outer reader.
				if ((((ByteBuffer4)reader).GetTag() & 16) == 16)
				{
					ByteBuffer4 inner = new ByteBuffer4((byte[])value);
					string header = ((ByteBuffer4)inner).ReadString();
					sequence = new ByteBuffer4(((ByteBuffer4)inner).ReadBytes());
					value = ((ByteBuffer4)sequence).ReadBytes();
				}
				if ((((ByteBuffer4)sequence).GetTag() & 2) != 2)
				{
					throw new AppException(280, TDS.Core.TDS_Token.DecodeCachedString(typeof(DerHolder), 1, 1094134980));
				}
				// The first three integers become P, InverseQ and D, in that order.
				this.P = new BigNumber(1, (byte[])value);
				this.InverseQ = new BigNumber(1, ((ByteBuffer4)sequence).ReadBytes());
				this.D = new BigNumber(1, ((ByteBuffer4)sequence).ReadBytes());
				value = ((ByteBuffer4)reader).ReadBytes();
				if ((((ByteBuffer4)reader).GetTag() & 4) == 4)
				{
					reader = new ByteBuffer4(value as byte[]);
					value = ((ByteBuffer4)reader).ReadBytes();
				}
				if ((((ByteBuffer4)reader).GetTag() & 2) != 2)
				{
					throw new AppException(280, TDS.Core.TDS_Token.DecodeCachedString(typeof(ConnectionEntry2), 0, 1094134981));
				}
				// If another element follows, the current integer is Exponent and the next one is
				// Q. Otherwise the lone integer is Q, and Exponent stays null for LoadComponents
				// to derive.
				if (((ByteBuffer4)reader).HasNext())
				{
					this.Exponent = new BigNumber(1, (byte[])value);
					value = ((ByteBuffer4)reader).ReadBytes();
					if ((((ByteBuffer4)reader).GetTag() & 2) != 2)
					{
						throw new AppException(280, TDS.Core.TDS_Token.DecodeCachedString(typeof(EncryptDataInfoSink), 0, 1094134981));
					}
				}
				this.Q = new BigNumber(1, (byte[])value);
			}
			catch (Exception)
			{
				System.ICloneable message;
				message = MelmeTro.Formatters.toitalic.Ⴃ(991517203, '\u008B', 6);
				throw new AppException(280, message as string);
			}
			// This call sits outside the try, so its own AppException messages reach the caller
			// unchanged.
			this.LoadComponents(keyName);
		}
	}
}
