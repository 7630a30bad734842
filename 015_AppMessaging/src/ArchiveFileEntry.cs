namespace App.Messaging
{
    /// <summary>
    /// Describes a file contained in an archive.
    /// </summary>
    sealed class ArchiveFileEntry : IEntryMetadata
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public ArchiveFileEntry()
        {
        }

        /// <summary>
        /// Constructs an entry with a name. </summary>
        /// <param name="name">
        ///          the name. </param>
        public ArchiveFileEntry(string name) : base(name)
        {
        }

        /// <summary>
        /// Constructs an entry with a name and a file. </summary>
        /// <param name="name">
        ///          the name. </param>
        /// <param name="fileName">
        ///          the file. </param>
        public ArchiveFileEntry(string name, string fileName) : base(name, fileName)
        {
        }

        /// <summary>
        /// Constructs an entry with a name and a stream. </summary>
        /// <param name="name">
        ///          the name. </param>
        /// <param name="stream">
        ///          the input stream. </param>
        public ArchiveFileEntry(string name, ByteStream stream) : base(name, stream)
        {
        }
    }
}
