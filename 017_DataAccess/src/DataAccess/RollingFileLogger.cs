/*
 * Appends text lines to a log file and rolls it once its size reaches a threshold: the writer is
 * closed, the path is handed to a splitting routine, and the writer is reopened. Every writer
 * operation locks the shared base-class SyncRoot. The size is tracked in two parts: fileSize,
 * reread from disk on open, flush and close, and bytesWritten, the bytes written since then.
 * Before a roll, older files matching a pattern built from the file name are deleted, oldest
 * access time first.
 */
using System;
using System.IO;
using MelmeTro.core.j2cs;

namespace DataAccess
{
	internal sealed partial class RollingFileLogger : LogWriterBase
	{
		private int maxFiles;
		private long bytesWritten;
		private string fileNamePattern;

		private TextWriter writer = null;
		private ConversionException.LongState fileSize = new ConversionException.LongState();

		public RollingFileLogger(string a, long b, int c, JavaVector d) : base(a, d)
		{
			rollInterval = b;
			// A file count of 1 becomes 2; every other value is kept.
			maxFiles = c == 1 ? 2 : c;
			RollingFileLogger l = this;
			long e = 0L;
			l.fileSize.Value = e;
			bytesWritten = 0L;
		}

		protected internal override void OpenWriter()
		{
			lock (LogWriterBase.SyncRoot)
			{
				if (writer == null)
				{
					// Opens in append mode, so existing content is kept and its length becomes the
					// starting size.
					writer = new StreamWriter(FilePath, true, PacketCipher.GetEncoding(880, 774));
					fileSize.Value = new JavaFile(FilePath).Length();
					bytesWritten = 0L;
				}
			}
		}

		protected internal override void Write(string message, bool flush)
		{
			lock (LogWriterBase.SyncRoot)
			{
				if (writer == null || message == null)
				{
					return;
				}

				// The check runs before writing, so a file can pass the threshold by up to one
				// message before the next write rolls it.
				CheckRoll();
				EvdeFen.Functions.UPPER.WriteTextLine<TextWriter, string>(writer, message, 'ί', 983);
				bytesWritten += MelmeTro.core.Utilities.GetBytes(message).Length;

				// Resetting the counter and rereading the length keeps their sum equal to the real
				// size.
				if (flush || bytesWritten > 512000L)
				{
					ByteArrayBridge.WriteAndFlush<TextWriter>(writer, 551, 'ɐ');
					bytesWritten = 0L;
					fileSize.Value = new JavaFile(FilePath).Length();
				}
			}
		}

		protected internal override void Close()
		{
			lock (LogWriterBase.SyncRoot)
			{
				if (writer != null)
				{
					execmodel.Debug.CloseWriter<TextWriter>(writer, 72, 52);
					fileSize.Value = new JavaFile(FilePath).Length();
				}
				bytesWritten = 0L;
				writer = null;
			}
		}

		protected internal void CheckRoll()
		{
			// Example: threshold 1000, 900 bytes on disk and 150 unflushed gives 1050, so it
			// rolls. A threshold of zero or less turns rolling off.
			if (rollInterval > 0L && bytesWritten + fileSize.Value >= rollInterval)
			{
				if (maxFiles > 0)
				{
					PurgeOldFiles();
				}
				// Close and OpenWriter take the same lock that Write already holds, which works
				// because C# locks are reentrant.
				Close();
				MelmeTro.core.Utilities.DivideLogFile(FilePath);
				OpenWriter();
			}
		}

		private void PurgeOldFiles()
		{
			string directory = (string)MelmeTro.core.j2cs.Converter.GetSubstring(FilePath, 0, BufferEncoder.FindLastIndex<string, string>(FilePath, TDS.Core.TDS_Token.DecodeCachedString(typeof(Sha224), 1, 1094167590), 265, 298));
			string[] files = (string[])MelmeTro.core.Utilities.ListFiles(directory, GetFilePattern());
			if (files == null)
			{
				return;
			}

			int count = files.Length;
			if (count < maxFiles)
			{
				return;
			}

			DateTime[] dates = new DateTime[count];
			for (int e = 0; e < count; e++)
			{
				dates[e] = SerializedLoader.GetLastAccessTime<string>(files[e], 933, 943);
			}

			// Insertion sort by date, ascending, with the file names swapped in step so the oldest
			// file comes first.
			for (int e = 1; e < count; e++)
			{
				for (int f = e; f > 0; f--)
				{
					if (dates[f].CompareTo(dates[f - 1]) >= 0)
					{
						break;
					}

					DateTime date = dates[f];
					dates[f] = dates[f - 1];
					dates[f - 1] = date;

					string name = files[f];
					files[f] = files[f - 1];
					files[f - 1] = name;
				}
			}

			// This deletes count - maxFiles + 1 files. For example, 5 files with maxFiles 3
			// deletes 3 and leaves 2, which leaves room for the file the roll produces.
			for (int i = 0; i <= count - maxFiles; i++)
			{
				MelmeTro.core.Utilities.DeleteFile(files[i]);
			}
		}

		private string GetFilePattern()
		{
			// The pattern is built once and cached.
			if (fileNamePattern == null)
			{
				string name = (string)MelmeTro.core.j2cs.Converter.GetSubstring(FilePath, BufferEncoder.FindLastIndex<string, string>(FilePath, TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.core.ISshdaemonEvents), 7, 1094167584), 241, 210) + 1);
				ByteBuffer buffer = new ByteBuffer();
				for (int c = 0; c < name.Length; c++)
				{
					// Each dot is replaced with a fixed string, and every other character is
					// copied as is.
					if ('.' == name[c])
					{
						buffer.Append(StringResolver.DecodeString(5L, null, 994161691, 7));
					}
					else
					{
						buffer.Append(name[c]);
					}
				}
				fileNamePattern = buffer.ToString();
			}
			return fileNamePattern;
		}
	}
}
