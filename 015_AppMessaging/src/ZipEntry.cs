namespace App.Messaging
{
	/// <summary>
	/// One entry of a zip archive, as the archive writers (IArchiveWriter) take it and the zip
	/// reader (ZipFile) builds it from the central directory.
	/// </summary>
	internal class ZipEntry
	{
		private readonly string name;

		public ZipEntry(string name)
		{
			this.name = name;
		}

		public string GetName()
		{
			return name;
		}
	}
}
