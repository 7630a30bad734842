/*
 * Concrete entry type whose constructors only pass name, path or stream to the IEntryMetadata
 * base.
 */
namespace App.Messaging
{
	internal sealed class ArchiveEntry : IEntryMetadata
	{
		public ArchiveEntry()
		{
		}
		public ArchiveEntry(string name) : base(name)
		{
		}
		public ArchiveEntry(string name, string path) : base(name, path)
		{
		}
		public ArchiveEntry(string name, ByteStream stream) : base(name, stream)
		{
		}
	}
}
