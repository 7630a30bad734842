using System;

namespace App.Messaging {
	/// <summary>
	/// Misc. static functions to convert strings and numbers into various formats.
	/// </summary>
	internal sealed class SignatureHelpers {
		public const int ErrorCode101= 101;
		public const int ErrorCode102= 102;
		public const int ErrorCode103= 103;
		public const int ErrorCode104= 104;
		public const int ErrorCode105= 105;
		public const int ErrorCode106= 106;
		public const int ErrorCode107= 107;
		public const int ErrorCode108= 108;
		public const int ErrorCode109= 109;
		public const int ErrorCode110= 110;
		public const int ErrorCode111= 111;
		public const int ErrorCode112= 112;
		public const int ErrorCode113= 113;
		public const int ErrorCode114= 114;
		public const int ErrorCode115= 115;
		public const int ErrorCode116= 116;
		public const int ErrorCode117= 117;
		public const int ErrorCode118= 118;
		public const int ErrorCode119= 119;
		public const int ErrorCode120= 120;
		public const int ErrorCode121= 121;
		public const int ErrorCode122= 122;
		public const int ErrorCode123= 123;
		public const int ErrorCode124= 124;
		public const int ErrorCode125= 125;
		public const int ErrorCode126= 126;
		public const int ErrorCode127= 127;
		public const int ErrorCode128= 128;
		public const int ErrorCode129= 129;

		public const int ErrorUnsupportedEncoding= 500;
		public const int ErrorInvalidArgument= 501;

		public const int HashSha1= 0;
		public const int HashSha224= 1;
		public const int HashSha256= 2;

		public const int HashSha384= 3;
		public const int HashSha512= 4;
		public const int HashRipemd160= 5;
		public const int HashMd2= 6;
		public const int HashMd5= 7;
		public const int HashMd5Sha1= 8;

		public const int OptionNone= 0;
		public const int OptionOne= 1;
		public const int OptionTwo= 2;

		/// <summary>
		/// 1 &lt;&lt; 18 = 262144 bytes.
		/// </summary>
		public const int DefaultBufferSize= (1 << 18);		// 256 kb

		public const int ModeTwo= 2;
		public const int NoValue= -1;

		public const int FlagNone= 0;
		public const int FlagOne= 1;
		public const int FlagTwo= 2;

		/// <summary>
		/// Returns the current system time.
		/// </summary>
		/// <returns>The system time.</returns>
		public static long GetCurrentTimestamp() {
			// Based on the Ticks of the time source, which are converted here.
			return FlagConverter.ToUnixMillis(CommandEncoder.CreateNow().GetDateTime().Ticks);
		}

		/// <summary>
		/// Converts a long value into a byte array (big endian).
		/// </summary>
		/// <param name="buffer">The buffer receiving the bytes (big endian).</param>
		/// <param name="lValue">The value to be converted.</param>
		/// <param name="nNoOfBytes">Specifies how many bytes to use to store the value.</param>
		public static void AppendNumber(ByteBuffer2 buffer, long lValue, int nNoOfBytes) {
			// nNoOfBytes sets the width. A value too large for it cannot be stored in full, for
			// example 300 in 1 byte.
			byte[] bytes= new byte[nNoOfBytes];

			StringUtil2.WriteBigEndian(lValue, bytes, 0, nNoOfBytes);

			buffer.Append(bytes);
		}

		/// <summary>
		/// Converts a byte array (big endian) into a number.
		/// </summary>
		/// <param name="buffer">A byte array (big endian).</param>
		/// <param name="nFrom">The starting index of the byte array from which the first byte used.</param>
		/// <param name="nNoOfBytes">Specifies how many bytes to convert.</param>
		public static int ReadNumber(byte[] buffer, int nFrom, int nNoOfBytes) {
			return StringUtil2.GetInt(buffer, nFrom, nNoOfBytes);
		}

		/// <summary>
		/// Appends the specified number of generated random bytes to the buffer.
		/// </summary>
		/// <param name="buffer">The buffer receiving the bytes.</param>
		/// <param name="nValue">The number of bytes.</param>
		public static void AppendInt(ByteBuffer2 buffer, int nValue) {
			buffer.Append(CryptographyHelper.GenerateRandomBytes(nValue));
		}

		/// <summary>
		/// Removes the leading zero bytes from an unsigned integer value (BigNum).
		/// </summary>
		/// <param name="buffer">The buffer holding the value.</param>
		public static void TrimLeadingZeros(ByteBuffer2 buffer) {
			// A value of all zero bytes is trimmed to an empty buffer.
			while (buffer.CountBytes() > 0 && buffer.CharAt(0) == 0) {
				buffer.RemoveHead(1);
			} // End of while.
		}

		/// <summary>
		/// Either digests the data and appends the result, or transforms the data in place.
		/// </summary>
		/// <param name="algorithm">The algorithm to use.</param>
		/// <param name="data">The data.</param>
		/// <param name="length">The number of bytes to process.</param>
		/// <param name="digest">Digest the data (true) or transform it (false)?</param>
		/// <param name="output">The buffer receiving the digest.</param>
		public static void ProcessCipher(HashAlgorithmBase algorithm, byte[] data, int length, bool digest, ByteBuffer2 output) {
			try {
				if (digest) {
					algorithm.Process(data, 0, length);
					output.SetFromStart(CryptographyHelper.GetHashDigestBytes(algorithm), CryptographyHelper.GetHashStateBits(algorithm));
				} else {
					// The transform writes over the input array in place, and nothing is added to
					// the output.
					algorithm.Transform(data, 0, length, data, 0);
				} // End of if-else (digest).
			} catch (CryptoException ex) {
				// Crypto failures are turned into the coded exception used in the rest of this
				// code.
				throw new CodedException(ex);
			} // End of try-catch.
		}

		/// <summary>
		/// Checks the specified value.
		/// </summary>
		/// <param name="strAlgorithm">The value to check.</param>
		public static bool IsWellFormed(string strAlgorithm) {
			return new FileHandle(strAlgorithm).Exists();
		}

		/// <summary>
		/// Gets the name of the digest algorithm with the specified id.
		/// </summary>
		/// <param name="nDigestValue">Integer Id.</param>
		public static string GetHashName(int nDigestValue) {
			switch (nDigestValue) {
				case HashSha1:
					return "SHA1";

				case HashSha224:
					return "SHA224";

				case HashSha256:
					return "SHA256";

				case HashSha384:
					return "SHA384";

				case HashSha512:
					return "SHA512";

				case HashRipemd160:
					return "RIPEMD160";

				case HashMd2:
					return "MD2";

				case HashMd5:
					return "MD5";

				case HashMd5Sha1:
					return "MD5SHA1";

				// Unknown ids give an empty name rather than an exception.
				default:
					return "";
			}
		}

		/// <summary>
		/// Converts two Buffers into one with the first one containing the size of the second one (used for Double-D-Box).
		/// </summary>
		/// <param name="DDBBuffer">Buffer where to store the results.</param>
		/// <param name="ValueBuffer">Buffer to be converted.</param>
		public static void AppendLengthPrefixed(ByteBuffer2 DDBBuffer, ByteBuffer2 ValueBuffer) {
			ByteBuffer2 length = new ByteBuffer2();

			// The prefix is 2 bytes, big endian. For example, a 300-byte value is written as 0x01
			// 0x2C followed by the bytes. A value longer than 65535 bytes cannot be stored in full
			// in the prefix.
			AppendNumber(length, ValueBuffer.CountBytes(), 2);

			DDBBuffer.SetFromStart(length.GetBuffer(), length.CountBytes());
			DDBBuffer.SetFromStart(ValueBuffer.GetBuffer(), ValueBuffer.CountBytes());
		}

		/// <summary>
		/// Splits the Double-D-Box Buffer: the content it holds is read out and removed together with its size.
		/// </summary>
		/// <param name="EncBuffer">Buffer to be split apart into its two parts.</param>
		/// <param name="ComponentsBuffer">Buffer where to store the content.</param>
		public static void ReadLengthPrefixed(ByteBuffer2 EncBuffer, ByteBuffer2 ComponentsBuffer) {
			int length = ReadNumber(EncBuffer.GetBuffer(), 0, 2);

			// The content starts after the 2-byte prefix, and the prefix and content are then
			// removed together, so repeated calls read records one after another.
			ComponentsBuffer.SetFromStart(EncBuffer.GetTail(2), length);
			EncBuffer.RemoveHead(length + 2);
		}

		/// <summary>
		/// Returns a hex string represetation of the first nLen characters of the given a byte array (from index 0).
		/// </summary>
		/// <param name="baBuffer">Byte Array needing converted.</param>
		/// <param name="nLen">Number of bytes to return in hex representation.</param>
		/// <param name="output">The buffer receiving the result.</param>
		public static void ComputeHashBytes(byte[] baBuffer, int nLen, ByteBuffer2 output) {
			output.AppendString(StringUtil2.ToLatin1String(StringUtil2.Encode(8, baBuffer, 0, nLen, true)));
		}

		/// <summary>
		/// Encodes the byte data with the specified key into the buffer.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <param name="length">The data length.</param>
		/// <param name="key">The key.</param>
		/// <param name="output">The buffer receiving the result.</param>
		public static void ComputeMac(byte[] data, int length, string key, ByteBuffer2 output) {
			output.Append(StringUtil2.ToPem(StringUtil2.CopyRange(data, 0, length), key));
		}

		/// <summary>
		/// Encodes the string with the specified key into the buffer.
		/// </summary>
		/// <param name="value">The string.</param>
		/// <param name="key">The key.</param>
		/// <param name="output">The buffer receiving the result.</param>
		public static void ComputeKeyedHash(string value, string key, ByteBuffer2 output) {
			output.Append(StringUtil2.FromPem(StringUtil2.GetLatin1Bytes(value), key));
		}

		/// <summary>
		/// Tests if a char is a letter (a-z or A-Z) or a digit (0-9).
		/// </summary>
		/// <param name="ch">The char to test.</param>
		/// <returns>True, if the char is a lette or a digit.</returns>
		public static bool IsAlphanumeric(char ch)	{
			if (ch >= 'a' && ch  <= 'z') {
				return true;
			} else if (ch >= 'A' && ch <= 'Z') {
				return true;
			} else if (ch >= '0' && ch <= '9') {
				return true;
			}

			return false;
		}

		/// <summary>
		/// Converts a hex string to byte array.
		/// </summary>
		/// <param name="strHex">The hex value.</param>
		/// <param name="BinBuffer">The byte array buffer to hold the converted value.</param>
		public static void DecodeHexInto(string strHex, ByteBuffer2 BinBuffer) {
			// Odd-length input is skipped without an error, and nothing is appended.
			if (strHex.Length % 2 != 0) {
				return;
			}

			BinBuffer.Append(StringUtil2.Decode(8, StringUtil2.GetLatin1Bytes(strHex)));
		}

		/// <summary>
		/// Determines whether a string is in hex format.
		/// </summary>
		/// <param name="strHex">A string value.</param>
		/// <returns>True, if the string is in hex format.</returns>
		public static bool IsHexString(string strHex) {
			if (strHex.Length%2 != 0) {
				return false;
			}

			// An empty string passes, because zero has an even length and there are no characters
			// to reject.
			foreach(char ch in strHex) {
				if (!((ch >= 'a' && ch <= 'f') ||
					(ch >= 'A' && ch <= 'F') ||
					(ch >= '0' && ch <= '9')))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// True if the string is a Base64 string, false if it is not.
		/// </summary>
		/// <param name="strCert">Cert string.</param>
		/// <returns>True, if the string is a Base64 string.</returns>
		public static bool IsRawBase64(string strCert) {
			ByteBuffer2 text= new ByteBuffer2();

			text.SetText(strCert);
			text.Trim();
			text.ToUpper();

			// Only the PEM header is tested: any text without "-----BEGIN" counts as raw Base64,
			// even if it is not valid Base64.
			if (text.StartsWith("-----BEGIN")) {
				return false;
			} else {
				return true;
			}
		}	// End of Converter.IsBase64(string).

		/// <summary>
		/// Creates the asymmetric algorithm described by the specified string.
		/// </summary>
		/// <param name="strCert">The certificate string.</param>
		/// <returns>The asymmetric algorithm.</returns>
		public static AsymmetricAlgorithmBase ParseCertificate(string strCert) {
			try {
				return CryptographyHelper.CreateAsymmetricAlgorithm(strCert);
			} catch (CryptoException ex) {
				throw new CodedException(ErrorCode101, ex.Message);
			} // End of try-catch.
		}


		/// <summary>
		/// Returns a nLen bytes long hex string representation of the given byte array.
		/// </summary>
		/// <param name="baBuffer">The byte array to convert.</param>
		/// <param name="nOffSet">Initial index of the array.</param>
		/// <param name="nLen">The final length of the hex string.</param>
		/// <param name="output">The buffer receiving the result.</param>
		public static void ComputeDigestRange(byte[] baBuffer, int nOffSet, int nLen, ByteBuffer2 output) {
			output.Append(StringUtil2.Encode(8, baBuffer, nOffSet, nLen));
		}

		/// <summary>
		/// Encodes the bytes of a string with line breaks.
		/// </summary>
		/// <param name="text">The string.</param>
		/// <param name="output">The buffer receiving the result.</param>
		public static void ComputeSecureHash(string text, ByteBuffer2 output) {
			byte[] bytes;
			
			bytes = StringUtil2.GetLatin1Bytes(text);
			ComputeSecureHashBytes(bytes, 0, bytes.Length, output);
		}

		/// <summary>
		/// Performs Base64 encoding on range of buffer.
		/// </summary>
		/// <param name="baBuffer">A byte array.</param>
		/// <param name="nOffSet">The initial index of the array.</param>
		/// <param name="nLen">The final length to be converted into base64.</param>
		/// <param name="output">The buffer receiving the result.</param>
		public static void ComputeSecureHashBytes(byte[] baBuffer, int nOffSet, int nLen, ByteBuffer2 output) {
			Base64Codec codec;

			codec= new Base64Codec(null, new object());
			codec.SetLineBreaks(false);
			codec.SetPadding(false);
			codec.SetPlainRange(baBuffer, nOffSet, nLen);
			codec.SetFormat(14);

			try {
				// An encode failure is swallowed, and whatever the codec holds is appended.
				codec.EncodePlain();																// Attempt to encode, with linebreaks ...
			} catch(CodedException) {
				// Nothing to do.		
			}

			output.Append(codec.GetEncoded());
		}

		/// <summary>
		/// Encodes the bytes of a string without line breaks.
		/// </summary>
		/// <param name="text">The string.</param>
		/// <param name="output">The buffer receiving the result.</param>
		public static void ComputeEncodedDigest(string text, ByteBuffer2 output) {
			byte[] bytes;
			
			bytes= StringUtil2.GetLatin1Bytes(text);
			ComputeEncodedDigestBytes(bytes, 0, bytes.Length, output);
		}

		/// <summary>
		/// Encodes data in range of content Base64 withOUT Line breaks.
		/// </summary>
		/// <param name="baBuffer">A byte array.</param>
		/// <param name="nOffSet">The initial index of the array.</param>
		/// <param name="nLen">The number of bytes to encode.</param>
		/// <param name="output">The buffer receiving the result.</param>
		public static void ComputeEncodedDigestBytes(byte[] baBuffer, int nOffSet, int nLen, ByteBuffer2 output) {
			Base64Codec codec;

			codec= new Base64Codec(null, new object());

			codec.SetEncodedRange(baBuffer, nOffSet, nLen);
			codec.SetFormat(14);

			try {
				codec.DecodeEncoded();																// Attempt to convert, without linebreaks ...
			} catch(CodedException) {
				// Nothing to do.		
			}

			output.Append(codec.GetPlain());
		}

		/// <summary>
		/// Tests if a string only contains letters (a-z or A-Z), digits (0-9), '-' and '_'.
		/// </summary>
		/// <param name="strLetterOrDigit">The string to test.</param>
		public static bool IsUriSafe(string strLetterOrDigit) {
			// Null is treated as empty and returns true.
			foreach (char ch in strLetterOrDigit ?? "") {
				if (!(IsAlphanumeric(ch) || ch == '-' || ch == '_')) {
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Converts an internal encoding identifier to the encoding id of the codec.
		/// </summary>
		/// <param name="nEncodingType">Internal encoding id.</param>
		/// <returns>The codec encoding id, or NoValue if not supported.</returns>
		private static int ToCodecEncoding(int nEncodingType) {
			if (nEncodingType == 1)  {
				return 1;
			} else if (nEncodingType == 2) {
				return 8;
			} else {
				return NoValue;
			}
		}

		/// <summary>
		/// Encodes a byte array using any of the supported encodings.
		/// </summary>
		/// <param name="objInput">A byte array.</param>
		/// <param name="eMSEncoding">An encoding (Base64 only for now).</param>
		/// <param name="objOutput">The resulting encoded byte array.</param>
		public static void EncodeBuffer(BinaryBuffer objInput, int eMSEncoding, BinaryBuffer objOutput) {
			// Id 0 (the same value as HashSha1) means no encoding: the bytes are copied unchanged.
			if (eMSEncoding == HashSha1) {
				objOutput.Append(objInput.ToArray(), objInput.CountBytes());
				return;
			}

			// Only ids 1 and 2 are mapped to codec settings; any other id fails with error 500.
			int encoding= ToCodecEncoding(eMSEncoding);

			if (encoding == NoValue) {
				throw new CodedException(ErrorUnsupportedEncoding, "Unsupported encoding format.");
			}

			Base64Codec codec;

			codec= new Base64Codec(null, new object());

			codec.SetEncodedRange(objInput.ToArray(), 0, objInput.CountBytes());
			codec.SetFormat(encoding);
			// Unlike the digest helpers, a codec failure here is not swallowed and reaches the
			// caller.
			codec.DecodeEncoded();
			objOutput.SetArray(codec.GetPlain());
		}

		/// <summary>
		/// Converts the encoded array of bytes into the decoded array of bytes.
		/// </summary>
		/// <param name="objInput">A byte array.</param>
		/// <param name="eMSEncoding">An encoding (Base64 only for now).</param>
		/// <param name="objOutput">The resulting decoded byte array.</param>
		public static void DecodeBuffer(BinaryBuffer objInput, int eMSEncoding, BinaryBuffer objOutput) {
			if (eMSEncoding == HashSha1) {
				objOutput.Append(objInput.ToArray(), objInput.CountBytes());
				return;
			}

			int encoding= ToCodecEncoding(eMSEncoding);

			if (encoding == NoValue) {
				throw new CodedException(ErrorUnsupportedEncoding, "Unsupported encoding format.");
			}

			Base64Codec codec;

			codec= new Base64Codec(null, new object());

			codec.SetPlainRange(objInput.ToArray(), 0, objInput.CountBytes());
			codec.SetFormat(encoding);
			codec.EncodePlain();
			objOutput.SetArray(codec.GetEncoded());
		}

		/// <summary>
		/// Returns the length in bytes of the file at the specified path (0 for a directory or a missing file).
		/// </summary>
		/// <param name="text">The file path.</param>
		/// <returns>The file size.</returns>
		public static long GetFileSize(string text) {
			FileHandle handle;
			handle= new FileHandle(text);
			return handle.Length;
		}

	}	// End of class Functions.
}
