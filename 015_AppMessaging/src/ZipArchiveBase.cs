/*
 * Reads a ZIP archive held in a file, byte array or stream. It finds the end-of-central-directory
 * record near the end and follows the Zip64 locator when the 32-bit fields hold their all-ones
 * markers or the count is 65535. Each central directory header becomes an IZipEntry in Entries.
 * GetEntryStream checks an entry's local header against that record and layers decryption and
 * decompression over its data bytes. RemoveEntries and UpdateEntries copy the archive into a
 * temporary file with a rebuilt directory and end records, then replace the original, reopen it
 * and reread the directory. Reader, Entries, CentralDirectoryOffset and UseZip64 are shared by all
 * these paths.
 */
using System;
using System.IO;
using Directory = System.IO.Directory;
using File = System.IO.File;
using ArgumentException = System.ArgumentException;
using SystemException = System.SystemException;
using ICloneable = System.ICloneable;

namespace App.Messaging
{
	
	internal class ZipArchiveBase
	{
		
		/// <summary>
		/// Set by the path constructor for files longer than Zip64Threshold, and by
		/// ReadCentralDirectory when the end record or any header holds an all-ones marker. The
		/// rebuilding methods read it to decide whether Zip64 end records are written.
		/// </summary>
		protected internal bool UseZip64;
		
		/// <summary>
		/// When true, LocateZip64Directory accepts any total disk count and any version-needed
		/// value above 45.
		/// </summary>
		private bool lenient;
		
		/// <summary>
		/// Created once, when the first entry for which r() is true is read, and handed to every
		/// AesDecryptStream2.
		/// </summary>
		internal AesParams StrongEncryption;

        internal RandomAccessReader Reader = null; // file to read data from
		
		internal IZipEntry[] Entries; // zip entries in this archive
		
		/// <summary>
		/// Taken from the end record or the Zip64 end record, and replaced when signature recovery
		/// finds another header. The rebuilding methods use it as the end of the last entry's
		/// bytes.
		/// </summary>
		internal long CentralDirectoryOffset;
		
		private bool streaming = false;

        private ProgressListener progressListener = null; // progress listener
		
		/// <summary>
		/// Scratch value for FindExtraField. Callers store the extra bytes here first, because a
		/// removal writes the shortened copy here and a miss leaves the field unchanged.
		/// </summary>
		internal byte[] ExtraData = null; // buffered extra data
		
		/// <summary>
		/// Allocated at 2000 bytes on the first CopyBytes call and reused afterwards.
		/// </summary>
		private byte[] copyBuffer = null; // buffer used when copying data between archives
		
		/// <summary>
		/// Set by SuspendUpdates and reset to 0 by ResumeUpdates. Refresh and IsModified compare it
		/// with the file's current last-modified value.
		/// </summary>
		private long openTimestamp = 0L; // timestamp of zipfile at time it was opened.
		
		/// <summary>
		/// 4294967295 is the largest unsigned 32-bit value, the limit above which sizes and offsets
		/// no longer fit the classic fields.
		/// </summary>
		internal static  long Zip64Threshold = 4294967295L;
		
		/// <summary>
		/// Set by SuspendUpdates, which has already called Reader.F(), so CloseArchive and
		/// ResumeUpdates do not call it a second time.
		/// </summary>
		private bool readerReleased = false; // indicates that part of the in memory stream may have been modified
		
		/// <summary>
		/// When empty, names and comments go through StringUtilities.ToText and ToBytes; otherwise
		/// they go through the named encoding.
		/// </summary>
		internal string EncodingName = "";
		
		internal string Comment = ""; // archive comment.
		
		internal string FilePath = ""; // file name of this archive.
		
		protected internal byte[] Password = new byte[0]; // archive level password.
		
		/// <summary>
		/// Stays -1 until ReadCentralDirectory reads a count from the end record or the Zip64 end
		/// record.
		/// </summary>
		public int EntryCount = - 1; // number of entries in this archive.
		
		public virtual void  SetPassword(byte[] password)
		{
			Password = password;
		}
		public ZipArchiveBase(ProgressListener listener)
		{
			this.progressListener = listener;
		}
        /// <summary>
        /// Length is checked before anything is read, so archives past Zip64Threshold start with
        /// UseZip64 set. If reading the directory throws, Reader.F() runs before the exception is
        /// rethrown.
        /// </summary>
        public ZipArchiveBase(string path, string encoding, ProgressListener listener, bool lenient)
            : this(listener)
        {
            this.lenient = lenient;
            EncodingName = encoding;
            FilePath = path;
            CommandDetector file = new CommandDetector(path);
            if (file.Length > Zip64Threshold)
                UseZip64 = true;
            Reader = new RandomAccessReader(file, "r");
            try
            {
                this.ReadCentralDirectory();
            }
            catch (System.Exception ex)
            {
                Reader.F();
                throw ex;
            }
        }
        /// <summary>
        /// Unlike the path constructor, the byte array and stream constructors let exceptions from
        /// ReadCentralDirectory pass without touching Reader.
        /// </summary>
        public ZipArchiveBase(byte[] data, string encoding, ProgressListener listener, bool lenient)
            : this(listener)
        {
            this.lenient = lenient;
            EncodingName = encoding;
            FilePath = "";
            Reader = new RandomAccessReader(data);
            this.ReadCentralDirectory();
        }
        public ZipArchiveBase(ByteStream2 stream, string encoding, ProgressListener listener, bool lenient)
            : this(listener)
        {
            this.lenient = lenient;
            EncodingName = encoding;
            FilePath = "";
            Reader = new RandomAccessReader(stream);
            this.ReadCentralDirectory();
        }
		public  void  SetStreaming(bool value)
		{
			streaming = value;
		}
		/// <summary>
		/// Builds the value from the highest-addressed byte down, shifting left 8 bits each step.
		/// For bytes 0x34 0x12 with count 2, the loop yields 0x12 and then 0x1234.
		/// </summary>
		private static long ReadLittleEndian(byte[] data, int offset, int count)
		{
			if (offset > data.Length - (count - 1))
				throw new System.IO.IOException("Internal out of bounds error in ParseLeShort.");
			long result = 0L;
			for (int i = count - 1; i >= 0; i--)
				result = (result << 8 | data[offset + i] & 255);
			return result;
		}
		public static  int ReadInt16(byte[] data, int offset)
		{
			return (int) ReadLittleEndian(data, offset, 2);
		}
		/// <summary>
		/// The cast keeps only 32 bits, so stored values of 2^31 or more come back negative.
		/// Callers mask with 0xffffffffL where the full unsigned value is needed.
		/// </summary>
		public static  int ReadInt32(byte[] data, int offset)
		{
			return (int) ReadLittleEndian(data, offset, 4);
		}
		public static  long ReadInt64(byte[] data, int offset)
		{
			return ReadLittleEndian(data, offset, 8);
		}
		internal  int ReadByte()
		{
			return Reader.p() & 255;
		}
		/// <summary>
		/// C# evaluates operands left to right, so the first byte read becomes the low byte,
		/// matching the archive's little-endian order. ReadUInt32 and ReadUInt64 build on this the
		/// same way.
		/// </summary>
		internal  int ReadUInt16()
		{
			return this.ReadByte() | this.ReadByte() << 8;
		}
		internal  int ReadUInt32()
		{
			return this.ReadUInt16() | this.ReadUInt16() << 16;
		}
		/// <summary>
		/// Each 32-bit half is masked before widening, so a half with its top bit set is not
		/// sign-extended into the upper word.
		/// </summary>
		internal  long ReadUInt64()
		{
			return ReadUInt32() & 0xffffffffL | (ReadUInt32() & 0xffffffffL) << 32;
		}
		internal  string ReadString(int length)
		{
			byte[] bytes = new byte[length];
			Reader.w(bytes, 0, bytes.Length);
			if (!EncodingName.Equals(""))
				return StringUtilities.GetString(bytes, EncodingName);
			return StringUtilities.ToText(bytes);
		}
		/// <summary>
		/// The search starts 20 bytes before the end record, where a locator written directly in
		/// front of it would sit, and moves back one byte per try inside the same window
		/// ReadCentralDirectory uses. The locator gives the Zip64 end record's offset. That record
		/// is read field by field, with discarded reads for record size, version made by, entries
		/// on this disk and directory size, leaving EntryCount and CentralDirectoryOffset set.
		/// </summary>
		internal  void  LocateZip64Directory(long endRecordOffset)
		{
			long position = endRecordOffset - 20 + 1;
			do 
			{
				position -= 1;
				if (position < 0 || Reader.n - position > 65557L)
					throw new MailException(101, "The central directory was not found.");
				Reader.y(position);
			}
			while (ReadUInt32() != 117853008);
			// The locator's disk number must be 0, and unless lenient is set, the total disk count
			// read after the 8-byte offset must be 1.
			if (ReadUInt32() != 0)
				throw new MailException(101, "Archives spanning multiple disks are not supported.");
			long zip64EndOffset = ReadUInt64();
			if (!lenient && ReadUInt32() != 1)
				throw new MailException(101, "Archives spanning multiple disks are not supported.");
			Reader.y(zip64EndOffset);
			if (ReadUInt32() != 101075792)
				throw new MailException(101, "The Zip64 central directory was not found.");
			ReadUInt64();
			this.ReadUInt16();
			int versionNeeded = this.ReadUInt16();
            if (!lenient && versionNeeded > 45)
                throw new MailException(101, "The archive was created using an unsupported version of Zip.");
            // These 8 bytes hold the two 4-byte disk numbers of the Zip64 end record, and both
            // must be zero.
            if (ReadUInt64() != 0L)
				throw new MailException(101, "Archives spanning multiple disks are not supported.");
			ReadUInt64();
			long totalEntries = ReadUInt64();
			// every central directory header takes at least 46 bytes of the archive
			if (totalEntries < 0 || totalEntries > Reader.n / 46)
				throw new MailException(101, "Invalid number of entries in the Zip64 central directory.");
			// The bound above divides Reader.n by 46. With Reader.n at 4600, at most 100 entries
			// pass, and any accepted count fits the int cast.
			EntryCount = (int) totalEntries;
			ReadUInt64();
			this.CentralDirectoryOffset = ReadUInt64();
		}
		private  byte[] ExtractZip64Extra()
		{
			return this.FindExtraField(ExtraData, 1, true);
		}
		/// <summary>
		/// Walks the extra bytes as a chain of headers, each a 2-byte id and a 2-byte size followed
		/// by size bytes. Empty input, or a walk that lands exactly on the end, yields an empty
		/// array; a header or body running past the end throws. With remove, ExtraData becomes the
		/// input without the matched header and body. For example, a 20-byte input whose match sits
		/// at 8 with size 4 leaves 12 bytes: 0 to 7, then 16 to 19.
		/// </summary>
		private  byte[] FindExtraField(byte[] extra, int headerId, bool remove)
		{
			if (extra.Length == 0)
				return new byte[0];
			if (extra.Length < 4)
				throw new MailException(101, "Invalid format for extra data.");
			int offset = 0;
			int size;
			while (true)
			{
				if (offset == extra.Length)
					return new byte[0];
				if (extra.Length < offset + 4)
					throw new MailException(101, "Invalid format for extra data.");
				int id = ReadInt16(extra, offset);
				size = ReadInt16(extra, offset + 2);
				if (id == headerId)
					break;
				offset += 4 + size;
			}
			
			byte[] field = new byte[size];
			if ((offset + 4 + size) > extra.Length)
				throw new MailException(101, "Unexpected end to extra data.");
			ArrayUtil.Copy(extra, offset + 4, field, 0, field.Length);
			if (!remove)
				return field;
			ExtraData = new byte[extra.Length - (field.Length + 4)];
			ArrayUtil.Copy(extra, 0, ExtraData, 0, offset);
			ArrayUtil.Copy(extra, offset + 4 + field.Length, this.ExtraData, offset, this.ExtraData.Length - offset);
			return field;
		}
		/// <summary>
		/// The Zip64 field lists values only for the fields that held the all-ones marker, 8 bytes
		/// each, in the order F(), t(), aF(). If only t() held it, its value is read from offset 0.
		/// The Zip64 field is cut out before the extra bytes are passed back to yq, and y(true) is
		/// called only when that field was present.
		/// </summary>
		private  void  ApplyZip64Extra(IZipEntry entry)
		{
			byte[] extra = entry.ad();
			ExtraData = extra;
			byte[] zip64 = this.ExtractZip64Extra();
			extra = ExtraData;
			entry.yq(extra);
			if (zip64.Length != 0)
				entry.y(true);
			int offset = 0;
			if (entry.F() == 4294967295L)
			{
				entry.u(ReadInt64(zip64, offset));
				offset += 8;
			}
			if (entry.t() == 4294967295L)
			{
				entry.s(ReadInt64(zip64, offset));
				offset += 8;
			}
			if (entry.aF() == 4294967295L)
			{
				entry.yl(ReadInt64(zip64, offset));
				offset += 8;
			}
		}
		
		/// <summary>
		/// The local-header Zip64 field must hold exactly two 8-byte values. A shorter one fails
		/// inside ReadInt64 with an IOException; a longer one raises the MailException, whose
		/// message always shows 16. The first value goes to u and the second to s, the same order
		/// ApplyZip64Extra uses.
		/// </summary>
		private  IZipEntry ParseLocalZip64Extra(byte[] extra)
		{
			IZipEntry entry = new IZipEntry("dummy");
			ExtraData = extra;
			byte[] zip64 = this.ExtractZip64Extra();
			int offset = 0;
			entry.u(ReadInt64(zip64, offset));
			offset += 8;
			entry.s(ReadInt64(zip64, offset));
			offset += 8;
			if (offset != zip64.Length)
				throw new MailException(101, "Invalid Zip64 Local Extra Data Header. [" + offset + "]");
			return entry;
		}
		/// <summary>
		/// Tries every position from position down to 0, one byte at a time, and returns the first
		/// where the central directory header signature is read, or -1 if there is none.
		/// </summary>
		internal  long FindCentralHeaderBefore(long position)
		{
			Reader.M();
			for (; position >= 0; position--)
			{
				Reader.y(position);
				if (ReadUInt32() == 33639248)
					return position;
			}
			return - 1;
		}
		/// <summary>
		/// Scans forward from 0 counting local header signatures and returns the position of the
		/// one numbered index, counting from 0. It returns -1 if there are fewer, and each call
		/// reads through the file from the start. After a match, the scan moves on 5 bytes.
		/// </summary>
		internal  long FindLocalHeader(int index)
		{
			long end = Reader.M();
			int count = - 1;
			for (long position = 0; position < end - 4; position++)
			{
				Reader.y(position);
				if (ReadUInt32() == 67324752)
				{
					count++;
					if (count == index)
						return position;
					position += 4;
				}
			}
			return - 1;
		}
		/// <summary>
		/// Finds the end record, switches to the Zip64 record when needed and reads the archive
		/// comment. It then parses EntryCount central headers in order from CentralDirectoryOffset
		/// into Entries. A wrong header signature gets one recovery attempt.
		/// </summary>
		internal  void  ReadCentralDirectory()
		{
			// An end record is at least 22 bytes, so the search starts 22 bytes before the end.
			// The 65557-byte window adds the longest comment a 16-bit length allows.
			// searchPosition ends one byte before the match and is reused for the recovery scan
			// below.
			long searchPosition = Reader.n - 22;
			
			// look for end of central directory signature
			do 
			{
				if (searchPosition < 0 || Reader.n - searchPosition > 65557L)
					throw new MailException(101, "The central directory was not found.");
				Reader.y(searchPosition--);
			}
			while (ReadUInt32() != 101010256);
			
			// read the end of central directory structure.
			long endRecord = Reader.M() - 4;
			// The record start is the current position minus the 4 signature bytes just read. The
			// fields used sit at fixed offsets from it: 4 disk number, 10 total entries, 16
			// directory offset, 20 comment length.
			if (this.ReadUInt16() != 0)
				throw new MailException(101, "Archives spanning multiple disks are not supported.");
			Reader.y(endRecord + 10);
			EntryCount = this.ReadUInt16();
			Reader.y(endRecord + 16);
			this.CentralDirectoryOffset = ReadUInt32() & 0xffffffffL;
			
			// handle zip64
			if (CentralDirectoryOffset == 0xffffffffL || EntryCount == 65535)
			{
				// 65535 is the all-ones value of the 16-bit count, just as 0xffffffff is for the
				// 32-bit offset.
				this.UseZip64 = true;
				LocateZip64Directory(endRecord);
			}
			
			// load the archive comment if there is one (not that it's of any use)
			Reader.y(endRecord + 20);
			int archiveCommentLength = this.ReadUInt16();
			if (archiveCommentLength > 0)
				this.Comment = ReadString(archiveCommentLength);
			
			// process the file headers. [Now that the offset is correct]
			Reader.y(this.CentralDirectoryOffset);
			Entries = new IZipEntry[this.EntryCount];
			bool recovered = false;
			for (int index = 0; index < this.EntryCount; index++)
			{
				long headerStart = Reader.M();
				int versionNeeded, flags;
				bool encrypted;
				int method, dosTime, crc;
				long compressedSize, uncompressedSize;
				int nameLength, extraLength, entryCommentLength, externalAttributes;
				long localHeaderOffset;
				IZipEntry entry;
				// On recovery, the directory offset moves to the nearest central header signature
				// at or before searchPosition, and index-- with continue rereads the same index
				// from there. If nothing is found, or a mismatch occurs again later, the exception
				// is thrown.
				if (ReadUInt32() != 33639248)
				{
					if (!recovered)
					{
						recovered = true;
						long found = FindCentralHeaderBefore(searchPosition);
						if (found >= 0)
						{
							this.CentralDirectoryOffset = found;
							Reader.y(this.CentralDirectoryOffset);
							index--;
							continue;
						}
					}
					
					throw new MailException(101, "Wrong central directory signature.");
				}
				
				// Central header fields are read at fixed offsets: 6 version needed, 8 flags, then
				// method, 4-byte time, CRC, compressed and uncompressed size, the name, extra and
				// comment lengths, two skipped fields and external attributes. Offset 42 holds the
				// local header offset, and the name begins at 46.
				Reader.y(headerStart + 6);
				versionNeeded = this.ReadUInt16();
				Reader.y(headerStart + 8);
				flags = this.ReadUInt16();
				// Bit 0 of the flags marks an encrypted entry.
				encrypted = (flags & 1) == 1;
				method = this.ReadUInt16();
				dosTime = ReadUInt32();
				crc = ReadUInt32();
				compressedSize = ReadUInt32() & 0xffffffffL;
				uncompressedSize = ReadUInt32() & 0xffffffffL;
				nameLength = this.ReadUInt16();
				extraLength = this.ReadUInt16();
				entryCommentLength = this.ReadUInt16();
				this.ReadUInt16(); // disk number start
				this.ReadUInt16(); // internal file attributes
				externalAttributes = ReadUInt32();
				
				// lets look for a header offset of 0. If we find a non-zero offset
				// lets search for the local header signature prior to this one. if found, we
				// must have spanning so seek there.
				Reader.y(headerStart + 42);
				localHeaderOffset = ReadUInt32() & 0xffffffffL;
				// The flag is archive-wide, so ApplyZip64Extra runs for this entry and every later
				// one that has extra bytes.
				if (localHeaderOffset == 0xffffffffL || compressedSize == 0xffffffffL || uncompressedSize == 0xffffffffL)
					this.UseZip64 = true;
				
				// An offset of 0 after the first entry, or after recovery, starts a scan for the
				// index-th local header signature. A match replaces the 0, and the saved position
				// puts the reader back at the name so parsing continues.
				if (localHeaderOffset == 0)
				{
					if (recovered || index > 0)
					{
						long savedPosition = Reader.M();
						long localOffset = FindLocalHeader(index);
						if (localOffset >= 0)
							localHeaderOffset = localOffset;
						Reader.y(savedPosition);
					}
				}
				
				entry = new IZipEntry(this.ReadString(nameLength));
				// Method 99 is not passed to O; ye(true) is called instead.
				if (method != 99)
					entry.O(method);
				else
					entry.ye(true);
				entry.B(crc & 0xffffffffL);
				entry.u(uncompressedSize);
				entry.s(compressedSize);
				entry.ym(dosTime);
				entry.Z(encrypted);
				entry.yi(flags);
				entry.yB(versionNeeded);
				entry.yK(externalAttributes);
				entry.yV(index);
				entry.yl(localHeaderOffset);
				// The extra bytes follow the name and the comment follows them, so the reads
				// happen in that order. After the Zip64 values are applied, flag value 64 passes
				// field 23 to yf, and entries with r() true pass field 39169 to yn.
				if (extraLength > 0)
				{
					byte[] extra = new byte[extraLength];
					Reader.w(extra, 0, extraLength);
					entry.yq(extra);
					if (this.UseZip64)
					{
						this.ApplyZip64Extra(entry);
					}
					if ((flags & 64) != 0)
					{
						byte[] strongHeader = FindExtraField(extra, 23, false);
						if (strongHeader != null && strongHeader.Length != 0)
							entry.yf(strongHeader);
					}
					if (entry.r())
					{
						byte[] aesExtra = FindExtraField(extra, 39169, false);
						entry.yn(aesExtra);
						if (StrongEncryption == null)
							StrongEncryption = new AesParams();
					}
				}
				if (entryCommentLength > 0)
					entry.yd(ReadString(entryCommentLength));
				Entries[index] = entry;
			}
		}
		public  IZipEntry GetEntry(int index)
		{
			return Entries[index];
		}
		/// <summary>
		/// The listener's c call receives a one-element array set to ignorable. If the element is
		/// false afterwards, the error is thrown; otherwise processing continues.
		/// </summary>
		protected internal  void  HandleError(bool ignorable, MailException error, int index)
		{
			bool[] handled = new bool[1];
			handled[0] = ignorable;
			progressListener.c(error.GetDescription(), 0, index, FilePath, handled);
			if (!handled[0])
				throw error;
		}
		/// <summary>
		/// Compares the local header at aF() with the central record and reports mismatches through
		/// HandleError, where only the time check starts out ignorable. The return value is the
		/// data start: the header offset plus 30 fixed bytes plus the local name and extra lengths.
		/// For example, a header at 1000 with an 8-byte name and 20 extra bytes gives 1058.
		/// </summary>
		private  long VerifyLocalHeader(IZipEntry entry, int index)
		{
			long headerOffset = entry.aF();
			
			Reader.y(headerOffset);
			if (ReadUInt32() != 67324752)
				HandleError(false, new MailException(101, "Wrong local header signature"), index);
			
			Reader.y(headerOffset + 6);
			int flags = ReadUInt16();
			if (entry.L() != ((flags & 1) == 1))
				HandleError(false, new MailException(101, "Encryption bit mismatch"), index);
			
			if (entry.j() != ReadUInt16())
				HandleError(false, new MailException(101, "Compression method mismatch"), index);
			
			long dosTime = ReadUInt32();
			// A local time of 0 is not compared.
			if (dosTime != 0 && entry.my() != dosTime)
				HandleError(true, new MailException(101, "Dos time mismatch"), index);
			
			Reader.y(headerOffset + 26);
			int nameLength = ReadUInt16();
			int extraLength = ReadUInt16();
			long dataOffset = headerOffset + 30 + nameLength + extraLength;
			
			long uncompressedSize = 0;
			long compressedSize = 0;
			
			// With flag bit value 8, the CRC and sizes come after the data in a descriptor, so the
			// local fields are not checked.
			if ((flags & 8) == 8)
				return dataOffset;
			
			Reader.y(headerOffset + 14);
			if (entry.d() != (ReadUInt32() & 0xffffffffL))
				HandleError(false, new MailException(101, "CRC mismatch"), index);
			
			long compressed32 = (ReadUInt32() & 0xffffffffL);
			long uncompressed32 = (ReadUInt32() & 0xffffffffL);
			if (compressed32 != 0xffffffffL)
				compressedSize = compressed32;
			if (uncompressed32 != 0xffffffffL)
				uncompressedSize = uncompressed32;
			
			// If either local size holds the marker, both sizes are taken from the local Zip64
			// field.
			if (compressed32 == 0xffffffffL || uncompressed32 == 0xffffffffL)
			{
				Reader.y(headerOffset + 30 + nameLength);
				byte[] extra = new byte[extraLength];
				for (int i = 0; i < extraLength; i++)
					extra[i] = Reader.p();
				IZipEntry zip64 = ParseLocalZip64Extra(extra);
				compressedSize = zip64.t();
				uncompressedSize = zip64.F();
			}
			
			if (uncompressedSize != entry.F())
				HandleError(false, new MailException(101, "Decompressed size mismatch in local header"), index);
			if (compressedSize != entry.t())
				HandleError(false, new MailException(101, "Ccompressed size mismatch in local header"), index);
			return dataOffset;
		}
		
		/// <summary>
		/// Writes the low byte first. A value of -1 with count 4 writes four 0xFF bytes, which is
		/// how callers store the all-ones marker.
		/// </summary>
		private  void  WriteLittleEndian(FileWriter writer, long value, int count)
		{
			for (int i = 0; i < count; i++)
			{
				writer.WriteByte((int) ((byte) (value >> (8 * i))));
			}
		}
		/// <summary>
		/// Copies in chunks of up to 2000 bytes; a count of 4500 gives 2000, 2000 and 500. A
		/// negative count keeps the chunk at 2000 and remaining below zero, so copying runs until a
		/// read returns fewer bytes than asked, which ends any copy. With a component, IsModified
		/// is checked before each chunk and a true result stops the copy early; otherwise RUh(0) is
		/// called.
		/// </summary>
		private  void  CopyBytes(RandomAccessReader source, FileWriter target, long count, ArchiveComponent component)
		{
			if (copyBuffer == null)
				copyBuffer = new byte[2000];
			long remaining = count;
			int read = 0;
			while (remaining != 0)
			{
				if (component != null)
				{
					if (component.IsModified())
						return ;
					else
						component.RUh(0);
				}
				int chunk = (remaining > 2000 || remaining <= - 1) ? 2000 : (int) remaining;
				read = source.w(copyBuffer, 0, chunk);
				target.Write(copyBuffer, 0, read);
				long next = read == chunk?remaining - chunk:0L;
				remaining = next;
			}
		}

        /// <summary>
        /// Rebuilds the archive in a temporary file without the entries marked in remove, which
        /// needs one flag per entry. The first pass copies each kept entry's bytes and records its
        /// new offset. Spans run from one aF() to the next, so entries must lie in increasing order
        /// and back to back, and the last runs to CentralDirectoryOffset. The reader then continues
        /// into the old central directory, whose headers are copied with new extra lengths and
        /// offsets, followed by the end records.
        /// </summary>
        public void RemoveEntries(bool[] remove, ArchiveComponent component)
        {
            if (!Reader.w())
                throw new System.IO.IOException("Delete is not currently supported for in-memory archives.");
            // create a temporary file to hold data as we build it.
            CommandDetector tempFile = CommandDetector.CreateTempFile("ipwz", "tmp");
            FileWriter writer = new FileWriter(tempFile);
            Reader.y(0L);
            long[] newOffsets = new long[Entries.Length];
            long dataLength = 0L;
            int keptCount = 0;
            for (int i = 0; i < Entries.Length; i++)
            {
                long length;
                if (i == Entries.Length - 1)
                    length = CentralDirectoryOffset - Entries[i].aF();
                else
                    length = Entries[i + 1].aF() - Entries[i].aF();
                // if we don't want this item to stay in the file, we skip over it.
                if (!remove[i])
                {
                    keptCount++;
                    // copy the data header and the zip data
                    // We don't need to update the local headers as that data all remains valid since
                    // the entry names haven't changed.
                    CopyBytes(Reader, writer, length, component);
                    // If the component reports a change, the temporary file is closed and deleted
                    // and the original archive is left as it was.
                    if (component.IsModified())
                    {
                        writer.Close();
                        tempFile.Delete();
                        return ;
                    }
                    newOffsets[i] = dataLength;
                    dataLength += length;
                }
                else
                {
                    // We could do a file.seek() to skip over the data but the file integrity stuff is more important.
                    long remaining = length;
                    // The skip takes an int, so long spans are skipped in steps of 1000000000
                    // bytes before the remainder.
                    for (int step = 1000000000; remaining > step; remaining -= step)
                        Reader.H(step);
                    Reader.H((int) remaining);
                }
            }
            
            // Build the new central directory.
            int directorySize = 0;
            for (int i = 0; i < Entries.Length; i++)
            {
                // The lengths sit at offsets 28, 30 and 32 of the old header, and the reader
                // returns to its start before copying or skipping.
                long headerStart = Reader.M();
                Reader.y(headerStart + 28);
                int nameLength = ReadUInt16();
                Reader.y(headerStart + 32);
                int commentLength = ReadUInt16();
                Reader.y(headerStart + 30);
                int extraLength = ReadUInt16();
                Reader.y(headerStart);
                if (remove[i])
                {
                    Reader.H(46);
                    Reader.H(nameLength + commentLength + extraLength);
                }
                else
                {
                    // Each value too big for 32 bits adds 8 bytes to the Zip64 field, plus 4 for
                    // its id and size header. An oversized compressed size and offset give 20,
                    // written as id 1 with size 16.
                    int zip64Length = 0;
                    if (Entries[i].t() > ZipConstants2.MaxZip32Value)
                        zip64Length += 8;
                    if (Entries[i].F() > ZipConstants2.MaxZip32Value)
                        zip64Length += 8;
                    if (newOffsets[i] > ZipConstants2.MaxZip32Value)
                        zip64Length += 8;
                    if (zip64Length > 0)
                        zip64Length += 4;
                    
                    // The 30 bytes up to the name length are copied and the extra length is
                    // rewritten. The 10 bytes through the external attributes are copied, and the
                    // 4-byte offset is replaced by the new one or the marker. The old 32-bit sizes
                    // are kept as they were.
                    CopyBytes(Reader, writer, 30, null);
                    WriteLittleEndian(writer, zip64Length + Entries[i].ad().Length, 2);
                    Reader.H(2);
                    
                    CopyBytes(Reader, writer, 10, null);
                    if (newOffsets[i] > ZipConstants2.MaxZip32Value)
                    {
                        WriteLittleEndian(writer, - 1, 4);
                    }
                    else
                    {
                        WriteLittleEndian(writer, newOffsets[i], 4);
                    }
                    Reader.H(4);
                    CopyBytes(Reader, writer, nameLength, null);
                    // write the zip64 data.
                    if (zip64Length > 0)
                    {
                        WriteLittleEndian(writer, 1, 2);
                        WriteLittleEndian(writer, zip64Length - 4, 2);
                        if (Entries[i].F() > ZipConstants2.MaxZip32Value)
                            WriteLittleEndian(writer, Entries[i].F(), 8);
                        if (Entries[i].t() > ZipConstants2.MaxZip32Value)
                            WriteLittleEndian(writer, Entries[i].t(), 8);
                        if (newOffsets[i] > ZipConstants2.MaxZip32Value)
                            WriteLittleEndian(writer, newOffsets[i], 8);
                    }
                    
                    // skip the old extra field contents
                    writer.WriteBytes(Entries[i].ad());
                    Reader.H(extraLength);
                    CopyBytes(Reader, writer, commentLength, null);
                    directorySize += 46 + nameLength + commentLength + Entries[i].ad().Length + zip64Length;
                }
            }
            
            // In the Zip64 end record, 24 bytes are copied as they were. Both entry counts, the
            // directory size and its offset (the total data length) are then written over the old
            // 32 bytes. The locator keeps its first 8 bytes, gets the new record offset (data plus
            // directory) and keeps its final 4.
            if (UseZip64)
            {
                CopyBytes(Reader, writer, 24, null);
                WriteLittleEndian(writer, keptCount, 8);
                WriteLittleEndian(writer, keptCount, 8);
                WriteLittleEndian(writer, directorySize, 8);
                WriteLittleEndian(writer, dataLength, 8);
                Reader.H(32);
                CopyBytes(Reader, writer, 8, null);
                WriteLittleEndian(writer, dataLength + directorySize, 8);
                Reader.H(8);
                CopyBytes(Reader, writer, 4, null);
            }
            // The end record keeps its first 8 bytes. Counts above 65534 are written as 65535 so
            // readers turn to the Zip64 record, and under Zip64 the offset is the all-ones marker.
            // The old 12 bytes are skipped, and the comment length and comment are copied through
            // to the end.
            CopyBytes(Reader, writer, 8, null);
            int countField = keptCount;
            if (countField > 65534)
                countField = 65535;
            for (int k = 0; k < 2; k++)
                WriteLittleEndian(writer, countField, 2);
            WriteLittleEndian(writer, directorySize, 4);
            if (UseZip64)
                WriteLittleEndian(writer, - 1, 4);
            else
                WriteLittleEndian(writer, dataLength, 4);
            
            Reader.H(12);
            CopyBytes(Reader, writer, - 1, null);
            writer.Close();
            Reader.F();
            
            // Reader is released first. Without copying, the original must be deleted before the
            // rename; with copying, ReplaceFile copies over it and deletes the temporary file.
            bool copyFile = component.GetInheritPermissions();
            // copy the zip file to the actual location if we have to. overwriting the original
            // file if necessary.
            CommandDetector target = new CommandDetector(FilePath);
            if ((!copyFile) && (!target.Delete()))
            {
                throw new System.IO.IOException("Unable to overwrite file " + this.FilePath + ".");
            }
            ReplaceFile(tempFile, target, copyFile);
            this.Reader = new RandomAccessReader(target, "r");
            ReadCentralDirectory();
        }
		/// <summary>
		/// Works like RemoveEntries but drops nothing. Entries marked in updated are written again
		/// through a new ZipOutputStream on the same writer, and the central directory is built
		/// from Entries instead of copied. items must hold one item per entry, read by the same
		/// index.
		/// </summary>
		public  void  UpdateEntries(bool[] updated, ObjectList3 items, ArchiveComponent component)
		{
			if (!Reader.w())
				throw new System.IO.IOException("Delete is not currently supported for in-memory archives.");
			CommandDetector tempFile = CommandDetector.CreateTempFile("ipwz", "tmp");
			FileWriter writer = new FileWriter(tempFile);
			Reader.y(0L);
			long[] newOffsets = new long[Entries.Length];
			long dataLength = 0L;
			int entryCount = 0;
			for (int i = 0; i < Entries.Length; i++)
			{
				long length;
				if (i == Entries.Length - 1)
					length = CentralDirectoryOffset - Entries[i].aF();
				else
					length = Entries[i + 1].aF() - Entries[i].aF();
				if (!updated[i])
				{
					entryCount++;
					CopyBytes(Reader, writer, length, component);
					if (component.IsModified())
					{
						writer.Close();
						tempFile.Delete();
						return ;
					}
					newOffsets[i] = dataLength;
					dataLength += length;
				}
				else
				{
					entryCount++;
					// file.skip has issues with int/long.
					long remaining = length;
					int step;
					for (step = 1000000000; remaining > step; remaining -= step)
						Reader.H(step);
					Reader.H((int) remaining);
					ZipOutputStream output = new ZipOutputStream(writer, component.CreateCompressionStrategy(), EncodingName);
					output.SetLeaveOpen(false);
					// Zip64 is forced when component.isx exceeds LargeFileThreshold or
					// component.iqg.v() is 65534 or more.
					if (component.isx > ZipConstants2.LargeFileThreshold)
						output.SetUseZip64(true);
					if (component.iqg.v() >= 65534)
						output.SetUseZip64(true);
					// rewrite item in place as we go. The updates arrays tell
					// us what is and isn't valid.
					bool renamed = false;
					if (!((ArchiveEntry) items.Get(i)).ge().Equals(Entries[i].g()))
						renamed = true;
					IZipEntry entry = null;
					// With an unchanged name, the compressed bytes are taken as the last t() bytes
					// of the old span and copied between PutNextEntry and WriteDescriptor. A
					// renamed item is written through component.S, and its d() is stored back on
					// component.iqg's item.
					if (!renamed)
					{
						FileEntry2 fileEntry = ((FileEntry2) items.Get(i));
						entry = (IZipEntry) Entries[i].mx();
						CopyEntryProperties(fileEntry, entry);
						long headerOffset = Entries[i].aF();
						long compressedSize = Entries[i].t();
						// skip to data
						long dataStart = headerOffset + length - compressedSize;
						// write out the data.
						output.PutNextEntry(entry);
						Reader.y(dataStart);
						CopyBytes(Reader, writer, compressedSize, component);
						output.WriteDescriptor();
					}
					else
					{
						entry = component.S(((ArchiveEntry) items.Get(i)).u(), ((ArchiveEntry) items.Get(i)).ge(), ((ArchiveEntry) items.Get(i)).r(), ((ArchiveEntry) items.Get(i)).y(), ((ArchiveEntry) items.Get(i)).gW(), AttributeHelper.O(((ArchiveEntry) items.Get(i)).x()), output, ((ArchiveEntry) items.Get(i)).gh(), ((ArchiveEntry) items.Get(i)).gj(), ((ArchiveEntry) items.Get(i)).t(), ((ArchiveEntry) items.Get(i)).A(), ((ArchiveEntry) items.Get(i)).g(), ((ArchiveEntry) items.Get(i)).gI());
						((ArchiveEntry) component.iqg.v(i)).A(entry.d());
					}
					// When component.ism is true, Entries[i] and newOffsets[i] keep their previous
					// values.
					if (!component.ism)
					{
						// update the array
						Entries[i] = entry;
						newOffsets[i] = dataLength;
						dataLength += Entries[i].t();
						// The added length counts the 30-byte local header, the encoded name and
						// the extra bytes. It adds 20 more when y() is true, matching a 4-byte
						// header and the two 8-byte values ParseLocalZip64Extra expects, then aF()
						// and aQ() of the new entry.
						dataLength += 30 + EncodeString(Entries[i].g()).Length + Entries[i].ad().Length + ((Entries[i].y())?20:0);
						dataLength += entry.aF();
						dataLength += entry.aQ();
					}
				}
			}
			
			// build a whole new central directory.
			int directorySize = 0;
			for (int i = 0; i < Entries.Length; i++)
			{
				IZipEntry entry = Entries[i];
				int zip64Length = 0;
				int method = entry.j();
				// Each header is written from the entry's own values. aw() fills both version
				// fields, and the internal attributes become 1 when aL() is true. Any value above
				// MaxZip32Value is written as the marker, with its full value in the Zip64 field.
				WriteInt32(33639248, writer);
				WriteInt16(entry.aw(), writer);
				WriteInt16(entry.aw(), writer);
				WriteInt16(GetGeneralPurposeFlags(entry), writer);
				WriteInt16((int) (short) method, writer);
				WriteInt32(entry.my(), writer);
				WriteInt32((int) entry.d(), writer);
				long compressedSize = entry.t();
				if (compressedSize > ZipConstants2.MaxZip32Value)
				{
					WriteInt32(- 1, writer);
					zip64Length += 8;
				}
				else
					WriteInt32((int) compressedSize, writer);
				long uncompressedSize = entry.F();
				if (uncompressedSize > ZipConstants2.MaxZip32Value)
				{
					WriteInt32(- 1, writer);
					zip64Length += 8;
				}
				else
					WriteInt32((int) uncompressedSize, writer);
				if (newOffsets[i] > ZipConstants2.MaxZip32Value)
					zip64Length += 8;
				if (zip64Length > 0)
					zip64Length += 4;
				byte[] nameBytes = EncodeString(entry.g());
				WriteInt16((int) nameBytes.Length, writer);
				byte[] extra = entry.ad();
				WriteInt16((int) (extra.Length + zip64Length), writer);
				byte[] commentBytes = EncodeString(entry.ar());
				WriteInt16((int) commentBytes.Length, writer);
				WriteInt16(0, writer);
				WriteInt16((int) (entry.aL()?1:0), writer);
				// A name ending in "/" must carry attribute bit value 16, or an IOException stops
				// the rebuild.
				if (entry.g().EndsWith("/") && ((entry.at() & 16) == 0))
					throw new System.IO.IOException("Mismatch in directory attribute.");
				WriteInt32(entry.at(), writer);
				if (newOffsets[i] > ZipConstants2.MaxZip32Value)
					WriteInt32(- 1, writer); // rather nasty but this is what 7zip does.
				else
					WriteInt32((int) newOffsets[i], writer);
				writer.Write(nameBytes, 0, nameBytes.Length);
				// Skip over the existing header, since we read data for immutable and
				// set data for mutable items in the above loop.
				long headerStart = Reader.M();
				Reader.y(headerStart + 28);
				int nameLength = ReadUInt16();
				Reader.y(headerStart + 32); // file comment
				int commentLength = ReadUInt16();
				Reader.y(headerStart + 30); // file extra
				int extraLength = ReadUInt16();
				Reader.y(headerStart + 42);
				Reader.H(4);
				Reader.H(nameLength);
				if (zip64Length > 0)
				{
					// write out the zip64 header
					WriteLittleEndian(writer, 1, 2);
					WriteLittleEndian(writer, zip64Length - 4, 2);
					if (Entries[i].F() > ZipConstants2.MaxZip32Value)
						WriteLittleEndian(writer, Entries[i].F(), 8);
					if (Entries[i].t() > ZipConstants2.MaxZip32Value)
						WriteLittleEndian(writer, Entries[i].t(), 8);
					if (newOffsets[i] > ZipConstants2.MaxZip32Value)
						WriteLittleEndian(writer, newOffsets[i], 8);
				}
				writer.WriteBytes(Entries[i].ad());
				Reader.H(extraLength);
				Reader.H(commentLength);
				writer.WriteBytes(commentBytes);
				directorySize += 46 + nameBytes.Length + commentBytes.Length + Entries[i].ad().Length + zip64Length;
			}
			
			// The end records are written as in RemoveEntries, with entryCount equal to
			// Entries.Length because every iteration counts its entry.
			if (UseZip64)
			{
				CopyBytes(Reader, writer, 24, null);
				WriteLittleEndian(writer, entryCount, 8);
				WriteLittleEndian(writer, entryCount, 8);
				WriteLittleEndian(writer, directorySize, 8);
				WriteLittleEndian(writer, dataLength, 8);
				Reader.H(32);
				CopyBytes(Reader, writer, 8, null);
				WriteLittleEndian(writer, dataLength + directorySize, 8);
				Reader.H(8);
				CopyBytes(Reader, writer, 4, null);
			}
			CopyBytes(Reader, writer, 8, null);
			int countField = entryCount;
			if (countField > 65534)
				countField = 65535;
			for (int k = 0; k < 2; k++)
				WriteLittleEndian(writer, countField, 2);
			WriteLittleEndian(writer, directorySize, 4);
			if (UseZip64)
				WriteLittleEndian(writer, - 1, 4);
			else
				WriteLittleEndian(writer, dataLength, 4);
			
			Reader.H(12);
			CopyBytes(Reader, writer, - 1, null);
			writer.Close();
			Reader.F();
			
			CommandDetector target = new CommandDetector(FilePath);
			bool copyFile = component.GetInheritPermissions();
			if ((!copyFile) && (!target.Delete()))
			{
				throw new System.IO.IOException("Unable to overwrite file " + this.FilePath + ".");
			}
			ReplaceFile(tempFile, target, copyFile);
			this.Reader = new RandomAccessReader(target, "r");
			ReadCentralDirectory();
		}
		
		private  void  CopyEntryProperties(FileEntry2 source, IZipEntry target)
		{
			target.B(source.v());
			target.u(source.gg());
			target.s(source.c());
			target.yR(AttributeHelper.O(source.x()));
			target.A(source.u());
			target.yK(source.r());
			target.yd(source.y());
			target.i(source.A());
			target.yP(source.gh());
		}
		/// <summary>
		/// With copy, the temporary file is copied over the target with overwrite and then deleted;
		/// otherwise it is renamed to the target.
		/// </summary>
		private  void  ReplaceFile(CommandDetector source, CommandDetector target, bool copy)
		{
			if (copy)
			{
				System.IO.File.Copy(source.GetPath(), target.GetPath(), true);
				System.IO.File.Delete(source.GetPath());
			}
			else
				source.RenameTo(target);
		}
		/// <summary>
		/// A value from ak() other than -1 is used as is; otherwise only bit 0 can be set, and only
		/// when L() is true.
		/// </summary>
		private  int GetGeneralPurposeFlags(IZipEntry entry)
		{
			if (entry.ak() != - 1)
				return entry.ak();
			int flags = 0;
			if (entry.L())
				flags |= 1;
			return flags;
		}
		/// <summary>
		/// Writes the low byte first, so 0x1234 becomes 0x34 then 0x12. WriteInt32 and WriteInt64
		/// likewise write the low half before the high half.
		/// </summary>
		protected internal  void  WriteInt16(int value, FileWriter writer)
		{
			writer.WriteByte((int) ((byte) value));
			writer.WriteByte((int) ((byte) (value >> 8)));
		}
		protected internal  void  WriteInt32(int value, FileWriter writer)
		{
			WriteInt16(value, writer);
			WriteInt16(value >> 16, writer);
		}
		protected internal  void  WriteInt64(long value, FileWriter writer)
		{
			WriteInt32((int) value, writer);
			WriteInt32((int) (value >> 32), writer);
		}
		/// <summary>
		/// An encoding failure surfaces as an IOException naming EncodingName.
		/// </summary>
		private  byte[] EncodeString(string text)
		{
			try
			{
				if (EncodingName.Equals(""))
					return StringUtilities.ToBytes(text);
				return StringUtilities.Encode(text, EncodingName);
			}
			catch (MailException)
			{
				throw new System.IO.IOException("Invalid encoding " + EncodingName + ".");
			}
		}
		/// <summary>
		/// Entries is null after CloseArchive. The local header is checked first to find the data
		/// start, and a sub-stream spans t() bytes from there. Decryption is chosen by r(), then
		/// ay(), else DecryptingStream3. The method from E() picks the decompressor: 0 gets only
		/// the CRC-checking wrapper, and the CRC is checked only when w() is false.
		/// </summary>
		public  ByteStream2 GetEntryStream(int index)
		{
			if (Entries == null)
				throw new MailException(199, "Zip file has closed");
			IZipEntry entry = GetEntry(index);
			long dataOffset = VerifyLocalHeader(entry, index);
			int method = entry.E();
			ByteStream2 stream = new EntrySubStream(Reader, dataOffset, entry.t());
			if (entry.L())
			{
				// encrypted
				if (this.Password.Length == 0)
					throw new MailException(105, "A password is required, but was not supplied.");
				else if (entry.r())
					stream = new AesDecryptStream2(stream, this.Password, entry.ag(), entry.t(), this.StrongEncryption);
				else if (entry.ay())
					stream = new DecryptingStream4(stream, this.Password, entry.t());
				else
					stream = new DecryptingStream3(stream, this.Password, entry.d(), entry.my());
			}
			bool checkCrc = !entry.w();
			switch (method)
			{
				
				case 0: 
					return new CrcCheckedStream(stream, (int) (entry.d() & 0xffffffffL), checkCrc);
				
				case 8: 
					return new ZlibInflateBase(stream, new DeflateInflateEngine(), 4096, (int) (entry.d() & 0xffffffffL), checkCrc);
				
				case 9: 
					return new ZlibInflateBase(stream, new Deflate64Inflater(), 4096, (int) (entry.d() & 0xffffffffL), checkCrc);
				
				case 98: 
					return new ZlibInflateBase(stream, new ParameterizedInflater(entry.t()), 4096, (int) (entry.d() & 0xffffffffL), checkCrc);
				
				case 12: 
					return new DecompressingStream(stream, new DecoderState(), 4096, (int) (entry.d() & 0xffffffffL), checkCrc);
				
				default: 
					throw new MailException(199, "Unsupported compression method");
				
			}
		}
		/// <summary>
		/// Skips Reader.F() when SuspendUpdates already called it. Clearing Entries makes later
		/// GetEntryStream calls throw.
		/// </summary>
		public virtual  void  CloseArchive()
		{
			if (!readerReleased)
			{
				Reader.F();
			}
			Entries = null; // release some memory
		}
		/// <summary>
		/// readerReleased is set even when Reader.w() is false, but the last-modified value is
		/// recorded only when it is true.
		/// </summary>
		public  void  SuspendUpdates()
		{
			Reader.F(); // release our lock since we are changing this.
			readerReleased = true; // the backing stream may no longer be good now.
			if (!Reader.w())
				return ;
			openTimestamp = new CommandDetector(FilePath).GetLastModified(); // remember timestamp
		}
		/// <summary>
		/// After SuspendUpdates only the flag is cleared; otherwise Reader.F() is called here.
		/// Clearing openTimestamp makes the next Refresh compare against 0.
		/// </summary>
		public  void  ResumeUpdates()
		{
			if (readerReleased)
				readerReleased = false;
			// we have already closed the reader in SuspendUpdates
			else
			{
				Reader.F(); // release our lock since we are changing this.
			}
			openTimestamp = 0; // reset time
		}
		/// <summary>
		/// Reopens the file read-only and rereads the directory only when the last-modified value
		/// differs from openTimestamp. After ResumeUpdates that value is 0, so the directory is
		/// reread unless the file reports 0. An IOException while rereading calls Reader.F() before
		/// it is rethrown.
		/// </summary>
		public  void  Refresh()
		{
			if (!Reader.w())
				return ;
			readerReleased = false; // reset flag
			// access original file instead.
			CommandDetector file = new CommandDetector(FilePath);
			Reader = new RandomAccessReader(file, "r");
			// see if we need to reload the entries if file changed on disk.
			if (openTimestamp != new CommandDetector(FilePath).GetLastModified())
			{
				Entries = null;
				try
				{
					ReadCentralDirectory();
				}
				catch (System.IO.IOException ex)
				{
					Reader.F();
					throw ex;
				}
			}
		}
		/// <summary>
		/// Returns false when Reader.w() is false. Otherwise it compares the file's last-modified
		/// value with openTimestamp, which is 0 unless SuspendUpdates set it.
		/// </summary>
		public  bool IsModified()
		{
			if (!Reader.w())
				return false;
			return !(openTimestamp == new CommandDetector(FilePath).GetLastModified());
		}
	}
}
