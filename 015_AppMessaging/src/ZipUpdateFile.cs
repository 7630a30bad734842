/*
 * Opens an existing archive file for reading and writing and places an ArchiveWriter on the
 * reader's underlying source, so new entries go into the same file. The directory is parsed first,
 * then the writer receives the Zip64 state and existing entries; most other members forward to the
 * writer. The first AppendEntry cuts the file at the old central directory.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using App.Messaging;

namespace App.Messaging
{
  internal sealed class ZipUpdateFile : ZipFile, IArchiveWriter
  {
    internal ArchiveWriter Writer;

    internal StreamSource Source;

    public ZipUpdateFile(string path, TransformBase compressor, string encoding, IErrorHandler handler)
      : base(handler)
    {
      FileName = path;
      EncodingName = encoding;
      FileHandle file = new FileHandle(path);
      if (!file.Exists())
      {
        throw new IOException("File " + path + " does not exist or has been deleted.");
      }
      // If parsing throws CodedException, the reader is closed, any close error is ignored, and
      // the exception is rethrown.
      Reader = new RandomAccessReader(path, "rw");
      try
      {
        Source = Reader.GetSource();
        Writer = new ArchiveWriter(Source, compressor, encoding);
        ReadCentralDirectory();
        Writer.SetUseZip64(Zip64Required);
        Writer.SetEntries(Entries);
      }
      catch (CodedException ex)
      {
        try
        {
          Reader.Close();
        }
        catch (Exception)
        {
        }
        throw ex;
      }
    }

    public void SetUseZip64(bool value)
    {
      Writer.SetUseZip64(value);
    }

    public void SetCompressionEnabled(bool value)
    {
      Writer.SetCompressionEnabled(value);
    }

    public override void Close()
    {
      base.Close();
      Writer.Close();
    }

    public void AppendEntry(ZipEntry entry)
    {
      // A nonzero offset means the old directory is still in place. The reader, source and writer
      // move to it, the file is cut there, and the offset is zeroed so later appends skip this
      // step.
      if (CentralDirectoryOffset != 0L)
      {
        Reader.Seek(CentralDirectoryOffset);
        Source.Seek(CentralDirectoryOffset);
        Writer.TruncateAt(CentralDirectoryOffset);
        Writer.Reset();
        CentralDirectoryOffset = 0L;
      }
      Writer.AppendEntry(entry);
    }

    public void ReadByte()
    {
      Writer.Flush();
    }

    public void Write(byte[] buffer, int offset, int count)
    {
      Writer.Write(buffer, offset, count);
    }

    public void WriteByte(int value)
    {
      Writer.WriteByte(value);
    }

    public void SetCompressionMethod(int method)
    {
      Writer.SetCompressionMethod(method);
    }

    public void EndEntry()
    {
      Writer.EndEntry();
    }

    public void StartEntry()
    {
      Writer.StartEntry();
    }

    public void SetComment(string comment)
    {
      Writer.SetComment(comment);
    }

    public void TruncateAt(long length)
    {
      Writer.TruncateAt(length);
    }
  }
}
