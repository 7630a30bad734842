/*
 * Skips a leading Int32 in the blob and reads six bit-fields in the fixed order Salt, Nonce, Key,
 * Checksum, Token, Tag, then calls Connect with the key name. A short or bad blob becomes
 * AppException 280.
 */
namespace DataAccess
{
	using System;

	internal sealed class RsaPublicKeyLoader : ConnectionSession2
	{

		static RsaPublicKeyLoader()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public RsaPublicKeyLoader(byte[] byteData, string keyName)
		{
			try
			{
				ByteBuffer3 reader = new ByteBuffer3(byteData);
				reader.ReadInt32();
				this.Salt = new BigNumber(1, reader.ReadBitField());
				this.Nonce = new BigNumber(1, reader.ReadBitField());
				this.Key = new BigNumber(1, reader.ReadBitField());
				this.Checksum = new BigNumber(1, reader.ReadBitField());
				this.Token = new BigNumber(1, reader.ReadBitField());
				this.Tag = new BigNumber(1, reader.ReadBitField());
			}
			catch (Exception)
			{
				throw new AppException(280, MelmeTro.Formatters.toitalic.Ⴃ(991517206, 'Ê', 3));
			}
			this.Connect(keyName);
		}
	}
}
