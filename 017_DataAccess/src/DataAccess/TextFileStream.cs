/*
 * Reads bytes from one file, or from a numbered sequence of files in turn, as if they were a
 * single stream. The constructor opens the first file. When the name contains the marker, OpenPart
 * puts the current part number in place of the run of '?' characters and advances the counter.
 * Read and Available open the next part whenever the current one has nothing available. A failed
 * open of a later part clears the stream and ends the sequence. Skip and MarkSupported act on the
 * current part alone.
 */
using System;

using System.IO;



namespace DataAccess

{

	/// Multiple part input stream. Can span across multiple sources.
	internal sealed class TextFileStream : MelmeTro.core.j2cs.CoreStream
	{
		/// <summary>
		/// True while a numbered sequence is being read; cleared once a later part fails to open,
		/// which stops Read and Available from trying further parts.
		/// </summary>
		private bool multiPart;
		private MelmeTro.Formatters.toitalic.StreamHandle handle;
		// The file name as given (with its run of '?' for the part number) and the number of the
		// next part.
		private string fileNamePattern;
		private int partNumber;

		public TextFileStream(string fileName)
		{
			handle = new MelmeTro.Formatters.toitalic.StreamHandle();
			fileNamePattern = "";
			multiPart = false;
			partNumber = 0;
			fileNamePattern = fileName;
			this.OpenPart(fileName);
		}

		private void OpenPart(string fileName)
		{
			try
			{
				// The previous part is closed before the next one is opened; an IOException from
				// closing becomes a ProtocolException with code 304 that names the new file.
				if (handle.Stream != null)
				{
					handle.Stream.Close();
				}
			}
			catch (System.IO.IOException)
			{
				throw new ProtocolException(304, ConditionNormalizer2.ConcatOrReplace<string, string, string>(ReturnValueCommand.DecodeTableEntry(1079389762, 25, 6, 8L), fileName, TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.SelectDest), 6, 1094186475), '͎', 804));
			}
			// Only a match after position 0 counts, so a marker at the very start of the name
			// leaves it treated as a single file.
			if (IndexEncoder.IndexOfSequence<string, string>(fileName, ReturnValueCommand.DecodeTableEntry(1079453053, 27, 6, 11L), 431, 432) > 0)
			{
				multiPart = true;
				int start = IndexEncoder.IndexOfSequence<string, string>(fileName, ReturnValueCommand.DecodeTableEntry(1079453048, 22, 3, 7L), 351, 320);
				int width = 0;
				// Counts consecutive '?' characters from start, stopping at the first other
				// character or at the end of the name.
				for (int pos = start; pos < execmodel.ExistsExecutor.ParseOrLength<string>(fileName, '\u0081', 'µ'); pos++)
				{
					if (EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(fileName, pos, '̔', 890) != '?')
					{
						break;
					}
					width++;
				}
				string number = SubExpressionWrapper.ToText<object>((object)partNumber, '˟', 668) as string;
				// Pads the number on the left up to the run width, e.g. width 3 and partNumber 7 give
				// "007". A number wider than the run is kept whole, not cut.
				while (width > execmodel.ExistsExecutor.ParseOrLength<string>(number, 'Ř', 'Ŭ'))
				{
					number = QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.ConnectionOption.DecodeString(14, 1116023728, 0), number, 702, 680) as string;
				}
				// Keeps the text before start and after start + width, with the padded number in
				// place of the '?' run.
				fileName = ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.core.j2cs.Converter.GetSubstring(fileName, 0, start), number, MelmeTro.core.j2cs.Converter.GetSubstring(fileName, start + width), 'ʈ', 738);
				// Incremented after the name is built, so the first part uses number 0.
				partNumber++;
			}
			bool exists = new MelmeTro.core.j2cs.JavaFile(fileName).Exists();
			// partNumber is already incremented for a multi-part name, so this check only ever rejects a
			// missing single-file name.
			if (partNumber == 0 && !exists)
			{
				throw new ProtocolException(4, ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.core.MIMEPart.Ⴃ(null, 1, '¯', 278925350), fileName, DaemonDataSourceFactory.ResolveName('2', 8, 1485112055, typeof(ResolveException)), '͒', 824));
			}
			try
			{
				handle.Stream = new FileReadStream(fileName) as MelmeTro.core.j2cs.CoreStream;
			}
			catch (System.IO.IOException)
			{
				if (partNumber <= 0)
				{
					throw new ProtocolException(4, DaemonDataSourceFactory.ResolveName('i', 4, 1485111958, typeof(ReplicationTable)) + fileName + ResponseParser.DecodeStringAlternate(7, 333540814, '«'));
				}
				// A failed open of a later part is taken as the end of the sequence; the decrement
				// undoes the earlier increment so the counter counts only parts that opened.
				handle.Stream = null;
				multiPart = false;
				partNumber--;
			}
		}

		public override int Read()
		{
			if (multiPart && Available() == 0)
			{
				this.OpenPart(fileNamePattern);
			}
			if (handle.Stream == null)
			{
				return -1;
			}
			return handle.Stream.Read();
		}

		public override int Read(byte[] buffer)
		{
			int result = Read(buffer, 0, buffer.Length);
			return result;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			if (buffer == null)
			{
				throw new System.NullReferenceException();
			}
			// The final test catches an offset + count that overflows int.
			if (offset < 0 || offset > buffer.Length || count < 0 || offset + count > buffer.Length || offset + count < 0)
			{
				throw new System.Exception();
			}
			if (count == 0)
			{
				return 0;
			}
			// Returns -1 only when not even one byte can be read. Otherwise it copies byte by byte
			// through Read, which can cross into the next part, and returns the number copied,
			// also when an IOException stops it early.
			int value = Read();
			if (value == -1)
			{
				return -1;
			}
			buffer[offset] = (byte)value;
			int read = 1;
			try
			{
				for (; read < count; read++)
				{
					value = Read();
					if (value == -1)
					{
						break;
					}
					if (buffer != null)
					{
						buffer[offset + read] = (byte)value;
					}
				}
			}
			catch (System.IO.IOException)
			{
			}
			return read;
		}

		public override long Skip(long count)
		{
			// Skips within the current part only and never moves on to the next one.
			long skipped = handle.Stream.Skip(count);
			return skipped;
		}

		public override int Available()
		{
			if (multiPart && handle.Stream.Available() == 0)
			{
				this.OpenPart(fileNamePattern);
			}
			if (handle.Stream == null)
			{
				return 0;
			}
			return handle.Stream.Available();
		}

		public override void Close()
		{
			if (handle.Stream != null)
			{
				handle.Stream.Close();
			}
		}

		public override bool MarkSupported()
		{
			bool supported = handle.Stream.MarkSupported();
			return supported;
		}

		public int GetPosition()
		{
			// With parts 0 and 1 present: opening 0 gives 1, opening 1 gives 2, and failing on 2
			// falls back to 2, so this is the count of parts opened; a single file leaves it at 0.
			int position = partNumber;
			return position;
		}

	}

}
