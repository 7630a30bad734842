/*
 * Wraps one file-system path in a FileInfo kept in a lookup state, and exposes existence checks,
 * deletion, size, timestamps, attributes, directory creation and child listings for that path. The
 * constructor fills the state once. An empty path, or a FileInfo failure, leaves TargetFile null
 * and stores a FileNotFoundException, which GetFullName and TryCreateNew throw later. Many
 * operations first call Exists, a directory test, to choose between Directory members and FileInfo
 * members. Timestamps cross the class boundary as UnixTime millisecond values.
 */
using System;
using System.Collections;
using System.IO;
using Microsoft.VisualBasic.CompilerServices;

namespace DataAccess
{
internal sealed class FileLocator
{
	/// <summary>
	/// FileName keeps the raw constructor argument. TargetFile is null when the path was rejected,
	/// and MissingFileError then holds the error to throw.
	/// </summary>
	private FunctionPredicate.FileLookupState state;

	internal FileLocator(string path)
	{
		this.state = new FunctionPredicate.FileLookupState();
		this.state.FileName = path;
		// Under VB string semantics, a null path compares equal to "", so null also lands in this
		// branch.
		if (Operators.CompareString(path, "", false) == 0)
		{
			this.state.TargetFile = null;
			this.state.MissingFileError = new FileNotFoundException("Can't have null path");
			return;
		}
		try
		{
			// FileInfo throws on malformed paths. The catch turns that into a stored error instead
			// of failing construction.
			this.state.TargetFile = new FileInfo(path);
		}
		catch (Exception ex)
		{
			this.state.TargetFile = null;
			this.state.MissingFileError = new FileNotFoundException("Couldn't create file with path " + path + ": " + ex.ToString());
		}
	}

	internal FileLocator(string directory, string fileName) : this(FileLocator.CombinePath(directory, fileName))
	{
	}

	private static string CombinePath(string directory, string fileName)
	{
		// Only two empty parts give "", which the main constructor rejects. For example, ("",
		// "a.txt") goes through Path.Combine and yields "a.txt".
		if (Operators.CompareString(directory, "", false) == 0 && Operators.CompareString(fileName, "", false) == 0)
		{
			return "";
		}
		return Path.Combine(directory, fileName);
	}

	internal string GetPath()
	{
		string result;
		// Returns only the last segment, e.g. "/data/a.txt" gives "a.txt", or "" for a rejected
		// path.
		if (this.state.TargetFile == null)
		{
			result = "";
		}
		else
		{
			result = this.state.TargetFile.Name;
		}
		return result;
	}

	public string GetName()
	{
		return this.state.TargetFile.FullName;
	}

	internal bool HasFile()
	{
		bool result;
		// FileInfo.Exists is false for directories, so a negative answer falls back to the
		// directory test.
		if (this.state.TargetFile == null)
		{
			result = false;
		}
		else if (this.state.TargetFile.Exists)
		{
			result = true;
		}
		else
		{
			result = this.Exists();
		}
		return result;
	}

	internal bool TryDelete()
	{
		bool result;
		try
		{
			// Directory.Delete without a recursive flag removes only an empty directory. Any
			// exception, including one from a rejected path, becomes false.
			if (this.Exists())
			{
				Directory.Delete(this.state.TargetFile.FullName);
			}
			else
			{
				this.state.TargetFile.Delete();
			}
			result = true;
		}
		catch (Exception ex)
		{
			result = false;
		}
		return result;
	}

	internal long Size()
	{
		long result;
		try
		{
			// FileInfo.Length throws for a missing file or a directory, so both report 0.
			result = this.state.TargetFile.Length;
		}
		catch (Exception ex)
		{
			result = 0L;
		}
		return result;
	}

	internal long CreationTicks()
	{
		return UnixTime.TicksToUnixMs(this.state.TargetFile.CreationTimeUtc.Ticks);
	}

	internal long LastWriteTicks()
	{
		return UnixTime.TicksToUnixMs(this.state.TargetFile.LastWriteTimeUtc.Ticks);
	}

	internal long LastAccessTicks()
	{
		return UnixTime.TicksToUnixMs(this.state.TargetFile.LastAccessTimeUtc.Ticks);
	}

	internal bool TrySetCreationTime(long time)
	{
		bool result;
		try
		{
			// The millisecond value is turned back into ticks for a DateTime. Directories need
			// DirectoryInfo. Only IOException becomes false; other exceptions, such as an
			// out-of-range tick count, propagate.
			if (this.Exists())
			{
				new DirectoryInfo(this.state.TargetFile.FullName).CreationTimeUtc = new DateTime(UnixTime.UnixMsToTicks(time));
			}
			else
			{
				this.state.TargetFile.CreationTimeUtc = new DateTime(UnixTime.UnixMsToTicks(time));
			}
			result = true;
		}
		catch (IOException ex)
		{
			result = false;
		}
		return result;
	}

	internal bool TrySetLastWriteTime(long time)
	{
		bool result;
		try
		{
			// Same directory/file split and error handling as TrySetCreationTime.
			if (this.Exists())
			{
				new DirectoryInfo(this.state.TargetFile.FullName).LastWriteTimeUtc = new DateTime(UnixTime.UnixMsToTicks(time));
			}
			else
			{
				this.state.TargetFile.LastWriteTimeUtc = new DateTime(UnixTime.UnixMsToTicks(time));
			}
			result = true;
		}
		catch (IOException ex)
		{
			result = false;
		}
		return result;
	}

	internal bool TrySetLastAccessTime(long time)
	{
		bool result;
		try
		{
			// Same directory/file split and error handling as TrySetCreationTime.
			if (this.Exists())
			{
				new DirectoryInfo(this.state.TargetFile.FullName).LastAccessTimeUtc = new DateTime(UnixTime.UnixMsToTicks(time));
			}
			else
			{
				this.state.TargetFile.LastAccessTimeUtc = new DateTime(UnixTime.UnixMsToTicks(time));
			}
			result = true;
		}
		catch (IOException ex)
		{
			result = false;
		}
		return result;
	}

	private static string GetDefaultName()
	{
		return Conversions.ToString(DeleteOperator.GetTempOrUserName(678, 'ˣ'));
	}

	internal static FileLocator OpenDefault(string directory, string fileName)
	{
		return new FileLocator(FileLocator.GetDefaultName());
	}

	internal static FileLocator Combine(string directory, string fileName, FileLocator parent)
	{
		// GetFullName throws if the parent was rejected. A separator is added unless the parent is
		// the bare root, so "/" stays "/" and "/tmp" becomes "/tmp/".
		string path = parent.GetFullName();
		if (Operators.CompareString(path, new string(Path.DirectorySeparatorChar, 1), false) != 0)
		{
			path = path + Path.DirectorySeparatorChar;
		}
		path = path + FileLocator.GetRandomName();
		return new FileLocator(path);
	}

	private static string GetRandomName()
	{
		return Conversions.ToString(nsoftware.IPWorksEncrypt.DefaultEHashEvents.BuildRandomToken(590, 597));
	}

	internal static FileLocator FromPath(string directory)
	{
		string text;
		// A null or empty directory uses the GetTempOrUserName result alone. Otherwise the token
		// is placed under directory via Path.Combine.
		if (string.IsNullOrEmpty(directory))
		{
			text = DeleteOperator.GetTempOrUserName(955, 'Ͼ');
		}
		else
		{
			text = Path.Combine(directory, nsoftware.IPWorksEncrypt.DefaultEHashEvents.BuildRandomToken(587, 592));
		}
		return new FileLocator(text);
	}

	public static string Separator()
	{
		return Path.DirectorySeparatorChar.ToString();
	}

	internal bool TryCreateNew()
	{
		// Throwing here, rather than returning false, lets callers tell bad input from an existing
		// file.
		if (this.state.TargetFile == null)
		{
			throw this.state.MissingFileError;
		}
		if (this.state.TargetFile.Exists)
		{
			return false;
		}
		bool result;
		try
		{
			// CreateNew fails if the file appeared after the Exists check. The stream is closed at
			// once, leaving an empty file.
			FileStream stream = new FileStream(this.state.TargetFile.FullName, FileMode.CreateNew);
			stream.Close();
			result = true;
		}
		catch (IOException)
		{
			// Refresh drops cached state. If the file now exists, another creator won and the
			// result is false; otherwise the IOException is rethrown.
			this.state.TargetFile.Refresh();
			if (!this.state.TargetFile.Exists)
			{
				throw;
			}
			result = false;
		}
		return result;
	}

	internal bool TryCopyTo(FileLocator target)
	{
		bool result;
		try
		{
			// Because overwrite is false, an existing target yields false, as do a missing source
			// and a rejected path on either side.
			this.state.TargetFile.CopyTo(target.GetFullName(), false);
			result = true;
		}
		catch (Exception ex)
		{
			result = false;
		}
		return result;
	}

	internal string GetFullName()
	{
		if (this.state.TargetFile == null)
		{
			throw this.state.MissingFileError;
		}
		return this.state.TargetFile.FullName;
	}

	internal FileLocator Clone()
	{
		// Builds a separate state and FileInfo from the full path. A rejected path throws the
		// stored error.
		return new FileLocator(this.GetFullName());
	}

	internal string GetDirectory()
	{
		string result;
		if (this.state.TargetFile == null)
		{
			// Without a FileInfo, the string the main constructor received is returned, which may
			// be empty or null.
			result = this.state.FileName;
		}
		else
		{
			result = this.state.TargetFile.FullName;
		}
		return result;
	}

	internal bool Exists()
	{
		bool result;
		if (this.state.TargetFile == null)
		{
			result = false;
		}
		else
		{
			// Only an existing directory gives true; a regular file gives false.
			result = Directory.Exists(this.state.TargetFile.FullName);
		}
		return result;
	}

	internal bool IsHidden()
	{
		bool result;
		if (this.state.TargetFile == null)
		{
			result = false;
		}
		else if ((this.state.TargetFile.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
		{
			result = true;
		}
		else
		{
			result = false;
		}
		return result;
	}

	internal bool IsReadOnly()
	{
		bool result;
		if (this.state.TargetFile == null)
		{
			result = false;
		}
		else if ((this.state.TargetFile.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
		{
			result = false;
		}
		else
		{
			result = true;
		}
		return result;
	}

	internal bool TryEnsureDirectory()
	{
		// Treats the path as possibly naming a file, so EnsureDirectory may create only the
		// parent.
		return this.EnsureDirectory(false);
	}

	internal bool EnsureDirectory(bool isDirectory)
	{
		bool result;
		try
		{
			string fullPath = Path.GetFullPath(this.state.TargetFile.FullName);
			// A '.' anywhere in the full path marks it as a file. For example, /data/v1.2/logs
			// creates /data/v1.2/, while /data/logs is created itself.
			if (isDirectory || fullPath.IndexOf('.') < 0)
			{
				Directory.CreateDirectory(fullPath);
			}
			else
			{
				// Cuts off the final segment by the length of Name, keeping the trailing
				// separator. CreateDirectory also creates missing ancestors.
				fullPath = fullPath.Substring(0, fullPath.Length - this.state.TargetFile.Name.Length);
				Directory.CreateDirectory(fullPath);
			}
			result = true;
		}
		catch (Exception ex)
		{
			result = false;
		}
		return result;
	}

	internal string[] GetSegments()
	{
		string[] result;
		try
		{
			// Lists both files and subdirectories. A failure, such as a missing directory, yields
			// null rather than an empty array.
			string[] entries = Directory.GetFileSystemEntries(this.state.TargetFile.FullName);
			string[] names = new string[entries.Length];
			for (int index = 0; index < names.Length; index++)
			{
				names[index] = StringDecoder.CopyString(entries[index]);
				// Cutting after the last '/' and then the last '\\' leaves the bare entry name in
				// either path style, e.g. "C:\\d\\a.txt" gives "a.txt".
				int slash = names[index].LastIndexOf('/');
				names[index] = names[index].Substring(slash + 1);
				int backslash = names[index].LastIndexOf('\\');
				names[index] = names[index].Substring(backslash + 1);
			}
			result = names;
		}
		catch (Exception ex)
		{
			result = null;
		}
		return result;
	}

	internal string[] FilterSegments(IOwnershipCheck check)
	{
		string[] result;
		try
		{
			string[] entries = Directory.GetFileSystemEntries(this.state.TargetFile.FullName);
			ArrayList arrayList = new ArrayList();
			for (int index = 0; index < entries.Length; index++)
			{
				string text = StringDecoder.CopyString(entries[index]);
				int slash = text.LastIndexOf('/');
				text = text.Substring(slash + 1);
				int backslash = text.LastIndexOf('\\');
				text = text.Substring(backslash + 1);
				// The check gets this locator and the bare name. Accepted names keep listing
				// order, and an exception from the check makes the whole result null.
				if (check.CheckOwnership(this, text))
				{
					arrayList.Add(text);
				}
			}
			string[] names = new string[arrayList.Count];
			for (int index = 0; index < names.Length; index++)
			{
				names[index] = (string)arrayList[index];
			}
			result = names;
		}
		catch (Exception ex)
		{
			result = null;
		}
		return result;
	}

	internal static char DirectorySeparatorChar()
	{
		return Path.DirectorySeparatorChar;
	}

	internal static Stream OpenStream(string path, FileMode mode, FileAccess access, FileShare share)
	{
		// The caller owns the returned stream and must dispose it.
		return new FileStream(path, mode, access, share);
	}

	/// <summary>
	/// Holds a ReadCursor reference and has no behavior of its own.
	/// </summary>
	internal sealed class Holder
	{
		internal ReadCursor Target;

		internal Holder()
		{
		}
	}
}
}
