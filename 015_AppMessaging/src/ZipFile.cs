/*
 * Reads a ZIP archive's central directory into an array of ZipEntry objects and opens entries as
 * decrypting, decompressing, CRC-checked streams over a shared RandomAccessReader. Each
 * constructor ends in ReadCentralDirectory, which finds the end record near the tail of the file,
 * switches to the Zip64 records when the classic fields are saturated, and then parses one central
 * header per entry. OpenEntry checks the local header against the central one before it stacks the
 * data streams. RemoveEntries and ApplyUpdates rebuild a file-backed archive in a temporary file
 * with new offsets, replace the original and reparse it. BeginUpdate, ReloadIfChanged and
 * EndUpdate close and reopen the reader around outside changes.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using App.Messaging;

namespace App.Messaging
{
  internal class ZipFile
  {
    /// <summary>
    /// Set when the file is larger than Zip64Limit or a directory field is saturated. It decides
    /// whether Zip64 extras are parsed and whether rewrites emit the Zip64 end records.
    /// </summary>
    protected internal bool Zip64Required;

    /// <summary>
    /// Empty means names and comments are read and written as Latin-1; otherwise the named encoding
    /// is used in both directions.
    /// </summary>
    internal string EncodingName = "";

    internal string Comment = "";

    internal string FileName = "";

    /// <summary>
    /// When true, LoadZip64Directory skips its disk-count and version-needed checks.
    /// </summary>
    private bool lenientChecks;

    /// <summary>
    /// Created on the first AES entry and handed to every AES decrypt stream this archive opens.
    /// </summary>
    internal AesState AesInfo;

    internal RandomAccessReader Reader;

    /// <summary>
    /// Empty means no password, and OpenEntry then refuses encrypted entries.
    /// </summary>
    protected internal byte[] Password = new byte[0];

    internal static long Zip64Limit;

    /// <summary>
    /// Stays -1 until a directory has been read.
    /// </summary>
    public int EntryCount = -1;

    internal ZipEntry[] Entries;

    /// <summary>
    /// Start of the central directory, which is also the end of the last entry's bytes; rewrites
    /// use it to size that entry.
    /// </summary>
    internal long CentralDirectoryOffset;

    private bool keepOpen;

    private IErrorHandler errorHandler;

    /// <summary>
    /// Scratch slot for FindExtraField's remove mode. The trimmed extra block is left here for the
    /// caller to read back.
    /// </summary>
    internal byte[] ExtraData;

    /// <summary>
    /// Allocated on the first copy and then reused, 2000 bytes.
    /// </summary>
    private byte[] copyBuffer;

    /// <summary>
    /// Modification time recorded by BeginUpdate; EndUpdate resets it to 0.
    /// </summary>
    private long lastModified;

    /// <summary>
    /// True from BeginUpdate until EndUpdate or ReloadIfChanged. During that time the reader is
    /// already closed, so Close skips closing it again.
    /// </summary>
    private bool updating;

    public ZipFile(IErrorHandler handler)
    {
      errorHandler = handler;
    }

    /// <summary>
    /// If reading the directory fails, the reader is closed before the exception is rethrown, so
    /// the file isn't left open.
    /// </summary>
    public ZipFile(string path, string encoding, IErrorHandler handler, bool lenient)
      : this(handler)
    {
      lenientChecks = lenient;
      EncodingName = encoding;
      FileName = path;
      FileHandle file = new FileHandle(path);
      if (file.Length > Zip64Limit)
      {
        Zip64Required = true;
      }
      Reader = new RandomAccessReader(file, "r");
      try
      {
        ReadCentralDirectory();
      }
      catch (Exception ex)
      {
        Reader.Close();
        throw ex;
      }
    }

    /// <summary>
    /// FileName stays empty for archives read from memory or from a stream.
    /// </summary>
    public ZipFile(byte[] data, string encoding, IErrorHandler handler, bool lenient)
      : this(handler)
    {
      lenientChecks = lenient;
      EncodingName = encoding;
      FileName = "";
      Reader = new RandomAccessReader(data);
      ReadCentralDirectory();
    }

    public ZipFile(ByteStream stream, string encoding, IErrorHandler handler, bool lenient)
      : this(handler)
    {
      lenientChecks = lenient;
      EncodingName = encoding;
      FileName = "";
      Reader = new RandomAccessReader(stream);
      ReadCentralDirectory();
    }

    public virtual void SetPassword(byte[] password)
    {
      Password = password;
    }

    public void SetKeepOpen(bool value)
    {
      keepOpen = value;
    }

    /// <summary>
    /// Builds the value from the last byte down to the first, so the byte at offset is the least
    /// significant. Example: bytes 0x34, 0x12 with size 2 give 0x1234.
    /// </summary>
    private static long ParseLittleEndian(byte[] buffer, int offset, int size)
    {
      if (offset > buffer.Length - (size - 1))
      {
        throw new IOException("Internal out of bounds error in ParseLeShort.");
      }
      long result = 0L;
      for (int index = size - 1; index >= 0; index--)
      {
        result = (result << 8) | ((long)buffer[offset + index] & 0xFFL);
      }
      return result;
    }

    public static int ReadShort(byte[] buffer, int offset)
    {
      return (int)ParseLittleEndian(buffer, offset, 2);
    }

    /// <summary>
    /// The result is cast to int, so a value with its top bit set comes back negative; callers mask
    /// it when they need it unsigned.
    /// </summary>
    public static int ReadInt(byte[] buffer, int offset)
    {
      return (int)ParseLittleEndian(buffer, offset, 4);
    }

    public static long ReadLong(byte[] buffer, int offset)
    {
      return ParseLittleEndian(buffer, offset, 8);
    }

    internal int ReadByte()
    {
      return Reader.ReadByte() & 0xFF;
    }

    internal int ReadUShort()
    {
      // The ReadByte calls run left to right, so the first byte read is the low one.
      return ReadByte() | (ReadByte() << 8);
    }

    internal int ReadUInt()
    {
      return ReadUShort() | (ReadUShort() << 16);
    }

    internal long ReadULong()
    {
      // Both halves are masked, so a negative int from ReadUInt can't spread sign bits into the
      // high word.
      return ((long)ReadUInt() & 0xFFFFFFFFL) | (((long)ReadUInt() & 0xFFFFFFFFL) << 32);
    }

    /// <summary>
    /// Reads exactly length bytes and decodes them with EncodingName, or with Latin-1 when that is
    /// empty.
    /// </summary>
    internal string ReadString(int length)
    {
      byte[] buffer = new byte[length];
      Reader.Read(buffer, 0, buffer.Length);
      if (!EncodingName.Equals(""))
      {
        return StringUtil2.GetString(buffer, EncodingName);
      }
      return StringUtil2.ToLatin1String(buffer);
    }

    /// <summary>
    /// Follows the Zip64 locator to the Zip64 end record and replaces EntryCount and
    /// CentralDirectoryOffset with its 8-byte values. The locator is searched for backward from 20
    /// bytes before the end record.
    /// </summary>
    internal void LoadZip64Directory(long endRecord)
    {
      // Starts one past endRecord - 20 because the loop decrements before its first seek. The ZIP
      // format puts the 20-byte locator directly before the end record, so the first probe
      // normally hits.
      long position = endRecord - 20 + 1;
      do
      {
        position--;
        // Same bound as ReadCentralDirectory: 65557 is the 22-byte end record plus the 65535-byte
        // maximum comment.
        if (position < 0 || Reader.Length - position > 65557L)
        {
          throw new CodedException(101, "The central directory was not found.");
        }
        Reader.Seek(position);
      }
      while (ReadUInt() != 117853008);
      // The disk holding the Zip64 end record must be 0. The next 8 bytes give that record's
      // position.
      if (ReadUInt() != 0)
      {
        throw new CodedException(101, "Archives spanning multiple disks are not supported.");
      }
      long directoryEnd = ReadULong();
      if (!lenientChecks && ReadUInt() != 1)
      {
        throw new CodedException(101, "Archives spanning multiple disks are not supported.");
      }
      Reader.Seek(directoryEnd);
      if (ReadUInt() != 101075792)
      {
        throw new CodedException(101, "The Zip64 central directory was not found.");
      }
      // Skips the record size and the version-made-by field.
      ReadULong();
      ReadUShort();
      int versionNeeded = ReadUShort();
      if (!lenientChecks && versionNeeded > 45)
      {
        throw new CodedException(101, "The archive was created using an unsupported version of Zip.");
      }
      // Reads the 4-byte disk number and the 4-byte directory-start disk as one 8-byte value; both
      // must be zero.
      if (ReadULong() != 0)
      {
        throw new CodedException(101, "Archives spanning multiple disks are not supported.");
      }
      // Skips the entry count for this disk; only the total count is used.
      ReadULong();
      long totalEntries = ReadULong();
      // Every entry needs at least one central header, so a count above Length / CentralHeaderSize
      // can't fit in the file.
      if (totalEntries < 0 || totalEntries > Reader.Length / ZipConstants.CentralHeaderSize)
      {
        throw new CodedException(101, "Invalid number of entries in the Zip64 central directory.");
      }
      EntryCount = (int)totalEntries;
      // Skips the directory size; only its offset is needed.
      ReadULong();
      CentralDirectoryOffset = ReadULong();
    }

    private byte[] ExtractZip64Extra()
    {
      return FindExtraField(ExtraData, 1, true);
    }

    /// <summary>
    /// Walks the extra block as records of a 2-byte id and a 2-byte length. Empty input or no match
    /// returns an empty array, never null. Example: records (id 1, length 16) then (id 10, length
    /// 8); searching for 10 skips 4 + 16 and stops at position 20.
    /// </summary>
    private byte[] FindExtraField(byte[] extra, int headerId, bool remove)
    {
      if (extra.Length == 0)
      {
        return new byte[0];
      }
      if (extra.Length < 4)
      {
        throw new CodedException(101, "Invalid format for extra data.");
      }
      int position = 0;
      int fieldLength;
      while (true)
      {
        if (position != extra.Length)
        {
          if (extra.Length < position + 4)
          {
            throw new CodedException(101, "Invalid format for extra data.");
          }
          int id = ReadShort(extra, position);
          fieldLength = ReadShort(extra, position + 2);
          if (id == headerId)
          {
            break;
          }
          position += 4 + fieldLength;
          continue;
        }
        return new byte[0];
      }
      byte[] field = new byte[fieldLength];
      if (position + 4 + fieldLength > extra.Length)
      {
        throw new CodedException(101, "Unexpected end to extra data.");
      }
      ArrayUtil.Copy(extra, position + 4, field, 0, field.Length);
      if (!remove)
      {
        return field;
      }
      // Remove mode rebuilds ExtraData from the bytes before the record and the bytes after it.
      // The returned field excludes the 4-byte record header.
      ExtraData = new byte[extra.Length - (field.Length + 4)];
      ArrayUtil.Copy(extra, 0, ExtraData, 0, position);
      ArrayUtil.Copy(extra, position + 4 + field.Length, ExtraData, position, ExtraData.Length - position);
      return field;
    }

    /// <summary>
    /// The Zip64 record holds only the values whose classic field is saturated, in the order size,
    /// compressed size, offset, so position advances only past the ones present. Example: if size
    /// is normal but compressed size is 4294967295, the compressed size comes from bytes 0-7.
    /// </summary>
    private void ApplyZip64Extra(ZipEntry entry)
    {
      byte[] extra = entry.GetExtra();
      // Routes the extra through ExtraData so that ExtractZip64Extra can strip the Zip64 record;
      // the entry keeps what remains.
      ExtraData = extra;
      byte[] zip64 = ExtractZip64Extra();
      extra = ExtraData;
      entry.SetExtra(extra);
      if (zip64.Length != 0)
      {
        entry.SetZip64(true);
      }
      int position = 0;
      if (entry.GetSize() == 4294967295L)
      {
        entry.SetSize(ReadLong(zip64, position));
        position += 8;
      }
      if (entry.GetCompressedSize() == 4294967295L)
      {
        entry.SetCompressedSize(ReadLong(zip64, position));
        position += 8;
      }
      if (entry.GetOffset() == 4294967295L)
      {
        entry.SetOffset(ReadLong(zip64, position));
      }
    }

    /// <summary>
    /// The local Zip64 record must hold exactly size and then compressed size, 16 bytes; any other
    /// length is rejected. The returned entry only carries those two values.
    /// </summary>
    private ZipEntry ParseLocalZip64Extra(byte[] extra)
    {
      ZipEntry entry = new ZipEntry("dummy");
      ExtraData = extra;
      byte[] zip64 = ExtractZip64Extra();
      int position = 0;
      entry.SetSize(ReadLong(zip64, position));
      position += 8;
      entry.SetCompressedSize(ReadLong(zip64, position));
      position += 8;
      if (position != zip64.Length)
      {
        throw new CodedException(101, "Invalid Zip64 Local Extra Data Header. [" + position + "]");
      }
      return entry;
    }

    /// <summary>
    /// Scans backward one byte at a time from position for a central header signature. Returns -1
    /// if none is found down to offset 0.
    /// </summary>
    internal long FindCentralHeader(long position)
    {
      Reader.GetPosition();
      for (; position >= 0; position--)
      {
        Reader.Seek(position);
        if (ReadUInt() == 33639248)
        {
          return position;
        }
      }
      return -1L;
    }

    /// <summary>
    /// Counts local header signatures from offset 0 up to the reader's current position and returns
    /// the zero-based index-th one, or -1. After a hit it jumps ahead so the same signature isn't
    /// matched again.
    /// </summary>
    internal long FindNthLocalHeader(int index)
    {
      long end = Reader.GetPosition();
      int found = -1;
      for (long position = 0L; position < end - 4; position++)
      {
        Reader.Seek(position);
        if (ReadUInt() == 67324752)
        {
          found++;
          if (found == index)
          {
            return position;
          }
          position += 4;
        }
      }
      return -1L;
    }

    /// <summary>
    /// Fills Entries from the central directory, using the Zip64 records when needed. The reader is
    /// left just past the last header read.
    /// </summary>
    internal void ReadCentralDirectory()
    {
      // The end record is at least 22 bytes long, so the scan starts at Length - 22 and moves back
      // one byte per try, no further than the maximum comment length allows.
      long position = Reader.Length - 22;
      do
      {
        if (position < 0 || Reader.Length - position > 65557L)
        {
          throw new CodedException(101, "The central directory was not found.");
        }
        // The post-decrement leaves position one below the record once it is found;
        // FindCentralHeader starts from there.
        Reader.Seek(position--);
      }
      while (ReadUInt() != 101010256);
      long endRecord = Reader.GetPosition() - 4;
      if (ReadUShort() != 0)
      {
        throw new CodedException(101, "Archives spanning multiple disks are not supported.");
      }
      // Offsets within the end record: +10 total entries, +16 directory offset, +20 comment
      // length.
      Reader.Seek(endRecord + 10);
      EntryCount = ReadUShort();
      Reader.Seek(endRecord + 16);
      CentralDirectoryOffset = ((long)ReadUInt() & 0xFFFFFFFFL);
      // A saturated offset or entry count means the real values are in the Zip64 records.
      if (CentralDirectoryOffset == 4294967295u || EntryCount == 65535)
      {
        Zip64Required = true;
        LoadZip64Directory(endRecord);
      }
      Reader.Seek(endRecord + 20);
      int commentLength = ReadUShort();
      if (commentLength > 0)
      {
        Comment = ReadString(commentLength);
      }
      Reader.Seek(CentralDirectoryOffset);
      Entries = new ZipEntry[EntryCount];
      // Allows one recovery attempt. If the stated offset holds no central header, one is searched
      // for backward from the end record, and the same index is retried there.
      bool relocated = false;
      for (int index = 0; index < EntryCount; index++)
      {
        long headerStart = Reader.GetPosition();
        if (ReadUInt() != 33639248)
        {
          if (!relocated)
          {
            relocated = true;
            long found = FindCentralHeader(position);
            if (found >= 0)
            {
              CentralDirectoryOffset = found;
              Reader.Seek(CentralDirectoryOffset);
              index--;
              continue;
            }
          }
          throw new CodedException(101, "Wrong central directory signature.");
        }
        // Central header layout: +6 version needed, +8 flags, then method, time, CRC, sizes, the
        // name, extra and comment lengths, two skipped fields and the external attributes; +42 is
        // the local header offset, and the name starts at +46.
        Reader.Seek(headerStart + 6);
        int version = ReadUShort();
        Reader.Seek(headerStart + 8);
        int flags = ReadUShort();
        bool encrypted = (flags & 1) == 1;
        int method = ReadUShort();
        int dosTime = ReadUInt();
        int crc = ReadUInt();
        long compressedSize = ((long)ReadUInt() & 0xFFFFFFFFL);
        long size = ((long)ReadUInt() & 0xFFFFFFFFL);
        int nameLength = ReadUShort();
        int extraLength = ReadUShort();
        int entryCommentLength = ReadUShort();
        ReadUShort();
        ReadUShort();
        int externalAttributes = ReadUInt();
        Reader.Seek(headerStart + 42);
        long offset = ((long)ReadUInt() & 0xFFFFFFFFL);
        if (offset == 4294967295u || compressedSize == 4294967295u || size == 4294967295u)
        {
          Zip64Required = true;
        }
        // An offset of 0 is plausible only for the first entry. For later entries, or after
        // relocation, the local header is found by counting signatures, and the read position is
        // restored afterwards.
        if (offset == 0 && (relocated || index > 0))
        {
          long current = Reader.GetPosition();
          long localHeader = FindNthLocalHeader(index);
          if (localHeader >= 0)
          {
            offset = localHeader;
          }
          Reader.Seek(current);
        }
        ZipEntry entry = new ZipEntry(ReadString(nameLength));
        // Method 99 is not stored as the method; the entry is flagged as AES instead.
        if (method != 99)
        {
          entry.SetMethod(method);
        }
        else
        {
          entry.SetAes(true);
        }
        entry.SetCrc(crc & 0xFFFFFFFFL);
        entry.SetSize(size);
        entry.SetCompressedSize(compressedSize);
        entry.SetDosTime(dosTime);
        entry.SetEncrypted(encrypted);
        entry.SetFlags(flags);
        entry.SetVersion(version);
        entry.SetExternalAttributes(externalAttributes);
        entry.SetIndex(index);
        entry.SetOffset(offset);
        if (extraLength > 0)
        {
          byte[] extra = new byte[extraLength];
          Reader.Read(extra, 0, extraLength);
          entry.SetExtra(extra);
          if (Zip64Required)
          {
            ApplyZip64Extra(entry);
          }
          // Flag bit 0x40 marks strong encryption, whose header is taken from extra record 23.
          if ((flags & 0x40) != 0)
          {
            byte[] strongEncryption = FindExtraField(extra, 23, false);
            if (strongEncryption != null && strongEncryption.Length != 0)
            {
              entry.SetStrongEncryptionHeader(strongEncryption);
            }
          }
          if (entry.IsAes())
          {
            // AES parameters come from extra record 39169.
            byte[] aesExtra = FindExtraField(extra, 39169, false);
            entry.SetAesExtra(aesExtra);
            if (AesInfo == null)
            {
              AesInfo = new AesState();
            }
          }
        }
        if (entryCommentLength > 0)
        {
          entry.SetComment(ReadString(entryCommentLength));
        }
        Entries[index] = entry;
      }
    }

    public ZipEntry GetEntry(int index)
    {
      // After Close, Entries is null and this throws.
      return Entries[index];
    }

    /// <summary>
    /// Passes the recoverable flag to the handler in a one-element array so the handler can change
    /// it. If it is false afterwards, the error is thrown.
    /// </summary>
    protected internal void HandleError(bool recoverable, CodedException error, int index)
    {
      bool[] handled = new bool[1] { recoverable };
      errorHandler.OnItemDone(error.GetText(), 0, index, FileName, handled);
      if (!handled[0])
      {
        throw error;
      }
    }

    /// <summary>
    /// Compares the local header at the entry's offset with the central entry, reporting mismatches
    /// through HandleError. Returns where the entry's data starts.
    /// </summary>
    private long ValidateLocalHeader(ZipEntry entry, int index)
    {
      long headerStart = entry.GetOffset();
      Reader.Seek(headerStart);
      if (ReadUInt() != 67324752)
      {
        HandleError(false, new CodedException(101, "Wrong local header signature"), index);
      }
      Reader.Seek(headerStart + 6);
      int flags = ReadUShort();
      if (entry.IsEncrypted() != ((flags & 1) == 1))
      {
        HandleError(false, new CodedException(101, "Encryption bit mismatch"), index);
      }
      if (entry.GetMethod() != ReadUShort())
      {
        HandleError(false, new CodedException(101, "Compression method mismatch"), index);
      }
      long dosTime = ReadUInt();
      // A zero local time is accepted, and a different nonzero time is reported as recoverable,
      // unlike the other mismatches.
      if (dosTime != 0 && entry.GetDosTime() != dosTime)
      {
        HandleError(true, new CodedException(101, "Dos time mismatch"), index);
      }
      Reader.Seek(headerStart + 26);
      int nameLength = ReadUShort();
      int extraLength = ReadUShort();
      // Data follows the 30-byte fixed header, the name and the local extra.
      long dataStart = headerStart + 30 + nameLength + extraLength;
      long size = 0L;
      long compressedSize = 0L;
      // With flag bit 3 set, the CRC and sizes are deferred to a data descriptor after the data,
      // so the local fields aren't compared.
      if ((flags & 8) == 8)
      {
        return dataStart;
      }
      Reader.Seek(headerStart + 14);
      if (entry.GetCrc() != ((long)ReadUInt() & 0xFFFFFFFFL))
      {
        HandleError(false, new CodedException(101, "CRC mismatch"), index);
      }
      long localCompressedSize = ((long)ReadUInt() & 0xFFFFFFFFL);
      long localSize = ((long)ReadUInt() & 0xFFFFFFFFL);
      if (localCompressedSize != 4294967295u)
      {
        compressedSize = localCompressedSize;
      }
      if (localSize != 4294967295u)
      {
        size = localSize;
      }
      // Saturated local sizes are taken from the local Zip64 record, read byte by byte from just
      // after the name.
      if (localCompressedSize == 4294967295u || localSize == 4294967295u)
      {
        Reader.Seek(headerStart + 30 + nameLength);
        byte[] extra = new byte[extraLength];
        for (int position = 0; position < extraLength; position++)
        {
          extra[position] = Reader.ReadByte();
        }
        ZipEntry localEntry = ParseLocalZip64Extra(extra);
        compressedSize = localEntry.GetCompressedSize();
        size = localEntry.GetSize();
      }
      if (size != entry.GetSize())
      {
        HandleError(false, new CodedException(101, "Decompressed size mismatch in local header"), index);
      }
      if (compressedSize != entry.GetCompressedSize())
      {
        HandleError(false, new CodedException(101, "Ccompressed size mismatch in local header"), index);
      }
      return dataStart;
    }

    /// <summary>
    /// Writes size bytes, lowest first. Example: -1 with size 4 gives four 0xFF bytes, the
    /// saturated marker used below.
    /// </summary>
    private void WriteLittleEndian(FileOutputStream output, long value, int size)
    {
      for (int index = 0; index < size; index++)
      {
        output.WriteByte((byte)(value >> 8 * index));
      }
    }

    /// <summary>
    /// Copies count bytes in chunks of at most 2000, and a short read always ends the copy. A count
    /// of 0 or less makes every chunk 2000, so -1 copies to the end of the source. Example: 4500
    /// copies 2000, 2000, then 500. With an archive, each chunk reports progress, and an abort
    /// stops the copy early.
    /// </summary>
    private void CopyBytes(RandomAccessReader source, FileOutputStream output, long count, ZipArchive archive)
    {
      if (copyBuffer == null)
      {
        copyBuffer = new byte[2000];
      }
      long remaining = count;
      int read = 0;
      while (remaining != 0)
      {
        if (archive != null)
        {
          if (archive.IsAborted())
          {
            break;
          }
          archive.OnProgress(0);
        }
        int chunk = ((remaining > 2000 || remaining <= 0) ? 2000 : ((int)remaining));
        read = source.Read(copyBuffer, 0, chunk);
        output.Write(copyBuffer, 0, read);
        remaining = ((read != chunk) ? 0 : (remaining - chunk));
      }
    }

    /// <summary>
    /// Copies the kept entries' bytes into a temporary file while skipping the removed ones, then
    /// rewrites the kept central headers with their new offsets and Zip64 data, and patches the end
    /// records. The temporary file then replaces the original, which is reopened and reparsed. An
    /// abort deletes the temporary file and leaves the original alone.
    /// </summary>
    public void RemoveEntries(bool[] removed, ZipArchive archive)
    {
      if (!Reader.IsFile())
      {
        throw new IOException("Delete is not currently supported for in-memory archives.");
      }
      FileHandle tempFile = FileHandle.CreateTempFile("ipwz", "tmp");
      FileOutputStream output = new FileOutputStream(tempFile);
      Reader.Seek(0L);
      long[] offsets = new long[Entries.Length];
      long dataLength = 0L;
      int entryCount = 0;
      // Each entry's span runs from its offset to the next entry's offset, and the last one ends
      // at the directory start, so entries must lie in index order.
      for (int index = 0; index < Entries.Length; index++)
      {
        long entryLength;
        if (index == Entries.Length - 1)
        {
          entryLength = CentralDirectoryOffset - Entries[index].GetOffset();
        }
        else
        {
          entryLength = Entries[index + 1].GetOffset() - Entries[index].GetOffset();
        }
        if (!removed[index])
        {
          entryCount++;
          CopyBytes(Reader, output, entryLength, archive);
          if (archive.IsAborted())
          {
            output.Close();
            tempFile.Delete();
            return;
          }
          // offsets records where a kept entry lands in the new file; dataLength ends up as the
          // new directory start.
          offsets[index] = dataLength;
          dataLength += entryLength;
        }
        else
        {
          long remaining = entryLength;
          // Skips in steps of at most 1000000000 because Skip takes an int.
          for (int chunk = 1000000000; remaining > chunk; remaining -= chunk)
          {
            Reader.Skip(chunk);
          }
          Reader.Skip((int)remaining);
        }
      }
      int directorySize = 0;
      for (int index = 0; index < Entries.Length; index++)
      {
        // The reader now sits at the central directory. Each header is read for its lengths and
        // then either skipped or copied with patched fields.
        long headerStart = Reader.GetPosition();
        Reader.Seek(headerStart + 28);
        int nameLength = ReadUShort();
        Reader.Seek(headerStart + 32);
        int commentLength = ReadUShort();
        Reader.Seek(headerStart + 30);
        int extraLength = ReadUShort();
        Reader.Seek(headerStart);
        if (removed[index])
        {
          Reader.Skip(46);
          Reader.Skip(nameLength + commentLength + extraLength);
        }
        else
        {
          // The Zip64 record is rebuilt from scratch: 8 bytes for each value above Zip64Threshold,
          // plus a 4-byte record header.
          int extraSize = 0;
          if (Entries[index].GetCompressedSize() > ZipConstants.Zip64Threshold)
          {
            extraSize += 8;
          }
          if (Entries[index].GetSize() > ZipConstants.Zip64Threshold)
          {
            extraSize += 8;
          }
          if (offsets[index] > ZipConstants.Zip64Threshold)
          {
            extraSize += 8;
          }
          if (extraSize > 0)
          {
            extraSize += 4;
          }
          // Copies the signature through the name length (30 bytes) and replaces the extra length.
          // It then copies the comment length, disk, and internal and external attributes (10
          // bytes), and replaces the local header offset.
          CopyBytes(Reader, output, 30L, null);
          WriteLittleEndian(output, extraSize + Entries[index].GetExtra().Length, 2);
          Reader.Skip(2);
          CopyBytes(Reader, output, 10L, null);
          if (offsets[index] > ZipConstants.Zip64Threshold)
          {
            WriteLittleEndian(output, -1L, 4);
          }
          else
          {
            WriteLittleEndian(output, offsets[index], 4);
          }
          Reader.Skip(4);
          CopyBytes(Reader, output, nameLength, null);
          if (extraSize > 0)
          {
            WriteLittleEndian(output, 1L, 2);
            WriteLittleEndian(output, extraSize - 4, 2);
            if (Entries[index].GetSize() > ZipConstants.Zip64Threshold)
            {
              WriteLittleEndian(output, Entries[index].GetSize(), 8);
            }
            if (Entries[index].GetCompressedSize() > ZipConstants.Zip64Threshold)
            {
              WriteLittleEndian(output, Entries[index].GetCompressedSize(), 8);
            }
            if (offsets[index] > ZipConstants.Zip64Threshold)
            {
              WriteLittleEndian(output, offsets[index], 8);
            }
          }
          // When ApplyZip64Extra ran at load, the entry's extra no longer holds a Zip64 record, so
          // only the one written above appears.
          output.Write(Entries[index].GetExtra());
          Reader.Skip(extraLength);
          CopyBytes(Reader, output, commentLength, null);
          directorySize += 46 + nameLength + commentLength + Entries[index].GetExtra().Length + extraSize;
        }
      }
      // Expects the Zip64 end record and the locator directly after the directory. It copies the
      // record's first 24 bytes, writes the new counts, size and directory start, then copies the
      // locator's first 8 bytes and writes the new record position, dataLength + directorySize.
      if (Zip64Required)
      {
        CopyBytes(Reader, output, 24L, null);
        WriteLittleEndian(output, entryCount, 8);
        WriteLittleEndian(output, entryCount, 8);
        WriteLittleEndian(output, directorySize, 8);
        WriteLittleEndian(output, dataLength, 8);
        Reader.Skip(32);
        CopyBytes(Reader, output, 8L, null);
        WriteLittleEndian(output, dataLength + directorySize, 8);
        Reader.Skip(8);
        CopyBytes(Reader, output, 4L, null);
      }
      // Copies the signature and disk fields of the end record. The count is written twice, for
      // this disk and in total, and capped at 65535, the value ReadCentralDirectory treats as a
      // Zip64 signal. Example: 70000 entries write 65535.
      CopyBytes(Reader, output, 8L, null);
      int count = entryCount;
      if (count > 65534)
      {
        count = 65535;
      }
      for (int pass = 0; pass < 2; pass++)
      {
        WriteLittleEndian(output, count, 2);
      }
      WriteLittleEndian(output, directorySize, 4);
      if (Zip64Required)
      {
        WriteLittleEndian(output, -1L, 4);
      }
      else
      {
        WriteLittleEndian(output, dataLength, 4);
      }
      // Skips the old counts, size and offset (12 bytes), then copies the comment length and the
      // comment up to the end.
      Reader.Skip(12);
      CopyBytes(Reader, output, -1L, null);
      output.Close();
      Reader.Close();
      // With inherited permissions the original isn't deleted; ReplaceFile overwrites it by
      // copying.
      bool copy = archive.GetInheritPermissions();
      FileHandle target = new FileHandle(FileName);
      if (!copy && !target.Delete())
      {
        throw new IOException("Unable to overwrite file " + FileName + ".");
      }
      ReplaceFile(tempFile, target, copy);
      // Reopens and reparses so that Entries and their offsets match the new file.
      Reader = new RandomAccessReader(target, "r");
      ReadCentralDirectory();
    }

    /// <summary>
    /// Rebuilds the archive like RemoveEntries, but writes changed entries anew instead of dropping
    /// them. Unchanged entries are copied as they are; changed ones are written either from their
    /// stored compressed bytes or by recompressing from their source. Every central header is then
    /// written fresh from Entries.
    /// </summary>
    public void ApplyUpdates(bool[] changed, ObjectList items, ZipArchive archive)
    {
      if (!Reader.IsFile())
      {
        throw new IOException("Delete is not currently supported for in-memory archives.");
      }
      FileHandle tempFile = FileHandle.CreateTempFile("ipwz", "tmp");
      FileOutputStream output = new FileOutputStream(tempFile);
      Reader.Seek(0L);
      long[] offsets = new long[Entries.Length];
      long dataLength = 0L;
      int entryCount = 0;
      for (int index = 0; index < Entries.Length; index++)
      {
        long entryLength;
        if (index == Entries.Length - 1)
        {
          entryLength = CentralDirectoryOffset - Entries[index].GetOffset();
        }
        else
        {
          entryLength = Entries[index + 1].GetOffset() - Entries[index].GetOffset();
        }
        if (!changed[index])
        {
          entryCount++;
          CopyBytes(Reader, output, entryLength, archive);
          if (archive.IsAborted())
          {
            output.Close();
            tempFile.Delete();
            return;
          }
          offsets[index] = dataLength;
          dataLength += entryLength;
          continue;
        }
        entryCount++;
        long remaining = entryLength;
        for (int chunk = 1000000000; remaining > chunk; remaining -= chunk)
        {
          Reader.Skip(chunk);
        }
        Reader.Skip((int)remaining);
        // A new writer is made for each changed entry; each one appends to the same output.
        ArchiveWriter writer = new ArchiveWriter(output, archive.CreateCompressor(), EncodingName);
        writer.SetCompressionEnabled(false);
        if (archive.TotalSize > ZipConstants.Zip64ForceThreshold)
        {
          writer.SetUseZip64(true);
        }
        if (archive.Items.GetCount() >= 65534)
        {
          writer.SetUseZip64(true);
        }
        // A changed name forces recompression from the item's source through archive.WriteEntry.
        // Otherwise the stored compressed bytes are copied raw under fresh metadata.
        bool rewrite = false;
        if (!((IEntryMetadata)items.Get(index)).GetName().Equals(Entries[index].GetName()))
        {
          rewrite = true;
        }
        ZipEntry entry = null;
        if (!rewrite)
        {
          ArchiveEntry item = (ArchiveEntry)items.Get(index);
          entry = (ZipEntry)Entries[index].Clone();
          CopyEntryInfo(item, entry);
          long entryOffset = Entries[index].GetOffset();
          long compressedSize = Entries[index].GetCompressedSize();
          // The data is taken to end exactly where the entry's span ends, so it starts
          // compressedSize bytes before that point.
          long dataStart = entryOffset + entryLength - compressedSize;
          writer.AppendEntry(entry);
          Reader.Seek(dataStart);
          CopyBytes(Reader, output, compressedSize, archive);
          writer.FinishRawEntry();
        }
        else
        {
          entry = archive.WriteEntry(((IEntryMetadata)items.Get(index)).GetSourcePath(), ((IEntryMetadata)items.Get(index)).GetName(), ((IEntryMetadata)items.Get(index)).GetAttributes(), ((IEntryMetadata)items.Get(index)).GetComment(), ((IEntryMetadata)items.Get(index)).GetInputStream(), FlagConverter.ToDosTime(((IEntryMetadata)items.Get(index)).GetModifiedTime()), writer, ((IEntryMetadata)items.Get(index)).GetCompressionLevel(), ((IEntryMetadata)items.Get(index)).GetEntryPassword(), ((IEntryMetadata)items.Get(index)).IsEncrypted(), ((IEntryMetadata)items.Get(index)).GetEncryptionAlgorithm(), ((IEntryMetadata)items.Get(index)).IsText(), ((IEntryMetadata)items.Get(index)).GetExtraData());
          ((IEntryMetadata)archive.Items.Get(index)).SetCrc(entry.GetCrc());
        }
        // If the archive was interrupted, Entries and offsets for this index are left untouched.
        if (!archive.Interrupted)
        {
          Entries[index] = entry;
          offsets[index] = dataLength;
          dataLength += entry.GetCompressedSize();
          // Adds the local header size: 30 fixed bytes, the encoded name and the extra, plus 20
          // more for a Zip64 entry (a 4-byte record header and two 8-byte sizes).
          dataLength += 30 + EncodeString(Entries[index].GetName()).Length + Entries[index].GetExtra().Length + (Entries[index].IsZip64() ? 20 : 0);
          dataLength += entry.GetOffset();
          dataLength += entry.GetDescriptorSize();
        }
      }
      int directorySize = 0;
      // The old headers are read only to step the reader past them toward the end records.
      for (int index = 0; index < Entries.Length; index++)
      {
        ZipEntry current = Entries[index];
        int extraSize = 0;
        int method = current.GetMethod();
        WriteInt(33639248, output);
        // The version is written both as version made by and as version needed.
        WriteShort(current.GetVersion(), output);
        WriteShort(current.GetVersion(), output);
        WriteShort(GetGeneralPurposeFlags(current), output);
        WriteShort((int)(short)method, output);
        WriteInt(current.GetDosTime(), output);
        WriteInt((int)current.GetCrc(), output);
        long compressedSize = current.GetCompressedSize();
        if (compressedSize > ZipConstants.Zip64Threshold)
        {
          WriteInt(-1, output);
          extraSize += 8;
        }
        else
        {
          WriteInt((int)compressedSize, output);
        }
        long size = current.GetSize();
        if (size > ZipConstants.Zip64Threshold)
        {
          WriteInt(-1, output);
          extraSize += 8;
        }
        else
        {
          WriteInt((int)size, output);
        }
        if (offsets[index] > ZipConstants.Zip64Threshold)
        {
          extraSize += 8;
        }
        if (extraSize > 0)
        {
          extraSize += 4;
        }
        byte[] nameBytes = EncodeString(current.GetName());
        WriteShort(nameBytes.Length, output);
        byte[] extra = current.GetExtra();
        WriteShort(extra.Length + extraSize, output);
        byte[] commentBytes = EncodeString(current.GetComment());
        WriteShort(commentBytes.Length, output);
        WriteShort(0, output);
        // The internal attributes carry only the text bit.
        WriteShort(current.IsText() ? 1 : 0, output);
        // A name ending in '/' must have the 0x10 directory attribute set; otherwise the rewrite
        // stops with an IOException.
        if (current.GetName().EndsWith("/") && (current.GetExternalAttributes() & 0x10) == 0)
        {
          throw new IOException("Mismatch in directory attribute.");
        }
        WriteInt(current.GetExternalAttributes(), output);
        if (offsets[index] > ZipConstants.Zip64Threshold)
        {
          WriteInt(-1, output);
        }
        else
        {
          WriteInt((int)offsets[index], output);
        }
        output.Write(nameBytes, 0, nameBytes.Length);
        // Steps past the old header: it seeks to +42, skips the 4-byte offset, and then skips the
        // old name, extra and comment.
        long headerStart = Reader.GetPosition();
        Reader.Seek(headerStart + 28);
        int nameLength = ReadUShort();
        Reader.Seek(headerStart + 32);
        int oldCommentLength = ReadUShort();
        Reader.Seek(headerStart + 30);
        int extraLength = ReadUShort();
        Reader.Seek(headerStart + 42);
        Reader.Skip(4);
        Reader.Skip(nameLength);
        if (extraSize > 0)
        {
          WriteLittleEndian(output, 1L, 2);
          WriteLittleEndian(output, extraSize - 4, 2);
          // Zip64 values go in the order size, compressed size, offset, matching ApplyZip64Extra's
          // read order, even though the fixed fields above write the compressed size first.
          if (Entries[index].GetSize() > ZipConstants.Zip64Threshold)
          {
            WriteLittleEndian(output, Entries[index].GetSize(), 8);
          }
          if (Entries[index].GetCompressedSize() > ZipConstants.Zip64Threshold)
          {
            WriteLittleEndian(output, Entries[index].GetCompressedSize(), 8);
          }
          if (offsets[index] > ZipConstants.Zip64Threshold)
          {
            WriteLittleEndian(output, offsets[index], 8);
          }
        }
        output.Write(Entries[index].GetExtra());
        Reader.Skip(extraLength);
        Reader.Skip(oldCommentLength);
        output.Write(commentBytes);
        directorySize += 46 + nameBytes.Length + commentBytes.Length + Entries[index].GetExtra().Length + extraSize;
      }
      // The end records are patched exactly as in RemoveEntries.
      if (Zip64Required)
      {
        CopyBytes(Reader, output, 24L, null);
        WriteLittleEndian(output, entryCount, 8);
        WriteLittleEndian(output, entryCount, 8);
        WriteLittleEndian(output, directorySize, 8);
        WriteLittleEndian(output, dataLength, 8);
        Reader.Skip(32);
        CopyBytes(Reader, output, 8L, null);
        WriteLittleEndian(output, dataLength + directorySize, 8);
        Reader.Skip(8);
        CopyBytes(Reader, output, 4L, null);
      }
      CopyBytes(Reader, output, 8L, null);
      int count = entryCount;
      if (count > 65534)
      {
        count = 65535;
      }
      for (int pass = 0; pass < 2; pass++)
      {
        WriteLittleEndian(output, count, 2);
      }
      WriteLittleEndian(output, directorySize, 4);
      if (Zip64Required)
      {
        WriteLittleEndian(output, -1L, 4);
      }
      else
      {
        WriteLittleEndian(output, dataLength, 4);
      }
      Reader.Skip(12);
      CopyBytes(Reader, output, -1L, null);
      output.Close();
      Reader.Close();
      FileHandle target = new FileHandle(FileName);
      bool copy = archive.GetInheritPermissions();
      if (!copy && !target.Delete())
      {
        throw new IOException("Unable to overwrite file " + FileName + ".");
      }
      ReplaceFile(tempFile, target, copy);
      Reader = new RandomAccessReader(target, "r");
      ReadCentralDirectory();
    }

    /// <summary>
    /// Overwrites the cloned entry's CRC, sizes, time, source path, attributes, comment, encryption
    /// algorithm and compression level with the item's values. The method, flags, name and extra
    /// are kept from the original.
    /// </summary>
    private void CopyEntryInfo(ArchiveEntry item, ZipEntry entry)
    {
      entry.SetCrc(item.GetCrc());
      entry.SetSize(item.GetSize());
      entry.SetCompressedSize(item.GetCompressedSize());
      entry.SetDosTime(FlagConverter.ToDosTime(item.GetModifiedTime()));
      entry.SetSourcePath(item.GetSourcePath());
      entry.SetExternalAttributes(item.GetAttributes());
      entry.SetComment(item.GetComment());
      entry.SetEncryptionAlgorithm(item.GetEncryptionAlgorithm());
      entry.SetCompressionLevel(item.GetCompressionLevel());
    }

    /// <summary>
    /// When copy is set, the target wasn't deleted beforehand: the temporary file's bytes overwrite
    /// it, and the temporary file is then deleted. Otherwise the temporary file is renamed onto the
    /// deleted target.
    /// </summary>
    private void ReplaceFile(FileHandle source, FileHandle target, bool copy)
    {
      if (copy)
      {
        File.Copy(source.GetPath(), target.GetPath(), overwrite: true);
        File.Delete(source.GetPath());
      }
      else
      {
        source.RenameTo(target);
      }
    }

    /// <summary>
    /// -1 means no stored flags; in that case only bit 0 is derived, from IsEncrypted.
    /// </summary>
    private int GetGeneralPurposeFlags(ZipEntry entry)
    {
      if (entry.GetFlags() != -1)
      {
        return entry.GetFlags();
      }
      int flags = 0;
      if (entry.IsEncrypted())
      {
        flags |= 1;
      }
      return flags;
    }

    /// <summary>
    /// Writes the low two bytes, least significant first, and drops any higher bits.
    /// </summary>
    protected internal void WriteShort(int value, FileOutputStream output)
    {
      output.WriteByte((byte)value);
      output.WriteByte((byte)(value >> 8));
    }

    protected internal void WriteInt(int value, FileOutputStream output)
    {
      WriteShort(value, output);
      WriteShort(value >> 16, output);
    }

    protected internal void WriteLong(long value, FileOutputStream output)
    {
      WriteInt((int)value, output);
      WriteInt((int)(value >> 32), output);
    }

    /// <summary>
    /// Encoding failures surface as an IOException that names the encoding.
    /// </summary>
    private byte[] EncodeString(string text)
    {
      try
      {
        if (EncodingName.Equals(""))
        {
          return StringUtil2.GetLatin1Bytes(text);
        }
        return StringUtil2.GetBytes(text, EncodingName);
      }
      catch (CodedException)
      {
        throw new IOException("Invalid encoding " + EncodingName + ".");
      }
    }

    /// <summary>
    /// Validates the local header to find the data start, then stacks the streams. The first is a
    /// segment of the shared reader over the compressed bytes. Next comes a decryptor for AES,
    /// strong or traditional encryption. Last is a decoder for the method, which checks the CRC
    /// unless the entry marks it unused. Methods 0, 8, 9, 98 and 12 are handled, and any other
    /// throws. Every returned stream reads through Reader, so the reader must stay open while they
    /// are in use.
    /// </summary>
    public ByteStream OpenEntry(int index)
    {
      if (Entries == null)
      {
        throw new CodedException(199, "Zip file has closed");
      }
      ZipEntry entry = GetEntry(index);
      long dataStart = ValidateLocalHeader(entry, index);
      int method = entry.GetActualMethod();
      ByteStream stream = new ArchiveSegmentStream(Reader, dataStart, entry.GetCompressedSize());
      if (entry.IsEncrypted())
      {
        if (Password.Length == 0)
        {
          throw new CodedException(105, "A password is required, but was not supplied.");
        }
        if (entry.IsAes())
        {
          stream = new AesDecryptStream(stream, Password, entry.GetAesKeyStrength(), entry.GetCompressedSize(), AesInfo);
        }
        else if (entry.IsStrongEncryption())
        {
          stream = new EncryptedInputStream(stream, Password, entry.GetCompressedSize());
        }
        else
        {
          stream = new DecryptingStream(stream, Password, entry.GetCrc(), entry.GetDosTime());
        }
      }
      bool verify = !entry.IsCrcUnused();
      switch (method)
      {
        case 0:
          return new CrcVerifyStream(stream, (int)(entry.GetCrc() & 0xFFFFFFFFu), verify);
        case 8:
          return new DecoderStream(stream, new Inflater(), 4096, (int)(entry.GetCrc() & 0xFFFFFFFFu), verify);
        case 9:
          return new DecoderStream(stream, (Inflater)new FixedTableInitializer(), 4096, (int)(entry.GetCrc() & 0xFFFFFFFFu), verify);
        case 98:
          return new DecoderStream(stream, (Inflater)new PpmdDecoder(entry.GetCompressedSize()), 4096, (int)(entry.GetCrc() & 0xFFFFFFFFu), verify);
        case 12:
          return new BlockInflaterStream(stream, new DeflateDecoder(), 4096, (int)(entry.GetCrc() & 0xFFFFFFFFu), verify);
        default:
          throw new CodedException(199, "Unsupported compression method");
      }
    }

    public virtual void Close()
    {
      // While updating, BeginUpdate has already closed the reader. Setting Entries to null makes
      // OpenEntry report a closed archive.
      if (!updating)
      {
        Reader.Close();
      }
      Entries = null;
    }

    /// <summary>
    /// Closes the reader so the file can be changed elsewhere, and records its modification time
    /// for ReloadIfChanged and HasChanged.
    /// </summary>
    public void BeginUpdate()
    {
      Reader.Close();
      updating = true;
      if (Reader.IsFile())
      {
        lastModified = new FileHandle(FileName).LastModified();
      }
    }

    /// <summary>
    /// Outside an update this closes the reader; inside one it only clears the flag, since the
    /// reader is already closed. Either way the recorded time is reset.
    /// </summary>
    public void EndUpdate()
    {
      if (updating)
      {
        updating = false;
      }
      else
      {
        Reader.Close();
      }
      lastModified = 0L;
    }

    /// <summary>
    /// Reopens the file reader, but rereads the directory only when the modification time differs
    /// from the one BeginUpdate recorded; otherwise the existing Entries are kept. Only an
    /// IOException closes the reader before rethrowing.
    /// </summary>
    public void ReloadIfChanged()
    {
      if (Reader.IsFile())
      {
        updating = false;
        FileHandle file = new FileHandle(FileName);
        Reader = new RandomAccessReader(file, "r");
        if (lastModified != new FileHandle(FileName).LastModified())
        {
          Entries = null;
          try
          {
            ReadCentralDirectory();
          }
          catch (IOException ex)
          {
            Reader.Close();
            throw ex;
          }
        }
      }
    }

    public bool HasChanged()
    {
      if (Reader.IsFile())
      {
        return lastModified != new FileHandle(FileName).LastModified();
      }
      return false;
    }

    static ZipFile()
    {
      // 4294967295 is the largest value a 4-byte ZIP field can hold, so larger files set
      // Zip64Required.
      Zip64Limit = 4294967295L;
    }
  }
}
