namespace DataAccess
{
	using System;
	using System.IO;
	using System.Security.Cryptography;
	using System.Text;

	internal sealed partial class ArchiveReader2 : ConnectionHandler2
	{
		/// <summary>
		/// Sizes follow InitializeTables: 64 Base64 symbols, 64 Base32 symbols (standard then
		/// extended-hex), Base64 decodes up to 'z', both Base32 decodes in 256 entries. The
		/// quoted-printable and percent escapes write HexDigits, so those are the upper-case ones.
		/// </summary>
		static ArchiveReader2()
		{
			alphabet = new char[64];
			charTableB = new char[64];
			decodeTable = new sbyte[123];
			decodeTable2 = new sbyte[256];
			signLimit = decodeTable.Length;
			decodeLimit = decodeTable2.Length;
			HexDigits = "0123456789ABCDEF".ToCharArray();
			charTableC = "0123456789abcdef".ToCharArray();
		}

		/// <summary>
		/// Reads the uuencoded header line that WriteUuEncodedLines writes (the begin word, the
		/// file mode, the file name), keeps the mode in CommandText, fills DataBuffer with the
		/// first data bytes for DecodeUuEncodedLines and returns the name.
		/// </summary>
		internal string ReadNextValue()
		{
			string begin = nsoftware.IPWorks.ECertMgr.Ⴍ(9, 5, 675274523);
			StringBuilder line = new StringBuilder();
			int c;
			while ((c = Source.ReadByte()) != -1)
			{
				if (c != 10)
				{
					if (c != 13)
					{
						line.Append((char)c);
					}
					continue;
				}
				string text = line.ToString();
				line.Length = 0;
				if (!text.StartsWith(begin, StringComparison.Ordinal))
				{
					continue;
				}
				string[] fields = text.Substring(begin.Length).Trim().Split(new char[] { ' ' }, 2);
				settings.CommandText = fields[0];
				Source.Read(DataBuffer, 0, DataBuffer.Length);
				return fields.Length > 1 ? fields[1] : label;
			}
			throw new AppException(1, MelmeTro.Formatters.toitalic.Ⴃ(991541605, 'S', 4));
		}

		/// <summary>
		/// Base32: each read of up to 5 bytes gives 8 symbols of 5 bits, the ones past the data
		/// written as '=' (1 byte gives 2 symbols, 3 bytes 5). CanWrite selects the extended-hex
		/// alphabet, the second 32 entries of charTableB.
		/// </summary>
		private void WriteBase64()
		{
			byte[] block = new byte[5];
			int offset = canWrite ? 32 : 0;
			int count;
			while ((count = Source.Read(block)) != -1)
			{
				ReleaseBuffer();
				long bits = 0;
				for (int i = 0; i < 5; i++)
				{
					bits = bits << 8 | (i < count ? block[i] : 0);
				}
				int symbols = (count * 8 + 4) / 5;
				for (int i = 0; i < 8 && count > 0; i++)
				{
					Target.WriteByte(i < symbols ? charTableB[(int)(bits >> 35 - 5 * i & 31) + offset] : '=');
				}
			}
		}

		/// <summary>
		/// Base32 decoding: symbols are gathered eight at a time, characters outside the alphabet
		/// (line breaks, spaces) are skipped, trailing padding (99) is trimmed and the group gives
		/// its whole bytes; a partial group at the end is dropped.
		/// </summary>
		private void ReadBase64()
		{
			sbyte[] group = new sbyte[8];
			int offset = canWrite ? 128 : 0;
			int count = 0;
			int c;
			while ((c = Source.ReadByte()) != -1)
			{
				ReleaseBuffer();
				if (c >= decodeLimit / 2 || decodeTable2[c + offset] < 0)
				{
					continue;
				}
				group[count++] = decodeTable2[c + offset];
				if (count < 8)
				{
					continue;
				}
				count = 0;
				int size = 8;
				while (size > 0 && group[size - 1] == 99)
				{
					size--;
				}
				long bits = 0;
				for (int i = 0; i < 8; i++)
				{
					bits = bits << 5 | (long)(i < size ? group[i] : 0);
				}
				for (int i = 0; i < size * 5 / 8; i++)
				{
					Target.WriteByte((int)(bits >> 32 - 8 * i & 255));
				}
			}
		}

		/// <summary>
		/// The keyed hash: the HMAC named by the setting text over the key set as Key (ParseHex),
		/// written as hex text or raw bytes like ComputeFileHash.
		/// </summary>
		private void ValidateArgumentsAndHash()
		{
			try
			{
				KeyedHashAlgorithm hmac = CryptoHelpers.CreateKeyedHash(settings.Name);
				CryptoHelpers.ApplyHmacKey(hmac, buffer);
				byte[] array = (byte[])ColumnRewriter.HashStream<HashAlgorithm, Stream>(hmac, Source.BaseStream, 810, 787);
				Target.Write(isLocked ? DecodeHex(array, IsEncrypted) : array);
			}
			catch (Exception ex)
			{
				throw new AppException(ex);
			}
		}

		/// <summary>
		/// Mode 5: nothing in the code tells its format (no caller selects it, and its header words
		/// would be hidden strings with no call to copy), so it is refused like an unknown mode.
		/// </summary>
		private void DecodeToOutput()
		{
			throw new AppException(19, TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorks.ESNPP), 5, 1094123610));
		}

		private void EncodeToOutput()
		{
			DecodeToOutput();
		}

		private void CreateStream(string a)
		{
			Target = new CountSource(a, settings.StartOffset);
		}
	}
}
