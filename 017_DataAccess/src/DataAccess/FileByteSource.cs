/*
 * Reads bytes from one file, or from a numbered sequence of files named from one path template,
 * behind the ByteStream interface. OpenFile closes any current stream, builds the next file name
 * when the template is sequenced, and opens it. ReadByte and Available call OpenFile again
 * whenever the current file has no bytes left, so reads carry on into the next file. A missing or
 * unopenable file is an error only for the first file; for later files it ends the sequence.
 */
using System;
using System.IO;
namespace DataAccess
{
	internal sealed class FileByteSource : ByteStream
	{
		public FileByteSource(string fileName)
		{
			this.isSequenced = false;
			this.sequenceNumber = 0;
			this.pathTemplate = fileName;
			// The template is kept so that each later OpenFile call rebuilds a file name from it.
			this.OpenFile(fileName);
		}

		static FileByteSource()
		{
			// A static constructor runs once, before the type is first used, so the resolver is
			// registered before any file is opened.
			QueryNormalizer2.RegisterResourceResolver();
		}

		private void OpenFile(string fileName)
		{
			try
			{
				if (this.stream != null)
				{
					this.stream.CloseStream();
				}
			}
			catch (IOException)
			{
				throw new AppException(304, ConditionNormalizer2.ConcatOrReplace<string, string, string>(ReturnValueCommand.DecodeTableEntry(1079389765, 29, 1, 12L), fileName, TDS.Core.TDS_Token.DecodeCachedString(typeof(RecordWriter6), 7, 1094186474), 'ʉ', 739));
			}
			if (IndexEncoder.IndexOfSequence<string, string>(fileName, ReturnValueCommand.DecodeTableEntry(1079453051, 3, 0, 4L), 120, 103) > 0)
			{
				this.isSequenced = true;
				// The run of '?' characters from start sets the width of the number. For example,
				// with three '?' and sequenceNumber 7, "7" is prefixed until its length is at
				// least three, then put in place of the run, and the counter becomes 8.
				int start = IndexEncoder.IndexOfSequence<string, string>(fileName, ReturnValueCommand.DecodeTableEntry(1079453049, 23, 2, 15L), 274, 269);
				int width = 0;
				for (int position = start; position < execmodel.ExistsExecutor.GetLength<string>(fileName, '\u0382', 'ζ') && EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(fileName, position, 'Õ', 187) == '?'; position++)
				{
					width++;
				}
				string number = (string)SubExpressionWrapper.ToText<object>(this.sequenceNumber, 'Ɂ', 514);
				while (width > execmodel.ExistsExecutor.GetLength<string>(number, 'ê', 'Þ'))
				{
					number = (string)QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.ConnectionOption.DecodeString(10, 1116023732, 4), number, 425, 447);
				}
				fileName = ConditionNormalizer2.ConcatOrReplace<string, string, string>(StringDecoder.Substring(fileName, 0, start), number, StringDecoder.SubstringFrom(fileName, start + width), 'Ņ', 303);
				this.sequenceNumber++;
			}
			// After the first sequenced name the counter is 1, and a plain file keeps it at 0, so
			// only the first file must exist.
			if (!new FileLocator(fileName).HasFile() && this.sequenceNumber == (this.isSequenced ? 1 : 0))
			{
				throw new AppException(4, ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.core.MIMEPart.DecodeString(null, 5, 'ð', 278925346), fileName, DaemonDataSourceFactory.ResolveName('\u000F', 3, 1485112060, typeof(ConnectionEntry2)), 'Ŀ', 341));
			}
			try
			{
				this.stream = new BufferedStreamWrapper(new FileBuffer(fileName));
			}
			catch (IOException)
			{
				if (this.sequenceNumber <= (this.isSequenced ? 1 : 0))
				{
					throw new AppException(4, string.Concat(DaemonDataSourceFactory.ResolveName('l', 7, 1485111957, typeof(Subsystem.Entry)), fileName, ResponseParser.DecodeStringAlternate(5, 333540812, '¢') as string));
				}
				// A later file that fails to open ends the sequence. Clearing the stream makes
				// reads return -1, and the decrement undoes the step, so GetFileCount reports only
				// the files that opened.
				this.stream = null;
				this.isSequenced = false;
				this.sequenceNumber--;
			}
		}

		public override int ReadByte()
		{
			int result;
			if (this.isSequenced && this.Available() == 0)
			{
				this.OpenFile(this.pathTemplate);
			}
			if (this.stream == null)
			{
				result = -1;
			}
			else
			{
				result = this.stream.ReadByte();
			}
			return result;
		}

		public override int Read(byte[] buffer)
		{
			return this.Read(buffer, 0, buffer.Length);
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			if (buffer == null)
			{
				throw new NullReferenceException();
			}
			if (offset < 0 || offset > buffer.Length)
			{
				throw new Exception();
			}
			if (count < 0 || offset + count > buffer.Length || offset + count < 0)
			{
				throw new Exception();
			}
			if (count == 0)
			{
				return 0;
			}
			int num = this.ReadByte();
			if (num == -1)
			{
				// Returns -1 only when no byte is available; otherwise the count copied, which may
				// fall short of count at the end of the data or when an IOException stops the
				// loop.
				return -1;
			}
			buffer[offset] = (byte)num;
			int result = 1;
			try
			{
				while (result < count && (num = this.ReadByte()) != -1)
				{
					buffer[offset + result] = (byte)num;
					result++;
				}
			}
			catch (IOException)
			{
			}
			return result;
		}

		public override long Seek(long offset)
		{
			// Seeks only within the current file.
			return this.stream.Seek(offset);
		}

		public override int Available()
		{
			int result;
			if (this.isSequenced && this.stream.Available() == 0)
			{
				this.OpenFile(this.pathTemplate);
			}
			if (this.stream == null)
			{
				result = 0;
			}
			else
			{
				result = this.stream.Available();
			}
			return result;
		}

		public override void CloseStream()
		{
			if (this.stream != null)
			{
				this.stream.CloseStream();
			}
		}

		public override bool MarkSupported()
		{
			return this.stream.MarkSupported();
		}

		public int GetFileCount()
		{
			int result = this.sequenceNumber;
			return result;
		}

		private ByteStream stream;

		private string pathTemplate;

		private bool isSequenced;

		private int sequenceNumber;
	}
}
