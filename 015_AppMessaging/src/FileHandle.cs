using System;
using System.IO;

namespace App.Messaging
{
	/// <summary>
	/// A file or directory path in the manner of java.io.File: existence (i, Exists), kind (mO is
	/// a directory), length (a, Length), last write time (y, milliseconds since 1970), delete (O,
	/// Delete), rename (E, RenameTo), directories (mt) and temporary files; the statics open
	/// streams.
	/// </summary>
	internal sealed class FileHandle
	{
		/// <summary>
		/// The separator between path parts.
		/// </summary>
		public static readonly char h = Path.DirectorySeparatorChar;

		public static readonly string U = Path.DirectorySeparatorChar.ToString();

		private readonly string path;

		public FileHandle(string path)
		{
			this.path = path;
		}

		public FileHandle(string parent, string child)
		{
			path = string.IsNullOrEmpty(parent) ? child : Path.Combine(parent, child);
		}

		public static FileHandle r(string path)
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
		public static ByteStream c(string path, FileMode mode, FileAccess access, FileShare share)
		{
			return new ByteStream(new FileStream(path, mode, access, share));
		}

		/// <summary>
		/// A new empty file named prefix, some digits and suffix (".tmp" when null) in the
		/// temporary directory.
		/// </summary>
		public static FileHandle E(string prefix, string suffix)
		{
			return B(prefix, suffix, new FileHandle(Path.GetTempPath()));
		}

		public static FileHandle CreateTempFile(string prefix, string suffix)
		{
			return E(prefix, suffix);
		}

		public static FileHandle CreateTemp(string prefix, string suffix)
		{
			return E(prefix, suffix);
		}

		public static FileHandle B(string prefix, string suffix, FileHandle directory)
		{
			Random random = new Random();
			while (true)
			{
				FileHandle file = new FileHandle(directory.path, prefix + random.Next(100000000) + (suffix ?? ".tmp"));
				if (file.mj())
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

		public string mi()
		{
			return GetAbsolutePath();
		}

		public string mv()
		{
			return GetAbsolutePath();
		}

		public string N()
		{
			return GetAbsolutePath();
		}

		/// <summary>
		/// The last part of the path.
		/// </summary>
		public string GetFileName()
		{
			return Path.GetFileName(path.TrimEnd('/', '\\'));
		}

		public string v()
		{
			return GetFileName();
		}

		public bool i()
		{
			return File.Exists(path) || Directory.Exists(path);
		}

		public bool Exists()
		{
			return i();
		}

		public bool mO()
		{
			return Directory.Exists(path);
		}

		/// <summary>
		/// The length in bytes; 0 for a directory or a missing file.
		/// </summary>
		public long a
		{
			get { return File.Exists(path) ? new FileInfo(path).Length : 0L; }
		}

		public long Length
		{
			get { return a; }
		}

		/// <summary>
		/// The last write time in milliseconds since 1970 (UTC); 0 for a missing file.
		/// </summary>
		public long y()
		{
			if (!i())
			{
				return 0L;
			}
			DateTime written = mO() ? Directory.GetLastWriteTimeUtc(path) : File.GetLastWriteTimeUtc(path);
			return (long)(written - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
		}

		public long LastModified()
		{
			return y();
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

		public bool O()
		{
			return Delete();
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

		public bool E(FileHandle target)
		{
			return RenameTo(target);
		}

		/// <summary>
		/// Creates the directory and any missing parents; true when it exists afterwards.
		/// </summary>
		public bool mt()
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
			return mO();
		}

		/// <summary>
		/// Creates the file empty when it does not exist yet; false when it existed or could not be
		/// made.
		/// </summary>
		public bool mj()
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
