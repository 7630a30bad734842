/*
 * A sealed ArchiveEntry that adds nothing and only forwards its empty, name, name-and-text and
 * name-and-stream constructors to the base.
 */
using App.Messaging;

namespace App.Messaging {
	internal sealed class ArchiveEntry2 : ArchiveEntry
	{
		public ArchiveEntry2()
		{
		}

		public ArchiveEntry2(string name) : base(name)
		{
		}

		public ArchiveEntry2(string name, string text) : base(name, text)
		{
		}

		public ArchiveEntry2(string name, ByteStream2 stream) : base(name, stream)
		{
		}
	}
}
