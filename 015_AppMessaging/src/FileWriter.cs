using System.IO;

namespace App.Messaging
{
	/// <summary>A stream writing a file, replacing it or appending to it.</summary>
	internal class FileWriter : ByteStream2
	{
		public FileWriter(string path) : this(path, false)
		{
		}

		public FileWriter(string path, bool append) : base(new FileStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.Read))
		{
		}
	}
}
