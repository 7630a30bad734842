using System;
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
	}
}
