using System;
using DataAccess;
using Xunit;

namespace Tests
{
	public class CryptoCoreTests
	{
		internal static byte[] Hex(string text)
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
			int rounds = CipherKeyHelper.ExpandKey(Hex("000102030405060708090A0B0C0D0E0F"), 16, encrypt, decrypt);
			block = Hex("00112233445566778899AABBCCDDEEFF");
			CipherKeyHelper.EncryptBlock(block, encrypt, rounds, 16);
			Assert.Equal(Hex("69C4E0D86A7B0430D8CDB78070B4C55A"), block);
			CipherKeyHelper.DecryptBlock(block, decrypt, rounds, 16);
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

		// The key factory the 017 key readers build RSA and DSA keys with (015's KeyFactory under
		// 017's names): the public key is the SubjectPublicKeyInfo of (n, e), and the parts come back
		// where KeyExporter reads them (modulus, exponent; DSA p, q, g from the cursor).
		[Fact]
		public void KeyFactoryBuildsRsaAndDsaKeysFromTheirParts()
		{
			ComparableValue rsa = ExpressionNode.Parse("RSA").ConvertToPair(new PairNode(new BigNumber(1, Hex("C5")), new BigNumber(1, Hex("03"))));
			Assert.Equal(Hex("301B300D06092A864886F70D0101010500030A003007020200C5020103"), rsa.GetPayload());
			Assert.Equal(Hex("00C5"), ((IDataBlockReader)rsa).GetHeaderSource().ToByteArray());
			Assert.Equal(Hex("03"), ((IDataBlockReader)rsa).GetBlockSource().ToByteArray());

			ValueReader dsa = ExpressionNode.Parse("DSA").ConvertToTuple(new ConnectionContext(new BigNumber(1, Hex("05")), new BigNumber(1, Hex("17")), new BigNumber(1, Hex("0B")), new BigNumber(1, Hex("04"))));
			IRecordSetCursor domain = ((IRecordSetWriter)dsa).GetCursor();
			Assert.Equal(Hex("05"), ((IRecordSetWriter)dsa).GetWriterSet().ToByteArray());
			Assert.Equal(Hex("17"), domain.GetFirstRecordSet().ToByteArray());
			Assert.Equal(Hex("0B"), domain.GetNextRecordSet().ToByteArray());
			Assert.Equal(Hex("04"), domain.GetPreviousRecordSet().ToByteArray());
			Assert.Throws<App.Messaging.CodedException>(() => ExpressionNode.Parse("EC"));
		}

		// The Edwards curves of 017's EdDSA keys, through the FieldArithmetic steps Ed25519Signer
		// takes: the RFC 8032 public keys come out of the fixed-base multiplications, and the RFC's
		// signatures of the empty message pass the verification equations.
		[Fact]
		public void EdwardsCurvesGiveTheRfc8032KeysAndVerify()
		{
			// Ed25519, test 1.
			byte[] digest = System.Security.Cryptography.SHA512.Create().ComputeHash(Hex("9D61B19DEFFD5A60BA844AF492EC2CC44449C5697B326919703BAC031CAE7F60"));
			digest[0] &= 0xF8;
			digest[31] = (byte)((digest[31] & 0x3F) | 0x40);
			EntryHolder point = new EntryHolder();
			FieldArithmetic.ScalarMultiplyBase(ref point, digest);
			byte[] publicKey = new byte[32];
			FieldArithmetic.EncodePoint(publicKey, point);
			Assert.Equal(Hex("D75A980182B10AB7D54BFED3C964073A0EE172F3DAA62325AF021A68F707511A"), publicKey);
			byte[] signature = Hex("E5564300C360AC729086E2CC806E828A84877F1EB8E5D974D873E065224901555FB8821590A33BACC61E39701CF9B46BD25BF5F0595BBE24655141438E7A100B");
			byte[] r = new byte[32], s = new byte[32], hashed = new byte[64];
			Array.Copy(signature, r, 32);
			Array.Copy(signature, 32, s, 0, 32);
			Array.Copy(r, hashed, 32);
			Array.Copy(publicKey, 0, hashed, 32, 32);
			byte[] challenge = System.Security.Cryptography.SHA512.Create().ComputeHash(hashed);
			FieldArithmetic.ReduceScalar(challenge);
			EntryHolder negated = new EntryHolder();
			Assert.True(FieldArithmetic.DecodePublicPoint(ref negated, publicKey));
			IndexHolder result = new IndexHolder();
			FieldArithmetic.DoubleScalarMultiply(ref result, challenge, negated, s);
			byte[] encoded = new byte[32];
			FieldArithmetic.EncodeProjective(encoded, result);
			Assert.Equal(r, encoded);

			// Ed448, test 1 (the 114-byte SHAKE256 digests from 015's Shake256Digest).
			App.Messaging.Shake256Digest shake = new App.Messaging.Shake256Digest();
			shake.SetOutputLength(912);
			byte[] secret = shake.ComputeHash(Hex("6C82A562CB808D10D632BE89C8513EBF6C929F34DDFA8C9F63C9960EF6E348A3528C8A3FCC2F044E39A3FC5B94492F8F032E7549A20098F95B"));
			secret[0] &= 0xFC;
			secret[55] |= 0x80;
			uint[] words = new uint[14];
			FieldArithmetic.LoadWordChecked(ref words, secret);
			DescriptorHolder extended = new DescriptorHolder();
			FieldArithmetic.ExpandKeyBits(extended, words);
			byte[] widePublicKey = new byte[57];
			FieldArithmetic.EncodeScalarOutput(widePublicKey, extended);
			Assert.Equal(Hex("5FD7449B59B461FD2CE787EC616AD46A1DA1342485A70E1F8A0EA75D80E96778EDF124769B46C7061BD6783DF1E50F6CD1FA1ABEAFE8256180"), widePublicKey);
			byte[] wideSignature = Hex("533A37F6BBE457251F023C0D88F976AE2DFB504A843E34D2074FD823D41A591F2B233F034F628281F2FD7A22DDD47D7828C59BD0A21BFD3980FF0D2028D4B18A9DF63E006C5D1C2D345B925D8DC00B4104852DB99AC5C7CDDA8530A113A0F4DBB61149F05A7363268C71D95808FF2E652600");
			DescriptorHolder publicPoint = new DescriptorHolder(), signaturePoint = new DescriptorHolder();
			Assert.True(FieldArithmetic.DecodePoint(ref publicPoint, widePublicKey));
			Assert.True(FieldArithmetic.DecodePoint(ref signaturePoint, wideSignature));
			byte[] sBytes = new byte[57];
			Array.Copy(wideSignature, 57, sBytes, 0, 57);
			uint[] sWords = new uint[14];
			Assert.NotEqual(0u, FieldArithmetic.LoadWordChecked(ref sWords, sBytes));
			byte[] dom = new byte[10 + 57 + 57];
			System.Text.Encoding.ASCII.GetBytes("SigEd448").CopyTo(dom, 0);
			Array.Copy(wideSignature, 0, dom, 10, 57);
			Array.Copy(widePublicKey, 0, dom, 67, 57);
			shake = new App.Messaging.Shake256Digest();
			shake.SetOutputLength(912);
			byte[] wideHash = shake.ComputeHash(dom);
			uint[] wideChallenge = new uint[14];
			FieldArithmetic.PackBytesAndReduce(ref wideChallenge, wideHash, wideHash.Length);
			MethodHolder expected = new MethodHolder(), left = new MethodHolder(), right = new MethodHolder();
			TransformPool pool = new TransformPool();
			FieldArithmetic.DecryptBlock(ref expected, sWords, 448);
			FieldArithmetic.ComputeProduct(ref left, publicPoint);
			FieldArithmetic.ProcessBlock(ref left, wideChallenge);
			FieldArithmetic.ComputeProduct(ref right, signaturePoint);
			FieldArithmetic.ModularMultiply(ref pool, right);
			FieldArithmetic.LadderFirstStep(ref left, pool);
			FieldArithmetic.ReduceProjective(expected);
			FieldArithmetic.ReduceProjective(left);
			Assert.True(FieldArithmetic.HasCommonBits(left, expected));
		}

		// Settings values encrypted one after another under a key string are read back by a
		// provider made later from the same key string.
		[Fact]
		public void Aes256SettingsValuesAreReadBackByANewProvider()
		{
			App.Messaging.Aes256Provider writer = App.Messaging.Aes256Provider.CreateFromKeyString("settings key");
			writer.Encrypt("first value");
			string second = writer.Encrypt("the second stored value");
			Assert.Equal("the second stored value", App.Messaging.Aes256Provider.CreateFromKeyString("settings key").Decrypt(second));
		}

		// The ChaCha20-Poly1305 engine's MAC (RFC 8439, 2.5.2), fed in two pieces that do not end on
		// a block boundary, as the engine feeds associated data and ciphertext.
		[Fact]
		public void Poly1305GivesTheRfc8439Tag()
		{
			Poly1305 mac = new Poly1305();
			mac.SetKey(Hex("85D6BE7857556D337F4452FE42D506A80103808AFB0DB2FD4ABFF6AF4149F51B"));
			byte[] text = System.Text.Encoding.ASCII.GetBytes("Cryptographic Forum Research Group");
			mac.Update(text, 0, 5);
			mac.Update(text, 5, text.Length - 5);
			mac.Finish();
			Assert.Equal(Hex("A8061DC1305136C6C22B8BAF0C0127A9"), mac.GetTag());
		}

		// SetTag on ByteBuffer4 (like StartSequence) puts everything written
		// under its tag when the bytes are taken, whether it is called before or after the writes.
		[Fact]
		public void SetTagWrapsLikeStartSequence()
		{
			ByteBuffer4 attribute = new ByteBuffer4();
			attribute.WriteIdentifier("2.5.4.3", 6);
			attribute.WriteTagged(new byte[] { 0x41 }, 19);
			attribute.StartSequence();
			ByteBuffer4 set = new ByteBuffer4();
			set.SetTag(49);
			set.Append(attribute);
			Assert.Equal(Hex("310A300806035504031301" + "41"), set.ToArray());

			ByteBuffer4 signature = new ByteBuffer4();
			signature.WriteTagged(new byte[] { 0x01 }, 2);
			signature.WriteInteger(5, 2);
			signature.SetTag(48);
			Assert.Equal(Hex("3006020101020105"), signature.ToArray());

			ByteBuffer4 reader = new ByteBuffer4(signature.ToArray());
			reader.ReadHeader();
			Assert.Equal(1, reader.ReadInteger());
			Assert.Equal(new byte[] { 5 }, reader.ReadBytes());
			Assert.Equal(2, reader.GetTag());
			Assert.False(ByteBuffer4.IsWellFormed(Hex("3006020101")));
		}

		// A certificate chosen by a segment of a byte array is found by that segment alone ...
		[Fact]
		public void CertificateHolderFindsTheCertificateOfTheGivenSegment()
		{
			string first = "-----BEGIN CERTIFICATE-----\n" +
				"MIIBfTCCASOgAwIBAgIUc8FP+ym9RPAG4XbRyekyr3U9PRIwCgYIKoZIzj0EAwIw\n" +
				"EzERMA8GA1UEAwwISG9sZGVyIEEwIBcNMjYxMjIwMjA1MDI0WhgPMjEyNjExMjYy\n" +
				"MDUwMjRaMBMxETAPBgNVBAMMCEhvbGRlciBBMFkwEwYHKoZIzj0CAQYIKoZIzj0D\n" +
				"AQcDQgAExG0kKiSnZW2HlZDfGDsl5WMdnAkaM1RloRLy4ensHOMYe4S4q170/D7R\n" +
				"kGJ34S0gDbYXlDDogz2NpC6jgJk3uqNTMFEwHQYDVR0OBBYEFCXGLCNwxKU7G9Rq\n" +
				"2kiHSjqfqWyrMB8GA1UdIwQYMBaAFCXGLCNwxKU7G9Rq2kiHSjqfqWyrMA8GA1Ud\n" +
				"EwEB/wQFMAMBAf8wCgYIKoZIzj0EAwIDSAAwRQIgCGsdXVd+W0JSLa3F36iJCBEi\n" +
				"m3c39W41qfkrNMq2mE8CIQCOPeOJVvlMZeKEvj+oZsvVKnXzn+xM2ifs+77zs5k1\n" +
				"mQ==\n" +
				"-----END CERTIFICATE-----\n";
			string second = "-----BEGIN CERTIFICATE-----\n" +
				"MIIBfTCCASOgAwIBAgIUFWjgpsno6amtuUir8GyREIbZv64wCgYIKoZIzj0EAwIw\n" +
				"EzERMA8GA1UEAwwISG9sZGVyIEIwIBcNMjYxMjIwMjA1MDI0WhgPMjEyNjExMjYy\n" +
				"MDUwMjRaMBMxETAPBgNVBAMMCEhvbGRlciBCMFkwEwYHKoZIzj0CAQYIKoZIzj0D\n" +
				"AQcDQgAE1eq0Gch8xP3uMlbRUq/cfNxm4n8M+CdLa0wk9EAoHkuQGRGkBAtlvmvd\n" +
				"FqrcSnVobbiYY0/MJut7NGLLeO1uxaNTMFEwHQYDVR0OBBYEFELRfpcAHdrAdHoq\n" +
				"/gdYwQWkgdt6MB8GA1UdIwQYMBaAFELRfpcAHdrAdHoq/gdYwQWkgdt6MA8GA1Ud\n" +
				"EwEB/wQFMAMBAf8wCgYIKoZIzj0EAwIDSAAwRQIhANjCy0tZZ95lZJrGW3tNC5Lk\n" +
				"7NhHzG3htJ1K7lHanZmBAiBJE3hXt6vOV61fGMbJoEupMPHV/louLLG8Dl7tbdHP\n" +
				"ng==\n" +
				"-----END CERTIFICATE-----\n";
			byte[] der = Convert.FromBase64String(second.Replace("-----BEGIN CERTIFICATE-----", "").Replace("-----END CERTIFICATE-----", "").Replace("\n", ""));
			byte[] padded = new byte[der.Length + 8];
			Array.Copy(der, 0, padded, 4, der.Length);
			App.Messaging.CertificateHolder holder = new App.Messaging.CertificateHolder();
			holder.SetStoreType(9);
			holder.SetStoreBytes(System.Text.Encoding.ASCII.GetBytes(first + second));
			holder.SetPassword("");
			holder.SetPrivateKeySegment(padded, 4, der.Length);
			Assert.Equal(der, holder.GetRawCertBytes());
			// ... and by the whole array, also when no password was set to open the store first.
			holder = new App.Messaging.CertificateHolder();
			holder.SetStoreType(9);
			holder.SetStoreBytes(System.Text.Encoding.ASCII.GetBytes(first + second));
			holder.SetPrivateKey(der);
			Assert.Equal(der, holder.GetRawCertBytes());
		}

		// A DSA key is written and fingerprinted as an SSH key named ssh-dss.
		[Fact]
		public void DsaCertificateGivesTheSshDssKeyAndFingerprint()
		{
			string pem = "-----BEGIN CERTIFICATE-----\n" +
				"MIIC1DCCAoKgAwIBAgIUah8ADujak45uD3vuV3ZiOD7SpCcwCwYJYIZIAWUDBAMC\n" +
				"MA4xDDAKBgNVBAMMA0RzYTAgFw0yNjEyMjAyMDU1NDZaGA8yMTI2MTEyNjIwNTU0\n" +
				"NlowDjEMMAoGA1UEAwwDRHNhMIIBvzCCATQGByqGSM44BAEwggEnAoGBALyhuNzD\n" +
				"O/w5OyrqKV0xdifiCbgG+8w01kObTXSQROf5Bd2W4oNvM9GgvLnVZV8L+Ssrpt7r\n" +
				"23PhiRMojQPogH4yqedrWlKPaUFf9Aqe4sjHwkKeieC14QLCh0n3pi0PkBFh+m2b\n" +
				"va9SfwlCCjVOEdPIN0ZUXQxy5UU1uXBuEPD9Ah0A5nKPp1o6I6jB9AQabQn7GZec\n" +
				"lrTDZmD7LZnVRwKBgQCX99s5Y3xRx1Njfywcz8GoIUkooRkCEBRbSBBv4akwVJoJ\n" +
				"eb0UeZz+ZzfhODesAf7fV9djCoEi+7BYaaxoDs3U0sfmB1WugsG9llx+/oV7nzxc\n" +
				"Fw2wdvUIsz2F61kkckvsHv2+J6/lUJKhv/IG77UaOrdnpCB9Y8ZB+KUX0K559gOB\n" +
				"hAACgYBoT7kEDBVo6umppZt9pDCIKGFfGXhVqiWiOTNrnry9olu0KB54vxQYhwhd\n" +
				"j5uMJ7UD/vgRUGwlJaPMN70QJPrOa/cKpr1hu3wilYv05Ozra6FEbHgT8rNH8oZl\n" +
				"ZgbkDXil4N8fsJ/+yeSZ+hzR1goIv49aqrR2HSdOBF6KQ778SaNTMFEwHQYDVR0O\n" +
				"BBYEFDL1H3YwkJ3zjlywp9QBAOgUdWOCMB8GA1UdIwQYMBaAFDL1H3YwkJ3zjlyw\n" +
				"p9QBAOgUdWOCMA8GA1UdEwEB/wQFMAMBAf8wCwYJYIZIAWUDBAMCAz8AMDwCHFgX\n" +
				"SUEiHtunUEv2ogW3JGoBNrsXneY2JtdErlQCHAKtqeII5esO5bNKSCJdehAAOtXm\n" +
				"xt4gIv7A5RY=\n" +
				"-----END CERTIFICATE-----\n";
			App.Messaging.CertificateHolder holder = new App.Messaging.CertificateHolder(System.Text.Encoding.ASCII.GetBytes(pem));
			App.Messaging.CertificateProvider provider = new App.Messaging.CertificateProvider(null, new object());
			provider.GetConfigSetting(new App.Messaging.ConfigRequest("CertificateOutputFormat=OPENSSHPUBLICKEY"));
			provider.SetCertificate(holder);
			provider.ExportCertificate("");
			string line = provider.GetConfigSetting(new App.Messaging.ConfigRequest("SavedCert"));
			Assert.StartsWith("ssh-dss AAAAB3NzaC1kc3MAAA", line);
			byte[] blob = Convert.FromBase64String(line.Substring("ssh-dss ".Length));
			byte[] md5 = System.Security.Cryptography.MD5.Create().ComputeHash(blob);
			Assert.Equal(BitConverter.ToString(md5).Replace("-", ":"), holder.GetMd5Fingerprint());
		}

		// An EC private key read from SEC1 data without the optional public key (d and the curve
		// only) is encoded as PKCS#8 without the public point.
		[Fact]
		public void EcPrivateKeyWithoutPublicPointIsEncoded()
		{
			string d = "0102030405060708090A0B0C0D0E0F101112131415161718191A1B1C1D1E1F20";
			App.Messaging.EcKeyReader key = new App.Messaging.EcKeyReader(Hex("3031020101" + "0420" + d + "A00A06082A8648CE3D030107"), null);
			Assert.Equal(Hex("3041020100301306072A8648CE3D020106082A8648CE3D030107" + "04273025020101" + "0420" + d), key.GetPrivateKey().GetEncoded());
		}

		// AES decrypts CFB ciphertext, and CFB (full-block and 8-bit) and OFB give the NIST SP 800-38A
		// answers.
		[Fact]
		public void AesFeedbackModesGiveTheNistAnswers()
		{
			byte[] key = Hex("2B7E151628AED2A6ABF7158809CF4F3C");
			byte[] iv = Hex("000102030405060708090A0B0C0D0E0F");
			byte[] plain = Hex("6BC1BEE22E409F96E93D7E117393172AAE2D8A571E03AC9C9EB76FAC45AF8E51");
			App.Messaging.AesAlgorithm aes = new App.Messaging.AesAlgorithm();
			aes.KeySize = 128;
			aes.Mode = App.Messaging.CipherMode2.CFB;
			byte[] cfb = Hex("3B3FD92EB72DAD20333449F8E83CFB4AC8A64537A0B3A93FCDE3CDAD9F1CE58B");
			Assert.Equal(plain, aes.CreateDecryptor(key, iv).Process(cfb, 0, cfb.Length));
			Assert.Equal(cfb, aes.CreateEncryptor(key, iv).Process(plain, 0, plain.Length));
			aes.Mode = App.Messaging.CipherMode2.OFB;
			Assert.Equal(Hex("3B3FD92EB72DAD20333449F8E83CFB4A7789508D16918F03F53C52DAC54ED825"), aes.CreateEncryptor(key, iv).Process(plain, 0, plain.Length));
			aes.Mode = App.Messaging.CipherMode2.CFB;
			aes.FeedbackSize = 8;
			Assert.Equal(Hex("3B79424C9C0DD436BACE9E0ED4586A4F32B9"), aes.CreateEncryptor(key, iv).Process(plain, 0, 18));
		}
	}
}
