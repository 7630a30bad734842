using System;
using System.Collections;
using System.IO;

namespace MelmeTro.core.j2cs
{
    /// <summary>
    /// A Java-style file path (java.io.File): the path is kept as given and the file system is
    /// asked on each call. Methods that change the file system report failure by returning false.
    /// </summary>
    public partial class JavaFile
    {
        public static readonly string separator = Path.DirectorySeparatorChar.ToString();

        private readonly string path;

        public JavaFile(string path)
        {
            this.path = path;
        }

        public JavaFile(string parent, string child)
        {
            this.path = parent == null ? child : Path.Combine(parent, child);
        }

        public static char getSeparatorChar()
        {
            return Path.DirectorySeparatorChar;
        }

        public static FileStream Open(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return new FileStream(path, mode, access, share);
        }

        public string GetPath()
        {
            return path;
        }

        public string getPath()
        {
            return path;
        }

        public string GetAbsolutePath()
        {
            return Path.GetFullPath(path);
        }

        public string GetCanonicalPath()
        {
            return Path.GetFullPath(path);
        }

        public string GetName()
        {
            return Path.GetFileName(path);
        }

        public string GetParent()
        {
            return Path.GetDirectoryName(path);
        }

        public bool Exists()
        {
            return File.Exists(path) || Directory.Exists(path);
        }

        public bool exists()
        {
            return Exists();
        }

        public bool IsFile()
        {
            return File.Exists(path);
        }

        public bool IsDirectory()
        {
            return Directory.Exists(path);
        }

        public bool isDirectory()
        {
            return IsDirectory();
        }

        /// <summary>
        /// The size of the file in bytes, or 0 when it does not exist.
        /// </summary>
        public long Length()
        {
            return File.Exists(path) ? new FileInfo(path).Length : 0L;
        }

        public long GetLength()
        {
            return Length();
        }

        /// <summary>
        /// The last write time in ticks, or 0 when the file does not exist.
        /// </summary>
        public long LastModified()
        {
            return Exists() ? File.GetLastWriteTime(path).Ticks : 0L;
        }

        /// <summary>
        /// Sets the last write time from ticks; false when the file cannot be changed.
        /// </summary>
        public bool SetLastModified(long ticks)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.SetLastWriteTime(path, new DateTime(ticks));
                    return true;
                }
                if (Directory.Exists(path))
                {
                    Directory.SetLastWriteTime(path, new DateTime(ticks));
                    return true;
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (ArgumentOutOfRangeException)
            {
            }
            return false;
        }

        public bool setLastModified(long ticks)
        {
            return SetLastModified(ticks);
        }

        /// <summary>
        /// Deletes the file, or the directory when it is empty.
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
                    Directory.Delete(path, false);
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

        public bool delete()
        {
            return Delete();
        }

        /// <summary>
        /// Creates the directory and any missing parents; false when it already exists or fails.
        /// </summary>
        public bool Mkdirs()
        {
            if (Exists())
            {
                return false;
            }
            try
            {
                Directory.CreateDirectory(path);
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

        public bool RenameTo(JavaFile destination)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Move(path, destination.path);
                    return true;
                }
                if (Directory.Exists(path))
                {
                    Directory.Move(path, destination.path);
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
        /// The names of the entries of this directory, or null when it is not a readable directory.
        /// </summary>
        public string[] List()
        {
            if (!Directory.Exists(path))
            {
                return null;
            }
            try
            {
                string[] entries = Directory.GetFileSystemEntries(path);
                for (int i = 0; i < entries.Length; i++)
                {
                    entries[i] = Path.GetFileName(entries[i]);
                }
                return entries;
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }

        public override string ToString()
        {
            return path;
        }
    }
}
