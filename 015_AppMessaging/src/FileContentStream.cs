using System.IO;

namespace App.Messaging
{
	/// <summary>
	/// Reads a file from its start; opening a missing file throws FileNotFoundException.
	/// </summary>
	internal class FileContentStream : ByteStream2
	{
		public FileContentStream(string path) : base(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
		{
		}

		public FileContentStream(CommandDetector file) : this(file.GetPath())
		{
		}
	}
}
