/*
 * Reads a ZIP archive from a file, a byte array or a stream. The constructors find the end of
 * central directory record, follow the ZIP64 records when its 32-bit fields are saturated, and
 * parse each central directory header into the Entries array. OpenEntry then checks the entry's
 * local header against its central record, bounds a RangeStream to the compressed bytes, adds a
 * decrypting stream for encrypted entries, and picks a decompressing stream by method code. Every
 * read goes through the one shared Reader, so scanning helpers move its position and their callers
 * seek back afterwards. Open, Reset and Reopen release and reacquire the file, rereading the
 * directory when its modification time has changed.
 */
using System;
using System.Data;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using MelmeTro.Formatters;
using System.Runtime.CompilerServices;


namespace DataAccess {
    internal class ArchiveReader {
        /// <summary>
        /// 4294967295 is 2^32 - 1, the largest value a 32-bit ZIP size or offset field can hold; a
        /// larger file must use ZIP64 fields.
        /// </summary>
        internal static long MaxFileSize = (4294967295L);
    
        /// <summary>
        /// Set when the file is larger than MaxFileSize or when any directory field holds a
        /// saturated ZIP64 marker. While it is true, ReadEntries applies each entry's ZIP64 extra
        /// field.
        /// </summary>
        protected internal bool SizeExceeded;
    
        /// <summary>
        /// Created only when the first entry with method 99 is parsed. That single instance is then
        /// passed to every EncryptedReadStream that OpenEntry builds.
        /// </summary>
        internal KeyMaterial3 KeyCache;
    
        internal BufferedByteReader Reader;
    
        /// <summary>
        /// Null after Close, and briefly during Reopen; OpenEntry rejects a null array with error
        /// code 199.
        /// </summary>
        internal DataRecord[] Entries;
    
        /// <summary>
        /// Starts as the value from the classic end record, may be replaced by the ZIP64 value, and
        /// is moved again if recovery finds the central directory elsewhere.
        /// </summary>
        internal long DirectoryOffset;
    
        /// <summary>
        /// Also passed to ByteConverter.DecodeWithName in ReadString, so it controls how names and
        /// comments are turned into text.
        /// </summary>
        internal string Label;
    
        internal string Comment;
    
        internal string FilePath;
    
        /// <summary>
        /// Secret bytes used to decrypt entries, set through SetPayload. Its default is an empty
        /// array, and OpenEntry refuses an encrypted entry while it is still empty.
        /// </summary>
        protected internal byte[] Payload;
    
        /// <summary>
        /// Stays -1 until ReadEntries or LoadDirectory stores the entry count read from the
        /// archive.
        /// </summary>
        public int EntryCount;
    
        private IProgressSink progressSink;
    
        /// <summary>
        /// Scratch buffer for ExtractExtraField: after a removal it holds the extra bytes with the
        /// matched block cut out.
        /// </summary>
        internal byte[] PendingData;
    
        /// <summary>
        /// Recorded by Open and compared by Reopen to decide whether the directory must be read
        /// again.
        /// </summary>
        private long lastModified;

        /// <summary>
        /// IsOpen relaxes two checks in LoadDirectory; IsLocked makes Close leave the Reader open.
        /// </summary>
        private MelmeTro.core.MIRORELSysContext.StateFlags flags;

        /// <summary>
        /// Runs once before the class is first used, so the resolver is registered before any
        /// decoding call below.
        /// </summary>
        static ArchiveReader() {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public virtual void SetPayload(byte[] payload) {
            Payload = payload;
        }
    
        /// <summary>
        /// Sets defaults only and opens no Reader. The other constructors chain here, then attach a
        /// Reader and call ReadEntries.
        /// </summary>
        public ArchiveReader(IProgressSink sink) {
            SizeExceeded = false;
            flags.IsOpen = false;
            KeyCache = null;
            DirectoryOffset = 0L;
            Label = ResponseParser.DecodeStringAlternate(8, 333513050, '×');
            Comment = ResponseParser.DecodeStringAlternate(8, 333513050, '\u0008');
            FilePath = ResponseParser.DecodeStringAlternate(4, 333513046, '*');
            flags.IsDirty = false;
            Payload = new byte[0];
            EntryCount = -1;
            PendingData = null;
            lastModified = 0L;
            flags.IsLocked = false;
            progressSink = sink;
        }
    
        public ArchiveReader(string path, string label, IProgressSink sink, bool isOpen) : this(sink) {
            flags.IsOpen = isOpen;
            Label = label;
            FilePath = path;
            MelmeTro.core.j2cs.JavaFile file;
            bool exceeded;
            // Sizes over MaxFileSize set SizeExceeded up front, so ZIP64 extras are applied even
            // when the end record itself is not saturated.
            file = new MelmeTro.core.j2cs.JavaFile(path);
            exceeded = file.Length() > MaxFileSize;
        
            if (exceeded) {
                SizeExceeded = true;
            }
            Reader = new BufferedByteReader(file, MelmeTro.Formatters.toitalic.DecodeString(991548640, '{', 1));
        
            // If parsing fails, the Reader opened above is closed before the exception is
            // rethrown, so a failed construction holds no file.
            try {
                ReadEntries();
            }
            catch (System.Exception ex) {
                Reader.Close();
                throw ex;
            }
        }
    
        public ArchiveReader(byte[] data, string label, IProgressSink sink, bool isOpen) : this(sink) {
            flags.IsOpen = isOpen;
            Label = label;
            FilePath = ResponseParser.DecodeStringAlternate(6, 333513044, '!');
            Reader = new BufferedByteReader(data);
            ReadEntries();
        }
    
        public ArchiveReader(MelmeTro.core.j2cs.CoreStream stream, string label, IProgressSink sink, bool isOpen) : this(sink) {
            flags.IsOpen = isOpen;
            Label = label;
            FilePath = ResponseParser.DecodeStringAlternate(8, 333513050, '\u0014');
            Reader = new BufferedByteReader(stream);
            ReadEntries();
        }
    
        public void SetEncrypted(bool value) {
            flags.IsDirty = value;
        }
    
        /// <summary>
        /// Builds the value from the highest byte down, shifting left by 8 each step. For example,
        /// bytes 0x34,0x12 at offset give 0x12 then (0x12 &lt;&lt; 8) | 0x34 = 0x1234. The guard
        /// throws IOException when offset is too close to the end of the array.
        /// </summary>
        private static long ReadLittleEndian(byte[] data, int offset, int length) {
            if (!(offset <= data.Length - (length - 1))) {
                throw new System.IO.IOException(ReturnValueCommand.DecodeTableEntry(1079435092, 20, 0, 1L));
            }
            long value = 0L;
            int index = length - 1;
            while (index >= 0) {
                value = (value << 8) | (data[offset + index] & 255L);
                index--;
            }
            return value;
        }
    
        public static int ReadUInt16(byte[] data, int offset) {
            int value = (int) ReadLittleEndian(data, offset, 2);
            return value;
        }
    
        public static long ReadUInt64(byte[] data, int offset) {
            long value = ReadLittleEndian(data, offset, 8);
            return value;
        }
    
        internal int ReadByte() {
            int value = Reader.ReadByte() & 255;
            return value;
        }
    
        /// <summary>
        /// Low byte comes first, so the result is 0 to 65535 and never negative.
        /// </summary>
        internal int ReadShort() {
            int value;
            value = ReadByte() | ReadByte() << 8;
            return value;
        }
    
        /// <summary>
        /// The second short shifted by 16 can set the sign bit, so results of 0x80000000 and above
        /// come back negative; callers mask with 4294967295L to get the unsigned value.
        /// </summary>
        internal int ReadInt() {
            int value = ReadShort() | ReadShort() << 16;
            return value;
        }
    
        internal long ReadLong() {
            // Each half is masked before combining, so the low int cannot sign-extend into the
            // high 32 bits.
            long value = ReadInt() & 4294967295L | (ReadInt() & 4294967295L) << 32;
            return value;
        }
    
        /// <summary>
        /// Reads exactly length bytes from the current position. Label is passed as the name to
        /// DecodeWithName unless KeysEqual matches it against the decoded constant, in which case
        /// BytesToText is used.
        /// </summary>
        internal string ReadString(int length) {
            byte[] data = new byte[length];
            Reader.Read(data, 0, data.Length);
        
            if (!SmpSessionTable.KeysEqual<string, string>(Label, ResponseParser.DecodeStringAlternate(7, 333513045, '['), '\u0012', '|')) {
                return ByteConverter.DecodeWithName(data, Label);
            }
            return ByteConverter.BytesToText(data);
        }
    
        /// <summary>
        /// Handles ZIP64 archives. It finds the locator that sits 20 bytes before the classic end
        /// record, follows it to the ZIP64 end record, and takes the entry count and central
        /// directory offset from there. endOffset is the start of the classic end record.
        /// </summary>
        internal void LoadDirectory(long endOffset) {
            // The + 1 is cancelled by the decrement at the top of the loop, so the first position
            // tested is exactly endOffset - 20.
            long position = endOffset - 20L + 1L;
        
            while (true) {
                position--;
            
                // The backward scan stays within 65557 bytes of the end, which is 22 bytes of end
                // record plus the largest 16-bit comment length.
                if (position < 0L || !(Reader.Length() - position <= 65557L)) {
                    throw new ProtocolException(101, ReturnValueCommand.DecodeTableEntry(1079435107, 25, 7, endOffset));
                }
                Reader.Seek(position);
            
                // Compares against the ZIP64 end locator signature and keeps stepping back one
                // byte until it matches.
                if (!(ReadInt() == 117853008)) {
                    continue;
                }
                // The locator's disk number of the ZIP64 end record must be 0; any other value is
                // rejected as a multi-disk archive.
                if (ReadInt() == 0) {
                    break;
                }
                throw new ProtocolException(101, DaemonDataSourceFactory.ResolveName('G', 3, 1485174402, typeof(MelmeTro.core.SQLBrokerPrivilegeInfo)));
            }
        
            long recordOffset = ReadLong();
        
            // Unless IsOpen is set, the locator's total disk count must be exactly 1.
            if (!flags.IsOpen && ReadInt() != 1) {
                throw new ProtocolException(101, DaemonDataSourceFactory.ResolveName('c', 7, 1485174406, typeof(KeyedCodecBase)));
            }
        
            Reader.Seek(recordOffset);
        
            // The ZIP64 end of central directory record signature must be at the offset the
            // locator gave.
            if (!(ReadInt() == 101075792)) {
                throw new ProtocolException(101, MelmeTro.Formatters.toitalic.DecodeString(991523944, '÷', 1));
            }
        
            // Skips the 8-byte record size and the 2-byte version made by; the next short is the
            // version needed to extract.
            ReadLong();
            ReadShort();
            int version = ReadShort();
        
            if (!flags.IsOpen && !(version <= 45)) {
                throw new ProtocolException(101, MelmeTro.core.ConnectionOption.DecodeString(8, 1116059375, 6));
            }
        
            // Reads the two 4-byte disk numbers as one long, so it is zero only when both are 0.
            long disks = ReadLong();
        
            if (disks != 0L) {
                throw new ProtocolException(101, DaemonDataSourceFactory.ResolveName('V', 6, 1485174407, typeof(PairEncoder)));
            }
        
            // Skips the entries-on-this-disk count; the total count follows it.
            ReadLong();
            long totalEntries = ReadLong();
        
            // every central directory header takes at least 46 bytes of the archive
            if (totalEntries < 0L || totalEntries > int.MaxValue || totalEntries > Reader.Length() / 46L) {
                throw new ProtocolException(101, "Invalid number of entries in ZIP64 end of central directory record");
            }
        
            EntryCount = (int) totalEntries;
            // Skips the central directory size; only its offset is kept.
            ReadLong();
            DirectoryOffset = ReadLong();
        }
    
        /// <summary>
        /// Looks up header ID 1, the ZIP64 extended information block, in PendingData and removes
        /// it from PendingData.
        /// </summary>
        private byte[] ExtractZip64Field() {
            return ExtractExtraField(PendingData, 1, true);
        }
    
        /// <summary>
        /// Walks extra-field blocks, each a 2-byte ID, a 2-byte size and then size bytes, and
        /// returns the data of the first block whose ID is fieldId. It returns an empty array when
        /// data is empty or no block matches.
        /// </summary>
        private byte[] ExtractExtraField(byte[] data, int fieldId, bool remove) {
            if (data.Length == 0) {
                return new byte[0];
            }
            if (data.Length < 4) {
                throw new ProtocolException(101, nsoftware.IPWorks.ECertMgr.DecodeString(fieldId, 6, 675221574));
            }
            int offset = 0;
        
            // The walk only ends cleanly when the block sizes add up to exactly data.Length; a
            // size that runs past the end trips the 4-byte header check and throws.
            while (offset != data.Length) {
                if (data.Length < offset + 4) {
                    throw new ProtocolException(101, nsoftware.IPWorks.ECertMgr.DecodeString(13, 6, 675221574));
                }
                int id = ReadUInt16(data, offset);
                int size = ReadUInt16(data, offset + 2);
            
                if (id == fieldId) {
                    byte[] field = new byte[size];
                
                    if (offset + 4 + size <= data.Length) {
                        TimeHelper.CopyBlock(data, offset + 4, field, 0, field.Length);
                    
                        // Example: 16 bytes holding an 8-byte ID 1 block at offset 0 and then a
                        // 4-byte block. PendingData becomes 16 - 12 = 4 bytes: nothing is copied
                        // from before offset 0, then data[12..16] lands at index 0.
                        if (remove) {
                            PendingData = new byte[data.Length - (field.Length + 4)];
                            TimeHelper.CopyBlock(data, 0, PendingData, 0, offset);
                            TimeHelper.CopyBlock(data, offset + 4 + field.Length, PendingData, offset, PendingData.Length - offset);
                        }
                    
                        return field;
                    }
                
                    throw new ProtocolException(101, nsoftware.IPWorks.ECertMgr.DecodeString(fieldId, 5, 675221604));
                }
            
                offset += 4 + size;
            }
        
            return new byte[0];
        }
    
        /// <summary>
        /// Removes the ZIP64 block from the entry's stored extra bytes. It then fills in, in this
        /// fixed order, each field the central header left at 0xFFFFFFFF: the uncompressed size
        /// (Count), the compressed size (Offset) and the local header offset (Stamp).
        /// </summary>
        private void ApplyZip64Extra(DataRecord entry) {
            PendingData = entry.GetBuffer();
            byte[] zip64 = ExtractZip64Field();
            entry.SetBuffer(PendingData);
        
            if (!(zip64.Length > 0)) {
                return;
            }
            // Any ZIP64 block marks the entry with SetIsHidden, even if none of its three fields
            // was saturated.
            entry.SetIsHidden(true);
            int offset = 0;
        
            // The 8-byte values in the block appear only for saturated fields and in this order,
            // so offset advances only after a value is used.
            if (entry.GetCount() == 4294967295L) {
                entry.SetCount(ReadUInt64(zip64, offset));
                offset += 8;
            }
            if (entry.GetOffset() == 4294967295L) {
                entry.SetOffset(ReadUInt64(zip64, offset));
                offset += 8;
            }
            if (entry.GetStamp() == 4294967295L) {
                entry.SetStamp(ReadUInt64(zip64, offset));
                offset += 8;
            }
        }
    
        /// <summary>
        /// Parses a local header's ZIP64 block, which must hold exactly the uncompressed size and
        /// then the compressed size, 16 bytes in total; any other length throws. As a side effect
        /// it overwrites PendingData.
        /// </summary>
        private DataRecord ParseZip64Extra(byte[] extra) {
            DataRecord record = new DataRecord(MelmeTro.core.ConnectionOption.DecodeString(11, 1116025884, 8));
        
            PendingData = extra;
            byte[] field = ExtractZip64Field();
        
            int offset = 0;
            record.SetCount(ReadUInt64(field, offset));
            offset += 8;
            record.SetOffset(ReadUInt64(field, offset));
            offset += 8;
        
            if (offset != field.Length) {
                throw new ProtocolException(101, SqlExpression2.JoinStrings<object, object, object>(DaemonDataSourceFactory.ResolveName('ñ', 7, 1485174472, typeof(MelmeTro.core.OrderBy)), offset, StringResolver.DecodeString(6L, null, 994157582, 3), 285, 266));
            }
        
            return record;
        }
    
        /// <summary>
        /// Scans backward one byte at a time for a central directory header signature. It returns
        /// the first position at or below the start that matches, or -1 once it passes 0.
        /// </summary>
        internal long SeekTo(long position) {
            while (position >= 0L) {
                Reader.Seek(position);
            
                if (ReadInt() == 33639248) {
                    return position;
                }
            
                position--;
            }
        
            return -1L;
        }
    
        /// <summary>
        /// Searches from the start of the archive up to the Reader's current position for local
        /// file header signatures, counting them from zero. It returns the offset of the index-th
        /// one, or -1.
        /// </summary>
        internal long FindEntry(int index) {
            long limit = Reader.GetPosition();
            int found = -1;
            long position = 0L;
        
            while (position < limit - 4L) {
                Reader.Seek(position);
            
                if (ReadInt() == 67324752) {
                    found++;
                
                    if (found == index) {
                        return position;
                    }
                
                    // Steps past the matched signature; together with the increment below, the
                    // scan resumes 5 bytes later.
                    position += 4L;
                }
            
                position++;
            }
        
            return -1L;
        }
    
        /// <summary>
        /// Parses the whole central directory into Entries. Every constructor calls it, and Reopen
        /// calls it again when the file has changed.
        /// </summary>
        internal void ReadEntries() {
            long searchPosition;
            // 22 bytes is the size of an end of central directory record with an empty comment, so
            // the search starts at the last place the record could begin.
            searchPosition = Reader.Length() - 22L;
        
            while (true) {
                if (searchPosition < 0L || !(Reader.Length() - searchPosition <= 65557L)) {
                    throw new ProtocolException(101, ReturnValueCommand.DecodeTableEntry(1079435108, 27, 0, 7L));
                }
                // The post-decrement leaves searchPosition one byte below the record's start;
                // recovery later scans back from there.
                Reader.Seek(searchPosition--);
            
                if (ReadInt() == 101010256) {
                    break;
                }
            }
        
            // Backs up over the signature just read, so endOffset is the start of the end record.
            long endOffset = Reader.GetPosition() - 4L;
        
            // The disk number must be 0; multi-disk archives are refused here.
            if (ReadShort() != 0) {
                throw new ProtocolException(101, DaemonDataSourceFactory.ResolveName('\u0087', 7, 1485174406, typeof(EvdeFen.Sql.AddColumnAction)));
            }
        
            Reader.Seek(endOffset + 10L);
            EntryCount = ReadShort();
            Reader.Seek(endOffset + 16L);
            DirectoryOffset = ReadInt() & 4294967295L;
        
            // 0xFFFFFFFF for the offset or 0xFFFF for the count are ZIP64 markers, so the real
            // values come from LoadDirectory instead.
            if (DirectoryOffset == 4294967295L || EntryCount == 65535) {
                SizeExceeded = true;
                LoadDirectory(endOffset);
            }
        
            Reader.Seek(endOffset + 20L);
            int commentLength = ReadShort();
        
            if (commentLength > 0) {
                Comment = ReadString(commentLength);
            }
        
            Reader.Seek(DirectoryOffset);
            Entries = new DataRecord[EntryCount];
            bool recovered = false;
            int index = 0;
        
            while (index < EntryCount) {
                long headerOffset = Reader.GetPosition();
            
                // If the header is not where DirectoryOffset points, one recovery attempt
                // relocates the directory by scanning back from the end record. A second mismatch,
                // or a failed scan, throws.
                if (ReadInt() != 33639248) {
                    if (recovered) {
                        throw new ProtocolException(101, DaemonDataSourceFactory.ResolveName('¥', 3, 1485162785, typeof(Rc4RandomGenerator)));
                    }
                
                    recovered = true;
                    long found = SeekTo(searchPosition);
                
                    if (found < 0L) {
                        throw new ProtocolException(101, DaemonDataSourceFactory.ResolveName('¥', 3, 1485162785, typeof(Rc4RandomGenerator)));
                    }
                
                    DirectoryOffset = found;
                    Reader.Seek(DirectoryOffset);
                    // Retries the same index from the new offset without advancing.
                    continue;
                }
            
                // Central header layout: offset 6 holds the version needed and offset 8 the flags;
                // bit 0 of the flags marks encryption.
                Reader.Seek(headerOffset + 6L);
                int versionNeeded = ReadShort();
                Reader.Seek(headerOffset + 8L);
                int entryFlags = ReadShort();
                bool encrypted = (entryFlags & 1) == 1;
                int method = ReadShort();
                int modTime = ReadInt();
                int crc = ReadInt();
                long compressedSize = ReadInt() & 4294967295L;
                long uncompressedSize = ReadInt() & 4294967295L;
                int nameLength = ReadShort();
                int extraLength = ReadShort();
                int entryCommentLength = ReadShort();
                // Skips the disk-start number and the internal attributes.
                ReadShort();
                ReadShort();
                int externalAttributes = ReadInt();
                Reader.Seek(headerOffset + 42L);
                long localOffset = ReadInt() & 4294967295L;
            
                if (localOffset == 4294967295L || compressedSize == 4294967295L || uncompressedSize == 4294967295L) {
                    SizeExceeded = true;
                }
            
                // An offset of 0 is trusted only for the very first header. For later entries, or
                // after recovery, the local header is found by its ordinal instead, and the Reader
                // is then returned to the name bytes.
                if (localOffset == 0L && (recovered || index > 0)) {
                    long savedPosition = Reader.GetPosition();
                    long located = FindEntry(index);
                
                    if (located >= 0L) {
                        localOffset = located;
                    }
                
                    Reader.Seek(savedPosition);
                }
            
                // Read here because the name bytes follow the 46-byte fixed header at the Reader's
                // current position.
                DataRecord entry = new DataRecord(ReadString(nameLength));
            
                // In the ZIP format, method 99 marks AES-encrypted entries.
                if (method == 99) {
                    entry.SetActive(true);
                }
            
                entry.SetPageSize(method);
                // The setters take the fields in this mapping: Size gets the CRC-32, Count the
                // uncompressed size, Offset the compressed size, and Stamp the local header
                // offset. OpenEntry and ReadLocalHeader rely on it.
                entry.SetSize(crc & 4294967295L);
                entry.SetCount(uncompressedSize);
                entry.SetOffset(compressedSize);
                entry.SetTimestampBits(modTime);
                entry.SetIsLoaded(encrypted);
                entry.SetPriority(entryFlags);
                entry.SetCapacity(versionNeeded);
                entry.SetDepth(externalAttributes);
                entry.SetKind(index);
                entry.SetStamp(localOffset);
            
                if (extraLength > 0) {
                    byte[] extra = new byte[extraLength];
                    Reader.Read(extra, 0, extraLength);
                    entry.SetBuffer(extra);
                
                    // The ZIP64 block is applied first so the saturated sizes and offset are
                    // corrected before anything else uses the entry.
                    if (SizeExceeded) {
                        ApplyZip64Extra(entry);
                    }
                
                    // Flag bit 6 marks strong encryption; its header is extra field 0x0017 and is
                    // only parsed when present.
                    if ((entryFlags & 64) != 0) {
                        byte[] strongHeader = ExtractExtraField(extra, 23, false);
                    
                        if (strongHeader.Length > 0) {
                            entry.ParseRecord(strongHeader);
                        }
                    }
                
                    if (entry.IsActive()) {
                        // 39169 is 0x9901, the AES extra field ID; ParseHeader receives an empty
                        // array if the block is missing.
                        byte[] aesHeader = ExtractExtraField(extra, 39169, false);
                        entry.ParseHeader(aesHeader);
                    
                        if (KeyCache == null) {
                            KeyCache = new KeyMaterial3();
                        }
                    }
                }
            
                if (entryCommentLength > 0) {
                    entry.SetAlias(ReadString(entryCommentLength));
                }
            
                Entries[index] = entry;
                index++;
            }
        }
    
        public DataRecord GetEntry(int index) {
            return Entries[index];
        }
    
        /// <summary>
        /// Reports the error to the progress sink, which may change the single array element. The
        /// error is thrown unless that element is true afterwards, so ignorable is only the default
        /// choice the sink starts from.
        /// </summary>
        protected internal void Fail(bool ignorable, ProtocolException error, int index) {
            bool[] result;
            result = new bool[]{ignorable};
            progressSink.OnRecord(error.GetErrorMessage(), 0, index, FilePath, result);
        
            if (!result[0]) {
                throw error;
            }
        }
    
        /// <summary>
        /// Checks the local header at the entry's Stamp against its central record and returns the
        /// offset where the entry data begins. Mismatches go through Fail; only a differing
        /// modification time defaults to ignorable.
        /// </summary>
        private long ReadLocalHeader(DataRecord entry, int index) {
            long headerOffset = entry.GetStamp();
            Reader.Seek(headerOffset);
        
            if (ReadInt() != 67324752) {
                Fail(false, new ProtocolException(101, ReturnValueCommand.DecodeTableEntry(1079435146, 3, 1, 10L)), index);
            }
        
            Reader.Seek(headerOffset + 6L);
            int entryFlags = ReadShort();
        
            if (entry.GetIsLoaded() != ((entryFlags & 1) == 1)) {
                Fail(false, new ProtocolException(101, nsoftware.IPWorks.ECertMgr.DecodeString(index, 0, 675221633)), index);
            }
        
            if (entry.ComputeStatusCode() != ReadShort()) {
                Fail(false, new ProtocolException(101, MelmeTro.core.ConnectionOption.DecodeString(3, 1116059434, 2)), index);
            }
        
            long modTime = ReadInt();
        
            // A zero time in the local header is accepted without comparison.
            if (modTime != 0L && entry.GetTimestampBits() != modTime) {
                Fail(true, new ProtocolException(101, MelmeTro.core.MIMEPart.DecodeString(null, 3, '¤', 278943726)), index);
            }
        
            Reader.Seek(headerOffset + 26L);
            int nameLength = ReadShort();
            int extraLength = ReadShort();
            // A local header is 30 fixed bytes followed by the name and extra field, so the data
            // starts right after them.
            long dataOffset = headerOffset + 30L + nameLength + extraLength;
            long uncompressedSize = 0L;
            long compressedSize = 0L;
        
            // Flag bit 3 means the CRC and sizes are stored after the data, so the local copies
            // are not checked.
            if ((entryFlags & 8) == 8) {
                return dataOffset;
            }
        
            Reader.Seek(headerOffset + 14L);
        
            // GetSize holds the CRC-32 from the central header, compared with the local CRC at
            // offset 14.
            if (entry.GetSize() != (ReadInt() & 4294967295L)) {
                Fail(false, new ProtocolException(101, DaemonDataSourceFactory.ResolveName(']', 2, 1485162877, typeof(MelmeTro.core.SqlNormalization))), index);
            }
        
            long compressedValue = ReadInt() & 4294967295L;
            long uncompressedValue = ReadInt() & 4294967295L;
        
            if (compressedValue != 4294967295L) {
                compressedSize = compressedValue;
            }
        
            if (uncompressedValue != 4294967295L) {
                uncompressedSize = uncompressedValue;
            }
        
            // If either size is saturated, both are taken from the local ZIP64 block, which
            // ParseZip64Extra requires to hold both values.
            if (compressedValue == 4294967295L || uncompressedValue == 4294967295L) {
                Reader.Seek(headerOffset + 30L + nameLength);
                byte[] extra = new byte[extraLength];
                int position = 0;
            
                while (position < extraLength) {
                    extra[position] = (byte)Reader.ReadByte();
                    position++;
                }
            
                DataRecord zip64 = ParseZip64Extra(extra);
                compressedSize = zip64.GetOffset();
                uncompressedSize = zip64.GetCount();
            }
        
            if (uncompressedSize != entry.GetCount()) {
                Fail(false, new ProtocolException(101, MelmeTro.Formatters.toitalic.DecodeString(991497144, '\u001F', 2)), index);
            }
        
            if (compressedSize != entry.GetOffset()) {
                Fail(false, new ProtocolException(101, nsoftware.IPWorks.ECertMgr.DecodeString(index, 4, 675221667)), index);
            }
        
            return dataOffset;
        }
    
        /// <summary>
        /// Returns a stream of the entry's decoded bytes. The stream is layered as range, then
        /// optional decryption, then decompression by method code, and reads through the shared
        /// Reader starting at the entry's data offset.
        /// </summary>
        public MelmeTro.core.j2cs.CoreStream OpenEntry(int index) {
            if (Entries == null) {
                throw new ProtocolException(199, ResponseParser.DecodeStringFromTable(3, 851932220, '.'));
            }
        
            DataRecord entry = GetEntry(index);
            long dataOffset = ReadLocalHeader(entry, index);
            int method = entry.GetPageSize();
            // GetOffset holds the compressed size, so the range stops at the end of the entry's
            // stored bytes.
            MelmeTro.core.j2cs.CoreStream stream = new RangeStream(Reader, dataOffset, entry.GetOffset());
        
            // Encrypted entries need Payload set through SetPayload first; otherwise error code
            // 105 is thrown.
            if (entry.GetIsLoaded()) {
                if (Payload.Length == 0) {
                    throw new ProtocolException(105, ReturnValueCommand.DecodeTableEntry(1079435183, 15, 5, 11L));
                }
            
                if (entry.IsActive()) {
                    stream = new EncryptedReadStream(stream, Payload, entry.GetMode(), entry.GetOffset(), KeyCache);
                }
                else if (entry.ResolveMode()) {
                    stream = new EncryptedReadStream2(stream, Payload, entry.GetOffset());
                }
                else {
                    // Passes the CRC and the modification time bits along with Payload.
                    stream = new DecryptingStream(stream, Payload, entry.GetSize(), entry.GetTimestampBits());
                }
            }
        
            // The CRC, truncated to int, is passed to each stream below along with this flag.
            bool verify = !entry.CheckReady();
        
            // ZIP method codes: 0 stored, 8 deflate, 9 deflate64, 12 bzip2, 98 PPMd; any other
            // code throws error 199.
            switch (method) {
            case 0:
                return new UnreadableStream(stream, (int)(entry.GetSize() & 4294967295L), verify);
            case 8:
                return new DecryptingStream3(stream, new App.Messaging.Inflater(), 4096, (int)(entry.GetSize() & 4294967295L), verify);
            case 9:
                return new DecryptingStream3(stream, new App.Messaging.FixedTableInitializer(), 4096, (int)(entry.GetSize() & 4294967295L), verify);
            case 12:
                return new DecryptingStream3(stream, new RangeReader(entry.GetOffset()), 4096, (int)(entry.GetSize() & 4294967295L), verify);
            case 98:
                return new ClientContext(stream, new InflateReader(), 4096, (int)(entry.GetSize() & 4294967295L), verify);
            default:
                throw new ProtocolException(199, nsoftware.IPWorks.ECertMgr.DecodeString(index, 6, 675221709));
            }
        }
    
        /// <summary>
        /// Clearing Entries makes later OpenEntry calls fail with error 199; while IsLocked is set,
        /// the Reader itself is left to Reset or Reopen.
        /// </summary>
        public virtual void Close() {
            if (!flags.IsLocked) {
                Reader.Close();
            }
        
            Entries = null;
        }
    
        /// <summary>
        /// Closes the Reader and sets IsLocked; the file's modification time is stored only when
        /// IsOpen reports true afterwards.
        /// </summary>
        public void Open() {
            Reader.Close();
            flags.IsLocked = true;
        
            if (Reader.IsOpen()) {
                lastModified = new MelmeTro.core.j2cs.JavaFile(FilePath).LastModified();
            }
        }
    
        /// <summary>
        /// Zeroing lastModified means a later Reopen that gets past its IsOpen check sees a changed
        /// time unless the file's time is 0, and rereads the directory.
        /// </summary>
        public void Reset() {
            if (flags.IsLocked) {
                flags.IsLocked = false;
            }
        
            Reader.Close();
            lastModified = 0L;
        }
    
        /// <summary>
        /// Returns at once unless IsOpen reports true. Otherwise it replaces Reader with a new
        /// reader on FilePath and rereads the directory only when the modification time differs
        /// from the one Open stored.
        /// </summary>
        public void Reopen() {
            if (!Reader.IsOpen()) {
                return;
            }
        
            flags.IsLocked = false;
            MelmeTro.core.j2cs.JavaFile file = new MelmeTro.core.j2cs.JavaFile(FilePath);
            Reader = new BufferedByteReader(file, MelmeTro.Formatters.toitalic.DecodeString(991548640, '\u0014', 1));
        
            if (lastModified != new MelmeTro.core.j2cs.JavaFile(FilePath).LastModified()) {
                Entries = null;
            
                // If rereading fails with an IOException, the new Reader is closed and Entries
                // stays null, so OpenEntry fails until another successful Reopen.
                try {
                    ReadEntries();
                }
                catch (System.IO.IOException ex) {
                    Reader.Close();
                    throw ex;
                }
            }
        }
    }
}
