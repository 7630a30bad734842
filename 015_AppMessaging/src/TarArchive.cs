/*
 * Reads, rewrites and writes tar archives, optionally wrapped in gzip or bzip2, and also provides
 * a single-file compressor class. For reading, ReadHeaders walks 512-byte header records with
 * ReadHeader and NextHeaderOffset. It collects FileModePermissions records in Entries and then
 * mirrors them into TarItem objects in fkb; compressed archives are first expanded into a
 * temporary tar file by DecompressToTemp. Save builds each header with BuildHeader and streams
 * data plus zero padding through WriteEntry, while AppendFile and DeleteEntry change an
 * uncompressed archive file in place. The Reader field, Entries, the timestamp flags and the fkq
 * value are shared between these calls, and Entries must be filled by ReadHeaders (reached from
 * Open or ReopenForRead) before ExtractEntry or DeleteEntry index into it. The two relay classes
 * carry progress from the decompression engines back into OnReadProgress and OnWriteProgress.
 */
using System;
using System.IO;

namespace App.Messaging
{
    /// <summary>
    /// Tar implementation on top of ArchiveComponent; its Write method lets a compressing writer
    /// hand back the bytes it produces, and the two progress interfaces receive callbacks from the
    /// decompression engines.
    /// </summary>
    internal class TarArchive : ArchiveComponent, IArchiveSink, IWriteProgress, IReadProgress
    {
        public const int ReadMode = 0;
        public const int WriteMode = 1;

        /// <summary>
        /// ASCII codes of '0' and '7', the range of valid octal digits that ReadOctal accepts.
        /// </summary>
        private const int DigitZero = 48;
        private const int DigitSeven = 55;

        private const int Space = 0x00000020;
        /// <summary>
        /// Header and record sizes are both 512 bytes, so every header and every padded data block
        /// starts on a 512-byte boundary.
        /// </summary>
        private const int HeaderSize = 0x00000200;
        private const int RecordSize = 0x00000200;
        /// <summary>
        /// A name of up to 99 bytes leaves at least one zero byte in the 100-byte name field, which
        /// ReadNullTerminatedString needs as its terminator.
        /// </summary>
        private const int MaxNameLength = 99;
        /// <summary>
        /// Field positions of the standard tar header: name at 0, mode at 100, uid at 108, gid at
        /// 116, size at 124, mtime at 136, checksum at 148, type flag at 156, link name from 157.
        /// </summary>
        private const int ModeOffset = 100;
        private const int SizeOffset = 124;
        private const int ModTimeOffset = 136;
        private const int ChecksumOffset = 148;
        private const int TypeFlagOffset = 156;
        private const int SizeLength = 0x0000000c;
        private const int ModTimeLength = 0x0000000c;
        private const int ChecksumLength = 0x00000008;

        /// <summary>
        /// Shared by every read path; ReadHeaders, ReopenForRead, DeleteEntry and AppendFile each
        /// replace it with a new RandomAccessReader.
        /// </summary>
        internal RandomAccessReader Reader = null;
        /// <summary>
        /// Parsed header records in archive order; after ReadHeaders, index i here matches TarItem
        /// i in fkb, and ExtractEntry and DeleteEntry rely on that alignment.
        /// </summary>
        internal ObjectList Entries;

        private bool useGzip;
        private bool useBzip2;
        /// <summary>
        /// Set by BeginRead for compressed archives so that ReopenForRead keeps the current reader
        /// on the temporary tar file instead of rebuilding it.
        /// </summary>
        private bool keepReaderOpen;
        private bool preservePermissions;
        /// <summary>
        /// Passed unchanged to BZip2OutputStream in Save and configurable through the "BlockSize"
        /// property.
        /// </summary>
        private int blockSize = 9;
        /// <summary>
        /// True after BeginRead has already called Reader.t() on an uncompressed file archive, so
        /// EndRead does not repeat that call.
        /// </summary>
        private bool readerClosed;
        /// <summary>
        /// Last-modified value of the archive file captured in BeginRead; ReopenForRead and
        /// ArchiveChanged compare it with the file's current value, and EndRead resets it to 0.
        /// </summary>
        private long archiveTimestamp;
        /// <summary>
        /// Absolute path of the temporary file that DecompressToTemp fills; ReopenForRead and
        /// ReadHeaders open it instead of fle when gzip or bzip2 is on.
        /// </summary>
        internal string TempArchivePath = "";
        private string tempDirectory = "";
        /// <summary>
        /// Zero bytes written after the last entry by Save and AppendFile; the default of 1024
        /// equals two 512-byte records.
        /// </summary>
        private int extraNullBytes = 1024;
        /// <summary>
        /// Only compared with 0 in ExtractEntry, where the result goes to N as its last argument
        /// for symlink entries.
        /// </summary>
        private int symlinkAction = 0;
        /// <summary>
        /// Holds a CodedException raised by lo inside a progress callback, so that DecompressToTemp
        /// can throw it after the engine returns.
        /// </summary>
        internal CodedException PendingException = null;
        internal GzipEngine GzipEngine = null;
        internal Bzip2Engine Bzip2Engine = null;

        /// <summary>
        /// Every file created through CreateTempFile is recorded here and deleted in Dispose.
        /// </summary>
        private DeviceList tempFiles = new DeviceList();

        /// <summary>
        /// The host is kept in U only when it is a TarProgressHost; any other object leaves U
        /// unchanged.
        /// </summary>
        public TarArchive(object host, object owner) : base(owner)
        {
            if (host is TarProgressHost)
            {
                U = (TarProgressHost)host;
            }
            fkw = true;
            symlinkAction = 0;
        }

        /// <summary>
        /// Exceptions from ob are swallowed so that the temporary files are still deleted whatever
        /// ob does.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            try
            {
                ob("");
            }
            catch (Exception)
            {
            }

            foreach (object tempFile in tempFiles)
            {
                ((FileHandle)tempFile).Delete();
            }
            tempFiles.Clear();
        }

        /// <summary>
        /// Receives bytes from the gzip or bzip2 writer when Save passes this object in; a nonzero
        /// offset makes a copy of just the count bytes, so O always gets data starting at index 0.
        /// </summary>
        public void Write(byte[] buffer, int offset, int count)
        {
            O(offset == 0 ? buffer : StringUtilities.CopyRange(buffer, offset, count), count, fle, base.R);
        }

        /// <summary>
        /// Collects each positive value Reader.u returns until it returns 0 or less; 0 ends the
        /// name normally, while -1 means no terminator was found and raises an IOException. The
        /// bytes are decoded with DecodeName, so the encoding in fkr applies.
        /// </summary>
        private string ReadNullTerminatedString()
        {
            ByteBuffer4 buffer = new ByteBuffer4();
            int value;
            while ((value = Reader.u()) > 0)
            {
                buffer.AppendByte((byte)(value & 0xff));
            }
            if (value == -1)
            {
                throw new IOException("Expected null character not found.");
            }
            return DecodeName(buffer.ToArray());
        }

        /// <summary>
        /// Parses an octal text field of length bytes starting at headerStart + fieldOffset,
        /// skipping spaces and NULs wherever they appear. For example "0000644 " followed by NUL
        /// gives 6*64 + 4*8 + 4 = 420. Any other byte throws code 103 with the header position and
        /// field offset.
        /// </summary>
        private long ReadOctal(long headerStart, long fieldOffset, int length)
        {
            long result = 0;
            long position = headerStart + fieldOffset;
            Reader.O(position);
            for (int index = 0; index < length; index++)
            {
                byte digit = (byte)Reader.u();
                if (digit >= 0x30 && digit <= 55)
                {
                    result = result * 8 + digit - 48;
                }
                else if (digit != 0x20 && digit != 0x00)
                {
                    throw new CodedException(103, "A numeric field in the header contains non-numeric data. The file entry starts at pos:" + headerStart + ", off=" + fieldOffset);
                }
            }

            return result;
        }

        /// <summary>
        /// Builds base-8 digits from least to most significant by repeated division; for example
        /// 420 gives remainders 4, 4 and 6, so the result is "644". Zero returns "0" directly
        /// because the loop would otherwise yield an empty string.
        /// </summary>
        private string ToOctal(long value)
        {
            if (value == 0)
            {
                return "0";
            }
            string result = "";
            long quotient;
            for (; value != 0; value = quotient)
            {
                quotient = value / 8;
                result = (value - quotient * 8) + result;
            }
            return result;
        }

        /// <summary>
        /// Rounds the end of an entry's data up to the next 512-byte boundary. For example, a
        /// header at 0 with 700 data bytes ends at 1212, the remainder is 188, and the next header
        /// is at 1536. Returns -1 once that offset reaches Reader.a_, which ends the ReadHeaders
        /// loop. A dataSize of 0 moves exactly one record forward.
        /// </summary>
        private long NextHeaderOffset(long headerStart, long dataSize)
        {
            long next;
            long end = headerStart + 512 + dataSize;
            long remainder = end % 512;
            if (remainder == 0)
            {
                next = end;
            }
            else
            {
                next = end + (512 - remainder);
            }
            if (next >= Reader.a_)
            {
                return -1;
            }
            return next;
        }

        /// <summary>
        /// For length 8 the result is five spaces, '0', a space and a NUL; BuildHeader uses it for
        /// both the uid and gid fields, so every written entry has zero there.
        /// </summary>
        private byte[] BuildIdField(int length)
        {
            byte[] field = new byte[length];
            for (int index = 0; index < length; index++)
            {
                field[index] = (byte)0x20;
            }
            field[length - 3] = 0x30;
            field[length - 1] = 0x00;
            return field;
        }

        /// <summary>
        /// Right-aligns the octal digits so that they end just before a trailing space, with spaces
        /// on the left. For example, 420 in 12 bytes gives 8 spaces, "644" and a space. At most
        /// length - 1 digits fit, so for 12 bytes the largest value is 8589934591 (8^11 - 1);
        /// anything larger throws "Value too large".
        /// </summary>
        private byte[] FormatOctalField(long value, int length)
        {
            byte[] field = new byte[length];
            for (int index = 0; index < length - 1; index++)
            {
                field[index] = (byte)0x20;
            }
            field[length - 1] = (byte)0x20;
            string octal = ToOctal(value);
            if (octal.Length > length - 1)
            {
                throw new IOException("Value too large");
            }
            ArrayUtil.Copy(StringUtil2.GetLatin1Bytes(octal), 0, field, length - 1 - octal.Length, octal.Length);
            return field;
        }

        /// <summary>
        /// Six right-aligned octal digits followed by a NUL at index 6 and a space at index 7;
        /// values needing more than six digits (above 262143) throw.
        /// </summary>
        private byte[] FormatChecksum(long checksum)
        {
            byte[] field = new byte[8];
            for (int index = 0; index < 8; index++)
            {
                field[index] = (byte)0x20;
            }
            field[6] = 0x00;
            string octal = ToOctal(checksum);
            if (octal.Length > 6)
            {
                throw new IOException("Checksum too large");
            }
            ArrayUtil.Copy(StringUtil2.GetLatin1Bytes(octal), 0, field, 6 - octal.Length, octal.Length);
            return field;
        }

        /// <summary>
        /// Adds every header byte as an unsigned value, then adds 256. BuildHeader calls this while
        /// bytes 148-155 are still zero, and 256 is what those eight bytes would add as spaces (8 *
        /// 32), as the tar checksum definition requires. An all-zero header therefore sums to 256.
        /// </summary>
        internal long ComputeChecksum(byte[] header)
        {
            long sum = 0;
            for (int index = 0; index < header.Length; index++)
            {
                sum += header[index];
            }
            return sum + (long)0x100;
        }

        /// <summary>
        /// Base-256 form for values too large for octal: byte 0 is 0x80, bytes 1-3 are zero, and
        /// bytes 4-11 hold the value big-endian. For example, 8589934592 (0x200000000) puts 0x02 in
        /// byte 7 and zero everywhere else. IsBinaryNumber and ReadBinaryNumber parse exactly this
        /// layout.
        /// </summary>
        private byte[] FormatBinaryNumber(long value)
        {
            byte[] field = new byte[12];
            field[0] = (byte)0x80;
            field[1] = field[2] = field[3] = (byte)0x00;
            for (int index = 0; index < 8; index++)
            {
                field[11 - index] = (byte)(value & 0xff);
                value >>= 8;
            }
            return field;
        }

        /// <summary>
        /// When fkr is non-empty it is passed as the encoding to StringUtil2.GetBytes, otherwise
        /// Latin-1 is used. DecodeName mirrors this, so names round-trip only when fkr is the same
        /// for writing and reading.
        /// </summary>
        private byte[] EncodeName(string name)
        {
            if ((!StringUtil2.IsNullOrEmpty(fkr)))
            {
                return StringUtil2.GetBytes(name, fkr);
            }
            return StringUtil2.GetLatin1Bytes(name);
        }

        /// <summary>
        /// Fills a zeroed 512-byte header field by field and computes the checksum last, because
        /// the checksum covers every other byte and must be taken while its own field is still
        /// zero. Offset is written as the size field and Capacity, in milliseconds, as the mtime.
        /// Prefix or Suffix select a link entry, and Enabled selects a directory entry.
        /// </summary>
        private byte[] BuildHeader(FileModePermissions entry)
        {
            byte[] header = new byte[HeaderSize];
            int index;
            for (index = 0; index < HeaderSize; index++)
            {
                header[index] = 0;
            }

            byte[] nameBytes = EncodeName(entry.Name);
            // Names longer than 99 bytes are reported through w with code 103; when the name fits,
            // the zeroed remainder of the 100-byte field supplies its terminator.
            if (nameBytes.Length > 99)
            {
                w(103, "Compressed name of file is too long for tar header.");
            }
            ArrayUtil.Copy(nameBytes, 0, header, 0, nameBytes.Length);

            // Copies exactly 8 bytes, so entry.Bits must hold at least 8 bytes here.
            ArrayUtil.Copy(entry.Bits, 0, header, ModeOffset, 8);

            ArrayUtil.Copy(BuildIdField(8), 0, header, 108, 8);

            ArrayUtil.Copy(BuildIdField(8), 0, header, 116, 8);

            // 8589934592 is 8^11, the first value needing 12 octal digits, which would not fit the
            // 11 digits FormatOctalField allows in a 12-byte field, so the base-256 form is used
            // from there on.
            if (entry.Offset >= 8589934592L)
            {
                ArrayUtil.Copy(FormatBinaryNumber(entry.Offset), 0, header, 124, 12);
            }
            else
            {
                ArrayUtil.Copy(FormatOctalField(entry.Offset, 12), 0, header, 124, 12);
            }

            // Capacity is in milliseconds and the header stores whole seconds; for example 1500
            // becomes 1.
            long modifiedSeconds = entry.Capacity / 1000;
            if (modifiedSeconds >= 8589934592L)
            {
                ArrayUtil.Copy(FormatBinaryNumber(modifiedSeconds), 0, header, 136, 12);
            }
            else
            {
                ArrayUtil.Copy(FormatOctalField(modifiedSeconds, 12), 0, header, 136, 12);
            }

            // A non-empty Prefix writes type ASCII '2' with the target at 157, otherwise a
            // non-empty Suffix writes '1', otherwise Enabled writes '5'. If none applies, the type
            // byte stays 0. ReadHeader maps these same values back into Prefix, Suffix and
            // Enabled.
            if (!entry.Prefix.Equals(""))
            {
                header[156] = (byte)0x32;

                byte[] symlinkBytes = EncodeName(entry.Prefix);
                if (symlinkBytes.Length > 99)
                {
                    w(103, "SymLink name of file is too long for tar header.");
                }
                ArrayUtil.Copy(symlinkBytes, 0, header, 157, symlinkBytes.Length);
            }
            else if (!entry.Suffix.Equals(""))
            {
                header[156] = (byte)0x31;

                byte[] hardlinkBytes = EncodeName(entry.Suffix);
                if (hardlinkBytes.Length > 99)
                {
                    w(103, "HardLink name of file is too long for tar header.");
                }
                ArrayUtil.Copy(hardlinkBytes, 0, header, 157, hardlinkBytes.Length);
            }
            else if (entry.Enabled)
            {
                header[156] = (byte)0x35;
            }

            // Must come after every other field is written; moving any field copy below this line
            // would leave the stored checksum stale.
            long checksum = ComputeChecksum(header);

            ArrayUtil.Copy(FormatChecksum(checksum), 0, header, 148, 8);

            return header;
        }

        /// <summary>
        /// Returns the TarItem list in fkb, not the raw header records in Entries.
        /// </summary>
        public ObjectList GetEntries()
        {
            return fkb;
        }

        /// <summary>
        /// Compressed archives stay on the temporary tar file and only set keepReaderOpen. An
        /// uncompressed archive read from a file (fkv null) gets Reader.t() now, readerClosed set,
        /// and its current timestamp recorded so ReopenForRead can detect outside changes.
        /// Stream-based archives are left alone.
        /// </summary>
        protected internal override void BeginRead()
        {
            if (useGzip || useBzip2)
            {
                keepReaderOpen = true;
                return;
            }

            if (fkv == null)
            {
                Reader.t();
                readerClosed = true;
                archiveTimestamp = new FileHandle(fle).LastModified();
            }
        }

        /// <summary>
        /// If BeginRead already called Reader.t() and nothing is kept open, only the flag is
        /// cleared; otherwise Reader.t() runs here and keepReaderOpen is dropped. Resetting
        /// archiveTimestamp to 0 means the next ReopenForRead or ArchiveChanged sees a difference
        /// for any file whose last-modified value is nonzero.
        /// </summary>
        protected internal void EndRead()
        {
            if (readerClosed && !keepReaderOpen)
            {
                readerClosed = false;
            }
            else
            {
                Reader.t();
                keepReaderOpen = false;
            }
            archiveTimestamp = 0;
        }

        /// <summary>
        /// Three cases: a kept-open compressed reader is reused as is; an uncompressed stream
        /// reader is moved back with Reader.O(0); otherwise a new reader is built on the temporary
        /// tar or on fle. Headers are parsed again only when fkq is not 1 and the file's timestamp
        /// differs from the recorded one. A failed parse calls Reader.t() on the new reader before
        /// rethrowing.
        /// </summary>
        protected internal override void ReopenForRead()
        {
            readerClosed = false;
            if (keepReaderOpen)
            {
                return;
            }

            if (!useGzip && !useBzip2 && fkv != null)
            {
                Reader.O(0);
                return;
            }
            FileHandle archiveFile = new FileHandle((useGzip || useBzip2) ? TempArchivePath : fle);
            Reader = new RandomAccessReader(archiveFile, "r");
            if (fkq != 1 && archiveTimestamp != archiveFile.LastModified())
            {
                try
                {
                    this.ReadHeaders();
                }
                catch (IOException ex)
                {
                    Reader.t();
                    throw ex;
                }
            }
        }

        public void SetInputStream(ByteStream stream)
        {
            fkv = stream;
        }

        public void SetOutputStream(ByteStream stream)
        {
            fku = stream;
        }

        /// <summary>
        /// Always false while a compressed archive is kept open; otherwise compares the stored
        /// timestamp with the file, which is always a difference after EndRead has reset it to 0
        /// unless the file reports 0.
        /// </summary>
        private bool ArchiveChanged()
        {
            if (keepReaderOpen)
            {
                return false;
            }
            return archiveTimestamp != new FileHandle(fle).LastModified();
        }

        public bool IsGzipCompressed()
        {
            return useGzip;
        }

        /// <summary>
        /// Like the other setters below, checks x() first and reports code 125 through w before
        /// changing the flag.
        /// </summary>
        public void SetGzipCompressed(bool value)
        {
            if (x())
            {
                w(125, "Component is busy.");
            }
            useGzip = value;
        }

        public bool IsBzip2Compressed()
        {
            return useBzip2;
        }

        public void SetBzip2Compressed(bool value)
        {
            if (x())
            {
                w(125, "Component is busy.");
            }
            useBzip2 = value;
        }

        public int GetBlockSize()
        {
            return blockSize;
        }

        public void SetBlockSize(int value)
        {
            if (x())
            {
                w(125, "Component is busy.");
            }
            blockSize = value;
        }

        public bool GetPreservePermissions()
        {
            return preservePermissions;
        }

        /// <summary>
        /// Passing true throws code 131 before the field is touched, so only false can be stored
        /// here.
        /// </summary>
        public void SetPreservePermissions(bool value)
        {
            if (value)
            {
                throw new CodedException(131, "Tar permissions not supported in .NET.");
            }

            preservePermissions = value;
        }

        /// <summary>
        /// Writes one entry to output and, depending on flc and compression, to O. Link entries
        /// produce only a header with size 0. Other entries can be skipped through H and E, then
        /// get a header whose size and time come from a directory, the item's own stream or the
        /// file on disk, followed by the data and zero padding up to a 512-byte boundary.
        /// </summary>
        private void WriteEntry(int index, ByteStream output)
        {
            TarItem item = (TarItem)fkb.i(index);
            string path = item.p();
            FileModePermissions header = new FileModePermissions();
            header.Name = k(item.i());
            // Link entries write a header only; since Offset is 0, no data or padding follows and
            // the method returns before the skip check.
            if (!item.Rd().Equals("") || !item.Rt().Equals(""))
            {
                header.Offset = 0;
                header.Capacity = ArrayUtil.y();
                header.Prefix = item.Rd();
                header.Suffix = item.Rt();
                byte[] linkHeader = BuildHeader(header);
                if (output != null)
                {
                    output.WriteBytes(linkHeader);
                }
                if (flc)
                {
                    O(linkHeader, linkHeader.Length, fle, base.R);
                }
                return;
            }
            // H gives the initial skip decision and E may change it through the shared array, so
            // skip[0] is read only after E returns.
            bool[] skip = new bool[] { H(path, index) };
            this.E(index, skip);
            if (skip[0])
            {
                return;
            }

            FileHandle file = new FileHandle(path);

            ByteStream input = item.lt();
            byte[] mode = item.RO();
            if (mode != null)
            {
                header.Bits = mode;
            }
            // Directories get size 0 and the '5' type through Enabled; for an item with its own
            // stream the size comes from input.Available() and the time from item.v(); plain files
            // use the length and timestamp from disk.
            if (file.IsDirectory())
            {
                header.Offset = 0; // no contents follow the header
                header.ForceOddDigits();
                header.Enabled = true;
                header.Capacity = file.LastModified();
            }
            else if (input != null)
            {
                header.Offset = input.Available();
                header.Capacity = FlagConverter.ToUnixMillis(item.v());
            }
            else
            {
                header.Offset = file.Length;
                header.Capacity = file.LastModified();
            }

            // A negative time is clamped to 0, because ToOctal would otherwise produce a minus
            // sign that ReadOctal rejects.
            if (header.Capacity < 0)
            {
                header.Capacity = 0;
            }
            item.d(header.Offset);
            item.Z(header.Offset);

            // Only entries without their own stream need the file on disk; a missing file throws
            // code 111 before any header bytes are emitted.
            if (input == null && !file.Exists())
            {
                throw new CodedException(111, "File not found: " + path);
            }
            byte[] headerBytes = BuildHeader(header);
            if (output != null)
            {
                output.WriteBytes(headerBytes);
            }
            // With compression, raw header bytes are not passed to O here; Save hands this object
            // to the compressing writer when flc is set, and that writer reaches O through Write.
            if (!useGzip && !useBzip2 && flc)
            {
                O(headerBytes, headerBytes.Length, fle, base.R);
            }
            if (file.IsDirectory())
            {
                return;
            }

            byte[] buffer = new byte[ArchiveCore.q];
            int read = 0;
            if (input == null)
            {
                input = new FileInputStream(path);
            }
            int padding = 0;
            long written = 0;
            // Copies in chunks of ArchiveCore.q bytes until the input ends or J is set. The
            // padding is recomputed after each chunk from the running total, so after a
            // cancellation it still fits the bytes actually written.
            while ((read = input.ReadOrMinusOne(buffer, 0, ArchiveCore.q)) != -1 && !J)
            {
                base.R = base.R + read;
                // Without flc, O gets only the running total in R and no data.
                if (!flc)
                {
                    O(null, 0, fle, base.R);
                }
                else if (!useGzip && !useBzip2)
                {
                    O(buffer, read, fle, base.R);
                }
                if (output != null)
                {
                    output.Write(buffer, 0, read);
                }
                // For example, 700 bytes gives 512 - 700 % 512 = 324 padding bytes, so data plus
                // padding is 1024. An exact multiple of 512 yields 512, which the check after the
                // loop turns into 0. An empty input never enters the loop, so its padding stays 0.
                padding = (int)(HeaderSize - ((written + read) % RecordSize));
                written += read;
                lo(0);
            }
            input.Close();
            if (padding == HeaderSize)
            {
                padding = 0;
            }

            byte[] paddingBytes = new byte[padding];
            int position;
            for (position = 0; position < padding; position++)
            {
                paddingBytes[position] = (byte)0x00;
            }
            if (output != null)
            {
                output.WriteBytes(paddingBytes);
            }
            if (!useGzip && !useBzip2 && flc)
            {
                O(paddingBytes, padding, fle, base.R);
            }
            ((ArchiveCore)this).O(index);
        }

        /// <summary>
        /// Gives the inner file name that Save records in the gzip header; after L is applied,
        /// "a.tar.gz" and "a.tgz" both become "a.tar", "a.gz" becomes "a.gz.temp.tar", and an empty
        /// name becomes "temp.tar".
        /// </summary>
        private string GetTarFileName(string fileName)
        {
            if (fileName.Equals(""))
            {
                return "temp.tar";
            }
            fileName = ((ArchiveCore)this).L(fileName);
            if (fileName.EndsWith(".tar.gz"))
            {
                return StringUtil2.Substring(fileName, 0, fileName.Length - 3);
            }
            if (fileName.EndsWith(".tgz"))
            {
                return StringUtil2.Substring(fileName, 0, fileName.Length - 4) + ".tar";
            }

            return fileName + ".temp.tar";
        }

        /// <summary>
        /// Rewrites an uncompressed archive without the matching entries. The file is parsed again,
        /// then each entry's whole span (header, data and padding) is copied in 1024-byte chunks to
        /// a temporary file, except matching spans, which go to Reader.v instead. The temporary
        /// file then replaces fle and Open parses the result. If J is set during a copy, the
        /// temporary file is deleted, fkq goes back to 1, and the original archive is not changed.
        /// </summary>
        public void DeleteEntry(string name)
        {
            if (x())
            {
                w(125, "Component is busy.");
            }
            if (useGzip)
            {
                w(122, ".tar.gz files cannot be deleted from.");
            }
            if (useBzip2)
            {
                w(122, ".bz2 files cannot be deleted from.");
            }

            try
            {
                J = false;
                Open();
                ReopenForRead();
                fkq = 2;

                FileHandle tempFile = FileHandle.CreateTempFile("ipwz", "tmp");
                FileOutputStream output = new FileOutputStream(tempFile);
                Reader.O(0);
                byte[] buffer = new byte[1024];
                for (int index = 0; index < fkb.F(); index++)
                {
                    long length;
                    // Size is the data start, that is header start + 512, so consecutive Size
                    // values differ by exactly one entry's span. For the last entry, Reader.a_ -
                    // Size + 512 equals Reader.a_ minus its header start, which also covers the
                    // trailing zero records.
                    if (index == Entries.Size() - 1)
                    {
                        length = Reader.a_ - ((FileModePermissions)Entries.Get(index)).Size + 512;
                    }
                    else
                    {
                        length = ((FileModePermissions)Entries.Get(index + 1)).Size - ((FileModePermissions)Entries.Get(index)).Size;
                    }
                    string entryName = ((TarItem)fkb.i(index)).i();
                    // An entry is dropped only when its name matches name and does not also match
                    // base.a; k is called with false as its third argument in both tests.
                    if (k(entryName, name, false) && !k(entryName, base.a, false))
                    {
                        Reader.v((int)length);
                    }
                    else
                    {
                        int remaining = (int)length;
                        while (remaining > 0 && !J)
                        {
                            int chunk = remaining < 1024 ? remaining : 1024;
                            Reader.y(buffer, 0, chunk);
                            output.Write(buffer, 0, chunk);
                            remaining -= chunk;
                            lo(0);
                        }
                        if (J)
                        {
                            output.Close();
                            tempFile.Delete();
                            J = false;
                            fkq = 1;
                            return;
                        }
                    }
                }

                // Order matters: the output is closed and EndRead runs before fle is deleted, so
                // the archive is released before the temporary file is renamed over it.
                output.Close();
                EndRead();
                new FileHandle(fle).Delete();
                tempFile.RenameTo(new FileHandle(fle));
                Reader = new RandomAccessReader(fle, "r");
                fkq = 1;
                Open();
            }
            catch (IOException ex)
            {
                base.r(ex);
            }
        }

        /// <summary>
        /// Adds one file to an uncompressed archive on disk. The archive is parsed again if needed
        /// and the zero tail after the last entry is located. The new header, the data, the padding
        /// and extraNullBytes zeros are written from the next 512-byte boundary, then Open parses
        /// the updated file.
        /// </summary>
        public void AppendFile(string path, string entryName)
        {
            if (x())
            {
                w(125, "Component is busy.");
            }
            if (useGzip)
            {
                w(121, ".tar.gz files cannot be appended to.");
            }
            if (useBzip2)
            {
                w(121, ".bz2 files cannot be appended to.");
            }
            J = false;

            try
            {
                byte[] padding;
                int paddingLength;
                base.R = 0;
                fld = new FileHandle(path).Length;
                // Re-parsing is needed only when the last operation was not a completed Open (fkq
                // != 1) or the file changed since it was read.
                if (fkq != 1 || ArchiveChanged())
                {
                    Open();
                }
                fkq = 2;
                Reader = new RandomAccessReader(fle, "rw");

                FileModePermissions header = new FileModePermissions();
                header.Name = entryName;

                FileHandle file = new FileHandle(path);
                header.Capacity = file.LastModified();
                if (header.Capacity < 0)
                {
                    header.Capacity = 0;
                }
                // When Ou(path) is true, the entry is given size 0 and the method returns right
                // after the header without copying any data.
                if (Ou(path))
                {
                    header.Offset = 0;
                }
                else
                {
                    header.Offset = file.Length;
                }

                if (!(new FileHandle(path)).Exists())
                {
                    throw new CodedException(111, "File not found: " + path);
                }

                byte[] headerBytes = BuildHeader(header);

                // Starts from Reader.a_ and moves backward one position at a time until Reader.g()
                // gives a nonzero byte, which marks the end of the last entry's content.
                long end = Reader.a_;
                while (end-- >= 0)
                {
                    Reader.O(end);
                    if (Reader.g() != 0)
                    {
                        break;
                    }
                }

                // Rounds up to the record after the one holding that byte; for example, a last
                // nonzero byte at 1300 gives (1300 / 512 + 1) * 512 = 1536, so the new header
                // follows the last data record and the old trailing zero records are written over.
                end = ((end / HeaderSize) + 1) * HeaderSize;

                Reader.s(end);
                Reader.O(end);

                Reader.i(headerBytes);
                if (flc)
                {
                    O(headerBytes, headerBytes.Length, fle, base.R);
                }

                if (Ou(path))
                {
                    return;
                }
                FileInputStream input = new FileInputStream(path);
                byte[] buffer = new byte[ArchiveCore.q];
                int read = 0;
                while ((read = input.ReadOrMinusOne(buffer, 0, ArchiveCore.q)) != -1 && !J)
                {
                    base.R = base.R + read;
                    if (flc)
                    {
                        O(buffer, read, fle, base.R);
                    }
                    else
                    {
                        O(null, 0, fle, base.R);
                    }
                    Reader.H(buffer, 0, read);
                    lo(0);
                }


                input.Close();
                // On cancellation, end is passed to Reader.s again and the method returns before
                // any padding is written; fkq becomes 0.
                if (J)
                {
                    Reader.s(end);

                    EndRead();
                    fkq = 0;
                    return;
                }

                // Padding is based on the file length on disk; for example, 700 bytes gives 324,
                // and an exact multiple of 512 gives 0. The trailing zeros are written together
                // with it, but O receives only paddingLength as the count.
                paddingLength = (int)(HeaderSize - (file.Length % RecordSize));
                if (paddingLength == HeaderSize)
                {
                    paddingLength = 0;
                }

                padding = new byte[paddingLength + extraNullBytes];
                for (int index = 0; index < paddingLength + extraNullBytes; index++)
                {
                    padding[index] = 0;
                }

                Reader.i(padding);
                if (flc)
                {
                    O(padding, paddingLength, fle, base.R);
                }

                EndRead();
                fkq = 0;
                Open();
            }
            catch (IOException ex)
            {
                base.r(ex);
            }
            finally
            {
                // Leaves fkq at 1 when the final Open succeeded; every other exit, including
                // errors, returns it to 0.
                if (fkq != 1)
                {
                    fkq = 0;
                }
            }
        }

        /// <summary>
        /// Writes every entry selected in fkc to fku, or to a new file at fle, through a gzip or
        /// bzip2 writer when enabled. The entries are followed by extraNullBytes zeros. The output
        /// is closed only when this method created it, when compression is used, or when fkt is
        /// set; a caller's uncompressed stream stays open otherwise. After a cancellation, the file
        /// at fle is deleted and lb() runs.
        /// </summary>
        public override void Save()
        {
            if (x())
            {
                w(125, "Component is busy.");
            }

            ByteStream output = null;
            try
            {
                if (!le())
                {
                    return;
                }
                fkq = 2;

                ByteStream target;
                if (fku != null)
                {
                    target = fku;
                }
                else
                {
                    // With no output stream and an empty fle, target is null, and WriteEntry still
                    // runs for every selected entry but skips every output write.
                    target = fle.Equals("") ? null : new FileOutputStream(fle);
                }
                if (useGzip)
                {
                    // When flc is set this object is given to the writer as its sink, which is why
                    // WriteEntry skips its own O calls for compressed output.
                    output = new GzipWriter(target, fkr, flc ? this : null);
                    ((GzipWriter)output).SetFileName(GetTarFileName(fle));
                    ((CompressedWriter)output).SetLevel(base.B());
                    ((GzipWriter)output).FinishWrite(fku == null || fkt);
                }
                else if (useBzip2)
                {
                    output = new BZip2OutputStream(target, blockSize, flc ? this : null);
                    ((BZip2OutputStream)output).A(fku == null || fkt);
                }
                else
                {
                    output = target;
                }

                for (int index = 0; index < fkb.F(); index++)
                {
                    if (fkc[index] && !J)
                    {
                        WriteEntry(index, output);
                    }
                }

                if (extraNullBytes > 0)
                {
                    byte[] nullBytes = new byte[extraNullBytes];
                    int position;
                    for (position = 0; position < extraNullBytes; position++)
                    {
                        nullBytes[position] = 0;
                    }

                    if (output != null)
                    {
                        output.Write(nullBytes, 0, extraNullBytes);
                    }
                    if (!useGzip && !useBzip2 && flc)
                    {
                        O(nullBytes, extraNullBytes, H(), base.R);
                    }
                }

                // The same close rule appears in the catch block, so a stream that this method
                // created is also closed when writing fails.
                if (useGzip || useBzip2 || fku == null || fkt)
                {
                    if (output != null)
                    {
                        output.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                try
                {
                    if (useGzip || useBzip2 || fku == null || fkt)
                    {
                        if (output != null)
                        {
                            output.Close();
                        }
                    }
                }
                catch (Exception)
                {
                }
                base.r(ex);
            }
            finally
            {
                fkq = 0;
            }

            if (J)
            {
                try
                {
                    new FileHandle(fle).Delete();
                }
                catch (Exception)
                {
                }
                lb();
            }
        }

        /// <summary>
        /// Called through WriterProgressRelay while the gzip engine runs in DecompressToTemp. A
        /// CodedException from lo is stored in PendingException instead of propagating into the
        /// engine, and DecompressToTemp throws it once the engine has returned.
        /// </summary>
        public void OnWriteProgress(long position, int percent)
        {
            if (U != null)
            {
                U.OnProgress(null, "", position, percent);
            }
            try
            {
                lo(0);
            }
            catch (CodedException ex)
            {
                PendingException = ex;
            }
        }

        /// <summary>
        /// Bzip2 counterpart of OnWriteProgress, reached through ReaderProgressRelay; an exception
        /// from lo is stored for DecompressToTemp in the same way.
        /// </summary>
        public void OnReadProgress(long position, int percent)
        {
            if (U != null)
            {
                U.OnProgress(null, "", position, percent);
            }
            try
            {
                lo(0);
            }
            catch (CodedException ex)
            {
                PendingException = ex;
            }
        }

        /// <summary>
        /// A null or empty tempDirectory uses the system default location; either way, the file is
        /// recorded in tempFiles so that Dispose deletes it.
        /// </summary>
        private FileHandle CreateTempFile(string prefix, string suffix)
        {
            FileHandle tempFile;
            if (StringUtil2.IsNullOrEmpty(GetTempDirectory()))
            {
                tempFile = FileHandle.CreateTempFile(prefix, suffix);
            }
            else
            {
                FileHandle directory = new FileHandle(GetTempDirectory());
                tempFile = FileHandle.CreateTempFile(prefix, suffix, directory);
            }
            tempFiles.Add(tempFile);
            return tempFile;
        }

        protected internal override void AddEntry()
        {
            fkb.Add(new TarItem());
        }

        /// <summary>
        /// Expands the gzip or bzip2 input (fkv, or the file at fle) into a new temporary tar file
        /// whose path goes to TempArchivePath for ReadHeaders to open. PendingException is cleared
        /// first so that an exception left from an earlier run is not thrown again.
        /// </summary>
        private void DecompressToTemp()
        {
            FileHandle tempFile = CreateTempFile("tmp", ".tmp");
            TempArchivePath = tempFile.GetAbsolutePath();
            PendingException = null;

            ByteStream input = fkv;
            if (input == null)
            {
                input = new FileInputStream(fle);
            }

            if (useGzip)
            {
                WriterProgressRelay writerRelay = new WriterProgressRelay(this);
                // The engine reference stays in its field while it runs so that Cancel can reach
                // it, and is set to null once the run completes.
                GzipEngine = new GzipEngine(writerRelay, this);
                GzipEngine.y(input);
                GzipEngine.UU();
                GzipEngine.Q(TempArchivePath);
                GzipEngine.Ur();
                GzipEngine.ob("");
                GzipEngine = null;
            }
            else if (useBzip2)
            {
                ReaderProgressRelay readerRelay = new ReaderProgressRelay(this);
                Bzip2Engine = new Bzip2Engine(readerRelay, this);
                Bzip2Engine.F(input);
                Bzip2Engine.j();
                Bzip2Engine.N(TempArchivePath);
                Bzip2Engine.L();
                Bzip2Engine.ob("");
                Bzip2Engine = null;
            }
            if (PendingException != null)
            {
                throw PendingException;
            }
        }

        /// <summary>
        /// Clears fle after E(data), so Open and DeleteEntry no longer see an archive file name
        /// unless one is set again.
        /// </summary>
        public void LoadFromBytes(byte[] data)
        {
            if (x())
            {
                w(125, "Component is busy.");
            }

            try
            {
                base.p();
                M();
                E(data);
                fle = "";
            }
            catch (IOException ex)
            {
                base.r(ex);
            }
        }

        /// <summary>
        /// Besides the base cancellation, also cancels whichever decompression engine
        /// DecompressToTemp currently holds.
        /// </summary>
        public override void Cancel()
        {
            base.Cancel();
            if (GzipEngine != null)
            {
                GzipEngine.Cancel();
            }
            if (Bzip2Engine != null)
            {
                Bzip2Engine.Cancel();
            }
        }

        /// <summary>
        /// Opens the right source, then walks headers from offset 0 until NextHeaderOffset returns
        /// -1 or no header can be read. Each header found is collected into Entries, and fkb is
        /// then rebuilt with one TarItem per entry. An empty source (Reader.a_ == 0) yields no
        /// entries.
        /// </summary>
        private void ReadHeaders()
        {
            long headerStart = 0;
            string longName = null;

            if (useGzip || useBzip2)
            {
                DecompressToTemp();
                // If decompression was cancelled, the method returns before Entries and fkb are
                // touched, so both keep their previous contents.
                if (J)
                {
                    return;
                }
                Reader = new RandomAccessReader(TempArchivePath, "r");
            }
            else if (fkv != null)
            {
                Reader = new RandomAccessReader(fkv);
            }
            else
            {
                Reader = new RandomAccessReader(fle, "r");
            }

            Entries = new ObjectList();
            if (Reader.a_ == 0)
            {
                headerStart = -1;
            }
            while (headerStart != -1)
            {
                FileModePermissions header = null;
                int attempts = 0;
                // Because attempts starts at 0 and the limit is 1, a failed header gets exactly
                // one retry, at the next 512-byte record. Each CodedException is reported through
                // B with the current entry count. Two unreadable records in a row, such as the
                // zero records at the end of an archive, stop the scan.
                while (header == null && attempts < 1)
                {
                    try
                    {
                        header = ReadHeader(headerStart);
                    }
                    catch (CodedException ex)
                    {
                        B(ex.GetText(), ex.GetCode(), Entries.Size(), "");
                    }
                    if (header == null)
                    {
                        if ((headerStart = NextHeaderOffset(headerStart, 0)) != -1)
                        {
                            try
                            {
                                header = ReadHeader(headerStart);
                            }
                            catch (CodedException ex)
                            {
                                B(ex.GetText(), ex.GetCode(), Entries.Size(), "");
                            }
                        }
                        attempts++;
                    }
                }
                if (header == null)
                {
                    break;
                }
                // A long-name record (type 'L') is not added itself; its name replaces the name of
                // the next ordinary header. Its Offset is still used for the next position, so its
                // data records are skipped.
                if (header.Dirty)
                {
                    longName = header.Name;
                }
                else
                {
                    if (!StringUtil2.IsNullOrEmpty(longName))
                    {
                        header.Name = longName;
                        longName = null;
                    }

                    Entries.Add(header);
                }
                // Advances past the data; for example, a header at 0 with Offset 700 leads to the
                // next header at 1536.
                headerStart = NextHeaderOffset(headerStart, header.Offset);
            }

            fkb.Clear();
            for (int index = 0; index < Entries.Size(); index++)
            {
                FileModePermissions entry = (FileModePermissions)Entries.Get(index);
                fkb.Add(new TarItem());
                ((TarItem)(fkb.i(index))).v(FlagConverter.y(entry.Capacity * 1000));
                ((TarItem)(fkb.i(index))).y(k(entry.Name));
                ((TarItem)(fkb.i(index))).s(i(entry.Name));
                ((TarItem)(fkb.i(index))).d(entry.Offset);
                ((TarItem)(fkb.i(index))).Z(((TarItem)(fkb.i(index))).O());
                ((TarItem)(fkb.i(index))).j(0);
                ((TarItem)(fkb.i(index))).lH(entry.Bits);
                ((TarItem)(fkb.i(index))).ld(entry.Prefix);
                ((TarItem)(fkb.i(index))).lB(entry.Suffix);
            }
        }

        /// <summary>
        /// True when the four bytes at position are 0x80, 0, 0, 0, the marker FormatBinaryNumber
        /// writes; the &amp;&amp; chain stops at the first byte that differs.
        /// </summary>
        private bool IsBinaryNumber(long position)
        {
            Reader.O(position);
            if ((byte)Reader.u() == 0x80 && (byte)Reader.u() == 0 && (byte)Reader.u() == 0 && (byte)Reader.u() == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Called with the field start + 4, so it takes bytes 4 to 11 of a base-256 field and
        /// combines them big-endian, mirroring FormatBinaryNumber.
        /// </summary>
        private long ReadBinaryNumber(long position)
        {
            Reader.O(position);
            long value = 0;
            for (int index = 0; index < 8; index++)
            {
                value <<= 8;
                value |= Reader.u();
            }
            return value;
        }

        /// <summary>
        /// Counterpart of EncodeName: uses the encoding in fkr when it is non-empty, otherwise
        /// Latin-1.
        /// </summary>
        private string DecodeName(byte[] data)
        {
            if ((!StringUtil2.IsNullOrEmpty(fkr)))
            {
                return StringUtil2.GetString(data, fkr);
            }
            return StringUtil2.ToLatin1String(data);
        }

        /// <summary>
        /// Parses one 512-byte header at headerStart into a FileModePermissions record, setting
        /// Size to the data start. An empty name returns null, which is how zero records mark the
        /// end of an archive. Size and mtime accept octal or base-256 form, and the checksum is
        /// stored in Position without being verified here.
        /// </summary>
        private FileModePermissions ReadHeader(long headerStart)
        {
            Reader.O(headerStart);
            FileModePermissions header = new FileModePermissions();
            header.Size = headerStart + HeaderSize;
            header.Name = ReadNullTerminatedString();

            if (header.Name.Equals(""))
            {
                return null;
            }

            if (IsBinaryNumber(headerStart + 124))
            {
                header.Offset = ReadBinaryNumber(headerStart + 124 + 4);
            }
            else
            {
                header.Offset = ReadOctal(headerStart, 124, 12);
            }

            if (IsBinaryNumber(headerStart + 136))
            {
                header.Capacity = ReadBinaryNumber(headerStart + 136 + 4);
            }
            else
            {
                header.Capacity = ReadOctal(headerStart, 136, 12);
            }

            header.Position = ReadOctal(headerStart, 148, 8);

            Reader.O(headerStart + 156);
            byte typeFlag = Reader.g();
            // Type ASCII '2' (symlink) and '1' (hardlink) take the bytes that follow the type
            // byte, up to the first zero, as the link target. These branches leave Bits as
            // FileModePermissions creates it.
            if (typeFlag == 50)
            {
                ByteBuffer4 symlinkName = new ByteBuffer4();
                while ((typeFlag = Reader.g()) > 0)
                {
                    symlinkName.AppendInt(typeFlag);
                }
                header.Prefix = DecodeName(symlinkName.ToArray());
            }
            else if (typeFlag == 49)
            {
                ByteBuffer4 hardlinkName = new ByteBuffer4();
                while ((typeFlag = Reader.g()) > 0)
                {
                    hardlinkName.AppendInt(typeFlag);
                }
                header.Suffix = DecodeName(hardlinkName.ToArray());
            }
            else
            {
                // '5' sets Enabled and 'L' sets Dirty; fewer than 8 mode bytes throws code 103.
                header.Enabled = typeFlag == 53;
                header.Dirty = typeFlag == 76;
                Reader.O(headerStart + 100);
                if (Reader.y(header.Bits, 0, 8) < 8)
                {
                    throw new CodedException(103, "Unable to read Tar headers.");
                }

                // The long name is stored as the entry's data: Offset - 1 bytes starting at Size,
                // dropping the final NUL. For example, Offset 150 gives a 149-byte name.
                if (typeFlag == 76)
                {
                    Reader.O(header.Size);
                    byte[] nameBytes = new byte[(int)header.Offset - 1];
                    if (Reader.j(nameBytes) > 0)
                    {
                        header.Name = DecodeName(nameBytes);
                    }
                }
            }
            return header;
        }

        /// <summary>
        /// Requires either an input stream or an existing file at fle, reporting code 119
        /// otherwise. Any previous reader is released, fkq is set to 1, the headers are parsed, and
        /// EndRead runs right away, so ReopenForRead later builds a fresh reader for file and
        /// temporary-file archives. On an IOException, fkb is cleared before the error goes to
        /// base.r.
        /// </summary>
        public override void Open()
        {
            J = false;

            if (x())
            {
                w(125, "Component is busy.");
            }
            if (fkv == null && fle.Equals(""))
            {
                w(119, "A valid archive filename must be specified.");
            }
            if (fkv == null && !(new FileHandle(fle)).Exists())
            {
                w(119, "Archive does not exist. Please specify a valid archive filename.");
            }

            try
            {
                if (Reader != null)
                {
                    EndRead();
                }
                fkq = 1;
                J = false;
                ReadHeaders();
                EndRead();
            }
            catch (IOException ex)
            {
                fkb.Clear();
                M();
                base.r(ex);
            }
        }

        /// <summary>
        /// Maps configuration names to the getters and setters above, and passes any other name to
        /// the base class. "extranullbytes" and "TempPath" are assigned without the busy check that
        /// the compression and block-size setters perform.
        /// </summary>
        protected internal override string HandleProperty(ConfigRequest request)
        {
            if (request.IsNamed("setfilepermissions"))
            {
                if (request.IsRead())
                {
                    return (GetPreservePermissions()).ToString();
                }
                SetPreservePermissions(request.GetBool());
                return "";
            }
            else if (request.IsNamed("writetoprogressevent"))
            {
                if (request.IsRead())
                {
                    return (v()).ToString();
                }
                Q(request.GetBool());
                return "";
            }
            else if (request.IsNamed("extranullbytes"))
            {
                if (request.IsRead())
                {
                    return extraNullBytes + "";
                }
                extraNullBytes = request.GetInt();
                return "";
            }
            else if (request.IsNamed("UseBzip2Compression"))
            {
                if (request.IsRead())
                {
                    return (IsBzip2Compressed()).ToString();
                }
                SetBzip2Compressed(request.GetBool());
                return "";
            }
            else if (request.IsNamed("BlockSize"))
            {
                if (request.IsRead())
                {
                    return GetBlockSize() + "";
                }
                SetBlockSize(request.GetInt());
                return "";
            }
            else if (request.IsNamed("TempPath"))
            {
                if (request.IsRead())
                {
                    return GetTempDirectory() ?? "";
                }
                SetTempDirectory(request.GetValue());
                return "";
            }
            else if (request.IsNamed("SymlinkAction"))
            {
                if (request.IsRead())
                {
                    return GetSymlinkAction() + "";
                }
                SetSymlinkAction(request.GetInt());
                return "";
            }
            else if (request.IsNamed("CompressionLevel"))
            {
                if (request.IsRead())
                {
                    return base.B() + "";
                }
                M(request.GetInt());
                return "";
            }
            else
            {
                return base.HandleProperty(request);
            }
        }

        /// <summary>
        /// Always throws code 131, so reaching it in ExtractEntry ends that extraction with an
        /// exception.
        /// </summary>
        private void ApplyPermissions(int index)
        {
            throw new CodedException(131, "Tar permissions are not supported in .NET.");
        }

        /// <summary>
        /// Resolves both paths to full form and adds a trailing separator to each, so the prefix
        /// test compares whole directory names. With a root of "/x/out/", the path "/x/outside/f"
        /// fails, "../f" resolves outside and fails, and the root itself passes. The comparison is
        /// ordinal, so it is case-sensitive.
        /// </summary>
        private static bool IsInsideDirectory(string baseDirectory, string path)
        {
            string separator = Path.DirectorySeparatorChar.ToString();
            string altSeparator = Path.AltDirectorySeparatorChar.ToString();
            bool baseIsEmpty = string.IsNullOrEmpty(baseDirectory);
            string root = Path.GetFullPath(baseIsEmpty ? "." : baseDirectory);
            if (!root.EndsWith(separator) && !root.EndsWith(altSeparator))
            {
                root += separator;
            }
            string full = Path.GetFullPath(baseIsEmpty ? Path.Combine(root, path) : path);
            if (!full.EndsWith(separator) && !full.EndsWith(altSeparator))
            {
                full += separator;
            }
            return full.StartsWith(root, StringComparison.Ordinal);
        }

        /// <summary>
        /// Rejects entry paths that resolve outside fka with code 113, then handles the entry by
        /// its type. Directories are created, symlinks are reported through N with code 134, and
        /// hardlinks through B with code 135. Regular files are given to c as an
        /// ArchiveSegmentStream over Reader, covering Offset bytes from Size, with the time
        /// converted from seconds to milliseconds.
        /// </summary>
        protected internal override void ExtractEntry(int index)
        {
            FileModePermissions header = (FileModePermissions)Entries.Get(index);
            string entryPath = ((TarItem)fkb.i(index)).p();
            if (!IsInsideDirectory(fka, fka + entryPath))
            {
                w(113, "Entry path is outside the extraction directory: " + entryPath);
            }
            if (header.Enabled)
            {
                FileHandle directory = new FileHandle(fka + entryPath);
                directory.MakeDirectories();
                if (directory.IsDirectory() == false)
                {
                    w(113, "Failed to create necessary directories.");
                }
            }
            else if (header.Prefix.Length > 0)
            {
                N("The current file is a symlink, and extracting symlinked files is not supported on the current platform.", 134, index, header.Name, symlinkAction == 0);
            }
            else if (header.Suffix.Length > 0)
            {
                B("The current file is a hardlink, and extracting hardlinked files is not supported on the current platform.", 135, index, header.Name);
            }
            else
            {
                ByteStream data = new ArchiveSegmentStream(Reader, header.Size, header.Offset);
                this.c(((TarItem)fkb.i(index)).p(), ((TarItem)fkb.i(index)).i(), data, header.Capacity * 1000, index);
            }

            if (preservePermissions)
            {
                ApplyPermissions(index);
            }
        }

        /// <summary>
        /// Releases the reader through EndRead and drops Entries, but leaves the TarItem list in
        /// fkb as it is.
        /// </summary>
        protected internal override void Release()
        {
            if (Reader != null)
            {
                EndRead();
            }
            Entries = null;
        }

        public string GetTempDirectory()
        {
            return tempDirectory;
        }

        public void SetTempDirectory(string path)
        {
            tempDirectory = path;
        }

        public void SetSymlinkAction(int action)
        {
            symlinkAction = action;
        }

        public int GetSymlinkAction()
        {
            return symlinkAction;
        }
    }

    /// <summary>
    /// Adds no members of its own; each constructor forwards its arguments to the matching base
    /// constructor.
    /// </summary>
    sealed class TarItem : IEntryMetadata
    {
        public TarItem()
        {
        }
        public TarItem(string path)
            : base(path)
        {
        }
        public TarItem(string path, string name)
            : base(path, name)
        {
        }
        public TarItem(string name, ByteStream stream)
            : base(name, stream)
        {
        }
    }

    /// <summary>
    /// Adapts the engine callback interface to IReadProgress for the bzip2 path in
    /// DecompressToTemp; only OnProgress forwards anything, and it passes on just the position and
    /// percent.
    /// </summary>
    sealed class ReaderProgressRelay : ReadEventBase, IErrorHandler
    {
        internal IReadProgress ReadProgressTarget;

        public ReaderProgressRelay(IReadProgress target)
        {
            ReadProgressTarget = target;
        }

        public void OnProgress(byte[] data, string name, long position, int percent)
        {
            if (ReadProgressTarget != null)
            {
                ReadProgressTarget.OnReadProgress(position, percent);
            }
        }

        public void OnNames(string[] names, bool[] flags)
        {
        }

        public void OnItemDone(string name, int index, int code, string message, bool[] flags)
        {
        }

        public void OnStatus(int code, bool[] flags)
        {
        }

        public void OnSkip(int index)
        {
        }
    }

    /// <summary>
    /// Same adapter for the gzip path, forwarding OnProgress to IWriteProgress; all other callbacks
    /// are empty.
    /// </summary>
    sealed class WriterProgressRelay : WriteEventBase, IErrorHandler
    {
        internal IWriteProgress WriteProgressTarget;

        public WriterProgressRelay(IWriteProgress target)
        {
            WriteProgressTarget = target;
        }

        public void OnProgress(byte[] data, string name, long position, int percent)
        {
            if (WriteProgressTarget != null)
            {
                WriteProgressTarget.OnWriteProgress(position, percent);
            }
        }

        public void OnNames(string[] names, bool[] flags)
        {
        }

        public void OnItemDone(string name, int index, int code, string message, bool[] flags)
        {
        }

        public void OnStatus(int code, bool[] flags)
        {
        }

        public void OnSkip(int index)
        {
        }
    }

    /// <summary>
    /// Compresses or decompresses a single file or stream through ArchiveTransfer, with no tar
    /// structure. inputSource and archivePath describe the uncompressed side, while fkv, fku and
    /// fle describe the compressed side.
    /// </summary>
    sealed class CompressedFileArchive : ArchiveCore, IArchiveSink
    {
        /// <summary>
        /// Only ever set to false, by DecompressFile and Reset.
        /// </summary>
        private bool stateFlag;
        private ByteStream inputSource;
        private string fileComment = "";
        private string archivePath = "";
        private byte[] archiveBytes = AuthenticatorSettings.EmptyBytes;

        public CompressedFileArchive(object host, object owner)
            : base(owner)
        {
            if (host is CompressedProgressHost)
            {
                U = (CompressedProgressHost)host;
            }
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            O(offset == 0 ? buffer : StringUtilities.CopyRange(buffer, offset, count), count, fle, base.R);
        }

        public string GetArchivePath()
        {
            return archivePath;
        }

        /// <summary>
        /// Unlike the other guards, this one checks only whether fkq is 2, and the path is stored
        /// after passing through i.
        /// </summary>
        public void SetArchivePath(string path)
        {
            if (fkq == 2)
            {
                w(125, "Component is busy.");
            }

            archivePath = i(path);
        }

        /// <summary>
        /// Feeds the bytes to E and clears fle. OpenFromBytes instead wraps them as inputSource for
        /// CompressFile and keeps them for GetArchiveBytes.
        /// </summary>
        public void LoadFromBytes(byte[] data)
        {
            if (x())
            {
                w(125, "Component is busy.");
            }

            M();
            E(data);
            fle = "";
        }

        public void OpenFromBytes(byte[] data)
        {
            if (x())
            {
                w(125, "Component is busy.");
            }

            M();
            ByteStream input = new MemoryByteInputStream(data);
            archiveBytes = data;
            SetInputSource(input);
        }

        /// <summary>
        /// Never returns null: a null field is replaced by the shared empty array.
        /// </summary>
        public byte[] GetArchiveBytes()
        {
            if (archiveBytes == null)
            {
                return AuthenticatorSettings.EmptyBytes;
            }

            return archiveBytes;
        }

        protected internal override string HandleProperty(ConfigRequest request)
        {
            if (request.IsNamed("writetoprogressevent"))
            {
                if (request.IsRead())
                {
                    return (v()).ToString();
                }
                Q(request.GetBool());
                return "";
            }
            else if (request.IsNamed("FileComment"))
            {
                if (request.IsRead())
                {
                    return fileComment;
                }
                fileComment = request.GetValue();
                return "";
            }
            return base.HandleProperty(request);
        }

        /// <summary>
        /// Treats a trailing forward or backward slash as marking a directory; for example "logs/"
        /// gives true, while "logs" and "" give false.
        /// </summary>
        protected internal bool IsDirectoryName(string name)
        {
            if (name.Length == 0)
            {
                return false;
            }
            char last = name[name.Length - 1];
            return last == '/' || last == '\\';
        }

        public void SetInputSource(ByteStream stream)
        {
            inputSource = stream;
        }

        public void SetInputStream(ByteStream stream)
        {
            fkv = stream;
        }

        public void SetOutputStream(ByteStream stream)
        {
            fku = stream;
        }

        /// <summary>
        /// E may set the skip flag, which ends the call before any stream is opened. Output goes to
        /// fku or a new file at fle (code 112 on failure), and input comes from inputSource or the
        /// file at archivePath (code 111 on failure). Both go to ArchiveTransfer.j with fld set
        /// from input.Available(). The finally block sets fkq to 1 and always closes the input, but
        /// closes the output only when this method created it or fkt is set.
        /// </summary>
        public void CompressFile()
        {
            if (x())
            {
                w(125, "Component is busy.");
            }

            bool[] skip = new bool[1];
            this.E(0, skip);
            if (skip[0])
            {
                return;
            }

            ByteStream output = fku;
            if (output == null)
            {
                try
                {
                    output = new FileOutputStream(fle);
                }
                catch (IOException)
                {
                    throw new CodedException(112, "Unable to write to specified archive file.");
                }
            }
            ByteStream input = inputSource;
            if (input == null)
            {
                try
                {
                    input = new FileInputStream(archivePath);
                }
                catch (IOException)
                {
                    throw new CodedException(111, "File " + archivePath + " not found.");
                }
            }
            try
            {
                fkq = 2;
                fld = input.Available();
                ArchiveTransfer.j(input, output, U, fld);
                O(0);
                lo(0);
            }
            catch (IOException ex)
            {
                throw new CodedException(150, ex.Message);
            }
            finally
            {
                fkq = 1;
                try
                {
                    if (fkt || fku == null)
                    {
                        if (output != null)
                        {
                            output.Close();
                        }
                    }
                    if (input != null)
                    {
                        input.Close();
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// Reads the compressed data from fkv or the file at fle and passes it to
        /// ArchiveTransfer.v. When m is set, the output goes to a file at archivePath; otherwise
        /// output stays null. Both streams are closed in the finally block, including a caller's
        /// fkv, and fkq returns to 0.
        /// </summary>
        public void DecompressFile()
        {
            J = false;

            if (x())
            {
                w(125, "Component is busy.");
            }
            if (fkv == null && fle.Equals(""))
            {
                w(119, "A valid archive stream or filename must be specified.");
            }

            // Derives an output name when none is set: after L, "data.Z" becomes "data" (cut at
            // the last ".Z"), while "data.gz" becomes "data.gz.uncompressed".
            if (m && archivePath.Length == 0)
            {
                string outputPath = L(fle);
                if (outputPath.EndsWith(".Z"))
                {
                    outputPath = StringUtil2.Substring(outputPath, 0, outputPath.LastIndexOf(".Z"));
                }
                else
                {
                    outputPath += ".uncompressed";
                }

                archivePath = archivePath.Length == 0 ? outputPath : archivePath;
            }

            ByteStream input = fkv;
            ByteStream output = null;
            try
            {
                if (input == null)
                {
                    input = new FileInputStream(fle);
                }
                if (m)
                {
                    u(archivePath);
                    output = new FileOutputStream(archivePath);
                }
            }
            catch (IOException ex)
            {
                throw new CodedException(ex);
            }

            try
            {
                fkq = 3;

                bool[] skip = new bool[1];
                this.E(0, skip);
                fld = input.Available();
                ArchiveTransfer.v(input, output, U, fld);
                O(0);
                lo(0);

                stateFlag = false;
            }
            catch (IOException ex)
            {
                throw new CodedException(ex);
            }
            finally
            {
                fkq = 0;
                try
                {
                    if (input != null)
                    {
                        input.Close();
                    }
                    if (output != null)
                    {
                        output.Close();
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// Puts the object back to its starting values: clears the base state through ob, N, Q and
        /// j, drops inputSource, and restores the empty archive bytes, path and comment.
        /// </summary>
        public void Reset()
        {
            ob("");
            N(false);
            Q(false);
            j("");
            base.J = false;
            stateFlag = false;
            inputSource = null;
            archiveBytes = AuthenticatorSettings.EmptyBytes;
            archivePath = "";
            fileComment = "";
        }

        protected internal override void Release()
        {
        }
    }
}
