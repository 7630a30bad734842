using System;
using System.Collections.Generic;
using System.IO;

namespace App.Messaging
{
    /// <summary>
    /// A file or directory path and the file system operations on it. A missing file answers
    /// false, 0 or null rather than throwing.
    /// </summary>
    internal sealed class CommandDetector
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>The directory separator as text.</summary>
        public static readonly string PathSeparator = Path.DirectorySeparatorChar.ToString();

        public static readonly char SeparatorChar = Path.DirectorySeparatorChar;

        private readonly string path;

        public CommandDetector(string path)
        {
            this.path = path ?? "";
        }

        public CommandDetector(string parent, string name)
        {
            this.path = string.IsNullOrEmpty(parent) ? (name ?? "") : Path.Combine(parent, name ?? "");
        }

        /// <summary>A new empty file in the temporary folder, named with the prefix and the suffix as extension.</summary>
        public static CommandDetector CreateTempFile(string prefix, string suffix)
        {
            string name = Path.Combine(Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N") + "." + suffix);
            File.WriteAllBytes(name, new byte[0]);
            return new CommandDetector(name);
        }

        public static Stream OpenFile(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return new FileStream(path, mode, access, share);
        }

        // ---- names ----

        public string GetPath()
        {
            return this.path;
        }

        public string GetName()
        {
            return Path.GetFileName(this.path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        }

        /// <summary>The parent folder, null when the path has none.</summary>
        public string GetParent()
        {
            string full = this.path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string parent = Path.GetDirectoryName(full.Length == 0 ? this.path : full);
            return string.IsNullOrEmpty(parent) ? null : parent;
        }

        public string GetFullPath()
        {
            return Path.GetFullPath(this.path.Length == 0 ? "." : this.path);
        }

        public CommandDetector GetAbsoluteFile()
        {
            return new CommandDetector(GetFullPath());
        }

        public bool IsAbsolute()
        {
            return Path.IsPathRooted(this.path);
        }

        // ---- state ----

        public bool Exists()
        {
            return File.Exists(this.path) || Directory.Exists(this.path);
        }

        public bool IsFile()
        {
            return File.Exists(this.path);
        }

        public bool IsDirectory()
        {
            return Directory.Exists(this.path);
        }

        /// <summary>The size in bytes; 0 for a directory or a missing file.</summary>
        public long Length
        {
            get { return File.Exists(this.path) ? new FileInfo(this.path).Length : 0L; }
        }

        /// <summary>The last write time in milliseconds since 1970, 0 when the file is missing.</summary>
        public long GetLastModified()
        {
            if (!Exists())
            {
                return 0L;
            }
            return (File.GetLastWriteTimeUtc(this.path).Ticks - Epoch.Ticks) / TimeSpan.TicksPerMillisecond;
        }

        public bool SetLastModified(long milliseconds)
        {
            if (!Exists())
            {
                return false;
            }
            DateTime time = new DateTime(Epoch.Ticks + milliseconds * TimeSpan.TicksPerMillisecond, DateTimeKind.Utc);
            if (IsDirectory())
            {
                Directory.SetLastWriteTimeUtc(this.path, time);
            }
            else
            {
                File.SetLastWriteTimeUtc(this.path, time);
            }
            return true;
        }

        // ---- listing ----

        /// <summary>The names of the entries of the directory, null when this is no directory.</summary>
        public string[] ListFiles()
        {
            if (!IsDirectory())
            {
                return null;
            }
            List<string> names = new List<string>();
            foreach (string entry in Directory.GetFileSystemEntries(this.path))
            {
                names.Add(Path.GetFileName(entry));
            }
            return names.ToArray();
        }

        public string[] ListFiles(IMatcher filter)
        {
            string[] names = ListFiles();
            if (names == null || filter == null)
            {
                return names;
            }
            List<string> accepted = new List<string>();
            foreach (string name in names)
            {
                if (filter.Matches(this, name))
                {
                    accepted.Add(name);
                }
            }
            return accepted.ToArray();
        }

        // ---- changes ----

        /// <summary>Creates the directory with any missing parents; false when that fails.</summary>
        public bool CreateDirectories()
        {
            try
            {
                Directory.CreateDirectory(this.path);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>Deletes the file or the empty directory; false when nothing was deleted.</summary>
        public bool Delete()
        {
            try
            {
                if (File.Exists(this.path))
                {
                    File.Delete(this.path);
                    return true;
                }
                if (Directory.Exists(this.path))
                {
                    Directory.Delete(this.path);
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

        /// <summary>Renames the file or directory to the target path.</summary>
        public bool RenameTo(CommandDetector target)
        {
            try
            {
                if (File.Exists(this.path))
                {
                    File.Move(this.path, target.path);
                    return true;
                }
                if (Directory.Exists(this.path))
                {
                    Directory.Move(this.path, target.path);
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

        public override string ToString()
        {
            return this.path;
        }
    }
}
