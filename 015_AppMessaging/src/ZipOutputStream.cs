namespace App.Messaging
{
    /// <summary>
    /// A stream that writes Zip format data
    /// </summary>
    internal sealed class ZipOutputStream : IZipEntryWriter
    { // Zip output stream
        /// <summary>
        /// All calls are passed on to the archive writer. This class adds no state of its own.
        /// </summary>
        private ZipArchiveWriter archive;
        public void AddEntries(IZipEntry[] entries)
        {
            archive.AddEntries(entries);
        }
        public void SetUseZip64(bool value)
        { // Forces Zip64 extensions
            archive.SetUseZip64(value);
        }
        public void SetArchiveOffset(long offset)
        {
            archive.SetArchiveBaseOffset(offset);
        }
        public void SetCompressionLevel(int level)
        { // Sets the compression level
            archive.x(level);
        }
        public void SetLeaveOpen(bool value)
        {
            // Controls whether closing the archive also closes the stream underneath.
            archive.juu.SetCloseUnderlying(value);
        }
        // Creates an Archive stream based upon a file source.
        public ZipOutputStream(FileSourceBase source, IZipOptions options, string encoding)
        {
            // A file output supports restore points, which RestoreArchive needs.
            archive = new ZipArchiveWriter(new ZipFileOutput(source), options, encoding);
        }
        // Creates an Archive stream based upon an output stream.
        public ZipOutputStream(ByteStream2 output, IZipOptions options, string encoding)
        {
            // A stream output without a checksum sink can only patch headers when the stream can
            // seek.
            archive = new ZipArchiveWriter((ZipWriteSink)new ZipBufferedOutput(output, null), options, encoding);
        }
        // Opens a new zip entry
        public void PutNextEntry(IZipEntry entry)
        {
            archive.PutNextEntry(entry);
        }
        public void WriteDescriptor()
        {
            // Normally called by CloseEntry. Calling it again rewrites or appends the descriptor
            // for the current entry.
            archive.WriteDataDescriptor();
        }
        public void CloseEntry()
        {
            archive.CloseEntry();
        }
        public void Write(byte[] data, int offset, int count)
        {
            archive.Write(data, offset, count);
        } // Writes a byte array to the current entry.
        public void WriteByte(int value)
        {
            byte[] single = new byte[1];
            single[0] = (byte)value;
            this.Write(single, 0, 1);
        }
        public void Finish()
        {
            // Writes the central directory but leaves the output open.
            archive.WriteCentralDirectory();
        }
        public void Close()
        {
            archive.CloseArchive();
        }
        public void SetComment(string comment)
        {
            archive.SetComment(comment);
        }
        /// <summary>
        /// Opens a marker in the output stream used to restore the archive later.
        /// </summary>
        public void MarkRestorePoint()
        {
            archive.MarkRestorePoint();
        }
        /// <summary>
        /// Restores the output stream to the most recent restore point
        /// </summary>
        public void RestoreArchive()
        {
            archive.RestoreArchive();
        }
    }
}
