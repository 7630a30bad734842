/*
 * Converts a byte stream to Base64 text and back, reading from inputStream and writing to
 * outputStream. Busy works as the end-of-input flag through IsEndOfInput and SetEndOfInput, and
 * EncodeFinalBlock passes it on to EncodeStream, where it turns on CRLF line breaks.
 * GetShiftJisFlag encodes in URL-safe form without padding. EncodeWithLineBreaks and
 * EncodeWithoutLineBreaks both run DecodeStream, with and without URL-safe characters.
 */
using System.Security;
using System.Runtime.CompilerServices;

namespace DataAccess
{
    internal sealed partial class Base64Writer : ConnectionBuffer
	{
		public bool IsEndOfInput()
		{
			var value = Busy;
			return value;
		}
		
		public void SetEndOfInput(bool value)
		{
			Busy = value;
		}
		
		internal void GetShiftJisFlag()
		{
			EncodeStream(inputStream, outputStream, Busy, pad:false, urlSafe:true);
		}
		
		internal void EncodeFinalBlock()
		{
			EncodeStream(inputStream, outputStream, Busy, pad:true, urlSafe:false);
		}
		
		/// <summary>
		/// In URL-safe mode indices 62 and 63 become '-' and '_'; every other index, and both of
		/// these when urlSafe is false, comes from alphabetTable.
		/// </summary>
		private static char GetEncodeChar(int i, bool urlSafe)
		{
			if (urlSafe)
			{
				if (i == 62)
					return '-';
				if (i == 63)
					return '_';
			}
			return alphabetTable[i];
		}
		
		private void EncodeStream(MelmeTro.core.j2cs.CoreStream fs, MelmeTro.core.j2cs.CoreStream ts, bool crlf, bool pad, bool urlSafe)
		{
			byte[] block = new byte[3];
			int lineLength = 0;
			while (true)
			{
				// Each read fills up to three bytes; a count of -1 ends the encoding, and a short
				// count yields 2 or 3 characters, e.g. the single byte 77 gives indices 19 and 16.
				int count = fs.Read(block);
				if (ReferenceEquals(fs, inputStream) && ReferenceEquals(ts, outputStream))
					ReportProgress();
				switch (count)
				{
					case -1:
						return;
					case 1:
						ts.Write(GetEncodeChar(block[0] >> 2 & 63, urlSafe));
						ts.Write(GetEncodeChar(block[0] << 4 & 48, urlSafe));
						if (pad && !urlSafe)
						{
							ts.Write('=');
							ts.Write('=');
						}
						break;
					case 2:
						ts.Write(GetEncodeChar(block[0] >> 2 & 63, urlSafe));
						ts.Write(GetEncodeChar((block[0] << 4 & 48) + (block[1] >> 4 & 15), urlSafe));
						ts.Write(GetEncodeChar(block[1] << 2 & 60, urlSafe));
						if (pad && !urlSafe)
							ts.Write('=');
						break;
					case 3:
						ts.Write(GetEncodeChar(block[0] >> 2 & 63, urlSafe));
						ts.Write(GetEncodeChar((block[0] << 4 & 48) + (block[1] >> 4 & 15), urlSafe));
						ts.Write(GetEncodeChar((block[1] << 2 & 60) + (block[2] >> 6 & 3), urlSafe));
						ts.Write(GetEncodeChar(block[2] & 63, urlSafe));
						break;
				}
				// A line break is written once lineLength reaches options.ႠႥ, and also after a
				// read that returns 0 bytes.
				if (count != 0)
				{
					lineLength += 4;
					if (lineLength != options.ႠႥ)
						continue;
				}
				if (crlf && !urlSafe)
				{
					ts.Write(DeferredResult.CarriageReturn);
					ts.Write(DeferredResult.LineFeed);
					lineLength = 0;
				}
			}
		}
		
		internal void EncodeWithLineBreaks()
		{
			this.DecodeStream(inputStream, outputStream, true);
		}
		
		internal void EncodeWithoutLineBreaks()
		{
			this.DecodeStream(inputStream, outputStream, false);
		}
		
		private void DecodeStream(MelmeTro.core.j2cs.CoreStream fs, MelmeTro.core.j2cs.CoreStream ts, bool urlSafe)
		{
			sbyte[] quad = new sbyte[4];
			byte[] data = new byte[65536];
			int position = 0;
			int count = 0;
			int filled = 0;
			while (true)
			{
				// Refills the 64 KB buffer only when every byte from the last read has been used.
				if (position >= count)
				{
					position = 0;
					count = fs.Read(data);
				}
				if (ReferenceEquals(fs, inputStream) && ReferenceEquals(ts, outputStream))
					ReportProgress();
				if (count > 0)
				{
					int c = data[position++];
					// Bytes outside the table are rejected unless URL-safe '-' or '_' applies, or
					// IsReadable() permits CR, LF, space or tab.
					if (c < decodeTableLength && decodeTable[c] >= 0)
						quad[filled++] = decodeTable[c];
					else if (urlSafe && c == 45)
						quad[filled++] = 62;
					else if (urlSafe && c == 95)
						quad[filled++] = 63;
					else if (!(IsReadable() && (c == 13 || c == 10 || c == 32 || c == 9)))
						throw new ProtocolException(26, ReturnValueCommand.DecodeTableEntry(1079458797, 24, 3, 7L));
					if (filled < 4)
						continue;
				}
				else
				{
					// Without URL-safe mode a partial group left at end of input is dropped; in
					// URL-safe mode it is padded with the marker value 99.
					if (!urlSafe || filled <= 0)
						return;
					while (filled < 4)
						quad[filled++] = 99;
				}
				
				// A 99 in the last slot marks a short group, e.g. [19,16,99,99] gives the single
				// byte 77.
				if (quad[3] != 99)
				{
					ts.Write((quad[0] << 2 | quad[1] >> 4) & 255);
					ts.Write((quad[1] << 4 | quad[2] >> 2) & 255);
					ts.Write((quad[2] << 6 | (byte) quad[3]) & 255);
					filled = 0;
					continue;
				}
				if (quad[2] == 99)
				{
					ts.Write((quad[0] << 2 | quad[1] >> 4) & 255);
				}
				else
				{
					ts.Write((quad[0] << 2 | quad[1] >> 4) & 255);
					ts.Write((quad[1] << 4 | quad[2] >> 2) & 255);
				}
				if (count < 0)
					return;
				filled = 0;
			}
		}
	}
}
