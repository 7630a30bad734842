namespace App.Messaging
{
	/// <summary>
	/// Concrete archive entry type that this component creates for its list.
	/// </summary>
	internal sealed class FileEntry2 : ArchiveEntry
	{
		/// <summary>
		/// Create empty extended file info object
		/// </summary>
		public FileEntry2()
		{
		}

		public FileEntry2(string Name) : base(Name)
		{
		}

		public FileEntry2(string Name, string ShortName) : base(Name, ShortName)
		{
		}

		public FileEntry2(string Name, ByteStream2 DiskFile) : base(Name, DiskFile)
		{
		}
	}
}
