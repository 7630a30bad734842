using System;
using DataAccess;
using Xunit;

namespace Tests
{
	public class CryptoCoreTests
	{
		private static byte[] Hex(string text)
		{
			byte[] bytes = new byte[text.Length / 2];
			for (int i = 0; i < bytes.Length; i++)
			{
				bytes[i] = Convert.ToByte(text.Substring(2 * i, 2), 16);
			}
			return bytes;
		}

		// The block functions the 017 transforms call under their own names must encrypt with the
		// cipher they stand for (published answers), and the member a decryptor calls must undo it.
		[Fact]
		public void CipherCoresGiveTheKnownAnswersAndRoundTrip()
		{
			// DES (FIPS 46 worked example) through both DES names.
			uint[] des = new uint[32];
			XteaKeyLoader.ExpandKey(Hex("133457799BBCDFF1"), 0, des);
			byte[] block = Hex("0123456789ABCDEF");
			XteaKeyLoader.EncryptBlock(block, des);
			Assert.Equal(Hex("85E813540F0AB405"), block);
			XteaKeyLoader.TransformBlock(block, des);
			Assert.Equal(Hex("0123456789ABCDEF"), block);
			uint[] des2 = new uint[32];
			ByteWordConverter.BuildKeySchedule(Hex("00133457799BBCDFF1"), 1, des2);
			ByteWordConverter.DecryptBlock(block = Hex("85E813540F0AB405"), des2);
			Assert.Equal(Hex("0123456789ABCDEF"), block);

			// RC2 (RFC 2268: 64-bit key and 64 effective bits).
			int[] rc2 = KeyScheduler.ExpandKey(Hex("FFFFFFFFFFFFFFFF"));
			block = Hex("FFFFFFFFFFFFFFFF");
			KeyScheduler.EncryptBlock(block, rc2);
			Assert.Equal(Hex("278B27E42E2F0D49"), block);
			KeyScheduler.DecryptBlock(block, rc2);
			Assert.Equal(Hex("FFFFFFFFFFFFFFFF"), block);

			// AES-128 (FIPS 197 appendix C.1) through the Rijndael functions of AesEncryptor.
			uint[] encrypt = new uint[120];
			uint[] decrypt = new uint[120];
			int rounds = CipherKeyHelper.ႤႥ(Hex("000102030405060708090A0B0C0D0E0F"), 16, encrypt, decrypt);
			block = Hex("00112233445566778899AABBCCDDEEFF");
			CipherKeyHelper.ႤႤ(block, encrypt, rounds, 16);
			Assert.Equal(Hex("69C4E0D86A7B0430D8CDB78070B4C55A"), block);
			CipherKeyHelper.ႤႷ(block, decrypt, rounds, 16);
			Assert.Equal(Hex("00112233445566778899AABBCCDDEEFF"), block);

			// Twofish-128 (all-zero key and block).
			uint[] subKeys = new uint[40];
			uint[] sBoxes = new uint[1024];
			WideBlockCore.BuildKeySchedule(new byte[16], subKeys, sBoxes);
			block = new byte[16];
			WideBlockCore.EncryptBlock(block, subKeys, sBoxes);
			Assert.Equal(Hex("9F589F5CF6122C32B6BFEC2F2AE8C35A"), block);
			WideBlockCore.DecryptBlock(block, subKeys, sBoxes);
			Assert.Equal(new byte[16], block);
		}

		// The record writers' names on ByteBuffer4: SetTag (like ResetKind) puts everything written
		// under its tag when the bytes are taken, whether it is called before or after the writes.
		[Fact]
		public void RecordWriterNamesWrapLikeTheirTwins()
		{
			ByteBuffer4 attribute = new ByteBuffer4();
			attribute.WriteString("2.5.4.3", 6);
			attribute.WriteBytesChecked(new byte[] { 0x41 }, 19);
			attribute.ResetKind();
			ByteBuffer4 set = new ByteBuffer4();
			set.SetTag(49);
			set.WriteFrom(attribute);
			Assert.Equal(Hex("310A300806035504031301" + "41"), set.GetPayload());

			ByteBuffer4 signature = new ByteBuffer4();
			signature.WriteBytesChecked(new byte[] { 0x01 }, 2);
			signature.WriteInt32(5, 2);
			signature.SetTag(48);
			Assert.Equal(Hex("3006020101020105"), signature.Serialize());

			ByteBuffer4 reader = new ByteBuffer4(signature.Serialize());
			reader.Compact();
			Assert.Equal(1, reader.ReadVarInt());
			Assert.Equal(new byte[] { 5 }, reader.ReadRemaining());
			Assert.Equal(2, reader.GetHeader());
			Assert.False(ByteBuffer4.TryParse(Hex("3006020101")));
		}
	}
}
