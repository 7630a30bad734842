using System;
using System.Security.Cryptography;
using System.Text;
using DataAccess;
using Xunit;

namespace Tests
{
	// 017's crypto names that its TLS layer and key writers call.
	public class Crypto017Tests
	{
		// TLS 1.0/1.1's finished hash and RSA signing digest: MD5 then SHA-1 of the same input.
		[Fact]
		public void CustomHashAlgorithmGivesMd5ThenSha1()
		{
			byte[] hash = new CustomHashAlgorithm().ComputeHash(Encoding.ASCII.GetBytes("abc"));
			Assert.Equal("900150983CD24FB0D6963F7D28E17F72A9993E364706816ABA3E25717850C26C9CD0D89D", BitConverter.ToString(hash).Replace("-", ""));
		}

		// An Ed25519 public key block as RFC 8410 lays it out: algorithm id 1.3.101.112, then the key as a bit string.
		[Fact]
		public void EdDsaPublicKeyBlockHasTheRfc8410Layout()
		{
			byte[] key = new byte[32];
			key[0] = 0xD7;
			byte[] block = new PayloadWriter { Label = "1.3.101.112", Data = key }.GetBytes();
			Assert.Equal("302A300506032B6570032100D7", BitConverter.ToString(block, 0, 13).Replace("-", ""));
			Assert.Equal(44, block.Length);
		}

		// The 64-bit block ciphers as 017's SymmetricAlgorithm classes hand them out: their
		// transforms (IdeaEncryptor/IdeaDecryptor over IdeaKeyMath, BlowfishEncryptor/Decryptor)
		// give the published answers and undo them.
		[Fact]
		public void SixtyFourBitBlockCiphersGiveTheirKnownAnswers()
		{
			// IDEA (Lai's test vector).
			IdeaAlgorithm idea = new IdeaAlgorithm();
			idea.Mode = CipherMode.ECB;
			byte[] key = CryptoCoreTests.Hex("00010002000300040005000600070008");
			byte[] block = idea.CreateEncryptor(key, new byte[8]).TransformFinalBlock(CryptoCoreTests.Hex("0000000100020003"), 0, 8);
			Assert.Equal(CryptoCoreTests.Hex("11FBED2B01986DE5"), block);
			Assert.Equal(CryptoCoreTests.Hex("0000000100020003"), idea.CreateDecryptor(key, new byte[8]).TransformFinalBlock(block, 0, 8));

			// Blowfish (Eric Young's vectors: all-zero and all-one key and block).
			BlowfishAlgorithm blowfish = new BlowfishAlgorithm();
			blowfish.Mode = CipherMode.ECB;
			block = blowfish.CreateEncryptor(new byte[8], new byte[8]).TransformFinalBlock(new byte[8], 0, 8);
			Assert.Equal(CryptoCoreTests.Hex("4EF997456198DD78"), block);
			key = CryptoCoreTests.Hex("FFFFFFFFFFFFFFFF");
			block = blowfish.CreateEncryptor(key, new byte[8]).TransformFinalBlock(key, 0, 8);
			Assert.Equal(CryptoCoreTests.Hex("51866FD5B85ECB8A"), block);
			Assert.Equal(key, blowfish.CreateDecryptor(key, new byte[8]).TransformFinalBlock(block, 0, 8));
		}

		// Arcfour: the RC4 cipher's block step (CipherEncryptor masks each block through
		// RandomMasker with Rc4RandomGenerator) and the other RC4 generator, Rc4RandomGenerator2,
		// give the published keystream ("Key" / "Plaintext"), continued across calls.
		[Fact]
		public void Rc4GeneratorsGiveTheArcfourKeystream()
		{
			Rc4RandomGenerator generator = new Rc4RandomGenerator();
			generator.ScheduleKey(Encoding.ASCII.GetBytes("Key"));
			byte[] first = Encoding.ASCII.GetBytes("Plain");
			byte[] second = Encoding.ASCII.GetBytes("text");
			RandomMasker.MaskWithRandom(first, generator);
			RandomMasker.MaskWithRandom(second, generator);
			Assert.Equal(CryptoCoreTests.Hex("BBF316E8D9"), first);
			Assert.Equal(CryptoCoreTests.Hex("40AF0AD3"), second);

			Rc4RandomGenerator2 other = new Rc4RandomGenerator2();
			other.ScheduleKey(Encoding.ASCII.GetBytes("Key"));
			byte[] keystream = new byte[10];
			other.GetBytes(keystream);
			Assert.Equal(CryptoCoreTests.Hex("EB9F7781B734CA72A719"), keystream);
		}

		// SHA-1 as ManagedDsa signs with it and the script generator hashes with it (Sha1Hasher2):
		// FIPS 180's one-block and two-block messages.
		[Fact]
		public void Sha1Hasher2GivesTheFipsAnswers()
		{
			Assert.Equal(CryptoCoreTests.Hex("A9993E364706816ABA3E25717850C26C9CD0D89D"), new Sha1Hasher2().ComputeHash(Encoding.ASCII.GetBytes("abc")));
			byte[] twoBlocks = Encoding.ASCII.GetBytes("abcdbcdecdefdefgefghfghighijhijkijkljklmklmnlmnomnopnopq");
			Assert.Equal(CryptoCoreTests.Hex("84983E441C3BD26EBAAE4AA1F95129E5E54670F1"), new Sha1Hasher2().ComputeHash(twoBlocks));
		}

		// DSA as DsaKeyAdapter signs and verifies with DsaKeyOperations: a key given without its
		// public part (P, Q, G and X only) signs a SHA-256 digest in the raw r||s form, and the
		// signature verifies.
		[Fact]
		public void DsaKeyOperationsVerifyTheirOwnRawSignatureOfALongerDigest()
		{
			DSAParameters parameters;
			using (DSACryptoServiceProvider provider = new DSACryptoServiceProvider(1024))
			{
				parameters = provider.ExportParameters(true);
			}
			parameters.Y = null;
			DsaKeyOperations dsa = new DsaKeyOperations();
			dsa.ImportParameters(parameters);
			byte[] hash = SHA256.Create().ComputeHash(Encoding.ASCII.GetBytes("abc"));
			byte[] signature = dsa.CreateSignature(hash);
			Assert.Equal(40, signature.Length);
			Assert.True(dsa.VerifySignature(hash, signature));
		}

		// SHA-224, OpenPGP's hash 11, as the signature packet (HandshakeSession2) and the S2K
		// specifier take it from CryptoHelpers2: 017's Sha224 over its Sha256, each instance fresh;
		// FIPS 180's one-block and two-block messages.
		[Fact]
		public void OpenPgpHashElevenGivesTheFipsSha224Answers()
		{
			Assert.Equal(CryptoCoreTests.Hex("23097D223405D8228642A477BDA255B32AADBCE4BDA0B3F7E36C9DA7"), CryptoHelpers2.CreateHashAlgorithm(11).ComputeHash(Encoding.ASCII.GetBytes("abc")));
			byte[] twoBlocks = Encoding.ASCII.GetBytes("abcdbcdecdefdefgefghfghighijhijkijkljklmklmnlmnomnopnopq");
			Assert.Equal(CryptoCoreTests.Hex("75388B16512776CC5DBA5DA1FD890150B0C6455CB4F58B1952522525"), CryptoHelpers2.CreateHashAlgorithm(11).ComputeHash(twoBlocks));
		}

		// PBKDF2 as KeyDerivation and PasswordEncoder set it up (the HMAC by name, the password as
		// the key, the salt as the data, the length in bits): RFC 6070's keys, the second one
		// longer than one HMAC-SHA1 block.
		[Fact]
		public void Pbkdf2DeriverGivesTheRfc6070Keys()
		{
			Pbkdf2Deriver deriver = new Pbkdf2Deriver();
			deriver.SetPassword("hmac-sha1");
			deriver.SetSalt(Encoding.ASCII.GetBytes("password"));
			deriver.SetOutput(Encoding.ASCII.GetBytes("salt"));
			deriver.SetIterations(2);
			deriver.SetKeyLength(160);
			Assert.Equal(CryptoCoreTests.Hex("EA6C014DC72D6F8CCD1ED92ACE1D41F0D8DE8957"), deriver.ComputeKey());

			deriver.SetSalt(Encoding.ASCII.GetBytes("passwordPASSWORDpassword"));
			deriver.SetOutput(Encoding.ASCII.GetBytes("saltSALTsaltSALTsaltSALTsaltSALTsalt"));
			deriver.SetIterations(4096);
			deriver.SetKeyLength(200);
			Assert.Equal(CryptoCoreTests.Hex("3D2EEC4FE41C849B80C8D83662C0E44A8B291A964CF2F07038"), deriver.ComputeKey());
		}

		// IdentifierHelper.NormalizeAddress: an address without an at-sign takes the domain part
		// once, whether the domain is given bare, with its at-sign, as an address or in brackets.
		[Fact]
		public void NormalizeAddressAppendsOneAtSign()
		{
			Assert.Equal("id@example.com", App.Messaging.IdentifierHelper.NormalizeAddress("id", "example.com"));
			Assert.Equal("id@example.com", App.Messaging.IdentifierHelper.NormalizeAddress("id", "@example.com"));
			Assert.Equal("id@example.com", App.Messaging.IdentifierHelper.NormalizeAddress("id", "me@example.com"));
			Assert.Equal("id@example.com", App.Messaging.IdentifierHelper.NormalizeAddress("id", "Me <me@example.com>"));
			Assert.Equal("id@example.com", App.Messaging.IdentifierHelper.NormalizeAddress("id", "<me@example.com>"));
		}

		// A cloned SoapParameter keeps its own value: setting the copy's text leaves the original's.
		[Fact]
		public void SoapParameterCloneHasItsOwnValue()
		{
			App.Messaging.SoapParameter original = new App.Messaging.SoapParameter("n", "one");
			App.Messaging.SoapParameter copy = (App.Messaging.SoapParameter)original.Clone();
			copy.AppendText("two");
			Assert.Equal("one", original.GetText());
			Assert.Equal("two", copy.GetText());
		}

		// XmlNode2.InsertChildAt between two children links the node both ways, so the next child points back to it.
		[Fact]
		public void XmlNodeInsertLinksTheNextSiblingBack()
		{
			App.Messaging.XmlNode2 root = new App.Messaging.XmlNode2();
			App.Messaging.XmlNode2 first = new App.Messaging.XmlNode2();
			App.Messaging.XmlNode2 last = new App.Messaging.XmlNode2();
			root.AppendChild(first);
			root.AppendChild(last);
			App.Messaging.XmlNode2 middle = new App.Messaging.XmlNode2(root, "", "b", "", "b", new App.Messaging.ObjectList(), new App.Messaging.ObjectList(), 0, 0);
			root.InsertChildAt(middle, 0);
			Assert.Same(middle, last.GetPreviousSibling());
			root.RemoveChild(middle);
			Assert.Same(first, last.GetPreviousSibling());
			Assert.Same(last, first.GetNextSibling());
		}
	}
}
