/*
 * Opens an existing archive file so entries can be appended. The constructor confirms the path
 * exists, opens it with mode "rw" and reads the central directory through the base class. It then
 * gives the Zip64 setting and the entries it found to a ZipOutputStream over Reader.d(). If a
 * MailException escapes this setup, Reader.F() is tried, anything it throws is discarded, and the
 * original exception is rethrown. The other methods forward to that ZipOutputStream.
 */
using System;

namespace App.Messaging
{
	
	internal sealed class UpdatableZipArchive : ZipArchiveBase, IZipEntryWriter
	{
		internal ZipOutputStream Updater;
		internal FileSourceBase Source;
		public UpdatableZipArchive(string path, IZipOptions options, string encoding, ProgressListener listener) : base(listener)
		{
			FilePath = path;
			EncodingName = encoding;
			CommandDetector file = new CommandDetector(path);
			if (!file.Exists())
				throw new System.IO.IOException("File " + path + " does not exist or has been deleted.");
			Reader = new RandomAccessReader(path, "rw");
			try
			{
				Source = Reader.d();
				Updater = new ZipOutputStream(Source, options, encoding);
				this.ReadCentralDirectory();
				Updater.SetUseZip64(UseZip64);
				Updater.AddEntries(Entries);
			}
			catch (MailException ex)
			{
				try
				{
					Reader.F();
				}
				catch (System.Exception)
				{
				}
				throw ex;
			}
		}
		public  void  SetUseZip64(bool value)
		{
			Updater.SetUseZip64(value);
		}
		public  void  SetStreamed(bool value)
		{
			Updater.SetLeaveOpen(value);
		}
		public  override void  CloseArchive()
		{
			base.CloseArchive();
			Updater.Close();
		}
		public  void  WriteEntry(IZipEntry entry)
		{
			// CentralDirectoryOffset is nonzero only until the first entry is written after
			// opening. That call moves the reader, Source and the output's archive offset to where
			// the old central directory starts and marks a restore point. Zeroing the field keeps
			// later entries from repeating this.
			if (CentralDirectoryOffset != 0)
			{
				// a seek is needed.
				Reader.y(CentralDirectoryOffset);
				Source.A(CentralDirectoryOffset);
				Updater.SetArchiveOffset(CentralDirectoryOffset);
				Updater.MarkRestorePoint();
				CentralDirectoryOffset = 0;
			}
			Updater.PutNextEntry(entry);
		}
		public  void  Flush()
		{
			Updater.RestoreArchive();
		}
		public  void  WriteBytes(byte[] buffer, int offset, int count)
		{
			Updater.Write(buffer, offset, count);
		}
		public  void  WriteByte(int value)
		{
			Updater.WriteByte(value);
		}
        public void SetLevel(int level)
        {
            Updater.SetCompressionLevel(level);
        }
		public  void  Commit()
		{
			Updater.CloseEntry();
		}
		public  void  Reset()
		{
			Updater.Finish();
		}
		public  void  SetComment(string comment)
		{
			Updater.SetComment(comment);
		}
		public  void  TruncateTo(long offset)
		{
			Updater.SetArchiveOffset(offset);
		}
	}
}
