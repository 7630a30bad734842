/*
 * Passes a source stream through while hashing it, so the digest covers the given headers followed
 * by the body. The headers are normalized, hashed and placed in the buffer before any source data,
 * so readers see them first; each later FillBuffer hashes what it reads, and the first empty read
 * finalizes the digest. RawHash, HashCopy and GetMicString give a result only after the stream has
 * been read to its end. If SetMdnFields supplied a directory, finishing also writes an XML
 * verification file there that holds the MIC string.
 */
using App.Messaging;
using System;

namespace App.Messaging
{
	internal sealed class DigestStream : ByteStream
	{
		private int micAlgorithm;

		private int position;

		private int length;

		private bool finished;

		private byte[] digest;

		private ByteStream source;

		private HashEngine hashEngine;

		private byte[] buffer = new byte[65536];

		private string verificationDirectory = "";

		private string mdnOptions = "";

		private string verificationFileName = "";

		private string customData = "";

		public DigestStream(ByteStream pSource, string pHeaders, int pMicAlgorithm)
		{
			source = pSource;
			micAlgorithm = pMicAlgorithm;
			InitDigest();
			// Non-empty headers are made to end in a blank line: "X: 1\r\n" gains one CRLF, "X: 1"
			// gains two, and text already ending in CRLFCRLF is left as is.
			if (pHeaders.Length > 0 && !pHeaders.EndsWith("\r\n\r\n"))
			{
				if (pHeaders.EndsWith("\r\n"))
				{
					pHeaders += "\r\n";
				}
				else
				{
					pHeaders += "\r\n\r\n";
				}
			}
			byte[] array = StringUtil2.GetLatin1Bytes(pHeaders);
			UpdateDigest(array);
			ArrayUtil.Copy(array, 0, buffer, 0, array.Length);
			length = array.Length;
		}

		public void SetMdnFields(string pVerificationDirectory, string pMdnOptions, string pVerificationFileName, string pCustomData)
		{
			verificationDirectory = pVerificationDirectory;
			mdnOptions = pMdnOptions;
			verificationFileName = pVerificationFileName;
			customData = pCustomData;
		}

		/// <summary>
		/// Null until end of stream, and stays null when no hash engine was chosen.
		/// </summary>
		public byte[] RawHash()
		{
			return digest;
		}

		public byte[] HashCopy()
		{
			if (digest != null)
			{
				return StringUtil2.EncodeBase64(digest, false);
			}
			return null;
		}

		public override int ReadByte()
		{
			if (position >= length)
			{
				FillBuffer();
			}
			if (length <= 0)
			{
				return -1;
			}
			return buffer[position++] & 0xFF;
		}

		public override int Read(byte[] pBuffer)
		{
			return Read(pBuffer, 0, pBuffer.Length);
		}

		/// <summary>
		/// The first byte goes through ReadByte so that an empty stream returns -1; after that the
		/// loop copies whole buffered runs and stops early at end, returning the partial count.
		/// </summary>
		public override int Read(byte[] pBuffer, int pPosition, int pSize)
		{
			int result = ReadByte();
			if (result == -1)
			{
				return -1;
			}
			pBuffer[pPosition] = (byte)result;
			int num = 1;
			while (num < pSize)
			{
				if (position >= length)
				{
					FillBuffer();
				}
				if (length <= 0)
				{
					break;
				}
				int num2 = System.Math.Min(pSize - num, length - position);
				Platform.CopyBytes(buffer, position, pBuffer, pPosition + num, num2);
				num += num2;
				position += num2;
			}
			return num;
		}

		public override int Available()
		{
			return source.Available();
		}

		public override void Close()
		{
			source.Close();
		}

		private void FillBuffer()
		{
			length = source.Read(buffer, 0, buffer.Length);
			position = 0;
			if (length <= 0)
			{
				// End of source finalizes the digest; the finished flag keeps repeated end-of-data
				// reads from finishing it twice.
				CompleteDigest();
			}
			else
			{
				UpdateDigest(buffer, 0, length);
			}
		}

		private void InitDigest()
		{
			try
			{
				// Codes without a branch here, and code 2 in FIPS mode, leave hashEngine null, so
				// nothing is hashed and the digest stays null.
				if (micAlgorithm == 2 && !AuthenticatorSettings.FipsMode)
				{
					hashEngine = new HashEngine("md5");
				}
				if (micAlgorithm == 1)
				{
					hashEngine = new HashEngine("sha1");
				}
				if (micAlgorithm == 4)
				{
					hashEngine = new HashEngine("sha-256");
				}
				if (micAlgorithm == 5)
				{
					hashEngine = new HashEngine("sha-384");
				}
				if (micAlgorithm == 6)
				{
					hashEngine = new HashEngine("sha-512");
				}
				if (micAlgorithm == 3)
				{
					hashEngine = new HashEngine("sha-224");
				}
				if (hashEngine != null)
				{
					hashEngine.Reset();
				}
			}
			catch (System.Exception procError)
			{
				throw new CodedException(220, "Unknown crypto error: " + CodedException.GetMessage(procError));
			}
		}

		private void UpdateDigest(byte[] pBuffer)
		{
			if (hashEngine != null)
			{
				hashEngine.Update(pBuffer);
			}
		}

		private void UpdateDigest(byte[] pBuffer, int pOffset, int pLength)
		{
			if (hashEngine != null)
			{
				hashEngine.Update(pBuffer, pOffset, pLength);
			}
		}

		private void CompleteDigest()
		{
			if (finished)
			{
				return;
			}
			finished = true;
			if (hashEngine != null)
			{
				digest = hashEngine.Finish();
			}
			// An empty directory, the default when SetMdnFields is never called, skips writing the
			// verification file.
			if (verificationDirectory.Equals(""))
			{
				return;
			}
			TextBuffer2 verificationData = new TextBuffer2();
			verificationData.Append("<AsyncMDNVerificationData>\n");
			verificationData.Append("<OriginalContentMIC>" + GetMicString() + "</OriginalContentMIC>\n");
			verificationData.Append("<OriginalMDNOptions>" + mdnOptions + "</OriginalMDNOptions>\n");
			if (!StringUtil2.IsNullOrEmpty(customData))
			{
				verificationData.Append("<CustomData>" + customData + "</CustomData>\n");
			}
			verificationData.Append("</AsyncMDNVerificationData>\n");
			FileHandle verificationFile = new FileHandle(verificationDirectory, verificationFileName);
			byte[] array = StringUtil2.GetLatin1Bytes(verificationData.ToString());
			FileOutputStream output = null;
			try
			{
				output = new FileOutputStream(verificationFile);
				output.Write(array, 0, array.Length);
			}
			catch (System.IO.IOException ioError)
			{
				// Write failures surface as code 614; an error while closing is ignored.
				throw new CodedException(ioError, 614, CodedException.GetMessage(ioError));
			}
			finally
			{
				try
				{
					output?.Close();
				}
				catch (System.IO.IOException)
				{
				}
			}
		}

		/// <summary>
		/// Builds the Base64 digest followed by ", name" and CRLF, e.g. "&lt;base64&gt;,
		/// sha-256\r\n" for code 4; returns an empty string before the digest exists.
		/// </summary>
		public string GetMicString()
		{
			string text = "";
			if (digest != null)
			{
				text += StringUtil2.ToLatin1String(HashCopy());
				if (micAlgorithm == 2)
				{
					text += ", md5\r\n";
				}
				else if (micAlgorithm == 1)
				{
					text += ", sha1\r\n";
				}
				else if (micAlgorithm == 4)
				{
					text += ", sha-256\r\n";
				}
				else if (micAlgorithm == 5)
				{
					text += ", sha-384\r\n";
				}
				else if (micAlgorithm == 6)
				{
					text += ", sha-512\r\n";
				}
				else if (micAlgorithm == 3)
				{
					text += ", sha-224\r\n";
				}
			}
			return text;
		}
	}
}
