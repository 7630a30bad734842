/*
 * Reads, writes, appends to, updates and extracts zip archives whose source is a file, a byte
 * array or a stream. Scan loads the archive's directory into Files through SetCentDir, and
 * RemoveEntries, UpdateEntries and AppendToArchive all rescan first so their index-based flags
 * line up with EntryStore. Save builds one IZipEntryWriter, compresses each selected entry through
 * SaveEntry and writes the central directory. The State field moves between the three SS_ values
 * so that IsBusy and the finally blocks can tell setup, pending writes and idle apart. Options can
 * also be read and set by name through GetOrSetOption.
 */
using System;
using System.IO;

namespace App.Messaging
{
	/// <summary>
	/// Implementing IZipChecksumSink lets Save pass this component to ZipWriteStream, so the writer
	/// can call Write below with the bytes it produces.
	/// </summary>
	internal class ArchiveComponent : ComponentBase, IZipChecksumSink
	{
		public const int LevelNone = 0;
		public const int LevelFast = 1;
		public const int LevelNormal = 2;
		public const int LevelBest = 3;
		/// <summary>
		/// The archive opened by the last Scan, append or update. Entry indexes in Files match its
		/// entry indexes because SetCentDir rebuilds Files straight from it.
		/// </summary>
		protected internal ZipArchiveBase EntryStore;
		/// <summary>
		/// Holds an in-memory archive. It is set only by SetArchiveBytes and cleared by
		/// SetArchiveFileName, so the file name and the byte array do not act as sources at the
		/// same time.
		/// </summary>
		private byte[] archiveBytes;
		internal bool MarkAsText;
		internal bool EncryptStreaming;
		internal bool AesGenerateUniqueKeys;
		private bool ignoreVersion;
		private bool useFileModifiedByte;
		private bool inheritPermissions;
		private int bufferFlags;
		private long startingOffset;
		/// <summary>
		/// Values stored in State: idle, archive loaded and open for changes, and changes being
		/// written.
		/// </summary>
		private const int SS_NORMAL = 0;
		private const int SS_APPENDENTRIES = 1;
		private const int SS_FLUSH_PENDING = 2;
		private int compressionMethod;
		private bool forceZip64Format;
		private bool patternsPreProcessed;
		private bool usingPlatformApi;
		/// <summary>
		/// The writer that Save creates. It lives on between Save calls while saveState is
		/// SaveStatePending.
		/// </summary>
		internal IZipEntryWriter ActiveWriter;
		/// <summary>
		/// Called by the writer with each block of output. When offset is nonzero, the range is
		/// copied into its own array before being passed to ReportProgress together with the
		/// running byte count.
		/// </summary>
		public void Write(byte[] value, int offset, int getLengthReturned)
		{
			ReportProgress(offset == 0 ? value : StringUtilities.CopyRange(value, offset, getLengthReturned), getLengthReturned, ArchiveFileName, BytesProcessed);
		}

		public void SetStartingOffset(long startingOffset)
		{
			this.startingOffset = startingOffset;
		}

		public long GetStartingOffset()
		{
			return startingOffset;
		}

		public bool GetInheritPermissions()
		{
			return inheritPermissions;
		}

		public void SetInheritPermissions(bool inheritPermissions)
		{
			this.inheritPermissions = inheritPermissions;
		}

		internal bool IsModified()
		{
			return IsCancelled;
		}

		public string GetPassword()
		{
			return password;
		}

		/// <summary>
		/// Null becomes "". The value is pushed to every entry already in Files, so it overrides
		/// any per-entry password set earlier.
		/// </summary>
		public virtual void SetPassword(string password)
		{
			this.password = password == null ? "" : password;
			for (int i = 0; i < Files.Size(); i++)
			{
				((ArchiveEntry)Files.Get(i)).SetPassword(this.password);
			}
		}

		public bool GetCloseArchiveAfterCompress()
		{
			return closesArchive;
		}

		public void SetCloseArchiveAfterCompress(bool closesArchive)
		{
			this.closesArchive = closesArchive;
		}

		public int GetCompressionMethod()
		{
			return compressionMethod;
		}

		public void SetCompressionMethod(int method)
		{
			this.compressionMethod = method;
		}

		public int GetSubAllocSize()
		{
			return subAllocSize;
		}

		public void SetSubAllocSize(int subAllocSize)
		{
			this.subAllocSize = subAllocSize;
		}

		public int GetMaximumModelOrder()
		{
			return maximumModelOrder;
		}

		public void SetMaximumModelOrder(int maximumModelOrder)
		{
			this.maximumModelOrder = maximumModelOrder;
		}

		public int GetBufferFlags()
		{
			return bufferFlags;
		}

		public void SetBufferFlags(int bufferFlags)
		{
			this.bufferFlags = bufferFlags;
		}

		public string GetComment()
		{
			return Comment;
		}

		public void SetComment(string comment)
		{
			if (comment == null)
			{
				comment = "";
			}
			this.Comment = comment;
		}

		/// <summary>
		/// Returns the live list rather than a copy, so changes the caller makes are seen by Save
		/// and AppendToArchive.
		/// </summary>
		public ObjectList3 GetEntries()
		{
			return Files;
		}

		/// <summary>
		/// SetCentDir calls this once per archive entry and then fills in the new last element by
		/// index.
		/// </summary>
		protected internal override void CreateEntry()
		{
			Files.Add(new FileEntry2());
		}

		/// <summary>
		/// The empty string gives an empty array. When TextEncoding is "", the default
		/// StringUtilities conversion is used; otherwise the string is encoded with the named
		/// encoding.
		/// </summary>
		private byte[] StringToByteArray(string str)
		{
			if (str.Equals(""))
			{
				return new byte[0];
			}
			if (TextEncoding.Equals(""))
			{
				return StringUtilities.ToBytes(str);
			}
			return StringUtilities.Encode(str, TextEncoding);
		}

		public void SetMarkAsText(bool markAsText)
		{
			this.MarkAsText = markAsText;
		}

		public bool GetMarkAsText()
		{
			return MarkAsText;
		}

		public void SetEncryptStreaming(bool streaming)
		{
			this.EncryptStreaming = streaming;
		}

		public bool GetEncryptStreaming()
		{
			return EncryptStreaming;
		}

		/// <summary>
		/// Like SetPassword, the flag is copied to every existing entry. Entries added later are
		/// not touched here.
		/// </summary>
		public void SetAesGenerateUniqueKeys(bool aesGenerateUniqueKeys)
		{
			AesGenerateUniqueKeys = aesGenerateUniqueKeys;
			for (int i = 0; i < Files.Size(); i++)
			{
				((ArchiveEntry)Files.Get(i)).SetAesGenerateUniqueKeys(aesGenerateUniqueKeys);
			}
		}

		public bool GetAesGenerateUniqueKeys()
		{
			return AesGenerateUniqueKeys;
		}

		/// <summary>
		/// Choosing a file drops any in-memory archive, so Scan reads from the file.
		/// </summary>
		public override void SetArchiveFileName(string value)
		{
			base.SetArchiveFileName(value);
			archiveBytes = null;
		}

		/// <summary>
		/// Rejected while busy. The current archive and output are closed before switching, and the
		/// file name is cleared so later Scan calls read these bytes.
		/// </summary>
		public void SetArchiveBytes(byte[] value)
		{
			if (IsBusy())
			{
				ThrowError(125, "Component is busy.");
			}
			try
			{
				base.CloseArchive();
				CloseOutput();
				archiveBytes = value;
				ArchiveFileName = "";
			}
			catch (System.IO.IOException e)
			{
				ThrowWrapped(e);
			}
		}

		public void SetArchiveBytesRange(byte[] value, int offset, int getLengthReturned)
		{
			SetArchiveBytes(StringUtilities.CopyRange(value, offset, getLengthReturned));
		}

		/// <summary>
		/// Returns an empty array instead of null when no in-memory archive is set.
		/// </summary>
		public byte[] GetArchiveBytes()
		{
			if (archiveBytes == null)
			{
				return PlatformInfo.EmptyBytes;
			}
			return archiveBytes;
		}

		/// <summary>
		/// Dispatches a named option to a getter or setter. Getters return the value as text,
		/// setters fall through to the final return "", and unknown names go to the base class. The
		/// "Files." options address one entry through arg.GetIndex().
		/// </summary>
		protected internal override string GetOrSetOption(ConfigParser arg)
		{
			if (arg.Matches("StartingOffset"))
			{
				if (arg.IsGetter())
				{
					return GetStartingOffset().ToString();
				}
				else
				{
					SetStartingOffset(arg.GetLongValue());
				}

			}
			else if (arg.Matches("markastext"))
			{
				if (arg.IsGetter())
				{
					return GetMarkAsText().ToString();
				}
				else
				{
					SetMarkAsText(arg.GetBoolValue());
				}

			}
			else if (arg.Matches("writetoprogressevent"))
			{
				if (arg.IsGetter())
				{
					return IsStreamingEnabled().ToString();
				}
				else
				{
					SetStreamingEnabled(arg.GetBoolValue());
				}

			}
			else if (arg.Matches("enablestreamingencryption"))
			{
				if (arg.IsGetter())
				{
					return GetEncryptStreaming().ToString();
				}
				else
				{
					SetEncryptStreaming(arg.GetBoolValue());
				}

			}
			else if (arg.Matches("aesgenerateuniquekeys"))
			{
				if (arg.IsGetter())
				{
					return GetAesGenerateUniqueKeys().ToString();
				}
				else
				{
					SetAesGenerateUniqueKeys(arg.GetBoolValue());
				}

			}
			else if (arg.Matches("ignoreversion"))
			{
				if (arg.IsGetter())
				{
					return ignoreVersion.ToString();
				}
				else
				{
					ignoreVersion = arg.GetBoolValue();
				}

			}
			else if (arg.Matches("Files.CompressionLevel"))
			{
				// A getter index at or past the end of Files is not answered here; it falls into
				// the setter branch.
				if (arg.IsGetter() && arg.GetIndex() < Files.Size())
				{
					return ((FileEntry2)Files.Get(arg.GetIndex())).GetCompressionLevel().ToString();
				}
				else
				{
					((FileEntry2)Files.Get(arg.GetIndex())).SetCompressionLevel(arg.GetIntValue());
				}

			}
			else if (arg.Matches("Files.Salt"))
			{
				if (arg.IsGetter() && arg.GetIndex() < Files.Size())
				{
					byte[] salt = ((FileEntry2)Files.Get(arg.GetIndex())).GetSalt();
					// The salt is converted with StringUtilities.EncodeBytes(8, …) before being
					// returned, and the setter reverses this with DecodeBytes(8, …).
					return StringUtilities.ToText(StringUtilities.EncodeBytes(8, salt));
				}
				else
				{
					byte[] bytes = StringUtilities.DecodeBytes(8, StringUtilities.ToBytes(arg.GetStringValue()));
					((FileEntry2)Files.Get(arg.GetIndex())).SetSalt(bytes);
				}

			}
			else if (arg.Matches("UseFileModifiedByte"))
			{
				if (arg.IsGetter())
				{
					return useFileModifiedByte.ToString();
				}
				else
				{
					useFileModifiedByte = arg.GetBoolValue();
				}

			}
			else if (arg.Matches("InheritPermissions"))
			{
				if (arg.IsGetter())
				{
					return this.inheritPermissions.ToString();
				}
				else
				{
					inheritPermissions = arg.GetBoolValue();
				}

			}
			else if (arg.Matches("CompressionMethod"))
			{
				if (arg.IsGetter())
				{
					return this.GetCompressionMethod().ToString();
				}
				else
				{
					SetCompressionMethod(arg.GetIntValue());
				}

			}
			else if (arg.Matches("SubAllocSize"))
			{
				if (arg.IsGetter())
				{
					return GetSubAllocSize().ToString();
				}
				else
				{
					SetSubAllocSize(arg.GetIntValue());
				}

			}
			else if (arg.Matches("MaximumModelOrder"))
			{
				if (arg.IsGetter())
				{
					return GetMaximumModelOrder().ToString();
				}
				else
				{
					SetMaximumModelOrder(arg.GetIntValue());
				}

			}
			else if (arg.Matches("BlockSize"))
			{
				if (arg.IsGetter())
				{
					return blockSize.ToString();
				}
				else
				{
					blockSize = arg.GetIntValue();
				}

			}
			else if (arg.Matches("CloseArchiveAfterCompress"))
			{
				if (arg.IsGetter())
				{
					return GetCloseArchiveAfterCompress().ToString();
				}
				else
				{
					SetCloseArchiveAfterCompress(arg.GetBoolValue());
				}

			}
			else if (arg.Matches("Files.FileHash"))
			{
				// Read-only: a set request, or an index past the end, falls through and returns
				// "".
				if (arg.IsGetter() && arg.GetIndex() < Files.Size())
				{
					return ((FileEntry2)Files.Get(arg.GetIndex())).GetFileHash();
				}
			}
			else if (arg.Matches("forceZip64Format"))
			{
				if (arg.IsGetter())
				{
					return forceZip64Format.ToString();
				}
				else
				{
					forceZip64Format = arg.GetBoolValue();
				}

			}
			else if (arg.Matches("usePlatformCompressionApi"))
			{
				if (arg.IsGetter())
				{
					return usingPlatformApi.ToString();
				}
				else
				{
					usingPlatformApi = arg.GetBoolValue();
				}

			}
			else
			{
				return base.GetOrSetOption(arg);
			}
			return "";
		}

		/// <summary>
		/// The archive comment.
		/// </summary>
		protected internal string Comment = "";
		/// <summary>
		/// Always non-null: SetPassword maps null to "", and Save relies on this when it calls
		/// password.Equals.
		/// </summary>
		private string password = "";
		private int subAllocSize = 64;
		private int maximumModelOrder = 16;
		private int blockSize = 9;
		private bool closesArchive = true;
		/// <summary>
		/// Save does its writer setup only while this equals SaveStateInitial. It becomes
		/// SaveStatePending when the archive is left open, so the next Save appends to the same
		/// ActiveWriter.
		/// </summary>
		private int saveState = SaveStateInitial;

		/// <summary>
		/// The owner becomes the progress listener only when it implements IPasswordProvider;
		/// otherwise ProgressListener keeps whatever value the base class gives it.
		/// </summary>
		public ArchiveComponent(object owner, object nf)
            : base(nf)
		{
			if (owner is IPasswordProvider)
			{
				ProgressListener = (IPasswordProvider) owner;
			}
		}

		/// <summary>
		/// Compresses entry i into the given writer. If the entry is skipped, it returns without
		/// touching the entry; on success it copies the writer's results back into the entry.
		/// </summary>
		protected internal virtual void SaveEntry(int i, IZipEntryWriter compressedDestination)
		{
			// The skip flag is a one-element array so ConfirmCode can change the decision made by
			// ShouldSkip.
			bool[] willBeSkipped = new bool[] { ShouldSkip(((ArchiveEntry)Files.ElementAt(i)).GetDiskFileName(), i) };
			ConfirmCode(i, willBeSkipped);

			if (willBeSkipped[0])
			{
				return;
			}
			// Entries read from disk get their attributes reloaded from the file. Stream-backed
			// entries keep the attributes already set.
			if (((ArchiveEntry)Files.ElementAt(i)).GetInputStream() == null && FileExists(((ArchiveEntry)Files.ElementAt(i)).GetDiskFileName()))
			{
				int attributes = GetFileAttributes(new CommandDetector(((ArchiveEntry)Files.ElementAt(i)).GetDiskFileName()), true);
				((ArchiveEntry)Files.ElementAt(i)).SetAttributes(attributes);
			}
			int mode = ((ArchiveEntry)Files.ElementAt(i)).GetAttributes();
			string entryPassword = ((ArchiveEntry)Files.ElementAt(i)).GetPassword();
			if (entryPassword == null)
			{
				entryPassword = "";
			}
			// The provider may replace the password through the one-element array. A null entry
			// password is first turned into "", so RequestPassword always receives a string.
			string[] newPassword = new string[] { entryPassword };
			RequestPassword(i, newPassword);
			if (!entryPassword.Equals(newPassword[0]))
			{
				entryPassword = newPassword[0];
			}
			IZipEntry result = CompressEntry(
				((ArchiveEntry)Files.ElementAt(i)).GetName(), ((ArchiveEntry)Files.ElementAt(i)).GetDiskFileName(), mode,
				((ArchiveEntry)Files.ElementAt(i)).GetComment(), ((ArchiveEntry)Files.ElementAt(i)).GetInputStream(),
				AttributeHelper.ToDosTime(((ArchiveEntry)Files.ElementAt(i)).GetModifiedTime()), compressedDestination, ((ArchiveEntry)Files.ElementAt(i)).GetUseAes(),
				entryPassword, ((ArchiveEntry)Files.Get(i)).GetEncryptionType(), ((ArchiveEntry)Files.Get(i)).GetCompressionLevel(), ((ArchiveEntry)Files.Get(i)).HasSource(), ((ArchiveEntry)Files.Get(i)).GetSalt());

            // After a cancel, the entry keeps its old comment, CRC, size and stored flag, so it is
            // not treated as written.
            if (!IsCancelled)
			{
				((ArchiveEntry)Files.Get(i)).SetComment(result.GetComment());
				((ArchiveEntry)Files.ElementAt(i)).SetCrc(result.GetCrc());
				((ArchiveEntry)Files.ElementAt(i)).SetSize(result.GetSize());
				((ArchiveEntry)Files.ElementAt(i)).SetStored(true);
				((ArchiveEntry)Files.ElementAt(i)).SetKeyData(result.GetKeyData());

				NotifyEntry(i);
			}
		}

		/// <summary>
		/// Linear scan with exact, case-sensitive name comparison.
		/// </summary>
		public bool ContainsEntry(string filename)
		{
			for (int j = 0; j < Files.Size(); j++)
			{
				if (((ArchiveEntry)Files.ElementAt(j)).GetName().Equals(filename))
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Appends the pending entries in Files to an existing archive file in place. This only
		/// works for a file-based archive; in-memory and stream sources are rejected before any
		/// work starts.
		/// </summary>
		public void AppendToArchive()
		{
			if (IsBusy())
			{
				ThrowError(125, "Component is busy.");
			}
			if (archiveBytes != null && archiveBytes.Length != 0)
			{
				ThrowError(121, "Append not supported for in-memory archives.");
			}
            else if (OutputStream != null)
			{
				ThrowError(121, "Append not supported for streamed archives.");
			}
            else if (ArchiveFileName.Length == 0)
			{
				ThrowError(121, "Append not supported for in-memory archives.");
			}
            else if (!new CommandDetector(ArchiveFileName).Exists())
			{
				ThrowError(119, "A valid archive filename must be specified.");
			}
			bool success = false;
			try
			{
				// tmpz holds the entries already in the archive (loaded by SetCentDir), so new
				// entries can be checked against them without disturbing Files.
				ArchiveComponent tmpz = new ArchiveComponent(ProgressListener, new object());

				tmpz.SetInheritPermissions(GetInheritPermissions());
				tmpz.SetTracker(base.GetTracker());
				tmpz.SetArchiveFileName(GetArchiveFileName());

				if (IsBusy())
				{
					ThrowError(125, "Component is busy.");
				}
				if (State == SS_APPENDENTRIES && !EntryStore.IsModified())
				{
					EntryStore = new UpdatableZipArchive(ArchiveFileName, CreateCompressionStrategy(), TextEncoding, ProgressListener);
					tmpz.SetCentDir(EntryStore);
				}
				else
				{
					State = SS_APPENDENTRIES;
					EntryStore = new UpdatableZipArchive(ArchiveFileName, CreateCompressionStrategy(), TextEncoding, ProgressListener);
					tmpz.SetCentDir(EntryStore);
				}

				// willBeStored is indexed like Files. oldModified is indexed like the archive's
				// existing entries and marks the ones an overwrite will remove.
				bool[] willBeStored = new bool[Files.Size()];
				bool[] oldModified = new bool[EntryStore.EntryCount];
				bool replaced = false;
				int partSize = 0;
				TotalSize = 0L;
				BytesProcessed = 0L;

				for (int i = 0; i < Files.Size(); i++)
				{
					willBeStored[i] = false;
					if (IsExcluded(i)) continue;
					ArchiveEntry tmpFile = (ArchiveEntry)Files.ElementAt(i);
					bool storeFile;
					// An entry that is not stored and has neither a disk file nor a stream has no
					// source, so it is written as an empty entry.
					if (!tmpFile.IsStored() && 
						StringUtilities.IsNullOrEmpty(tmpFile.GetDiskFileName()) && 
						tmpFile.GetInputStream() == null)
					{
						tmpFile.SetHasSource(false);
						if (tmpFile.GetName().EndsWith("/") || 
							tmpFile.GetName().EndsWith("\\"))
						{
							// A trailing slash or backslash sets bit 16, the same bit ExtractEntry
							// treats as a directory.
							tmpFile.SetAttributes(tmpFile.GetAttributes() | 16);
						}
						// A zero modification time is replaced with the current clock time,
						// converted by AttributeHelper.ConvertTime.
						if (tmpFile.GetModifiedTime() == 0L)
						{
							long newTime = Clock.CurrentTimeMillis();
							newTime = AttributeHelper.ConvertTime(newTime);
							tmpFile.SetModifiedTime(newTime);
						}
					}
					else
					{
						tmpFile.SetHasSource(true);
					}
					// storeFile starts true only for entries without a source. Entries with a
					// source are stored only if the name check below allows it.
					storeFile = !tmpFile.HasSource();
					if (!tmpFile.IsStored() && 
						!ShouldSkip(tmpFile.GetDiskFileName(), i))
					{
						if (!tmpz.ContainsEntry(tmpFile.GetName()))
						{
							storeFile = true;
						}
						else
						{
							string storeFilename = tmpFile.GetName();
							string[] newLocalFileName = new string[] { storeFilename };
							bool[] newCaseSensitive = new bool[] { 
								OverwriteDefault };
							// Lets the callback rename the entry or approve an overwrite. The
							// second array starts at OverwriteDefault, and both arrays come back
							// with the callback's choice.
							ConfirmOverwrite(newLocalFileName, 
								newCaseSensitive);
							bool newName = 
								!storeFilename.Equals(newLocalFileName[0]);
							bool newSensitive = newCaseSensitive[0];

							if (newSensitive | newName)
							{
								if (newName)
								{
									storeFile = true;
									tmpFile.SetName(
										newLocalFileName[0]);
								}
								else
								{
									// On overwrite, only the first existing entry with the same
									// name is marked for removal, and replaced triggers the
									// rewrite below.
									if (newSensitive)
									{
										storeFile = true;
										for (int j = 0; j < EntryStore.EntryCount; j++)
										{
											if (storeFilename.Equals(EntryStore.GetEntry(j).GetName()))
                                            {
                                                oldModified[j] = true;
                                                break; 
                                            }
                                        }
										replaced = true;
									}
								}
							}
						}

						// With no rename and no overwrite approval, the entry is reported as a
						// duplicate and left out.
						if (!storeFile)
						{
							ReportFileError(
								"File already exists in the archive.", 133, 
								i, tmpFile.GetName());
						}
					}

					// TotalSize uses the stream length when there is a stream, otherwise the file
					// size. It feeds the Zip64 decision below. partSize counts the entries to
					// write.
					if (storeFile)
					{
						willBeStored[i] = true;
						if (tmpFile.GetInputStream() != null)
						{
							TotalSize += tmpFile.GetInputStream().InnerStream.Length;
						}
						else
						{
							TotalSize += tmpFile.GetFileSize();
						}
						partSize++;
					}
				}


				// Overwritten entries are removed first and the archive is reopened, so the new
				// entries are appended to the rewritten file.
				if (replaced)
				{
					State = SS_FLUSH_PENDING;
					EntryStore.RemoveEntries(oldModified, tmpz);
					CloseWriter();
					EntryStore = 
						new UpdatableZipArchive(
							ArchiveFileName, CreateCompressionStrategy(), TextEncoding, 
							ProgressListener);
					State = SS_APPENDENTRIES;
				}

				if (partSize > 0)
				{
					((UpdatableZipArchive)EntryStore).SetComment(GetComment());
                    // Zip64 is turned on when the current file length plus the new data exceeds
                    // ZipConstants2.LargeFileThreshold, or when the pending plus existing entry
                    // count is over 65534.
                    if (new CommandDetector(ArchiveFileName).Length + TotalSize > 
                        ZipConstants2.LargeFileThreshold)
					{
						((UpdatableZipArchive)EntryStore).SetUseZip64(true);
					}
					if (Files.Size() + tmpz.GetEntries().Size() > 65534)
					{
						((UpdatableZipArchive)EntryStore).SetUseZip64(true);
					}
					State = SS_FLUSH_PENDING;
					for (int i = 0; i < Files.Size(); i++)
					{
						if (willBeStored[i])
						{
							// ConfirmCode gets one last chance to skip each selected entry just
							// before it is compressed.
							bool[] fileSkipped = new bool[1];
							ConfirmCode(i, fileSkipped);
							if (!fileSkipped[0])
							{
								ArchiveEntry tmpFile = (ArchiveEntry)Files.ElementAt(i);
								int TempAttr = tmpFile.GetAttributes();
								// Appended entries are written with an empty comment, whatever
								// comment the entry holds.
								CompressEntry(tmpFile.GetName(), tmpFile.GetDiskFileName(), TempAttr,
									"", tmpFile.GetInputStream(),
									AttributeHelper.ToDosTime(tmpFile.GetModifiedTime()),
									((UpdatableZipArchive)EntryStore), tmpFile.GetUseAes(),
									tmpFile.GetPassword(), tmpFile.GetEncryptionType(), tmpFile.GetCompressionLevel(), tmpFile.HasSource(), tmpFile.GetSalt());
								if (!IsCancelled)
								{
									tmpFile.SetStored(true);
									NotifyEntry(i);
								}
							}
						}
					}
					if (IsCancelled)
					{
						((UpdatableZipArchive)EntryStore).Flush();
					}
					else
                    {
                        ((UpdatableZipArchive)EntryStore).Reset();
                    }

                }

                // CloseWriter resumes updates on EntryStore. After a successful run, the archive
                // is rescanned so Files shows the archive's new contents.
                CloseWriter();
				success = true;
				State = SS_NORMAL;
				if (!IsCancelled)
				{
					Scan();
				}
				IsCancelled = false;
				return;
			}
			catch (System.IO.IOException ioe)
			{
				ThrowWrapped(ioe);
				return;
			}
			finally
			{
				// If an exception left State at SS_FLUSH_PENDING it is reset to idle, and a failed
				// run still releases the writer.
				if (State != SS_APPENDENTRIES)
				{
					State = SS_NORMAL;
				}

				if (!success)
				{
					try
					{
                        CloseWriter();
					}
					catch (System.IO.IOException ioe)
					{
						ThrowWrapped(ioe);
					}
				}
			}
		}

		/// <summary>
		/// Deletes the entries whose names match pattern, except those that also match
		/// TrueNamesIgnorePattern. In-memory archives are refused.
		/// </summary>
		public void RemoveEntries(string pattern)
		{
			if (IsBusy())
			{
				ThrowError(125, "Component is busy.");
			}
			if (archiveBytes != null && archiveBytes.Length != 0)
			{
				ThrowError(122, "Delete not supported for in-memory archives.");
			}
			try
			{
				// Rescanning first rebuilds Files from the archive, so delThis[i] refers to
				// archive entry i.
				Scan();

				EntryStore.Refresh();
				State = SS_FLUSH_PENDING;
				bool[] delThis = new bool[Files.Size()];
				for (int i = 0; i < Files.Size(); i++)
				{
					delThis[i] = MatchesPattern(((ArchiveEntry)Files.ElementAt(i))
						.GetName(), pattern, false) &&
						!MatchesPattern(((ArchiveEntry)Files.ElementAt(i)).GetName(), 
							TrueNamesIgnorePattern, false);
				}
				// This component is passed in as the callback object, and the list is rescanned
				// afterwards unless the operation was cancelled.
				EntryStore.RemoveEntries(delThis, this);
				State = SS_APPENDENTRIES;
				if (!IsCancelled)
				{
					Scan();
				}
				IsCancelled = false;
			}
			catch (System.IO.IOException ioe)
			{
				ThrowWrapped(ioe);
			}
		}
        /// <summary>
        /// Rewrites the archive entries whose names match pattern, using the caller's edited entry
        /// data taken from Files before the rescan.
        /// </summary>
        public void UpdateEntries(string pattern)
        {
            if (IsBusy())
            {
                ThrowError(125, "Component is busy.");
            }

            if (archiveBytes != null && archiveBytes.Length != 0)
            {
                ThrowError(122, "Delete not supported for in-memory archives.");
            }

            // patternsPreProcessed is set only by SetCentDir, so a Scan (or append) must come
            // before the first update.
            if (!patternsPreProcessed)
            {
                ThrowError(116, "Please scan the archive first before updating."); 
            }

            try
            {
                // Scan clears and rebuilds Files, so the caller's pending edits are copied first.
                // An entry that cannot be cloned is kept by reference instead.
                ObjectList3 _OldFiles = new ObjectList3();
                for (int i = 0; i < Files.Size(); i++)
                {
                    try
                    {
                        _OldFiles.Add(((ArchiveEntry)Files.Get(i)).Clone());
                    }
                    catch (System.Exception)
                    {
                        _OldFiles.Add((ArchiveEntry)Files.Get(i));
                    }
                }
                Scan();

                EntryStore.Refresh();
                State = SS_FLUSH_PENDING;
                bool[] matchesPatterns = new bool[Files.Size()];
                for (int i = 0; i < Files.Size(); i++)
                {
                    matchesPatterns[i] = MatchesPattern(((ArchiveEntry)Files.ElementAt(i)).GetName(), pattern, false) &&
                        !MatchesPattern(((ArchiveEntry)Files.ElementAt(i)).GetName(), TrueNamesIgnorePattern, false);
                }

                // matchesPatterns is indexed by the freshly scanned entries, and _OldFiles by the
                // entries as they were before the scan.
                EntryStore.UpdateEntries(matchesPatterns, _OldFiles, this);
                State = SS_APPENDENTRIES;
                if (!IsCancelled)
                {
                    Scan();
                }
                IsCancelled = false;
            }
            catch (System.IO.IOException ioe)
            {
                ThrowWrapped(ioe);
            }
        }
        /// <summary>
        /// The stream is stored in OutputStream, which Scan reads the archive from when it is set.
        /// </summary>
        public void SetReadStream(ByteStream2 value)
		{
			OutputStream = value;
		}

		public ByteStream2 GetReadStream()
		{
			return OutputStream;
		}

		/// <summary>
		/// The stream is stored in InputStream, which Save writes the archive to when it is set.
		/// </summary>
		public void SetWriteStream(ByteStream2 value)
		{
			InputStream = value;
		}

		/// <summary>
		/// Maps compressionMethod to a strategy: 1 gives DeflateStrategy built from the model order
		/// and sub-allocation size, 2 gives BlockCompressionStrategy with blockSize, and 0 or any
		/// other value, such as 5, gives CompressionStream.
		/// </summary>
		public IZipOptions CreateCompressionStrategy()
		{
			IZipOptions compressor1;
			switch (compressionMethod)
			{
                case 0:
				{
					compressor1 = new CompressionStream();
					break;
				}
                case 1:
				{
					compressor1 = new DeflateStrategy(GetMaximumModelOrder(), GetSubAllocSize());
					break;
				}

                case 2:
                {
                    compressor1 = new BlockCompressionStrategy(blockSize);
                    break;
                }
                default:
				{
					compressor1 = new CompressionStream();
					break;
				}
			}
			return compressor1;
		}

		/// <summary>
		/// Writes every entry flagged in doesEntryStoreCPData through one writer. With
		/// CloseArchiveAfterCompress off, the writer stays open and later Save calls add more
		/// entries to it. On cancel, the output file is deleted and the component is reset.
		/// </summary>
		public override void Save()
		{
			try
			{
				// Writer setup happens only on the first call of a pending series. A false result
				// from PrepareOutput ends Save without writing anything.
				if (saveState == SaveStateInitial)
				{
					if (!PrepareOutput())
					{
						return;
					}
					State = SS_FLUSH_PENDING;
					CommandDetector @out = ArchiveFileName.Equals("") ? null : new CommandDetector(ArchiveFileName);
					IZipOptions compressor = CreateCompressionStrategy();
					// The writer depends on the destination. A caller stream, with or without this
					// component as checksum sink, takes priority. Next comes sink-only streaming
					// with no file (a null stream), then streaming to a file, and finally a plain
					// ZipOutputStream over the file opened "rw".
					if (StreamingEnabled && InputStream != null)
					{
						ActiveWriter = new ZipWriteStream(InputStream, compressor, TextEncoding, 
							 this);
					}
					else if (InputStream != null)
					{
						ActiveWriter = new ZipWriteStream(InputStream, compressor, TextEncoding, 
							 (IZipChecksumSink)null);
					}
					else if (StreamingEnabled && @out == null)
					{
						ActiveWriter = new ZipWriteStream((ByteStream2)null, compressor, TextEncoding, 
							 this);
					}
					else if (StreamingEnabled)
					{
						ActiveWriter = new ZipWriteStream((ByteStream2)(new FileWriter(@out)), compressor, 
							TextEncoding, (IZipChecksumSink) this);
					}
					else
					{
						ActiveWriter = new ZipOutputStream(new FileSourceBase(@out, "rw"), compressor, TextEncoding);
					}
					ActiveWriter.SetArchiveOffset(GetStartingOffset());
					ActiveWriter.SetLeaveOpen(true);
					ActiveWriter.SetComment(Comment);
					// Zip64 is used when TotalSize exceeds the threshold, when forced, or when
					// Files holds 65534 entries or more.
					if (TotalSize > ZipConstants2.LargeFileThreshold || forceZip64Format)
					{
						ActiveWriter.SetUseZip64(true);
					}
					if (Files.Size() >= 65534)
					{
						ActiveWriter.SetUseZip64(true);
					}
					// A password combined with streaming or a caller stream is rejected unless
					// EncryptStreaming is set.
					if (!password.Equals(""))
					{
						if (StreamingEnabled || InputStream != null)
						{
                            if (!EncryptStreaming)
                            {
                                ThrowError(106, "Streaming not supported while encrypting zip files.");
                            }
						}
					}
					// Leaving the archive open moves to SaveStatePending, so the next call skips
					// setup and reuses ActiveWriter.
					if (!GetCloseArchiveAfterCompress())
					{
						saveState = SaveStatePending;
					}
				}
				else
				{
					base.IsStreamingEnabled();
				}

				// compress the entries
				for (int i = 0; i < Files.Size(); i++)
				{
					if (doesEntryStoreCPData[i] && !IsCancelled)
					{
						SaveEntry(i, ActiveWriter);
					}
				}
				// write the central directory structures
				if (GetCloseArchiveAfterCompress())
				{
					// The central directory is written only when the run was not cancelled. A
					// caller-supplied stream is closed only if CloseStreamAfterCompress asks for
					// it.
					if (!IsCancelled)
					{
						ActiveWriter.Finish();
					}

					if (InputStream == null || CloseStreamAfterCompress)
					{
                        ActiveWriter.Close();
					}
					ActiveWriter = null;
					saveState = SaveStateInitial;
				}
			}
			catch (System.Exception ex)
			{
				// On any failure, the save sequence restarts from setup and the writer is closed
				// on a best-effort basis. The error is then rethrown: IOException wrapped,
				// MailException as is, and anything else as MailException 700 carrying the
				// original type name.
				saveState = SaveStateInitial;
				try
				{
					if (InputStream == null || CloseStreamAfterCompress)
					{
						if (ActiveWriter != null)
						{
                            ActiveWriter.Close();
						}
                    }
				}
				catch (System.Exception)
				{
				}
				State = SS_NORMAL;
				if (ex is System.IO.IOException)
				{
					ThrowWrapped((System.IO.IOException) ex);
				}
				else if (ex is MailException)
				{
					throw (MailException) ex;
				}
				else
				{
					string exceptionName = ex.GetType().Name;
					string msg = "Unknown exception type (" + exceptionName + "): " + MailException.GetMessage(ex);
					throw new MailException(700, msg);
				}
			}
			State = SS_NORMAL;
			// A cancelled save removes the partly written archive file, ignoring errors, and
			// resets the component.
			if (IsCancelled)
			{
				try
				{
					new CommandDetector(ArchiveFileName).Delete();
				}
				catch (System.Exception)
				{
				}
				Reset();
			}
		}

		/// <summary>
		/// Replaces Files with one stored entry per archive entry, copying time, name, CRC, size,
		/// attributes, method, extra field, comment and link target. Each entry gets the
		/// component's password, and the archive comment is copied too.
		/// </summary>
		private void SetCentDir(ZipArchiveBase value)
		{
			Files.Clear();
			for (int i = 0; i < value.EntryCount; i++)
			{
				IZipEntry ThisZipEntry = value.GetEntry(i);
				CreateEntry();
				((ArchiveEntry)Files.ElementAt(i)).SetModifiedTime(AttributeHelper.ConvertTime(ThisZipEntry.GetDosTime()));
				((ArchiveEntry)Files.ElementAt(i)).SetName(FromArchivePath(
					ThisZipEntry.GetName()).Replace('\u00A0', '\u00E1'));
				((ArchiveEntry)Files.ElementAt(i)).SetDiskFileName(ToArchivePath(ThisZipEntry.GetName()).Replace('\u00A0', '\u00E1'));
				((ArchiveEntry)Files.ElementAt(i)).SetCrc(ThisZipEntry.GetCrc());
				((ArchiveEntry)Files.ElementAt(i)).SetSize(ThisZipEntry.GetSize());
				((ArchiveEntry)Files.ElementAt(i)).SetAttributes(ThisZipEntry.GetAttributes());
				((ArchiveEntry)Files.ElementAt(i)).SetMethod(ThisZipEntry.GetMethod());
				((ArchiveEntry)Files.ElementAt(i)).SetPassword(password);
				((ArchiveEntry)Files.ElementAt(i)).SetExtraField(ThisZipEntry.GetExtraField());
				((ArchiveEntry)Files.ElementAt(i)).SetComment(ThisZipEntry.GetComment());
				((ArchiveEntry)Files.ElementAt(i)).SetLinkTarget(ThisZipEntry.IsSymbolicLink() ? ThisZipEntry.GetLinkTarget() : 0);
				((ArchiveEntry)Files.ElementAt(i)).SetStored(true);
			}
			Comment = value.Comment;
			// Marks that the archive has been read, which UpdateEntries requires.
			patternsPreProcessed = true;
		}

		/// <summary>
		/// Opens the archive and loads its directory into Files. It reads from OutputStream when
		/// set, otherwise from the file name when no bytes are loaded (error 119 if the name is
		/// empty), otherwise from archiveBytes.
		/// </summary>
		public override void Scan()
		{
			if (IsBusy())
			{
				ThrowError(125, "Component is busy.");
			}
			State = SS_APPENDENTRIES;
			try
			{
				// Updates held on the previous archive are resumed before it is replaced.
				if (EntryStore != null)
				{
					CloseWriter();
				}
				if (OutputStream != null)
				{
					EntryStore = new ZipArchiveBase(OutputStream, TextEncoding, ProgressListener, ignoreVersion);
				}
				else if (archiveBytes == null || archiveBytes.Length == 0)
				{
					if (ArchiveFileName.Equals(""))
					{
						ThrowError(119, "A valid archive filename must be specified.");
					}
					EntryStore = new ZipArchiveBase(ArchiveFileName, TextEncoding, ProgressListener, ignoreVersion);
				}
				else
				{
					EntryStore = new ZipArchiveBase(archiveBytes, TextEncoding, ProgressListener, ignoreVersion);
				}
				EntryStore.SetStreaming(usingPlatformApi);
				SetCentDir(EntryStore);
				// Updates stay suspended between operations; BeginOperation refreshes the store
				// and EndOperation suspends it again.
				EntryStore.SuspendUpdates();
			}
			catch (System.Exception ex)
			{
				// On failure, Files is emptied and output closed, so no stale entry list survives
				// a failed scan.
				Files.Clear();
				CloseOutput();
				ThrowWrapped(ex);
			}
		}

		/// <summary>
		/// An empty entry password leaves the archive's current password unchanged.
		/// </summary>
		protected internal override void ApplyEntryPassword(int i)
		{
			string entryPassword = ((ArchiveEntry)Files.Get(i)).GetPassword();
			if (!entryPassword.Equals(""))
			{
				EntryStore.SetPassword(StringToByteArray(entryPassword));
			}
		}

		protected internal override void BeginOperation()
		{
			EntryStore.Refresh();
		}

		protected internal override void EndOperation()
		{
			EntryStore.SuspendUpdates();
		}

		/// <summary>
		/// Safe to call before any archive is open; it does nothing while EntryStore is null.
		/// </summary>
		protected internal void CloseWriter()
		{
            if (EntryStore != null)
            {
                EntryStore.ResumeUpdates();
            }
		}

		/// <summary>
		/// Checks that destDir plus the entry name resolves inside destDir, using the current
		/// directory when destDir is empty.
		/// </summary>
		private bool IsInsideDestination(string diskFileName)
		{
			string root = destDir == null ? "" : destDir;
			string basePath = Path.GetFullPath(root.Length == 0 ? "." : root);
			// The trailing separator stops "/d/ab" from counting as inside "/d/a". The equality
			// test admits a name that resolves to the base directory itself.
			if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) && !basePath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
			{
				basePath += Path.DirectorySeparatorChar;
			}
			// The name is joined to destDir as text. For example, destDir "/d/" with "../x"
			// resolves to "/x", which does not start with "/d/", so the result is false.
			string fullPath = Path.GetFullPath(root + diskFileName);
			return fullPath.StartsWith(basePath, StringComparison.Ordinal) || (fullPath + Path.DirectorySeparatorChar).Equals(basePath, StringComparison.Ordinal);
		}

		/// <summary>
		/// Extracts entry ThisCentDirIndex. Directory entries only create their folders. File
		/// entries are written through WriteEntryFile, and their attributes are applied only when
		/// the write succeeded, was not cancelled, went to a file and the entry has a disk name.
		/// </summary>
		protected internal override void ExtractEntry(int ThisCentDirIndex)
		{
			try
			{
				string entryDiskName = ((ArchiveEntry)Files.ElementAt(ThisCentDirIndex)).GetDiskFileName();
				// The path check runs only when writing to files and the entry has a disk name.
				if (WriteToFile && entryDiskName != null && entryDiskName.Length > 0 && !IsInsideDestination(entryDiskName))
				{
					ThrowError(113, "Entry path lies outside the destination directory.");
				}
	            if ((EntryStore.GetEntry(ThisCentDirIndex).GetAttributes() & 16) != 0)
				{
					if (((ArchiveEntry)Files.ElementAt(ThisCentDirIndex)).GetDiskFileName().Length > 0 && WriteToFile)
					{
						string outDir = destDir + ((ArchiveEntry)Files.ElementAt(ThisCentDirIndex)).GetDiskFileName();
						if (!(new CommandDetector(outDir)).Exists() && !(new CommandDetector(outDir)).CreateDirectories()) 
					    {
							ThrowError(113, "Failed to create necessary directories.");
						}
					}
	            }
	            else if (WriteEntryFile(((ArchiveEntry)Files.ElementAt(ThisCentDirIndex)).GetDiskFileName(),
								((ArchiveEntry)Files.ElementAt(ThisCentDirIndex)).GetName(),
	                            EntryStore.GetEntryStream(ThisCentDirIndex), EntryStore.GetEntry(ThisCentDirIndex).GetDosTime(), ThisCentDirIndex) &&
						!IsCancelled && WriteToFile &&
						!((ArchiveEntry)Files.ElementAt(ThisCentDirIndex)).GetDiskFileName().Equals(""))
				{
					SetFileAttributes(new CommandDetector(destDir + ((ArchiveEntry)Files.ElementAt(ThisCentDirIndex)).GetDiskFileName()),
						((ArchiveEntry)Files.ElementAt(ThisCentDirIndex)).GetAttributes());
				}
			}
			catch (System.IO.IOException ioe)
			{
				ThrowWrapped(ioe);
			}
			catch (MailException ex)
			{
				// Error 105 is answered by asking the provider for a password. An empty reply
				// rethrows the error; otherwise the password is stored and extraction is retried,
				// repeating until it succeeds or the reply is empty.
				if (ex.ErrorCodeValue() == 105)
				{
					string[] newPassword = new string[] { "" };
					RequestPassword(ThisCentDirIndex, newPassword);
					if (newPassword[0].Length == 0)
					{
						throw ex;
					}
					((ArchiveEntry)Files.Get(ThisCentDirIndex)).SetPassword(newPassword[0]);
					ApplyEntryPassword(ThisCentDirIndex);
					ExtractEntry(ThisCentDirIndex);
				}
				else
				{
					throw ex;
				}
			}
		}
        protected internal override void CloseStream()
        {
            if (EntryStore != null)
            {
                CloseWriter();
            }
        }
        /// <summary>
        /// Clears the password (on every entry too), the comment, the text flag, the offset, the
        /// scan flag and the Zip64 and platform flags. The compression settings and the archive
        /// source are left as they are.
        /// </summary>
        public override void Reset()
        {
			base.Reset();
			SetPassword("");
			SetComment("");
			SetMarkAsText(false);
			startingOffset = 0L;
            patternsPreProcessed = false;
            usingPlatformApi = false;
            forceZip64Format = false;
			saveState = SaveStateInitial;
		}

        /// <summary>
        /// Without an IPasswordProvider listener, the array is left unchanged, so callers keep the
        /// value they passed in.
        /// </summary>
        public void RequestPassword(int i, string[] newPassword)
        {
            if (ProgressListener != null && ProgressListener is IPasswordProvider)
            {
                ((IPasswordProvider) ProgressListener).RequestPassword(i, newPassword);
            }
        }

		private static int SaveStateInitial = 0;
		private static int SaveStatePending = 1;
    }
}
