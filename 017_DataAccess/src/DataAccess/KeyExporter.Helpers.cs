using System;
using System.Security.Cryptography;
using MelmeTro.Formatters;

namespace DataAccess
{
    internal sealed partial class KeyExporter
    {
        private static byte[] DecryptPayload(byte[] a, string b, byte[] c, int d, string e)
        {
            int num;
			
			num = 40;
			
			if (!(SmpSessionTable.KeysEqual<string, string>(b, "aes-cbc-hmac-sha1", '+', (char)69)))
			{
				if (!(SmpSessionTable.KeysEqual<string, string>(b, "des-cbc-hmac-sha1", (char)984, (char)950)))
				{
					if (!(SmpSessionTable.KeysEqual<string, string>(b, "3des-cbc-hmac-sha1", (char)114, (char)28)))
					{
						if (!(SmpSessionTable.KeysEqual<string, string>(b, "aes-cfb8-hmac-sha1", (char)34, (char)76)))
						{
							if (!(SmpSessionTable.KeysEqual<string, string>(b, "aes-cfb128-hmac-sha1", (char)990, (char)944)))
							{
								if (SmpSessionTable.KeysEqual<string, string>(b, "rc2-cbc-hmac-sha1", (char)1004, (char)898))
								{
									num = 40;
								}
							}
							else
							{
								num = 192;
							}
						}
						else
						{
							num = 128;
						}
					}
					else
					{
						num = 40;
					}
				}
				else
				{
					num = 128;
				}
			}
			else
			{
				num = 128;
			}
			
			HttpAuthenticator authenticator = new HttpAuthenticator();
			authenticator.SetKey(c);
			authenticator.SetUserName("AES");
			authenticator.SetPassword(e);
			byte[] array;
			try
			{
				byte[] key = authenticator.ComputeInnerDigest(d, num / 8);
				byte[] array2 = authenticator.ComputeOuterDigest(d, 8);
				
				if (SmpSessionTable.KeysEqual<string, string>(b, "aes-cbc-hmac-sha1", (char)18, (char)124) || SmpSessionTable.KeysEqual<string, string>(b, "des-cbc-hmac-sha1", (char)82, (char)60))
				{
					if (DataChannelBase.CachedValue)
					{
						throw new AppException(271, "Cipher not supported.");
					}
					array = UnsupportedCipher.ThrowUnsupportedHash(a, key);
				}
				else if (SmpSessionTable.KeysEqual<string, string>(b, "3des-cbc-hmac-sha1", (char)110, (char)0) || SmpSessionTable.KeysEqual<string, string>(b, "aes-cfb8-hmac-sha1", (char)694, (char)728))
				{
					array = PayloadDecryptor.Decrypt(a, key, array2);
				}
				else if (SmpSessionTable.KeysEqual<string, string>(b, "aes-cfb128-hmac-sha1", (char)592, (char)574) || SmpSessionTable.KeysEqual<string, string>(b, "rc2-cbc-hmac-sha1", (char)885, (char)795))
				{
					if (DataChannelBase.CachedValue)
					{
						array = SymmetricCipher3.AesTransform(a, key, array2, num);
					}
					else
					{
						array = DataChannelBase.EmptyBytes;
					}
				}
				else
				{
					throw new AppException(271, "Unsupported cipher");
				}
			}
			catch (Exception)
			{
				throw new AppException(271, "Unable to decrypt data.");
			}
			return array;
        }

        private static byte[] PrefixWithZeroByte(byte[] a)
        {
            byte[] array;
			
			if (a[0] < 128)
			{
				array = a;
			}
			else
			{
				array = new byte[a.Length + 1];
				TimeHelper.CopyBlock(a, 0, array, 1, a.Length);
			}

            return array;
        }

        private static void BindRecordFields(KeyWriter a, ExtendedPairBuilder b, DoubleConverter c)
        {
			RecordDeserializer deserializer = new RecordDeserializer();
			deserializer.HeaderReader.Title = "Provider=MelmeTro.remote.OAuth;UserName=\"{user}\";Password=\"{password}\"";
			deserializer.BodyBuffer.Inner = c;
			PacketCodec codec = new PacketCodec();
			codec.Pool.Title = "OAuth Dialog";
			codec.Buffer8.Inner = deserializer;
			if (b != null)
			{
				codec.Listing.AddChild(b);
			}
			a.AddChild(codec);
        }

        private static byte[] ComputeKeyedMd5(byte[] a, byte[] b, string c)
        {
			HttpAuthenticator val = new HttpAuthenticator();
			val.SetKey(b);
			val.SetUserName("sha512");
			val.SetPassword(c);
			byte[] array2;
            try
            {
				byte[] array = val.ComputeFinalDigest(1, 20);
				KeyedHashAlgorithm hmac = (KeyedHashAlgorithm)CryptoHelpers.CreateKeyedHash("HMACSHA1");
				CryptoHelpers.ApplyHmacKey(hmac, array);
				array2 = md5hash.ComputeHash<HashAlgorithm>(hmac, a, 101, 53);
            }
            catch (Exception)
            {
                throw new AppException(222, "Unable to compute hash.");
            }
            return array2;
        }

        private static string ReadCsvField(ByteBuffer6 a)
        {
			int num;
			object obj = null;
			ByteBuffer6 obj2 = new ByteBuffer6();
			a.Trim();
			if (a.GetLength() == 0)
			{
				return null;
			}
			if (a.CharAt(0) == '=' || a.CharAt(0) == ',')
			{
				obj2.Append(a);
				obj2.Slice(0, 1);
				a.Remove(1);
				obj = obj2.GetText();
			}
			else if (a.CharAt(0) == '"')
			{
				num = 1;
				while (num < a.GetLength())
				{
					if (a.CharAt(num) == '\\')
					{
						num++;
					}
					else if (a.CharAt(num) == '"')
					{
						obj2.Append(a);
						obj2.Slice(0, num + 1);
						a.Remove(num + 1);
						obj = obj2.GetText();
						break;
					}
					num++;
				}
			}
			else
			{
				num = 0;
				while (num < a.GetLength())
				{
					if (a.CharAt(num) == '\\')
					{
						num++;
					}
					else if (a.CharAt(num) == ',' || a.CharAt(num) == '=')
					{
						break;
					}
					num++;
				}
				if (num < a.GetLength())
				{
					obj2.Append(a);
					obj2.Slice(0, num);
					a.Remove(num);
					obj = obj2.GetText();
				}
				else
				{
					obj2.Append(a);
					a.Clear();
					obj = obj2.GetText();
				}
			}
			return (string)obj;
        }
    }
}
