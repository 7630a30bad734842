using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace App.Messaging
{
    /// <summary>
    /// Writes local headers, entry data, data descriptors and the central directory.
    /// totalBytesWritten tracks the offset of the next header so that the central directory can
    /// point back to each entry.
    /// </summary>
    internal sealed class ZipArchiveWriter : ZipWriterBase, IZipChecksumSink
    { // Compresses and stores a zip archive
        public const int FlagEncrypted = 1;
        public const int FlagDeflateMaximum = 2;
        public const int FlagDeflateFast = 4;
        public const int FlagDataDescriptor = 8;
        /// <summary>
        /// Bit 11 of the general purpose flags marks names stored as UTF-8.
        /// </summary>
        public const int FlagUtf8 = 2048;
        //
        // Section 1:  Fields
        //
        private bool useZip64;
        private AesParams aesParams;
        internal byte[] encryptionHeader;
        private IZipEntry currentEntry;
        internal long currentEntryLength;
        /// <summary>
        /// The running archive offset. It is advanced by arithmetic, not read from the stream, so
        /// every header size added here must match what is actually written.
        /// </summary>
        internal long totalBytesWritten;

        //
        // Section 2: Accessors
        //

        // Sets the comment for this zip file.
        public void SetComment(string value)
        {
            comment = value;
        }
        // Sets whether the zip headers and data have Zip64 extensions applied before they have to.
        // Some zip programs might have difficulty with archives when this is enabled.
        public void SetUseZip64(bool value)
        {
            this.useZip64 = value;
        }
        //
        // Section 3: Implementation details
        //
        // Initializes traditional PKZip encryption and builds the encrypted 12 byte header.
        private void InitTraditionalEncryption(byte[] password, long crcValue, int dosTime, bool useTime)
        { // Initialize encryption
            e = new TraditionalEncryption(password);
            // The traditional encryption header is always 12 bytes, and CloseEntry adds those 12
            // bytes to the compressed size.
            encryptionHeader = new byte[12];

            // Fill the header with random bytes
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(encryptionHeader);
            }
            // When the time is used as the check byte, only byte 11 is set, from the high byte of
            // the DOS time. Otherwise bytes 10 and 11 come from the CRC.
            if (useTime)
            {
                encryptionHeader[11] = (byte)((dosTime >> 8) & 0xff);
            }
            else
            {
                // The check bytes are the upper 2 bytes of the clear CRC value.
                encryptionHeader[10] = (byte)((crcValue >> 16) & 0xff);
                encryptionHeader[11] = (byte)((crcValue >> 24) & 0xff);
            }

            // Each byte is encrypted with the current key stream, and the keys are then updated
            // with the plain byte. The order matters, because the keys depend on every earlier
            // byte.
            for (int index = 0; index < 12; index++)
            {
                byte encrypted = (byte)(encryptionHeader[index] ^ e.A());
                e.v(encryptionHeader[index]);
                encryptionHeader[index] = encrypted;
            }
        }
        private string comment = ""; // the comment
        private ObjectList3 entries = new ObjectList3(); // the list of Zip item headers
        private Crc32Calculator crc = new Crc32Calculator(); // CRC of the current entry

        internal string encodingName = ""; // encoding used for file names
        public ZipArchiveWriter(ZipWriteSink output, string encoding) : base(output)
        {
            encodingName = encoding;
        }
        public ZipArchiveWriter(ZipWriteSink output, IZipOptions options, string encoding) : base(output, options)
        {
            encodingName = encoding;
            if (options is IZipEntryAware)
            {
                ((IZipEntryAware)options).RDl(this);
            }
        }
        public void AddEntries(IZipEntry[] added)
        {
            for (int index = 0; index < added.Length; index++)
            {
                entries.Add(added[index]);
            }
        }
        public void SetArchiveBaseOffset(long offset)
        {
            totalBytesWritten = offset;
        }
        /// <summary>
        /// Determines the general purpose flags field of a zip archive entry descriptor.
        /// </summary>
        private int GetFlags(IZipEntry entry)
        {
            // A value other than -1 is an explicit override and is returned unchanged.
            if (entry.ak() != -1)
            {
                return entry.ak();
            }
            int flags = 0;
            if (entry.L())
            {
                flags |= 1;
            }
            // IsSeekable returns true only when the local header cannot be patched. In that case
            // the flag signals a trailing data descriptor.
            if (juu.IsSeekable())
            {
                flags |= 8;
            }
            if (!StringUtilities.IsNullOrEmpty(encodingName))
            {
                flags |= FlagUtf8;
            }
            // For deflate (8) and deflate64 (9), bits 1 and 2 encode the compression option. x() =
            // 1 sets both bits, 2 sets bit 2, and 6 sets bit 1.
            if (entry.E() == 8 || entry.E() == 9)
            {
                if (entry.x() == 1)
                {
                    flags |= 2 + 4;
                }
                else if (entry.x() == 2)
                {
                    flags |= 4;
                }
                else if (entry.x() == 6)
                {
                    flags |= 2;
                }
            }
            return flags;
        }
        /// <summary>
        /// Opens a marker in the output stream used to restore the archive later.
        /// </summary>
        public void MarkRestorePoint()
        {
            if (juu is ZipFileOutput)
            {
                ((ZipFileOutput)juu).MarkRestorePoint("restore");
            }
        }
        /// <summary>
        /// Restores the output stream to the most recent restore point and rewrites the central directory.
        /// </summary>
        public void RestoreArchive()
        {
            currentEntry = null;
            // Only file outputs keep restore points that survive a rollback. Any other sink makes
            // this throw.
            if (juu is ZipFileOutput)
            {
                if (((ZipFileOutput)juu).RestoreToPoint("restore"))
                {
                    ((ZipFileOutput)juu).RestoreLastPosition();
                    // After rolling back to the marker, the central directory is rewritten so that
                    // it lists only the entries kept in the list.
                    WriteCentralDirectory();
                }
                else
                {
                    throw new MailException(199, "Unable to restore file.");
                }
            }
            else
            {
                throw new MailException(199, "No restore point marked.");
            }
        }
        /// <summary>
        /// Adds an entry to the zip archive and writes its local header.
        /// </summary>
        public void PutNextEntry(IZipEntry entry)
        {
            if (entries == null)
            {
                throw new MailException(199, "Can't put another zip entry -- stream was finished!");
            }

            int method = entry.E();
            // Stored items are always received finished.
            if (method == 0)
            {
                // For stored entries, the compressed size equals the uncompressed size.
                entry.s(entry.F());
            }
            if (currentEntry != null)
            {
                CloseEntry();
            }
            // Write the local header
            entry.yl(totalBytesWritten);
            entry.O(method);
            F(67324752); // local header signature
            B(entry.aw()); // version needed to extract
            B(GetFlags(entry));
            B(entry.j());
            F(entry.my()); // modified date and time
            // Marks where the CRC and the sizes start, so WriteDataDescriptor can seek back and
            // fill them in after the data.
            juu.MarkRestorePoint("descriptor");
            F(0); // CRC unknown
            F(0); // compressed size unknown
            F(0); // uncompressed size unknown
            //
            // Convert the file name from Unicode to a byte array in the archive's encoding.
            //
            byte[] nameBytes = EncodeString(entry.g());
            if (entry.r())
            {
                entry.aO();
            }
            int extraLength = entry.ad().Length;
            // The 20 byte Zip64 extra field is a placeholder that WriteDataDescriptor fills in
            // later. Its 4 byte header and two 8 byte sizes are written here as zeros.
            int zip64Length = entry.y() ? 20 : 0;
            B(nameBytes.Length);
            B(extraLength + zip64Length);

            // write data out
            juu.Write(nameBytes, 0, nameBytes.Length);

            if (entry.y())
            {
                juu.MarkRestorePoint("zip64header");
                F(0);
                c(0);
                c(0);
            }
            juu.Write(entry.ad(), 0, extraLength);

            currentEntryLength = 0;
            currentEntry = entry;
            crc.L();
            switch (method)
            {
                case 8:
                case 98:
                case 12:
                    // Methods 8, 98 and 12 go through the compressor, so it is reset for each
                    // entry.
                    this.t.SX();
                    break;
                default:
                    break;
            }
            if (entry.L())
            {
                if (entry.r())
                {
                    if (aesParams == null)
                    {
                        // One AesParams object is reused across entries. It is only replaced when
                        // an entry supplies its own salt.
                        aesParams = new AesParams();
                        aesParams.w(!entry.aE());
                    }
                    if (entry.ax() != null && entry.ax().Length > 0)
                    {
                        aesParams.R = entry.ax();
                        aesParams.w(true);
                    }
                    // The sink is wrapped for the rest of this entry. CloseEntry unwraps it with
                    // Finish.
                    juu = new ZipAesEncryptStream(juu, entry.ag(), entry.aj(), aesParams);
                    e = null;
                }
                else
                { // Traditional PKZip encryption
                    InitTraditionalEncryption(entry.aj(), entry.d(), entry.my(), entry.H());
                    // The encrypted header comes before the entry data and counts toward the
                    // compressed size.
                    juu.Write(encryptionHeader, 0, encryptionHeader.Length); // Write out the verification header
                }
            }
            else
            {
                e = null;
            }
        }

        /// <summary>
        /// Finishes the current zip entry.
        /// </summary>
        public void CloseEntry()
        {
            if (currentEntry == null)
            {
                throw new MailException(199, "current entry is null");
            }
            // Flushes the compressor's pending output for the compressed methods before the
            // compressed size is read.
            if (currentEntry.E() == 8 || currentEntry.E() == 98 || currentEntry.E() == 12)
            {
                base.WriteCentralDirectory();
            }

            long compressedSize = ((currentEntry.E() == 8) || (currentEntry.E() == 98) || (currentEntry.E() == 12)) ? this.t.L() : currentEntryLength;
            if (currentEntry.aj().Length > 0 && currentEntry.L())
            {
                if (!currentEntry.r())
                {
                    if (currentEntry.H())
                    {
                        currentEntry.B(crc.Pz());
                    }
                    // Traditional encryption adds its 12 byte header to the stored size.
                    compressedSize += encryptionHeader.Length;
                }
                else
                {
                    ZipAesEncryptStream aesStream = (ZipAesEncryptStream)juu;
                    juu = aesStream.Finish();
                    compressedSize += aesStream.GetBytesWritten();
                    currentEntry.B(0); // AES entries store a zero CRC
                }
            }
            else
            {
                currentEntry.B(crc.Pz());
            }
            currentEntry.u(currentEntryLength);
            currentEntry.s(compressedSize);
            totalBytesWritten += compressedSize;
            // The local header is 30 fixed bytes plus the name, the extra field and an optional 20
            // byte Zip64 block. Example: a 10 byte name with no extra field adds 40.
            totalBytesWritten += 30 + this.EncodeString(currentEntry.g()).Length + currentEntry.ad().Length
                    + (currentEntry.y() ? 20 : 0);
            this.WriteDataDescriptor();
            entries.Add(currentEntry); // Add to the list of entries
            currentEntry = null;
        }
        public void WriteDataDescriptor()
        {
            // Returns false when the sink cannot seek back, and a data descriptor is then written
            // instead.
            bool restored = juu.RestoreToPoint("descriptor");
            long compressedSize = currentEntry.t();
            currentEntryLength = currentEntry.F();

            if (currentEntry.H() || !restored)
            { // Write a data descriptor after the data
                if (restored)
                {
                    juu.Rewind();
                }
                F(134695760);
                F((int)currentEntry.d()); // CRC
                if (this.useZip64)
                { // Write 8-byte sizes
                    c(compressedSize);
                    c(currentEntryLength);
                }
                else
                { // write 4-byte sizes as usual
                    F((int)compressedSize);
                    F((int)currentEntryLength);
                }
                // The data descriptor is 16 bytes, or 24 bytes with 8 byte sizes.
                totalBytesWritten += 16;
                if (this.useZip64)
                {
                    totalBytesWritten += 8;
                }

                juu.FinishStream();
                currentEntry.yg(this.useZip64 ? 24 : 16);
            }
            else
            {
                if (restored)
                { // Rewrite the CRC and sizes in the local header
                    F((int)currentEntry.d());
                    if (!currentEntry.y())
                    {
                        F((int)compressedSize);
                        F((int)currentEntryLength);
                    }
                    else
                    { // is zip64
                        // Under Zip64 the 32-bit size fields hold 0xFFFFFFFF, and the real sizes
                        // go into the placeholder extra field.
                        F(-1);
                        F(-1);
                        // Goes back to the end of the data before looking up the Zip64 marker,
                        // then returns there again afterwards.
                        juu.Rewind();
                        juu.RestoreToPoint("zip64header");
                        B(1);
                        B(16);
                        c(currentEntryLength);
                        c(compressedSize);
                    }
                    juu.Rewind();
                }
            }
        }

        /// <summary>
        /// Writes some bytes to the current entry.
        /// </summary>
        public override void Write(byte[] data, int offset, int count)
        {
            if (currentEntry == null)
            {
                throw new MailException(199, "current entry is null");
            }
            // The CRC is computed on the plain data, except for encrypted entries that use the CRC
            // check byte, where it was set up front.
            if (currentEntry.aj().Length == 0 || currentEntry.H())
            {
                crc.fD(data, offset, count);
            }
            if (currentEntry.E() == 0)
            { // Store data in Zip uncompressed entry
                if (currentEntry.Q())
                { // If coding for PK ZipCrypto. Since incoming data is unprotected, we encrypt now.
                    for (int index = offset; index < (offset + count);)
                    {
                        // Stored entries are encrypted here byte by byte, in place. The caller's
                        // buffer is overwritten.
                        byte encrypted = (byte)(data[index] ^ e.A());
                        e.v(data[index]);
                        data[index++] = encrypted;
                    }
                }
                juu.Write(data, offset, count);
            }
            else if (currentEntry.E() == 12)
            {
                WriteChunked(data, offset, count);
            }
            else
            {
                base.Write(data, offset, count);
            }
            currentEntryLength += count;
        }

        private void WriteChunked(byte[] data, int offset, int count)
        {
            while (count > 0)
            {
                // Method 12 data goes to the compressor in chunks of at most 1000 bytes, with a
                // flush after each chunk.
                int chunk = (count < 1000) ? count : 1000;
                this.t.j(data, offset, chunk);
                this.t.fa(null, 0, 0);
                offset += chunk;
                count -= chunk;
            }
        }

        /// <summary>
        /// Used as a checksum sink, so any failure here is ignored and never reaches the archive
        /// output.
        /// </summary>
        public void WriteSilently(byte[] data, int offset, int count)
        {
            try
            {
                w(data, count);
            }
            catch (System.Exception)
            {
            }
        }
        //
        // Other utility methods
        //
        // Converts a string to a byte array according to the encoding specified in this archive.
        private byte[] EncodeString(string text)
        {
            try
            {
                // An empty encoding name uses the default conversion, and GetFlags then sets the
                // UTF-8 flag.
                if (encodingName.Equals(""))
                {
                    return StringUtilities.ToBytes(text);
                }
                else
                {
                    return StringUtilities.Encode(text, encodingName);
                }
            }
            catch (MailException)
            {
                throw new System.IO.IOException("Invalid encoding " + encodingName + ".");
            }
        }
        // Ensures that a provided entry has zip64 enabled or produces an error.
        private void EnsureZip64(IZipEntry entry)
        {
            // A value over the 32-bit limit is only allowed when both the entry and the archive
            // use Zip64.
            if (!entry.y())
            {
                throw new System.IO.IOException("Expected to be writing Zip64 format archive.");
            }
            if (!this.useZip64)
            {
                throw new System.IO.IOException("Expected to be writing Zip64 format archive.");
            }
        }
        public void WriteZip64EndOfCentralDirectory(int entryCount, int centralDirectorySize)
        {
            F(101075792); // zip64 end of central directory record signature
            // The record size is 44, which excludes the signature and this size field itself.
            c(44); // record size
            B(45); // version made by
            B(45); // version needed
            c(0); // disk numbers
            c(entryCount); // entries on this disk
            c(entryCount); // total number of entries
            c(centralDirectorySize); // size of the central directory
            c(totalBytesWritten); // offset of the central directory
            F(117853008); // zip64 end of central directory locator
            F(0); // disk with the zip64 record
            // The locator points at the Zip64 record, which follows the central directory.
            c(totalBytesWritten + centralDirectorySize); // offset of the zip64 record
            F(1); // total number of disks
        }

        public override void WriteCentralDirectory()
        {
            // entries is set to null once the directory has been written, so repeated calls do
            // nothing.
            if (entries == null)
            {
                return;
            }
            if (currentEntry != null)
            {
                CloseEntry();
            }

            byte[] commentBytes = this.EncodeString(comment);
            int centralSize = 0;

            for (int index = 0; index < entries.Size(); index++)
            {
                IZipEntry entry = (IZipEntry)entries.Get(index);
                int zip64Length = 0;
                int save = entry.j() & 0xFFFF;
                F(33639248); // central file header signature
                B(entry.aw());
                B(entry.aw());
                B(GetFlags(entry));
                B((short)save);
                F(entry.my()); // time and date
                F((int)entry.d());
                long compressedSize = entry.t();
                if (compressedSize > ZipConstants2.MaxZip32Value)
                {
                    EnsureZip64(entry);
                    // 0xFFFFFFFF in a 32-bit field means the real value is in the Zip64 extra
                    // field.
                    F(-1);
                    zip64Length += 8;
                }
                else
                {
                    F((int)compressedSize);
                }
                long uncompressedSize = entry.F();
                if (uncompressedSize > ZipConstants2.MaxZip32Value)
                {
                    EnsureZip64(entry);
                    F(-1);
                    zip64Length += 8;
                }
                else
                {
                    F((int)uncompressedSize);
                }
                long headerOffset = entry.aF();
                if (headerOffset > ZipConstants2.MaxZip32Value)
                {
                    EnsureZip64(entry);
                    zip64Length += 8;
                }
                if (zip64Length > 0)
                {
                    // The extra field adds a 4 byte header: a 2 byte ID and a 2 byte size.
                    // Example: both sizes too large gives 8 + 8 + 4 = 20.
                    zip64Length += 4; // header of the zip64 extra field
                }

                byte[] attrs = EncodeString(entry.g());

                B(attrs.Length);

                byte[] extra = entry.ad();
                B(extra.Length + zip64Length);

                byte[] cmtb = EncodeString(entry.ar());

                B(cmtb.Length);
                B(0); // disk number
                B(entry.aL() ? 1 : 0);
                // A name ending in "/" must carry the directory attribute bit 0x10.
                if (entry.g().EndsWith("/") && ((entry.at() & 0x10) == 0))
                {
                    throw new System.IO.IOException("Mismatch in directory attribute.");
                }
                F(entry.at());
                if (headerOffset > ZipConstants2.MaxZip32Value)
                {
                    F(-1);
                }
                else
                {
                    F((int)headerOffset);
                }

                juu.Write(attrs, 0, attrs.Length);
                if (zip64Length > 0)
                {
                    B(1);
                    B(zip64Length - 4);
                    // The Zip64 values are written in order: uncompressed size, compressed size,
                    // then header offset. Only the values that overflowed are included.
                    if (uncompressedSize > ZipConstants2.MaxZip32Value)
                    {
                        c(uncompressedSize);
                    }
                    if (compressedSize > ZipConstants2.MaxZip32Value)
                    {
                        c(compressedSize);
                    }
                    if (headerOffset > ZipConstants2.MaxZip32Value)
                    {
                        c(headerOffset);
                    }
                }
                juu.Write(extra, 0, extra.Length);
                juu.Write(cmtb, 0, cmtb.Length);

                // Each central header is 46 fixed bytes plus its variable parts.
                centralSize += 46 + attrs.Length + zip64Length + extra.Length + cmtb.Length;
            }
            if (useZip64 || totalBytesWritten > ZipConstants2.LargeFileThreshold)
            {
                WriteZip64EndOfCentralDirectory(entries.Size(), centralSize);
            }
            F(101010256); // end of central directory signature
            B(0); // Disk number
            B(0); // Disk with central directory
            // At 65534 entries or more, both counts are written as 0xFFFF.
            int size = entries.Size() >= 65534 ? -1 : entries.Size();

            B((short)size); // Number of entries this disk
            B((short)size); // Number of entries overall
            F((int)centralSize);
            int centralOffset = totalBytesWritten > ZipConstants2.LargeFileThreshold ? -1 : (int)totalBytesWritten;
            F(centralOffset);
            B(commentBytes.Length);
            juu.Write(commentBytes, 0, commentBytes.Length);
            juu.FinishStream();
            // Marks the archive as finished, so PutNextEntry throws afterwards.
            entries = null;
        }

        public override void CloseArchive()
        {
            try
            {
                WriteCentralDirectory();
            }
            finally
            {
                // The sink is closed even if writing the directory fails.
                juu.Close();
            }
        }
    }
}
