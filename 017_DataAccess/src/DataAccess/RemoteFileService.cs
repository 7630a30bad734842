/*
 * Maps virtual file names to local paths and carries out file operations on them for one session.
 * Most public methods first pass their names through ToLocalPath, which turns absolute URIs into
 * local paths and then resolves the result against Session, the only state the class keeps. Open
 * and OpenWrite go through OpenStream, which reads flag characters from a mode string to choose
 * access, sharing and open behaviour. When a JavaFile call returns false, the class throws
 * MIRORELException instead of handing the false result back. ListFiles builds one ObjectMetadata
 * record per directory entry, holding its times, attributes and kind.
 */
using System;
using System.IO;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
	/// <summary>
	/// Maps virtual names to local paths and performs file operations for the session. Failures are
	/// reported as MIRORELException, not as false results.
	/// </summary>
	internal sealed class RemoteFileService : IFileServiceExtended, MIRORELFileService
	{
		/// <summary>
		/// Set only by the constructor and passed to ConfigParser.ResolveFilePath on every path
		/// resolution, so all operations of one instance resolve against the same session.
		/// </summary>
		internal FeedContext Session;

		public RemoteFileService(FeedContext session)
		{
			Session = session;
		}

		/// <summary>
		/// Access starts empty and each flag adds to it. For example, "r" gives Read access, Read
		/// sharing and Open; "w" gives Write access, no sharing and OpenOrCreate; "rw" gives
		/// ReadWrite access, Read sharing and OpenOrCreate.
		/// </summary>
		private Stream OpenStream(string virtualFileName, string mode, bool truncate)
		{
			FileAccess access = 0;
			FileShare share = FileShare.None;
			FileMode fileMode = FileMode.Open;

			if (Sha256Variant.IndexOfChar<string>(mode, 'r', 653, 763) >= 0)
			{
				access |= FileAccess.Read;
				share |= FileShare.Read;
			}
			if (Sha256Variant.IndexOfChar<string>(mode, 'w', 954, 972) >= 0)
			{
				access |= FileAccess.Write;
				fileMode = FileMode.OpenOrCreate;
			}
			// This check runs after the 'w' check, so for "w+" Append replaces OpenOrCreate while
			// Write access is kept.
			if (Sha256Variant.IndexOfChar<string>(mode, '+', 51, 69) >= 0)
			{
				fileMode = FileMode.Append;
			}
			// The 'f' flag creates the parent directory before opening. A parent that already
			// exists is accepted, and a failed Mkdirs throws.
			if (Sha256Variant.IndexOfChar<string>(mode, 'f', 432, 454) >= 0)
			{
				// The parent is taken from the resolved local path, not from the virtual name, so
				// it names the directory the stream will actually be opened in.
				string parent = new JavaFile(ToLocalPath(virtualFileName)).GetParent() as string;
				JavaFile parentDirectory = new JavaFile(parent);
				if (!parentDirectory.IsDirectory() && !parentDirectory.Mkdirs())
				{
					throw new MIRORELException(ReturnValueCommand.DecodeTableEntry(1079494390, 3, 1, 7L), DaemonDataSourceFactory.ResolveName('\u0011', 0, 1485127607, typeof(MultiPartExpression)));
				}
			}

			Stream stream = EvdeFen.Functions.EXPR.OpenFile<string>(ToLocalPath(virtualFileName), fileMode, access, share, 417, 475) as Stream;

			// Truncation needs both the truncate argument and a 'w' in the mode. With "r" and
			// truncate set to true, the existing content is left as it is.
			if (truncate && Sha256Variant.IndexOfChar<string>(mode, 'w', 648, 766) >= 0)
			{
				stream.SetLength(0L);
			}
			return stream;
		}

		/// <summary>
		/// Renames the resolved source to the resolved destination. A false result from RenameTo
		/// becomes an exception and is never returned.
		/// </summary>
		public void Move(string source, string destination)
		{
			JavaFile sourceFile = new JavaFile(ToLocalPath(source));
			bool moveFailed = !sourceFile.RenameTo(new JavaFile(ToLocalPath(destination)));
			if (moveFailed)
			{
				throw new MIRORELException(ReturnValueCommand.DecodeTableEntry(1079494389, 7, 2, 0L), ConnectionOption.DecodeString(1, 1116040108, 3));
			}
		}

		/// <summary>
		/// Deletes the resolved path and throws when Delete reports failure.
		/// </summary>
		public void Delete(string virtualFileName)
		{
			JavaFile file = new JavaFile(ToLocalPath(virtualFileName));
			if (!file.Delete())
			{
				throw new MIRORELException(ReturnValueCommand.DecodeTableEntry(1079494385, 26, 6, 6L), StringResolver.DecodeString(11L, null, 994165556, 8));
			}
		}

		/// <summary>
		/// Mkdirs is used, so missing ancestors are created as well. A false result throws the same
		/// exception that the 'f' flag in OpenStream throws.
		/// </summary>
		public void CreateDir(string virtualFileName)
		{
			JavaFile directory = new JavaFile(ToLocalPath(virtualFileName));
			if (!directory.Mkdirs())
			{
				throw new MIRORELException(ReturnValueCommand.DecodeTableEntry(1079494390, 3, 1, 7L), DaemonDataSourceFactory.ResolveName('\u0011', 0, 1485127607, typeof(MultiPartExpression)));
			}
		}

		/// <summary>
		/// Returns the name part of the resolved local path. Nothing checks whether the path
		/// exists.
		/// </summary>
		public string GetFileName(string virtualFileName)
		{
			JavaFile file = new JavaFile(ToLocalPath(virtualFileName));
			return file.GetName() as string;
		}

		public long GetLastModified(string virtualFileName)
		{
			JavaFile file = new JavaFile(ToLocalPath(virtualFileName));
			// A missing file throws here rather than returning a sentinel time.
			if (!file.Exists())
			{
				throw new MIRORELException(ReturnValueCommand.DecodeTableEntry(1079494385, 25, 6, 5L), MelmeTro.Formatters.toitalic.DecodeString(991531118, 'y', 4));
			}
			return file.LastModified();
		}

		public void WriteFileText(string source, string destination, string copyOption)
		{
			// Overwriting is allowed only when copyOption contains the decoded marker string;
			// otherwise File.Copy throws if the destination file already exists.
			bool overwrite = IndexEncoder.IndexOfSequence<string, string>(copyOption, MIMEPart.DecodeString(null, 0, '\u008D', 278968157), 756, 747) >= 0;

			source = ToLocalPath(source);
			destination = ToLocalPath(destination);

			// If the destination is an existing directory, a part of the source path chosen by
			// SelectPathPart is appended, so the copy goes inside that directory.
			if (EvdeFen.Sql.SqlTableMeta.DirectoryExists<string>(destination, 'Ư', 'Ƨ'))
			{
				destination = Path.Combine(destination, VersionedData.SelectPathPart<string>(source, 'ǃ', 'Ƌ'));
			}

			File.Copy(source, destination, overwrite);
		}

		public string ToLocalPath(string virtualFileName)
		{
			string path = virtualFileName;
			Uri uri = null;
			// Only absolute URIs are turned into local paths. If that conversion throws, the raw
			// name is kept and still goes through ResolveFilePath, so a bad URI never fails the call here.
			bool isUri = RecordStore.TryCreateUri<string>(virtualFileName, UriKind.Absolute, ref uri, 340, 'Ń');
			if (isUri)
			{
				try
				{
					path = new UrlUtil(virtualFileName).GetLocalPath();
				}
				catch (Exception)
				{
				}
			}
			return ConfigParser.ResolveFilePath(Session, path);
		}

		public Stream Open(string virtualFileName, string mode, bool truncate)
		{
			return OpenStream(virtualFileName, mode, truncate) as Stream;
		}

		public Stream OpenWrite(string virtualFileName, string mode, bool truncate)
		{
			return OpenStream(virtualFileName, mode, truncate) as Stream;
		}

		/// <summary>
		/// Renames the resolved source to the resolved destination, exactly as Move does, and
		/// throws if RenameTo returns false.
		/// </summary>
		public void ExecuteFile(string source, string destination, string option)
		{
			JavaFile sourceFile = new JavaFile(ToLocalPath(source));
			JavaFile destinationFile = new JavaFile(ToLocalPath(destination));
			if (!sourceFile.RenameTo(destinationFile))
			{
				throw new MIRORELException(ReturnValueCommand.DecodeTableEntry(1079494391, 3, 0, 5L), ConnectionOption.DecodeString(8, 1116040106, 5));
			}
		}

		/// <summary>
		/// Deletes the resolved file and throws if Delete returns false.
		/// </summary>
		public void CopyFile(string virtualFileName, string option)
		{
			JavaFile file = new JavaFile(ToLocalPath(virtualFileName));
			if (!file.Delete())
			{
				throw new MIRORELException(ReturnValueCommand.DecodeTableEntry(1079494385, 8, 6, 0L), StringResolver.DecodeString(7L, null, 994165564, 0));
			}
		}

		/// <summary>
		/// Returns at once if the path is already a directory. Otherwise it goes on only if the
		/// parent exists or the option contains the decoded marker, and then calls CreateDir. For
		/// example, for "a/b/c" where "a/b" exists, only "c" is created.
		/// </summary>
		public void MoveFile(string virtualFileName, string option)
		{
			JavaFile directory = new JavaFile(ToLocalPath(virtualFileName));
			if (directory.IsDirectory())
			{
				return;
			}

			string parent = directory.GetParent() as string;
			bool parentExists = false;
			// A name with no parent leaves parentExists false, so only the option marker lets such
			// a name through.
			if (parent != null)
			{
				parentExists = new JavaFile(parent).Exists();
			}

			bool createParents = IndexEncoder.IndexOfSequence<string, string>(option, MIMEPart.DecodeString(null, 7, '\u0098', 278968154), 411, 388) > -1;

			if (!(parentExists || createParents))
			{
				string message = ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.Formatters.toitalic.DecodeString(991553710, '^', 7), virtualFileName, ReturnValueCommand.DecodeTableEntry(1079458512, 25, 5, 8L), 'Å', 175) as string;
				throw new MIRORELException(TDS.Core.TDS_Token.DecodeCachedString(typeof(TokenTable), 6, 1094182724), message);
			}

			CreateDir(virtualFileName);
		}

		public ObjectMetadata[] ListFiles(string virtualFileName, string filter, string option)
		{
			JavaFile directory = new JavaFile(ToLocalPath(virtualFileName));
			object listing = null;

			// The option chooses between two filter types and an unfiltered listing. An option
			// that matches none of these leaves listing null.
			if (SmpSessionTable.KeysEqual<string, string>(option, nsoftware.IPWorks.ECertMgr.DecodeString(2, 0, 675264310), 'Ǻ', 'Ɣ'))
			{
				listing = directory.List(new SettingsFileFilter(filter));
			}
			else if (SmpSessionTable.KeysEqual<string, string>(option, ConnectionOption.DecodeString(5, 1116040191, 5), 'Ř', 'Ķ'))
			{
				listing = directory.List(new JavaFileFilter(filter));
			}
			else if (SmpSessionTable.KeysEqual<string, string>(option, StringResolver.DecodeString(7L, null, 994155797, 3), '{', '\u0015')
				|| SmpSessionTable.KeysEqual<string, string>(option, ResponseParser.DecodeStringAlternate(0, 333513042, 'B'), 'đ', 'ſ'))
			{
				listing = directory.List();
			}

			string[] names = listing as string[];
			// This covers both an unmatched option and a null result from List.
			if (names == null)
			{
				return null;
			}

			ObjectMetadata[] entries = new ObjectMetadata[names.Length];
			for (int index = 0; index < names.Length; index++)
			{
				entries[index] = new ObjectMetadata();
				entries[index].Catalog = names[index];

				// Each child is built from the resolved directory plus the entry name. Its
				// absolute path is stored in Owner and then reused to build the FileInfo.
				JavaFile file = new JavaFile(ToLocalPath(virtualFileName), names[index]);
				entries[index].Offset = file.LastModified();
				entries[index].Owner = file.GetAbsolutePath();
				FileInfo info = new FileInfo(entries[index].Owner);

				// Creation, last access and last write times are each formatted with their own
				// decoded format string and stored in Alias, Path and Comment.
				DateTime time = FormulaColumnNormalizer.GetCreationTime<FileSystemInfo>(info, 878, 859);
				entries[index].Alias = BasicCSVEvents.FormatDateTime<string>(ref time, DaemonDataSourceFactory.ResolveName('I', 4, 1485120649, typeof(EmptyFormulaRewriter)), 61, 116);

				time = CipherStream.GetLastAccessTime<FileSystemInfo>(info, 454, 410);
				entries[index].Path = BasicCSVEvents.FormatDateTime<string>(ref time, DaemonDataSourceFactory.ResolveName('\u0086', 0, 1485120653, typeof(EvdeFen.Functions.JSON_EXTRACT)), 311, 382);

				time = MelmeTro.Formatters.from_unixtime.GetLastWriteTime<FileSystemInfo>(info, 'O', '3');
				entries[index].Comment = BasicCSVEvents.FormatDateTime<string>(ref time, DaemonDataSourceFactory.ResolveName('ù', 6, 1485120651, typeof(RecordWriter)), 900, 973);

				FileAttributes attributes = OpenpgpEngine.ReadFileAttributes<FileSystemInfo>(info, 934, 'Ϛ');
				bool readOnly = (attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;
				bool hidden = (attributes & FileAttributes.Hidden) == FileAttributes.Hidden;
				bool archive = (attributes & FileAttributes.Archive) == FileAttributes.Archive;
				bool system = (attributes & FileAttributes.System) == FileAttributes.System;

				// The array alternates a decoded label with a flag value for read-only, hidden,
				// archive and system, giving eight elements that are joined into Kind.
				object[] args = new object[8]
				{
					MIMEPart.DecodeString(null, 7, '%', 278984588),
					readOnly,
					MIMEPart.DecodeString(null, 2, '½', 278984583),
					hidden,
					MIMEPart.DecodeString(null, 5, '³', 278984595),
					archive,
					MIMEPart.DecodeString(null, 1, '®', 278984673),
					system
				};
				entries[index].Kind = ArrayJoiner.JoinValues(args, 'ƴ', 'Ǟ');

				// Hash gets one of three decoded strings, for a file, a directory or neither. Size
				// is set only for files.
				if (file.IsFile())
				{
					entries[index].Hash = nsoftware.IPWorks.ECertMgr.DecodeString(7, 5, 675264307);
					entries[index].Size = file.Length();
				}
				else if (file.IsDirectory())
				{
					entries[index].Hash = ConnectionOption.DecodeString(3, 1116040187, 1);
				}
				else
				{
					entries[index].Hash = ResponseParser.DecodeStringFromTable(1, 851954500, 'ü');
				}
			}

			return entries;
		}

		public bool FileExists(string virtualFileName, string option)
		{
			// The option argument plays no part in the result.
			return new JavaFile(ToLocalPath(virtualFileName)).Exists();
		}

		/// <summary>
		/// Returns a decoded string chosen by whether the resolved path is a file, a directory or
		/// neither. The file's contents are never read.
		/// </summary>
		public string ReadFileText(string virtualFileName, string option)
		{
			JavaFile file = new JavaFile(ToLocalPath(virtualFileName));
			string type;
			if (file.IsFile())
			{
				type = nsoftware.IPWorks.ECertMgr.DecodeString(12, 7, 675264305);
			}
			else if (file.IsDirectory())
			{
				type = ConnectionOption.DecodeString(15, 1116040190, 4);
			}
			else
			{
				type = ResponseParser.DecodeStringFromTable(3, 851954502, 't');
			}
			return type;
		}

		/// <summary>
		/// Only when the resolved path is a file is the virtual name, not the local path, reduced
		/// by SelectPathPart and converted by ToPathString. Directories and missing paths get the
		/// virtual name back unchanged.
		/// </summary>
		public string GetFileName2(string virtualFileName)
		{
			string name = virtualFileName;
			JavaFile file = new JavaFile(ToLocalPath(virtualFileName));
			if (file.IsFile())
			{
				name = VersionedData.SelectPathPart<string>(name, 'ķ', 'Ű');
				name = StringConverter2.ToPathString<string>(name, 'Ż', 'ŧ');
			}
			return name;
		}
	}
}
