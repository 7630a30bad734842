using System.IO;

namespace App.Messaging
{
	/// <summary>A stream reading a file.</summary>
	internal class FileContentStream : ByteStream2
	{
		public FileContentStream(string path) : base(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
		{
		}
	}
}
