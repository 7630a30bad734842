/*
 * Exposes a ZipArchiveWriter as a ByteStream2. Callers open an entry with PutNextEntry, write its
 * bytes and then call CloseEntry; Finish or Close writes the central directory.
 */
namespace App.Messaging
{
    /// <summary>
    /// A byte stream that writes Zip format data
    /// </summary>
    internal sealed class ZipWriteStream : ByteStream2, IZipEntryWriter
    {
        protected internal ZipArchiveWriter archive;
        public ZipWriteStream()
        {
        }
        public void SetArchiveOffset(long offset)
        {
            archive.SetArchiveBaseOffset(offset);
        }
        public ZipWriteStream(ByteStream2 output, IZipOptions options, string encoding, IZipChecksumSink checksumSink)
        {
            // A non-null checksum sink turns off restore marks in ZipBufferedOutput, so local
            // headers cannot be patched and a data descriptor follows each entry.
            archive = new ZipArchiveWriter((ZipWriteSink)new ZipBufferedOutput(output, checksumSink), options, encoding);
        }
        public ZipWriteStream(ByteStream2 output, string encoding, IZipChecksumSink checksumSink)
        {
            archive = new ZipArchiveWriter((ZipWriteSink)new ZipBufferedOutput(output, checksumSink), encoding);
        }
        public void SetUseZip64(bool value)
        {
            archive.SetUseZip64(value);
        }
        public void SetCompressionLevel(int level)
        {
            archive.x(level);
        }
        public void SetLeaveOpen(bool value)
        {
            // Passes the value unchanged to SetCloseUnderlying, where true lets Close close the
            // wrapped stream.
            archive.juu.SetCloseUnderlying(value);
        }
        public void PutNextEntry(IZipEntry entry)
        {
            archive.PutNextEntry(entry);
        }
        public void CloseEntry()
        {
            archive.CloseEntry();
        }
        public override void Write(byte[] data, int offset, int count)
        {
            archive.Write(data, offset, count);
        }
        public override void WriteByte(int value)
        {
            byte[] single = new byte[1];
            single[0] = (byte)value;
            this.Write(single, 0, 1);
        }
        public void Finish()
        {
            // After this the entry list is null, so another PutNextEntry throws, and a repeated
            // Finish or Close writes no second directory.
            archive.WriteCentralDirectory();
        }
        public override void Close()
        {
            archive.CloseArchive();
        }
        public void SetComment(string comment)
        {
            archive.SetComment(comment);
        }
    }
}
