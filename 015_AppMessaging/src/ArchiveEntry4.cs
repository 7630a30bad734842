namespace App.Messaging
{
    /// <summary>
    /// JAREntry is used to describe the characteristics of files contained in an
    /// JAR archive, allowing for visual representation of the archived files and
    /// more intelligent decompression of files within the archive.
    /// </summary>
    sealed class ArchiveEntry4 : IEntryMetadata
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public ArchiveEntry4()
        {
        }

        public ArchiveEntry4(string name) : base(name)
        {
        }

        public ArchiveEntry4(string name, string fileName) : base(name, fileName)
        {
        }

        public ArchiveEntry4(string name, ByteStream stream) : base(name, stream)
        {
        }
    }
}
