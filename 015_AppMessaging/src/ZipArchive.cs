/*
 * Reads, writes, appends to, deletes from and extracts a zip archive that is held as an entry list
 * in fkb. ScanArchive picks a source (input stream, in-memory bytes or a file), opens a ZipFile
 * reader and mirrors its entries into fkb. SaveStreaming and Append feed each selected entry
 * through WriteEntry into an IArchiveWriter, and the compression, encryption and Zip64 settings on
 * this object decide each entry's method and flags. The field fkq is set to 0, 1 or 2 around
 * operations, the same values as the Mode constants. J, which IsAborted returns, stops loops
 * early, and most operations clear it when they finish.
 */
using System;
using System.IO;
using System.Diagnostics;
namespace App.Messaging
{
	internal class ZipArchive : ArchiveComponent, IArchiveSink
	{
		public const int StoreMethod = 0;
		public const int FastMethod = 1;
		public const int NormalMethod = 2;
		public const int BestMethod = 3;
		protected internal ZipFile Reader;
		private byte[] inMemoryData;
		internal bool MarkAsText;
		internal bool EncryptStreaming;
		internal bool GenerateAesUniqueKeys;
		private bool ignoreVersion;
		private bool useFileModifiedByte;
		private bool inheritPermissions;
		private int encryptionAlgorithm;
		private long startingOffset;
		private const int ModeIdle = 0;
		private const int ModeReading = 1;
		private const int ModeWriting = 2;
		/// <summary>
		/// Value 0 selects ZIP method 8 with LzMatchFinder, 1 selects method 98 with PpmdEncoder
		/// and 2 selects method 12 with BlockEncoder. Any other value writes no method in
		/// WriteEntry but still gets LzMatchFinder from CreateCompressor.
		/// </summary>
		private int compressionMethod;
		private bool forceZip64;
		/// <summary>
		/// Set by LoadEntries and cleared by Reset. Update refuses to run while it is false, and
		/// VerifyEntries scans first when it is false.
		/// </summary>
		private bool scanned;
		private bool usePlatformCompressionApi;
		/// <summary>
		/// Holds the writer across SaveStreaming calls when CloseArchiveAfterCompress is false, and
		/// it is null once the archive is closed.
		/// </summary>
		internal IArchiveWriter activeWriter;
		public void Write(byte[] buffer, int offset, int count)
		{
			// Output that a StreamingWriter sends to this sink is passed on to O together with the
			// archive path and the running byte total. The bytes are copied only when offset is
			// non-zero, and count bounds the valid part.
			O(offset == 0 ? buffer : StringUtilities.CopyRange(buffer, offset, count), count, fle, base.R);
		}
		public void SetStartingOffset(long value)
		{
			startingOffset = value;
		}
		public long GetStartingOffset()
		{
			return startingOffset;
		}
		public bool GetInheritPermissions()
		{
			return inheritPermissions;
		}
		public void SetInheritPermissions(bool value)
		{
			inheritPermissions = value;
		}
		internal bool IsAborted()
		{
			return J;
		}
		public string GetPassword()
		{
			return password;
		}
		public virtual void SetPassword(string value)
		{
			// A null password is stored as empty. Either way the new value is pushed to every
			// entry already in the list, so entries loaded earlier pick it up as well.
			password = value == null ? "" : value;
			for (int index = 0; index < fkb.F(); index++)
			{
				((IEntryMetadata)fkb.s(index)).lO(password);
			}
		}
		public bool GetCloseArchiveAfterCompress()
		{
			return closeArchiveAfterCompress;
		}
		public void SetCloseArchiveAfterCompress(bool value)
		{
			closeArchiveAfterCompress = value;
		}
		public int GetCompressionMethod()
		{
			return compressionMethod;
		}
		public void SetCompressionMethod(int value)
		{
			compressionMethod = value;
		}
		public int GetSubAllocSize()
		{
			return subAllocSize;
		}
		public void SetSubAllocSize(int value)
		{
			subAllocSize = value;
		}
		public int GetMaximumModelOrder()
		{
			return maximumModelOrder;
		}
		public void SetMaximumModelOrder(int value)
		{
			maximumModelOrder = value;
		}
		public int GetAttributes()
		{
			// These accessors read and write encryptionAlgorithm, which WriteEntry uses in place
			// of the per-entry algorithm whenever an archive-wide password is set.
			return encryptionAlgorithm;
		}
		public void SetAttributes(int value)
		{
			encryptionAlgorithm = value;
		}
		public string GetComment()
		{
			return Comment;
		}
		public void SetComment(string value)
		{
			if (value == null)
			{
				value = "";
			}
			Comment = value;
		}
		public ObjectList GetEntries()
		{
			return fkb;
		}
		protected internal override void AddNewEntry()
		{
			fkb.Add(new ArchiveEntry());
		}
		/// <summary>
		/// An empty password yields an empty array. When fkr is empty the text is encoded as
		/// Latin-1, and otherwise fkr is passed to StringUtil2.GetBytes.
		/// </summary>
		private byte[] GetPasswordBytes(string value)
		{
			if (value.Equals(""))
			{
				return new byte[0];
			}
			if (fkr.Equals(""))
			{
				return StringUtil2.GetLatin1Bytes(value);
			}
			return StringUtil2.GetBytes(value, fkr);
		}
		public void SetMarkAsText(bool value)
		{
			MarkAsText = value;
		}
		public bool GetMarkAsText()
		{
			return MarkAsText;
		}
		public void SetEncryptStreaming(bool value)
		{
			this.EncryptStreaming = value;
		}
		public bool GetEncryptStreaming()
		{
			return this.EncryptStreaming;
		}
		public void SetGenerateAesUniqueKeys(bool value)
		{
			// Like SetPassword, the flag is copied onto every entry already listed, not only onto
			// entries added later.
			GenerateAesUniqueKeys = value;
			for (int index = 0; index < fkb.F(); index++)
			{
				((IEntryMetadata)fkb.s(index)).O(value);
			}
		}
		public bool GetGenerateAesUniqueKeys()
		{
			return GenerateAesUniqueKeys;
		}
		public override void SetArchiveFileName(string value)
		{
			base.SetArchiveFileName(value);
			// The in-memory archive is dropped so that ScanArchive falls back to the file path
			// instead of the old byte array.
			inMemoryData = null;
		}
		public void SetInMemoryArchive(byte[] data)
		{
			if (x())
			{
				w(125, "Component is busy.");
			}
			try
			{
				p();
				base.M();
				// Clearing fle at the same time makes ScanArchive use this array, as long as no
				// input stream is set. An empty array makes ScanArchive ask for a file name again.
				inMemoryData = data;
				fle = "";
			}
			catch (System.IO.IOException ex)
			{
				r(ex);
			}
		}
		public void SetArchiveSegment(byte[] data, int offset, int length)
		{
			// Only the requested slice is kept, copied, so the caller's array can change later
			// without affecting the archive.
			SetInMemoryArchive(StringUtil2.CopyRange(data, offset, length));
		}
		public byte[] GetInMemoryArchive()
		{
			if (inMemoryData == null)
			{
				return AuthenticatorSettings.EmptyBytes;
			}
			return inMemoryData;
		}
		protected internal override string ProcessSetting(ConfigRequest request)
		{
			// Each recognised name either returns the current value as text on a read or applies
			// the request's value on a write. Writes fall through to the empty return at the end,
			// and unknown names go to the base class.
			if (request.IsNamed("StartingOffset"))
			{
				if (request.IsRead())
				{
					return "" + GetStartingOffset();
				}
				SetStartingOffset(request.GetLong());
			}
			else
			{
				if (request.IsNamed("markastext"))
				{
					if (request.IsRead())
					{
						return "" + this.GetMarkAsText();
					}
					this.SetMarkAsText(request.GetBool());
				}
				else
				{
					if (request.IsNamed("writetoprogressevent"))
					{
						if (request.IsRead())
						{
							return "" + v();
						}
						base.Q(request.GetBool());
					}
					else
					{
						if (request.IsNamed("enablestreamingencryption"))
						{
							if (request.IsRead())
							{
								return "" + GetEncryptStreaming();
							}
							SetEncryptStreaming(request.GetBool());
						}
						else
						{
							if (request.IsNamed("aesgenerateuniquekeys"))
							{
								if (request.IsRead())
								{
									return "" + this.GetGenerateAesUniqueKeys();
								}
								SetGenerateAesUniqueKeys(request.GetBool());
							}
							else
							{
								if (request.IsNamed("ignoreversion"))
								{
									if (request.IsRead())
									{
										return "" + this.ignoreVersion;
									}
									this.ignoreVersion = request.GetBool();
								}
								else
								{
									if (request.IsNamed("Files.CompressionLevel"))
									{
										// The Files.* settings address one entry by the request's
										// index. Their read branch is taken only for an index
										// inside the entry list.
										if (request.IsRead() && request.GetIndex() < fkb.F())
										{
											return "" + ((ArchiveEntry)fkb.s(request.GetIndex())).N();
										}
										((ArchiveEntry)fkb.s(request.GetIndex())).A(request.GetInt());
									}
									else
									{
										if (request.IsNamed("Files.Salt"))
										{
											byte[] salt;
											if (request.IsRead() && request.GetIndex() < fkb.F())
											{
												salt = ((ArchiveEntry)fkb.s(request.GetIndex())).RN();
												// Salts travel as text: a read encodes the bytes
												// with StringUtil2.Encode(8, …) and then turns them
												// into a Latin-1 string, and a write reverses both
												// steps.
												return StringUtil2.ToLatin1String(StringUtil2.Encode(8, salt));
											}
											byte[] newSalt = StringUtil2.Decode(8, StringUtil2.GetLatin1Bytes(request.GetValue()));
											((ArchiveEntry)fkb.s(request.GetIndex())).ly(newSalt);
										}
										else
										{
											if (request.IsNamed("UseFileModifiedByte"))
											{
												if (request.IsRead())
												{
													return "" + useFileModifiedByte;
												}
												useFileModifiedByte = request.GetBool();
											}
											else
											{
												if (request.IsNamed("InheritPermissions"))
												{
													if (request.IsRead())
													{
														return "" + inheritPermissions;
													}
													inheritPermissions = request.GetBool();
												}
												else
												{
													if (request.IsNamed("CompressionMethod"))
													{
														if (request.IsRead())
														{
															return "" + this.GetCompressionMethod();
														}
														this.SetCompressionMethod(request.GetInt());
													}
													else
													{
														if (request.IsNamed("SubAllocSize"))
														{
															if (request.IsRead())
															{
																return "" + this.GetSubAllocSize();
															}
															SetSubAllocSize(request.GetInt());
														}
														else
														{
															if (request.IsNamed("MaximumModelOrder"))
															{
																if (request.IsRead())
																{
																	return "" + this.GetMaximumModelOrder();
																}
																SetMaximumModelOrder(request.GetInt());
															}
															else
															{
																if (request.IsNamed("BlockSize"))
																{
																	if (request.IsRead())
																	{
																		return "" + blockSize;
																	}
																	blockSize = request.GetInt();
																}
																else
																{
																	if (request.IsNamed("CloseArchiveAfterCompress"))
																	{
																		if (request.IsRead())
																		{
																			return "" + this.GetCloseArchiveAfterCompress();
																		}
																		SetCloseArchiveAfterCompress(request.GetBool());
																	}
																	else
																	{
																		if (request.IsNamed("Files.FileHash"))
																		{
																			// Files.FileHash has no write branch, so writing it
																			// changes nothing and returns an empty string.
																			if (request.IsRead() && request.GetIndex() < fkb.F())
																			{
																				return ((ArchiveEntry)fkb.s(request.GetIndex())).ls();
																			}
																		}
																		else
																		{
																			if (request.IsNamed("forceZip64Format"))
																			{
																				if (request.IsRead())
																				{
																					return "" + forceZip64;
																				}
																				forceZip64 = request.GetBool();
																			}
																			else
																			{
																				if (request.IsNamed("usePlatformCompressionApi"))
																				{
																					if (request.IsRead())
																					{
																						return "" + usePlatformCompressionApi;
																					}
																					usePlatformCompressionApi = request.GetBool();
																				}
																				else
																				{
																					if (request.IsNamed("VerifyPassword"))
																					{
																						if (request.IsRead())
																						{
																							// A negative index checks every entry, and any other
																							// index checks only that entry (see VerifyEntries).
																							int fileIndex = request.GetIndex();
																							return "" + VerifyEntries(fileIndex);
																						}
																					}
																					else
																					{
																						return base.ProcessSetting(request);
																					}
																				}
																			}
																		}
																	}
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			return "";
		}
		protected internal string Comment = "";
		private string password = "";
		/// <summary>
		/// The defaults for sub-allocation size and model order are passed to PpmdEncoder, and the
		/// block size to BlockEncoder, when CreateCompressor builds the compressor.
		/// </summary>
		private int subAllocSize = 64;
		private int maximumModelOrder = 16;
		private int blockSize = 9;
		/// <summary>
		/// While true, each SaveStreaming call finishes and closes its writer. While false, the
		/// writer stays open for later calls.
		/// </summary>
		private bool closeArchiveAfterCompress = true;
		private int writerState = WriterClosed;
		/// <summary>
		/// The handler is kept in U only when it implements IProgressHandler, so password and
		/// progress callbacks have nowhere to go otherwise.
		/// </summary>
		public ZipArchive(object handler, object owner) : base(owner)
		{
			if (handler is IProgressHandler)
			{
				U = (IProgressHandler)handler;
			}
		}
		/// <summary>
		/// Without a stream the CRC is read from the file at path. With a stream, every byte is
		/// read and the stream is then moved back by the number of bytes read, so WriteEntry can
		/// read the same data again. A stream that reports it cannot seek leads to error 106.
		/// </summary>
		private long ComputeCrc(string path, ByteStream stream)
		{
			FileInputStream file;
			byte[] fileBuffer;
			int fileRead;
			Crc32 fileCrc;
			if (stream == null)
			{
				file = new FileInputStream(path);
				fileBuffer = new byte[ArchiveCore.q];
				fileRead = 0;
				fileCrc = new Crc32();
				while ((fileRead = file.ReadOrMinusOne(fileBuffer, 0, ArchiveCore.q)) != -1)
				{
					fileCrc.Update(fileBuffer, 0, fileRead);
				}
				file.Close();
				return fileCrc.GetValue();
			}
			long total = 0L;
			byte[] buffer = new byte[ArchiveCore.q];
			int read = 0;
			Crc32 crc = new Crc32();
			while ((read = stream.ReadOrMinusOne(buffer, 0, ArchiveCore.q)) != -1)
			{
				total += read;
				crc.Update(buffer, 0, read);
			}
			stream.Seek(-total);
			if (!stream.CanSeek)
			{
				throw new CodedException(106, "The input stream does not support seeking. Please use a stream that supports seeking.");
			}
			return crc.GetValue();
		}
		public ZipEntry WriteEntry(string name, string path, int attributes, string extra, ByteStream input, long modified, IArchiveWriter writer, int encryption, string entryPassword, bool aesUniqueKeys, int level, bool fromFile, byte[] salt)
		{
			// Per-read progress through O is reported only for ArchiveWriter and ZipUpdateFile
			// writers.
			bool reportProgress = (writer is ArchiveWriter) || (writer is ZipUpdateFile);
			ZipEntry entry = new ZipEntry(name);
			// The caller's time is used unless the data comes from a file with no stream given, in
			// which case the file's own last-modified time is used.
			if (input != null || !fromFile)
			{
				entry.SetDosTime(modified);
			}
			else
			{
				entry.SetDosTime(new FileHandle(path).LastModified());
			}
			entry.SetExternalAttributes(attributes);
			entry.SetComment(extra);
			entry.SetText(this.GetMarkAsText());
			// Directories, detected by Ou(path) or by attribute bit 16, become stored entries with
			// zero sizes and no data. EndEntry is not called for them.
			if (Ou(path) || (attributes & 16) == 16)
			{
				entry.SetMethod(0);
				entry.SetVersion(10);
				entry.SetSize(0L);
				entry.SetCompressedSize(0L);
				writer.AppendEntry(entry);
			}
			else
			{
				// A negative level means the default D. Level 0 always stores the data as method
				// 0, whatever compressionMethod says.
				if (level < 0)
				{
					level = D;
				}
				entry.SetCompressionLevel(level);
				if (level == 0)
				{
					entry.SetMethod(0);
					entry.SetVersion(10);
				}
				else
				{
					switch (compressionMethod)
					{
						case 0:
						{
							entry.SetMethod(8);
							// Only the deflate case (method 8) passes the level on to the writer.
							// The other methods take no level here.
							writer.SetCompressionMethod(level);
							break;
						}

						case 1:
						{
							entry.SetMethod(98);
							break;
						}

						case 2:
						{
							entry.SetMethod(12);
							break;
						}

						default:
						{
							break;
						}
					}
				}
				// An archive-wide password overrides the entry's own password, and with it the
				// archive's AES key flag and encryptionAlgorithm replace the per-entry values. For
				// example, with password "" and entryPassword "x", the entry gets "x", the
				// aesUniqueKeys argument and the encryption argument.
				if (!password.Equals("") || !entryPassword.Equals(""))
				{
					entry.kr(fkr);
					entry.SetPassword(password.Equals("") ? entryPassword : password);
					entry.SetEncrypted(true);
					entry.SetAesUniqueKeys(password.Equals("") ? aesUniqueKeys : GenerateAesUniqueKeys);
					entry.SetSalt(salt);
					encryption = password.Equals("") ? encryption : encryptionAlgorithm;
					// With encryption value 0 the CRC must be known before the data is written.
					// That costs a full extra read of the input through ComputeCrc, unless
					// useFileModifiedByte is set, in which case the CRC is marked as not used.
					if (encryption == 0)
					{
						if (!useFileModifiedByte)
						{
							entry.SetCrc(ComputeCrc(path, input));
						}
						else
						{
							entry.SetCrcUnused(true);
						}
					}
					else
					{
						entry.SetEncryptionAlgorithm(encryption);
					}
				}
				// Zip64 is switched on when the stream is larger than the threshold. When there is
				// no stream, or the stream is small, the size of the file at path is checked
				// instead, and forceZip64 turns Zip64 on regardless.
				if (input != null && input.baseStream.Length > ZipConstants.Zip64ForceThreshold)
				{
					entry.SetZip64(true);
				}
				else if (new FileHandle(path).Length > ZipConstants.Zip64ForceThreshold)
				{
					entry.SetZip64(true);
				}
				if (forceZip64)
				{
					entry.SetZip64(true);
				}
				writer.AppendEntry(entry);
				// For file entries without a stream, the file is opened here. From then on the
				// same loop handles both kinds of source.
				if (input == null & fromFile)
				{
					input = new FileInputStream(path);
				}
				if (input != null)
				{
					HashAlgorithmBase hash = null;
					// An optional hash is computed while the data is written, using the algorithm
					// name returned by i(). An unknown name raises error 300.
					if (!StringUtil2.IsNullOrEmpty(i()))
					{
						try
						{
							hash = CryptographyHelper.CreateHashAlgorithm(i());
						}
						catch (CryptoException)
						{
							throw new CodedException(300, "Not supported hash algorithm:" + i());
						}
					}
					byte[] buffer = new byte[ArchiveCore.q];
					int read = 0;
					try
					{
						byte[] hashOutput = new byte[ArchiveCore.q];
						// Each read adds to the running total base.R, reports progress when
						// allowed, updates the hash and writes the block. The loop ends at end of
						// input or as soon as J is set.
						while ((read = input.ReadOrMinusOne(buffer, 0, ArchiveCore.q)) != -1 && !J)
						{
							base.R = base.R + read;
							if (reportProgress)
							{
								O((byte[])null, 0, fle, base.R);
							}
							if (read > 0 && hash != null)
							{
								try
								{
									hash.Transform(buffer, 0, read, hashOutput, 0);
								}
								catch (CryptoException ex)
								{
									throw new CodedException(301, "Error computing hash:" + CodedException.GetMessage(ex));
								}
							}
							writer.Write(buffer, 0, read);
							lo(0);
						}
						if (hash != null)
						{
							try
							{
								// The hash is finished with an empty final block, and its value is
								// stored on the entry.
								hash.Process(AuthenticatorSettings.EmptyBytes, 0, 0);
							}
							catch (CryptoException ex)
							{
								throw new CodedException(301, "Error computing hash:" + CodedException.GetMessage(ex));
							}
							entry.s(hash.HashValue);
						}
					}
					finally
					{
						// The input is closed in every case, including a stream the caller passed
						// in, so it cannot be used again after this call.
						input.Close();
					}
				}
				// On abort the entry is left without EndEntry and null is returned, and
				// CompressEntry and Append check J before using the result.
				if (J)
				{
					return null;
				}
				writer.EndEntry();
			}
			return entry;
		}
		protected internal virtual void CompressEntry(int index, IArchiveWriter writer)
		{
			// The one-element arrays act as out parameters. H gives the first skip decision and E
			// may change it, and the same pattern lets OnPasswordRequested replace the password.
			bool[] skip = new bool[] { H(((IEntryMetadata)fkb.i(index)).p(), index) };
			this.E(index, skip);
			if (skip[0])
			{
				return;
			}
			int attributes;
			string entryPassword;
			string[] passwordHolder;
			ZipEntry entry;
			// Directory entries added from disk with no stream get their attributes refreshed from
			// the file system before writing.
			if (((IEntryMetadata)fkb.i(index)).lt() == null && Ou(((IEntryMetadata)fkb.i(index)).p()))
			{
				int directoryAttributes = y(new FileHandle(((IEntryMetadata)fkb.i(index)).p()), true);
				((IEntryMetadata)fkb.i(index)).j(directoryAttributes);
			}
			attributes = ((IEntryMetadata)fkb.i(index)).A();
			entryPassword = ((IEntryMetadata)fkb.i(index)).RH();
			if (entryPassword == null)
			{
				entryPassword = "";
			}
			passwordHolder = new string[] { entryPassword };
			OnPasswordRequested(index, passwordHolder);
			if (!entryPassword.Equals(passwordHolder[0]))
			{
				entryPassword = passwordHolder[0];
			}
			entry = WriteEntry(((IEntryMetadata)fkb.i(index)).i(), ((IEntryMetadata)fkb.i(index)).p(), attributes, ((IEntryMetadata)fkb.i(index)).H(), ((IEntryMetadata)fkb.i(index)).lt(), FlagConverter.ToUnixMillis(((IEntryMetadata)fkb.i(index)).v()), writer, ((IEntryMetadata)fkb.i(index)).Rs(), entryPassword, ((IEntryMetadata)fkb.s(index)).t(), ((IEntryMetadata)fkb.s(index)).N(), ((IEntryMetadata)fkb.s(index)).w(), ((IEntryMetadata)fkb.s(index)).RN());
			// After a successful write, the results computed during writing (the CRC and the other
			// fields copied from the ZipEntry) are stored back into the entry's metadata, and the
			// entry is marked as done.
			if (!J)
			{
				((IEntryMetadata)fkb.s(index)).Q(entry.t());
				((IEntryMetadata)fkb.i(index)).d(entry.j());
				((IEntryMetadata)fkb.i(index)).Z(entry.GetCrc());
				((IEntryMetadata)fkb.i(index)).F(true);
				((IEntryMetadata)fkb.i(index)).lQ(entry.SetAesUniqueKeys());
				((ArchiveCore)this).O(index);
			}
		}
		public bool ContainsEntry(string name)
		{
			// The names are compared exactly, case-sensitive and ordinal, one by one through the
			// whole list.
			for (int index = 0; index < fkb.F(); index++)
			{
				if (((IEntryMetadata)fkb.i(index)).i().Equals(name))
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Appending checks the target first: in-memory data, an input stream or a missing file
		/// name is refused, and the file must exist. The current archive is then loaded into a
		/// second ZipArchive to learn the names already present. Entries marked for overwrite are
		/// removed first, and the selected new entries are then written through a reopened
		/// ZipUpdateFile.
		/// </summary>
		public void Append()
		{
			if (x())
			{
				w(125, "Component is busy.");
			}
			if (inMemoryData != null && inMemoryData.Length != 0)
			{
				w(121, "Append not supported for in-memory archives.");
			}
			else
			{
				if (fkv != null)
				{
					w(121, "Append not supported for streamed archives.");
				}
				else
				{
					if (fle.Length == 0)
					{
						w(121, "Append not supported for in-memory archives.");
					}
					else
					{
						if (!new FileHandle(fle).Exists())
						{
							w(119, "A valid archive filename must be specified.");
						}
					}
				}
			}
			bool completed = false;
			try
			{
				ZipArchive existing = new ZipArchive(U, new object());
				existing.SetInheritPermissions(GetInheritPermissions());
				existing.x(base.c());
				existing.SetArchiveFileName(H());
				if (x())
				{
					w(125, "Component is busy.");
				}
				// Both branches reopen the archive file as a ZipUpdateFile and load its entries
				// into existing. Only the else branch sets fkq.
				if (fkq == 1 && !Reader.HasChanged())
				{
					Reader = new ZipUpdateFile(fle, CreateCompressor(), fkr, U);
					existing.LoadEntries(Reader);
				}
				else
				{
					fkq = 1;
					Reader = new ZipUpdateFile(fle, CreateCompressor(), fkr, U);
					existing.LoadEntries(Reader);
				}
				// selected runs parallel to fkb, and toRemove runs parallel to the entries already
				// in the archive file.
				bool[] selected = new bool[fkb.F()];
				bool[] toRemove = new bool[Reader.EntryCount];
				bool removeExisting = false;
				int count = 0;
				fld = 0L;
				base.R = 0L;
				for (int index = 0; index < fkb.F(); index++)
				{
					selected[index] = false;
					if (!base.H(index))
					{
						IEntryMetadata item = (IEntryMetadata)fkb.i(index);
						bool add;
						// An entry with no source path and no stream, that is one defined only by
						// name, gets attribute bit 16 when its name ends in a slash or backslash.
						// It also gets the current time when its time is 0.
						if (!item.s() && StringUtil2.IsNullOrEmpty(item.p()) && item.lt() == null)
						{
							item.B(false);
							if (item.i().EndsWith("/") || item.i().EndsWith("\\"))
							{
								item.j(item.A() | 16);
							}
							if (item.v() == 0L)
							{
								long now = ArrayUtil.y();
								now = FlagConverter.y(now);
								item.v(now);
							}
						}
						else
						{
							item.B(true);
						}
						// When the name already exists, the r handler may rename the entry or
						// allow an overwrite, starting from the default fla. A rename takes
						// priority over an overwrite.
						add = !item.w();
						if (!item.s() && !H(item.p(), index))
						{
							if (!existing.ContainsEntry(item.i()))
							{
								add = true;
							}
							else
							{
								string name = item.i();
								string[] names = new string[] { name };
								bool[] overwrite = new bool[] { fla };
								r(names, overwrite);
								bool renamed = !name.Equals(names[0]);
								bool overwriteExisting = overwrite[0];
								if (overwriteExisting || renamed)
								{
									if (renamed)
									{
										add = true;
										item.y(names[0]);
									}
									else
									{
										if (overwriteExisting)
										{
											add = true;
											// Only the first existing entry with the same name is
											// marked for removal.
											for (int entryIndex = 0; entryIndex < Reader.EntryCount; entryIndex++)
											{
												if (name.Equals(Reader.GetEntry(entryIndex).GetName()))
												{
													toRemove[entryIndex] = true;
													break;
												}
											}
											removeExisting = true;
										}
									}
								}
							}
							// An entry that ends up not added is reported through B with code 133.
							if (!add)
							{
								B("File already exists in the archive.", 133, index, item.i());
							}
						}
						if (add)
						{
							selected[index] = true;
							if (item.lt() != null)
							{
								// fld sums the stream length or the Rw() size of every added
								// entry, and Append uses this total to decide on Zip64.
								fld += item.lt().fty.Length;
							}
							else
							{
								fld += item.Rw();
							}
							count++;
						}
					}
				}
				// Overwritten entries are removed first by rewriting the archive. After a flush
				// the archive is reopened, so the new entries are appended to the rewritten file.
				if (removeExisting)
				{
					fkq = 2;
					Reader.RemoveEntries(toRemove, existing);
					this.FlushWriter();
					Reader = new ZipUpdateFile(fle, CreateCompressor(), fkr, U);
					fkq = 1;
				}
				if (count > 0)
				{
					((ZipUpdateFile)Reader).SetComment(GetComment());
					// Zip64 is needed when the existing file size plus the new data would pass the
					// threshold.
					if (new FileHandle(fle).Length + fld > ZipConstants.Zip64ForceThreshold)
					{
						((ZipUpdateFile)Reader).SetUseZip64(true);
					}
					// The existing entries plus the new ones give the entries in the archive after
					// appending.
					if (Reader.EntryCount + count > 65534)
					{
						((ZipUpdateFile)Reader).SetUseZip64(true);
					}
					fkq = 2;
					for (int index = 0; index < fkb.F(); index++)
					{
						if (selected[index])
						{
							bool[] skip = new bool[1];
							this.E(index, skip);
							if (!skip[0])
							{
								IEntryMetadata item = (IEntryMetadata)fkb.i(index);
								int attributes = item.A();
								WriteEntry(item.i(), item.p(), attributes, "", item.lt(), FlagConverter.ToUnixMillis(item.v()), (ZipUpdateFile)Reader, item.Rs(), item.RH(), item.t(), item.N(), item.w(), item.RN());
								if (!J)
								{
									item.F(true);
									((ArchiveCore)this).O(index);
								}
							}
						}
					}
					// StartEntry, the same call SaveStreaming makes before closing, runs only when
					// not aborted. On abort, ReadByte is called instead.
					if (J)
					{
						((ZipUpdateFile)Reader).ReadByte();
					}
					else
					{
						((ZipUpdateFile)Reader).StartEntry();
					}
				}
				this.FlushWriter();
				completed = true;
				// After a clean run the archive is rescanned so that fkb matches the file, and J
				// is cleared for the next operation.
				fkq = 0;
				if (!J)
				{
					ScanArchive();
				}
				J = false;
				return;
			}
			catch (System.IO.IOException ex)
			{
				r(ex);
				return;
			}
			finally
			{
				// fkq is reset unless it was left at 1. When the try did not complete, the writer
				// is still flushed, and any IOException from that flush goes to r.
				if (fkq != 1)
				{
					fkq = 0;
				}
				if (!completed)
				{
					try
					{
						this.FlushWriter();
					}
					catch (System.IO.IOException ex)
					{
						r(ex);
					}
				}
			}
		}
		public void DeleteEntries(string pattern)
		{
			if (x())
			{
				w(125, "Component is busy.");
			}
			if (inMemoryData != null && inMemoryData.Length != 0)
			{
				w(122, "Delete not supported for in-memory archives.");
			}
			try
			{
				// Scanning first makes fkb line up index by index with the reader's entries, so
				// the remove flags match. An entry is removed when its name matches pattern but
				// not the pattern in this.a.
				ScanArchive();
				Reader.ReloadIfChanged();
				fkq = 2;
				bool[] remove = new bool[fkb.F()];
				for (int index = 0; index < fkb.F(); index++)
				{
					remove[index] = k(((IEntryMetadata)fkb.i(index)).i(), pattern, false) && !k(((IEntryMetadata)fkb.i(index)).i(), this.a, false);
				}
				Reader.RemoveEntries(remove, this);
				fkq = 1;
				if (!J)
				{
					ScanArchive();
				}
				J = false;
			}
			catch (System.IO.IOException ex)
			{
				r(ex);
			}
		}
		public void Update(string pattern)
		{
			if (x())
			{
				w(125, "Component is busy.");
			}
			if (inMemoryData != null && inMemoryData.Length != 0)
			{
				w(122, "Delete not supported for in-memory archives.");
			}
			if (!this.scanned)
			{
				w(116, "Please scan the archive first before updating.");
			}
			try
			{
				// The entries are cloned before ScanArchive, because LoadEntries clears fkb. The
				// snapshot keeps any pending changes to pass to ApplyUpdates, and when Clone
				// throws, the original object is kept instead.
				ObjectList copies = new ObjectList();
				bool[] update;
				for (int index = 0; index < fkb.F(); index++)
				{
					try
					{
						copies.Add(((IEntryMetadata)fkb.s(index)).Clone());
					}
					catch (System.Exception)
					{
						copies.Add((IEntryMetadata)fkb.s(index));
					}
				}
				ScanArchive();
				Reader.ReloadIfChanged();
				fkq = 2;
				update = new bool[fkb.F()];
				for (int index = 0; index < fkb.F(); index++)
				{
					// The same selection rule as DeleteEntries: the name must match pattern and
					// must not match this.a.
					update[index] = k(((IEntryMetadata)fkb.i(index)).i(), pattern, false) && !k(((IEntryMetadata)fkb.i(index)).i(), this.a, false);
				}
				Reader.ApplyUpdates(update, copies, this);
				fkq = 1;
				if (!J)
				{
					ScanArchive();
				}
				J = false;
			}
			catch (System.IO.IOException ex)
			{
				r(ex);
			}
		}
		public void SetInputStream(ByteStream stream)
		{
			fkv = stream;
		}
		public ByteStream GetInputStream()
		{
			return fkv;
		}
		public void SetOutputStream(ByteStream stream)
		{
			fku = stream;
		}
		/// <summary>
		/// An unknown compressionMethod falls back to LzMatchFinder, the same as value 0.
		/// </summary>
		public TransformBase CreateCompressor()
		{
			TransformBase compressor;
			switch (compressionMethod)
			{
				case 0:
				{
					compressor = new LzMatchFinder();
					break;
				}

				case 1:
				{
					compressor = new PpmdEncoder(this.GetMaximumModelOrder(), this.GetSubAllocSize());
					break;
				}

				case 2:
				{
					compressor = new BlockEncoder(blockSize);
					break;
				}

				default:
				{
					compressor = new LzMatchFinder();
					break;
				}
			}
			return compressor;
		}
		/// <summary>
		/// On the first call, or after a close, this picks a writer. An output stream or the flag
		/// flc leads to a StreamingWriter, and only flc gives it this object as sink, so with
		/// neither a stream nor a file the bytes leave through Write. Otherwise an ArchiveWriter
		/// opens the file read-write. Later calls while the writer is open go through A() instead.
		/// </summary>
		public override void SaveStreaming()
		{
			try
			{
				if (writerState == WriterClosed)
				{
					if (!le())
					{
						return;
					}
					fkq = 2;
					FileHandle archiveFile = fle.Equals("") ? null : new FileHandle(fle);
					TransformBase compressor = CreateCompressor();
					if (flc && fku != null)
					{
						activeWriter = new StreamingWriter(fku, compressor, fkr, (IArchiveSink)this);
					}
					else
					{
						if (fku != null)
						{
							activeWriter = new StreamingWriter(fku, compressor, fkr, (IArchiveSink)null);
						}
						else
						{
							if (flc && archiveFile == null)
							{
								activeWriter = new StreamingWriter((ByteStream)null, compressor, fkr, (IArchiveSink)this);
							}
							else
							{
								if (flc)
								{
									activeWriter = new StreamingWriter((ByteStream)new FileOutputStream(archiveFile), compressor, fkr, (IArchiveSink)this);
								}
								else
								{
									activeWriter = new ArchiveWriter(new StreamSource(archiveFile, "rw"), compressor, fkr);
								}
							}
						}
					}
					// Writing starts at the configured starting offset, so data before that offset
					// in the output is kept.
					activeWriter.TruncateAt(GetStartingOffset());
					activeWriter.SetCompressionEnabled(true);
					activeWriter.SetComment(Comment);
					if (fld > ZipConstants.Zip64ForceThreshold || forceZip64)
					{
						activeWriter.SetUseZip64(true);
					}
					// 65534 or more entries also force Zip64, matching the entry-count check in
					// Append.
					if (fkb.F() >= 65534)
					{
						activeWriter.SetUseZip64(true);
					}
					// An archive password with streaming output is refused with error 106 unless
					// EncryptStreaming is set.
					if (!password.Equals(""))
					{
						if (flc || fku != null)
						{
							if (!this.EncryptStreaming)
							{
								w(106, "Streaming not supported while encrypting zip files.");
							}
						}
					}
					// Keeping the writer open lets the next call add entries to the same archive.
					if (!this.GetCloseArchiveAfterCompress())
					{
						writerState = WriterOpen;
					}
				}
				else
				{
					A();
				}
				for (int index = 0; index < fkb.F(); index++)
				{
					// Only entries flagged in fkc are written, and no further entries start once J
					// is set.
					if (fkc[index] && !J)
					{
						this.CompressEntry(index, activeWriter);
					}
				}
				if (this.GetCloseArchiveAfterCompress())
				{
					if (!J)
					{
						activeWriter.StartEntry();
					}
					// A caller's output stream is closed only when fkt is set, and otherwise the
					// caller keeps ownership of it. The writer is always dropped here.
					if (fku == null || fkt)
					{
						activeWriter.Close();
					}
					activeWriter = null;
					writerState = WriterClosed;
				}
			}
			catch (System.Exception ex)
			{
				writerState = WriterClosed;
				try
				{
					if (fku == null || fkt)
					{
						if (activeWriter != null)
						{
							activeWriter.Close();
						}
					}
				}
				catch (System.Exception)
				{
				}
				fkq = 0;
				if (ex is System.IO.IOException)
				{
					r(ex);
				}
				else
				{
					if (ex is CodedException)
					{
						throw (CodedException)ex;
					}
					string typeName = ex.GetType().Name;
					string message = "Unknown exception type (" + typeName + "): " + CodedException.GetMessage(ex);
					throw new CodedException(700, message);
				}
			}
			fkq = 0;
			// On abort the partly written archive file is deleted, errors from the delete are
			// ignored, and the component is reset.
			if (J)
			{
				try
				{
					new FileHandle(fle).Delete();
				}
				catch (System.Exception)
				{
				}
				Reset();
			}
		}
		private void LoadEntries(ZipFile zip)
		{
			fkb.Clear();
			for (int index = 0; index < zip.EntryCount; index++)
			{
				ZipEntry entry = zip.GetEntry(index);
				AddNewEntry();
				((IEntryMetadata)fkb.i(index)).v(FlagConverter.y(entry.GetDosTime()));
				((IEntryMetadata)fkb.i(index)).y(base.k(entry.GetName()).Replace('\u00A0', 'á'));
				((IEntryMetadata)fkb.i(index)).s(i(entry.GetName()).Replace('\u00A0', 'á'));
				((IEntryMetadata)fkb.i(index)).d(entry.j());
				((IEntryMetadata)fkb.i(index)).Z(entry.GetCrc());
				((IEntryMetadata)fkb.i(index)).j(entry.GetExternalAttributes());
				((IEntryMetadata)fkb.i(index)).H(entry.GD());
				((IEntryMetadata)fkb.i(index)).lO(password);
				((IEntryMetadata)fkb.i(index)).lj(entry.v());
				((IEntryMetadata)fkb.i(index)).Q(entry.t());
				((IEntryMetadata)fkb.i(index)).lE(entry.Gp() ? entry.GF() : 0);
				((IEntryMetadata)fkb.i(index)).F(true);
			}
			Comment = zip.Comment;
			this.scanned = true;
		}
		public override void ScanArchive()
		{
			if (x())
			{
				w(125, "Component is busy.");
			}
			// The source order is the input stream first, then non-empty in-memory bytes, then the
			// file name, and an empty file name leads to error 119. Any previous reader is flushed
			// before it is replaced.
			fkq = 1;
			try
			{
				if (Reader != null)
				{
					this.FlushWriter();
				}
				if (fkv != null)
				{
					Reader = new ZipFile(fkv, fkr, U, this.ignoreVersion);
				}
				else
				{
					if (inMemoryData == null || inMemoryData.Length == 0)
					{
						if (fle.Equals(""))
						{
							w(119, "A valid archive filename must be specified.");
						}
						Reader = new ZipFile(fle, fkr, U, this.ignoreVersion);
					}
					else
					{
						Reader = new ZipFile(inMemoryData, fkr, U, this.ignoreVersion);
					}
				}
				// The reader stays open only when usePlatformCompressionApi is set.
				Reader.SetKeepOpen(usePlatformCompressionApi);
				LoadEntries(Reader);
				Reader.BeginUpdate();
			}
			catch (System.Exception ex)
			{
				// A failed scan leaves an empty entry list before the error is passed to r.
				fkb.Clear();
				base.M();
				r(ex);
			}
		}
		/// <summary>
		/// An empty per-entry password leaves the reader's current password unchanged.
		/// </summary>
		protected internal override void ApplyEntryPassword(int index)
		{
			string entryPassword = ((IEntryMetadata)fkb.s(index)).RH();
			if (!entryPassword.Equals(""))
			{
				Reader.SetPassword(GetPasswordBytes(entryPassword));
			}
		}
		protected internal override void RewindReader()
		{
			Reader.ReloadIfChanged();
		}
		protected internal override void CloseReader()
		{
			Reader.BeginUpdate();
		}
		protected internal void FlushWriter()
		{
			if (Reader != null)
			{
				Reader.EndUpdate();
			}
		}
		/// <summary>
		/// The target path is checked against the extraction directory first. Directory entries,
		/// marked by attribute bit 16, only create folders, and that happens only when m is set and
		/// the path is not empty. File entries are written by c, and their attributes are then
		/// applied through H.
		/// </summary>
		protected internal override void ExtractEntry(int index)
		{
			try
			{
				if (!IsInsideExtractDirectory(((IEntryMetadata)fkb.i(index)).p()))
				{
					w(113, "Entry path is outside the extraction directory.");
					return;
				}
				if ((Reader.GetEntry(index).GetExternalAttributes() & 16) != 0)
				{
					if (((IEntryMetadata)fkb.i(index)).p().Length > 0 && this.m)
					{
						string directory = fka + ((IEntryMetadata)fkb.i(index)).p();
						if (!new FileHandle(directory).Exists() && !new FileHandle(directory).MakeDirectories())
						{
							w(113, "Failed to create necessary directories.");
						}
					}
				}
				else
				{
					if (this.c(((IEntryMetadata)fkb.i(index)).p(), ((IEntryMetadata)fkb.i(index)).i(), Reader.OpenEntry(index), Reader.GetEntry(index).GetDosTime(), index) && !J && this.m && !((IEntryMetadata)fkb.i(index)).p().Equals(""))
					{
						H(new FileHandle(fka + ((IEntryMetadata)fkb.i(index)).p()), ((IEntryMetadata)fkb.i(index)).A());
					}
				}
			}
			catch (System.IO.IOException ex)
			{
				r(ex);
			}
			catch (CodedException ex)
			{
				// Error 105 asks the handler for a password. An empty answer rethrows the error,
				// and any other answer is stored and the extraction is retried by recursion, which
				// repeats for as long as the handler keeps supplying passwords that fail.
				if (ex.GetCode() == 105)
				{
					string[] passwordHolder = new string[] { "" };
					OnPasswordRequested(index, passwordHolder);
					if (passwordHolder[0].Length == 0)
					{
						throw ex;
					}
					((IEntryMetadata)fkb.s(index)).lO(passwordHolder[0]);
					ApplyEntryPassword(index);
					ExtractEntry(index);
				}
				else
				{
					throw ex;
				}
			}
		}
		/// <summary>
		/// The base directory and the entry path are joined, resolved to full paths and compared
		/// ordinally. For example, base "/data/" with path "../etc/x" resolves to "/etc/x", which
		/// does not start with "/data/", so the method returns false. An empty path always passes.
		/// </summary>
		private bool IsInsideExtractDirectory(string relativePath)
		{
			if (string.IsNullOrEmpty(relativePath))
			{
				return true;
			}
			string baseDirectory = string.IsNullOrEmpty(fka) ? "" : fka;
			string root = Path.GetFullPath(baseDirectory.Length == 0 ? "." : baseDirectory);
			if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
			{
				// A separator is appended to the root, so a sibling such as
				// "/data2" does not match the root "/data".
				root += Path.DirectorySeparatorChar;
			}
			string target = Path.GetFullPath(baseDirectory + relativePath);
			// The second test accepts a target that is the root itself, without the trailing
			// separator.
			return target.StartsWith(root, StringComparison.Ordinal) || (target + Path.DirectorySeparatorChar).Equals(root, StringComparison.Ordinal);
		}
		protected internal override void FlushArchive()
		{
			if (Reader != null)
			{
				this.FlushWriter();
			}
		}
		/// <summary>
		/// Compression method, sub-allocation size, model order, block size, the AES key flag and
		/// the other flags not named here keep their values.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			SetPassword("");
			this.SetComment("");
			this.SetMarkAsText(false);
			startingOffset = 0L;
			this.scanned = false;
			usePlatformCompressionApi = false;
			forceZip64 = false;
			writerState = WriterClosed;
		}
		/// <summary>
		/// A negative index checks every entry. For each entry whose v() is true, the entry must
		/// open with its password applied, and the first failure returns false. Exceptions outside
		/// that check are swallowed, so the result stays true, and the reader is always returned to
		/// BeginUpdate.
		/// </summary>
		public bool VerifyEntries(int entryIndex)
		{
			bool valid = true;
			if (!this.scanned)
			{
				ScanArchive();
			}
			try
			{
				Reader.ReloadIfChanged();
				for (int index = 0; index < Reader.Entries.Length; index++)
				{
					if (entryIndex < 0 || entryIndex == index)
					{
						ZipEntry entry = Reader.Entries[index];
						ApplyEntryPassword(index);
						if (entry.v())
						{
							ByteStream stream = null;
							try
							{
								try
								{
									stream = Reader.OpenEntry(index);
								}
								catch (System.Exception)
								{
									valid = false;
									break;
								}
							}
							finally
							{
								if (stream != null)
								{
									try
									{
										stream.Close();
									}
									catch (System.Exception)
									{
									}
								}
							}
						}
					}
				}
			}
			catch (System.Exception)
			{
			}
			finally
			{
				try
				{
					Reader.BeginUpdate();
				}
				catch (System.Exception)
				{
				}
			}
			return valid;
		}
		/// <summary>
		/// Password requests reach the handler only when U was set by the constructor. Without a
		/// handler the holder keeps its value.
		/// </summary>
		public void OnPasswordRequested(int index, string[] passwordHolder)
		{
			if (U != null && U is IProgressHandler)
			{
				((IProgressHandler)U).GS(index, passwordHolder);
			}
		}
		/// <summary>
		/// These values are what writerState holds: closed, or kept open between SaveStreaming
		/// calls.
		/// </summary>
		private static int WriterClosed = 0;
		private static int WriterOpen = 1;
	}
}
