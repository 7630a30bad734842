using System;
using System.IO;

namespace App.Messaging
{
	/// <summary>
	/// A file or directory path in the manner of java.io.File: Exists, IsDirectory, Length,
	/// LastModified (milliseconds since 1970), Delete, RenameTo, MakeDirectories and temporary files;
	/// the statics open streams.
	/// </summary>
	internal sealed class FileHandle
	{
		/// <summary>
		/// The separator between path parts.
		/// </summary>
		public static readonly char SeparatorChar = Path.DirectorySeparatorChar;

		public static readonly string Separator = Path.DirectorySeparatorChar.ToString();

		private readonly string path;

		public FileHandle(string path)
		{
			this.path = path;
		}

		public FileHandle(string parent, string child)
		{
			path = string.IsNullOrEmpty(parent) ? child : Path.Combine(parent, child);
		}

		public static FileHandle FromPath(string path)
		{
			return new FileHandle(path);
		}

		public static Stream Open(string path, FileMode mode, FileAccess access, FileShare share)
		{
			return new FileStream(path, mode, access, share);
		}

		/// <summary>
		/// The file opened as a byte stream.
		/// </summary>
		public static ByteStream OpenByteStream(string path, FileMode mode, FileAccess access, FileShare share)
		{
			return new ByteStream(new FileStream(path, mode, access, share));
		}

		/// <summary>
		/// A new empty file named prefix, some digits and suffix (".tmp" when null) in the
		/// temporary directory.
		/// </summary>
		public static FileHandle CreateTempFile(string prefix, string suffix)
		{
			return CreateTempFile(prefix, suffix, new FileHandle(Path.GetTempPath()));
		}

		public static FileHandle CreateTempFile(string prefix, string suffix, FileHandle directory)
		{
			Random random = new Random();
			while (true)
			{
				FileHandle file = new FileHandle(directory.path, prefix + random.Next(100000000) + (suffix ?? ".tmp"));
				if (file.CreateNewFile())
				{
					return file;
				}
			}
		}

		public string GetPath()
		{
			return path;
		}

		public string GetAbsolutePath()
		{
			return Path.GetFullPath(path);
		}

		/// <summary>
		/// The last part of the path.
		/// </summary>
		public string GetFileName()
		{
			return Path.GetFileName(path.TrimEnd('/', '\\'));
		}

		public bool Exists()
		{
			return File.Exists(path) || Directory.Exists(path);
		}

		public bool IsDirectory()
		{
			return Directory.Exists(path);
		}

		/// <summary>
		/// The length in bytes; 0 for a directory or a missing file.
		/// </summary>
		public long Length
		{
			get { return File.Exists(path) ? new FileInfo(path).Length : 0L; }
		}

		/// <summary>
		/// The last write time in milliseconds since 1970 (UTC); 0 for a missing file.
		/// </summary>
		public long LastModified()
		{
			if (!Exists())
			{
				return 0L;
			}
			DateTime written = IsDirectory() ? Directory.GetLastWriteTimeUtc(path) : File.GetLastWriteTimeUtc(path);
			return (long)(written - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
		}

		/// <summary>
		/// Deletes the file or empty directory; false when nothing was deleted.
		/// </summary>
		public bool Delete()
		{
			try
			{
				if (File.Exists(path))
				{
					File.Delete(path);
					return true;
				}
				if (Directory.Exists(path))
				{
					Directory.Delete(path);
					return true;
				}
			}
			catch (IOException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}
			return false;
		}

		/// <summary>
		/// Moves the file or directory to target's path; false when that fails.
		/// </summary>
		public bool RenameTo(FileHandle target)
		{
			try
			{
				if (Directory.Exists(path))
				{
					Directory.Move(path, target.path);
				}
				else
				{
					File.Move(path, target.path);
				}
				return true;
			}
			catch (IOException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}
			return false;
		}

		/// <summary>
		/// Creates the directory and any missing parents; true when it exists afterwards.
		/// </summary>
		public bool MakeDirectories()
		{
			try
			{
				Directory.CreateDirectory(path);
			}
			catch (IOException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}
			return IsDirectory();
		}

		/// <summary>
		/// Creates the file empty when it does not exist yet; false when it existed or could not be
		/// made.
		/// </summary>
		public bool CreateNewFile()
		{
			try
			{
				using (new FileStream(path, FileMode.CreateNew, FileAccess.Write))
				{
				}
				return true;
			}
			catch (IOException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}
			return false;
		}
	}
}
