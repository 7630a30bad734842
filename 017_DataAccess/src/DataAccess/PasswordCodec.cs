/*
 * Turns plain passwords into stored password strings and checks stored values against a secret.
 * Transform passes already-encoded input through unchanged and otherwise hashes it twice with MD5.
 * The digest is then either formatted by BytesToString or, when a master key was given, encrypted
 * and Base64-encoded behind a prefix. IsValid uses DecodeKey to read either form back, and both
 * depend on keyConfig.Config being set only when a master key exists.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed class PasswordCodec : CipherBase2
	{
		private byte[] secret;

		/// <summary>
		/// An empty secret, an empty key and a null name make DecodeKey return null, so IsValid
		/// returns true.
		/// </summary>
		public PasswordCodec(byte[] masterKey)
			: this(new byte[0], new byte[0], null, masterKey)
		{
		}

		private KeyedHashVariantB.KeyConfig keyConfig = new KeyedHashVariantB.KeyConfig();

		public PasswordCodec(byte[] secretBytes, byte[] key, string name, byte[] masterKey)
		{
			secret = secretBytes;
			Key = key;
			keyConfig.Name = name;
			// Without a master key Config stays null, so Transform emits the unencrypted form and
			// DecodeKey throws on encrypted input.
			if (masterKey != null)
			{
				keyConfig.Payload = masterKey;
				keyConfig.Config = new MelmeTro.core.AES256MasterKeyEncryption();
			}
		}

		public override string Transform(string str)
		{
			if (str == null)
			{
				return null;
			}
			// Input carrying either encoded prefix counts as already transformed, so a second call
			// does not hash a hash.
			if (str.StartsWith(ResponseParser.DecodeStringFromTable(5, 851934755, 'ù')))
			{
				return str;
			}
			if (str.StartsWith(ReturnValueCommand.DecodeTableEntry(1079432548, 31, 8, 13L)))
			{
				return str;
			}

			HashAlgorithm md5 = HashAlgorithm.Create("MD5");
			byte[] hash = md5.ComputeHash(md5.ComputeHash(MelmeTro.core.Utilities.GetBytes(str, ResponseParser.DecodeStringFromTable(8, 851957632, 'U'))));
			if (keyConfig.Config == null)
			{
				return BytesToString(hash);
			}
			return ReturnValueCommand.DecodeTableEntry(1079432556, 15, 0, 4L) + MelmeTro.core.Utilities.BASE64Encode(keyConfig.Config.Encrypt(keyConfig.Payload, hash));
		}

		public static string BytesToString(byte[] bytes)
		{
			MelmeTro.core.j2cs.ByteBuffer buffer = new MelmeTro.core.j2cs.ByteBuffer();
			buffer.Append(ResponseParser.DecodeStringFromTable(3, 851956683, '\u0002'));
			for (int i = 0; i < bytes.Length; i++)
			{
				buffer.Append(bytes[i].ToString(MelmeTro.core.ConnectionOption.DecodeString(12, 1116057793, 6)));
			}
			return ResponseParser.DecodeStringFromTable(8, 851934766, 'Y') + buffer.ToString();
		}

		public override bool IsValid()
		{
			byte[] stored = DecodeKey(keyConfig.Name);
			// An empty secret is valid only when nothing is stored.
			if (secret.Length == 0)
			{
				return stored == null || stored.Length <= 0;
			}

			// MD5 of Key followed by the stored bytes is XORed with secret byte by byte, so secret
			// needs at least 16 bytes, the MD5 length; that result is hashed again and must match
			// the stored bytes exactly.
			HashAlgorithm md5 = HashAlgorithm.Create("MD5");
			TruncatingStream cs = new TruncatingStream();
			cs.Write(Key);
			cs.Write(stored);
			byte[] hash = md5.ComputeHash(cs.ToByteArray());
			for (int i = 0; i < hash.Length; i++)
			{
				hash[i] = (byte)(secret[i] ^ hash[i]);
			}
			hash = md5.ComputeHash(hash);
			if (stored.Length != hash.Length)
			{
				return false;
			}
			for (int i = 0; i < stored.Length; i++)
			{
				if (stored[i] != hash[i])
				{
					return false;
				}
			}
			return true;
		}

		private byte[] DecodeKey(string str)
		{
			if (str == null)
			{
				return null;
			}
			if (str.StartsWith(ReturnValueCommand.DecodeTableEntry(1079432552, 7, 4, 15L)))
			{
				str = MelmeTro.core.j2cs.Converter.GetSubstring(str, ReturnValueCommand.DecodeTableEntry(1079432548, 26, 8, 14L).Length);
				if (keyConfig.Config == null)
				{
					// An encrypted value cannot be read back without the master-key configuration.
					throw new Exception("key is invalid");
				}
				return keyConfig.Config.Decrypt(keyConfig.Payload, MelmeTro.core.Utilities.BASE64DecodeB(str));
			}
			if (str.StartsWith(ResponseParser.DecodeStringFromTable(6, 851934752, 'd')))
			{
				str = MelmeTro.core.j2cs.Converter.GetSubstring(str, ResponseParser.DecodeStringFromTable(4, 851934754, '9').Length);
			}
			TruncatingStream output = new TruncatingStream();
			int pos = 1;
			// Each two-character slice from index 1 onward is parsed as one hexadecimal byte.
			while (pos < str.Length)
			{
				string hex = MelmeTro.core.j2cs.Converter.GetSubstring(str, pos, pos + 2);
				byte v = byte.Parse(hex, NumberStyles.AllowHexSpecifier);
				output.Write(new byte[] { v });
				pos += 2;
			}
			return output.ToByteArray();
		}

		static PasswordCodec()
		{
			// Runs once, before the class is first used.
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
