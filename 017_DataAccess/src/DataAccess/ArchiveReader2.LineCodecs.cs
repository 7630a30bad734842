/*
 * Converts streamed data between raw bytes and line-based text encodings, reading from Source and
 * writing to Target, with ReleaseBuffer called after reads. Two methods hold the whole input in
 * memory and then transcode it through StringDecoder in a single write. The uuencode-style pair
 * works one line at a time through the shared DataBuffer and currentChunk fields, using
 * inputOffset and nextIndex as cursors. The quoted-printable encoder fills currentChunk and passes
 * finished lines to FlushQuotedPrintableLine, which switches between the two bufferPair arrays so
 * that overflow bytes carry into the next line.
 */
namespace DataAccess
{
	using System;
	internal sealed partial class ArchiveReader2 : ConnectionHandler2
	{
		internal void CopyBase64Stream()
		{
			ByteBuffer7 dataReceiveBuffer = new ByteBuffer7();
			byte[] block = new byte[1000];
			int bytesRead;
			// The loop stops only when Read returns -1, so the entire input is buffered before the
			// one write below.
			while (!((bytesRead=Source.Read(block))==-1))
			{
				ReleaseBuffer();
				dataReceiveBuffer.InsertBytes(block, 0, bytesRead);
			}
			// Decodes with the default decoding, then re-encodes with the looked-up charset, so
			// output length can differ from input length.
			Target.Write(StringDecoder.EncodeWithCharset(StringDecoder.DecodeDefault(dataReceiveBuffer.ToArray()), nsoftware.IPWorks.ECertMgr.Ⴍ(11, 7, 675256879)));
		}
		internal void CopyBase64Decoded()
		{
			ByteBuffer7 dataReceiveBuffer = new ByteBuffer7();
			byte[] block = new byte[1000];
			int bytesRead;
			while (!((bytesRead=Source.Read(block))==-1))
			{
				ReleaseBuffer();
				dataReceiveBuffer.InsertBytes(block, 0, bytesRead);
			}
			// Works in the reverse direction: decodes with the looked-up charset, then converts
			// back to bytes with GetBytes.
			Target.Write(StringDecoder.GetBytes(StringDecoder.DecodeWithCharset(dataReceiveBuffer.ToArray(), nsoftware.IPWorks.ECertMgr.Ⴍ(6, 4, 675256876))));
		}
		internal void WriteUuEncodedLines()
		{
			string[] header = new string[5];
			header[0] = nsoftware.IPWorks.ECertMgr.Ⴍ(9, 5, 675274523);
			header[1] = settings.CommandText;
			header[2] = ReturnValueCommand.DecodeTableEntry(1079453762, 19, 5, 8L);
			header[3] = label;
			header[4] = DaemonDataSourceFactory.ResolveName('Ð', 5, 1485138187, typeof(MelmeTro.core.ClusterDataContext));
			Target.Write(StringDecoder.GetBytes(nsoftware.IPWorksSSH.ESExec.ConcatValues(header, 362, 329)));
			int o_1;
			// A line carries at most 45 input bytes: a length character of 77, fifteen
			// four-character groups and CRLF, 63 bytes in all.
			while ((o_1=Source.Read(DataBuffer, 0, 45))!=-1)
			{
				ReleaseBuffer();
				// Two zero pad bytes let a short final read still form whole groups of three, so
				// DataBuffer needs room for 47 bytes.
				DataBuffer[o_1]=0;
				DataBuffer[o_1+1]=0;
				currentChunk[0]=(byte)(o_1+32);
				inputOffset=0;
				nextIndex=1;
				for (;inputOffset<o_1; inputOffset+=3)
				{
					int sextet;
					sextet=(DataBuffer[inputOffset]>>2);
					// A zero sextet is written as 96 rather than 32, so no encoded character is a
					// space.
					currentChunk[nextIndex++]=(byte)((sextet==0)?96:(sextet+32));
					sextet=((DataBuffer[inputOffset]&3)<<4) | (((int)DataBuffer[inputOffset+1]&255)>>4);
					currentChunk[nextIndex++]=(byte)((sextet==0)?96:(sextet+32));
					sextet=((DataBuffer[inputOffset+1]&15)<<2) | (((int)DataBuffer[inputOffset+2]&255)>>6);
					currentChunk[nextIndex++]=(byte)((sextet==0)?96:(sextet+32));
					sextet=(DataBuffer[inputOffset+2]&63);
					currentChunk[nextIndex++]=(byte)((sextet==0)?96:(sextet+32));
				}
				currentChunk[nextIndex++]=13;
				currentChunk[nextIndex++]=10;
				Target.Write(currentChunk,0,nextIndex);
			}
			Target.Write(StringDecoder.GetBytes(MelmeTro.Formatters.toitalic.Ⴃ(991541619, 'h', 0)));
		}
		internal void DecodeUuEncodedLines()
		{
			int firstLineLength = 32767;
			bool lastLine = false;
			int lineLength;
			int secondByte;
			int thirdByte;
			int fourthByte;
			int fifthByte;
			try
			{
				// Precondition: DataBuffer already holds the first 63 encoded bytes, with a line
				// starting at index 0. A line whose length character is 96 ends the data.
				while (DataBuffer[0]!=96)
				{
					lineLength=DataBuffer[0]-32;
					// The first line sets the reference length, and a later, shorter line marks
					// the last line.
					if (lineLength<firstLineLength)
					{
						if (firstLineLength==32767)
						{
							firstLineLength=lineLength;
						}
						else
						{
							lastLine=true;
						}
					}
					inputOffset=1;
					nextIndex=0;
					do
					{
						secondByte=DataBuffer[inputOffset++];
						secondByte=(secondByte==96)?0:(secondByte-32);
						thirdByte=DataBuffer[inputOffset++];
						thirdByte=(thirdByte==96)?0:(thirdByte-32);
						currentChunk[nextIndex++]=(byte)((secondByte<<2)+(thirdByte>>4));
						fourthByte=DataBuffer[inputOffset++];
						fourthByte=(fourthByte==96)?0:(fourthByte-32);
						currentChunk[nextIndex++]=(byte)((thirdByte<<4)+(fourthByte>>2));
						fifthByte=DataBuffer[inputOffset++];
						fifthByte=(fifthByte==96)?0:(fifthByte-32);
						currentChunk[nextIndex++]=(byte)((fourthByte<<6)+fifthByte);
					}
					while (nextIndex<lineLength);
					// Only lineLength bytes are written, which drops the padding bytes decoded
					// from the final group.
					Target.Write(currentChunk,0,lineLength);
					if (DataBuffer[inputOffset]==10)
					{
						inputOffset++;
					}
					else if ((DataBuffer[inputOffset]==13) && (DataBuffer[inputOffset+1]==10))
					{
						inputOffset+=2;
					}
					// Moves the unread tail to the front of the 63-byte window and refills the
					// consumed part. After a full line ending in CRLF, inputOffset is 63, so
					// nothing moves and 63 new bytes are read.
					if (inputOffset<63)
					{
						TimeHelper.CopyBlock(DataBuffer,inputOffset,DataBuffer,0,63-inputOffset);
					}
					int bytesRead=Source.Read(DataBuffer,63-inputOffset,inputOffset);
					ReleaseBuffer();
					// An empty read ends the loop only when lastLine is already set; otherwise one
					// more pass decodes what remains in the window.
					if (bytesRead<=0)
					{
						if (lastLine)
						{
							break;
						}
						lastLine=true;
					}
				}
			}
			catch (System.Exception)
			{
				// Any failure, including reading past the window on a malformed line, is rethrown
				// as AppException code 1.
				throw new AppException(1,MelmeTro.Formatters.toitalic.Ⴃ(991541605, 'S', 4));
			}
		}
		/// <summary>
		/// True for 32 through 126 except 61, the escape character, and for tab.
		/// </summary>
		private static bool IsPrintableOrTab(int value)
		{
			if (value>=32 && value<=60)
			{
				return true;
			}
			if (value>=62 && value<=126)
			{
				return true;
			}
			return value==9;
		}
		private void FlushQuotedPrintableLine()
		{
			int o_404_6 = 75;
			Position=1-Position;
			byte[] nextChunk = bufferPair[Position];
			if (nextIndex>76)
			{
				// Splits at 75 by default, or at an '=' found from 73 onward, so an escape moves
				// to the next line intact. Example: 78 bytes with no '=' give 75 bytes plus a
				// soft-break '=' and carry 3 bytes.
				for (int character1=73; character1<nextIndex-2; character1++)
				{
					if (currentChunk[character1]==61)
					{
						o_404_6=character1;
						break;
					}
				}
				nextIndex-=o_404_6;
				TimeHelper.CopyBlock(currentChunk, o_404_6, nextChunk, 0, nextIndex);
				currentChunk[o_404_6++]=61;
			}
			else if (nextIndex<=0)
			{
				o_404_6=0;
			}
			else
			{
				o_404_6=nextIndex;
				nextIndex=0;
				byte last = currentChunk[o_404_6-1];
				// A trailing space or tab is escaped; a space (32) becomes '=' followed by
				// HexDigits entries 2 and 0.
				if (last==32 || last==9)
				{
					currentChunk[o_404_6-1]=61;
					currentChunk[o_404_6++]=(byte)HexDigits[last >> 4 & 15];
					currentChunk[o_404_6++]=(byte)HexDigits[last & 15];
				}
			}
			currentChunk[o_404_6++]=13;
			currentChunk[o_404_6++]=10;
			Target.Write(currentChunk, 0, o_404_6);
			currentChunk = nextChunk;
		}
		internal void EncodeQuotedPrintable() 
		{
			int character1 = Source.ReadByte();
			// character2 holds a peeked byte, and 10 means no byte is pending.
			int character2 = 10;
			nextIndex=0;
			while (character1!=-1)
			{
				if (character1==13)
				{
					character2=Source.ReadByte();
					// CR followed by LF is a hard break. A lone CR is escaped, and the peeked byte
					// is handled next.
					if (character2==10)
					{
						ReleaseBuffer();
						this.FlushQuotedPrintableLine();
						character1=Source.ReadByte();
						ReleaseBuffer();
						continue;
					}
				}
				if (IsPrintableOrTab(character1))
				{
					currentChunk[nextIndex++]=(byte)character1;
				}
				else
				{
					currentChunk[nextIndex++]=61;
					currentChunk[nextIndex++]=(byte)HexDigits[character1 >> 4 & 15];
					currentChunk[nextIndex++]=(byte)HexDigits[character1 & 15];
				}
				// A soft break is triggered here, with up to 79 bytes in currentChunk.
				if (nextIndex>76)
				{
					this.FlushQuotedPrintableLine();
				}
				if (character2!=10)
				{
					character1=character2;
				}
				else
				{
					character1=Source.ReadByte();
				}
				ReleaseBuffer();
				character2=10;
			}
			// The final partial line is written without CRLF.
			if (nextIndex>0)
			{
				Target.Write(currentChunk, 0, nextIndex);
			}
		}
		internal void EncodeRemaining() {this.DecodeHexStream(false);}
	}
}
