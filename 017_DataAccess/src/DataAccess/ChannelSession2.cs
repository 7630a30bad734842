/*
 * Holds one open channel on either a file or a directory listing, with bit flags recording how it
 * was opened. ProcessRequest picks a route: with bit 4 set (from the constructor) it lists a
 * directory into Parts, otherwise it opens a FileBackedStream in Reader. ReadBytes and WriteBytes
 * then work on Reader, while ReadNextValues walks Parts from Position. The version passed to
 * ProcessRequest is stored and used later by ReadNextValues, so ProcessRequest must run first.
 */
using System;
using System.IO;

namespace DataAccess
{
    internal sealed class ChannelSession2
    {
        public string Key;

        public string Path;

        public string Alias;

        public int Flags;

        public FileBackedStream Reader;

        public string[] Parts;

        public int Position;

        private int version;

        private ProfileSettings owner;

        /// <summary>
        /// Its flag, set by open bit 4, makes WriteBytes ignore the given offset and write at the
        /// current end of the stream.
        /// </summary>
        private FormatterStateHolder.ConnectionStateFlags state;

        /// <summary>
        /// Passing true for b sets bit 4, which later sends ProcessRequest to OpenDirectory instead
        /// of opening a file.
        /// </summary>
        public ChannelSession2(string a, bool b)
        {
            state = new FormatterStateHolder.ConnectionStateFlags();
            state.flag = false;
            if (b)
            {
                Flags = 4;
            }
            Path = a;
        }

        public string GetKey()
        {
            return Key;
        }

        public void SetKey(string a)
        {
            Key = a;
        }

        public string GetPath()
        {
            return Path;
        }

        public string GetAlias()
        {
            return Alias;
        }

        public void SetAlias(string a)
        {
            Alias = a;
        }

        public void SetParts(string[] a)
        {
            Parts = a;
        }

        public void SetOwner(ProfileSettings a)
        {
            owner = a;
        }

        public ProfileSettings GetOwner()
        {
            return owner;
        }

        public bool IsClosed()
        {
            return (Flags & 128) != 0;
        }

        public void MarkClosed()
        {
            Flags |= 128;
        }

        public bool IsDirty()
        {
            return (Flags & 4) != 0;
        }

        public bool HasHeader()
        {
            return (Flags & 1) != 0;
        }

        public bool IsCompressed()
        {
            return (Flags & 2) != 0;
        }

        public bool HasNoReader()
        {
            return Reader == null;
        }

        /// <summary>
        /// Returns 0 at once if bit 128 is set. Bit 4 takes priority over d, so a directory session
        /// never reaches OpenFileExtended even when d is above 4.
        /// </summary>
        public int ProcessRequest(int a, int b, ProfileSettings c, int d)
        {
            version = d;
            if (IsClosed())
            {
                return 0;
            }
            FileLocator locator = new FileLocator(GetAlias());
            if (IsDirty())
            {
                return OpenDirectory(locator, b);
            }
            if (d > 4)
            {
                return OpenFileExtended(locator, a, b, c);
            }
            return OpenFile(locator, b, c);
        }

        /// <summary>
        /// Returns 0 when the offset is at or past the end. For example, with a length of 100,
        /// offset 100 reads nothing.
        /// </summary>
        public int ReadBytes(byte[] a, long b)
        {
            if (Reader == null)
            {
                return 0;
            }
            if (b < Reader.GetLength())
            {
                Reader.Seek(b);
                return Reader.ReadBuffer(a);
            }
            return 0;
        }

        public void WriteBytes(byte[] a, long b)
        {
            if (Reader == null)
            {
                return;
            }
            // Writing past the end first grows the stream. For example, with length 10 and offset
            // 20, the length is set to 20 before the write.
            if (b > Reader.GetLength())
            {
                Reader.SetLength(b);
            }
            if (state.flag)
            {
                b = Reader.GetLength();
            }
            Reader.Seek(b);
            Reader.Write(a);
        }

        /// <summary>
        /// Writes each entry into a[0], so a needs at least one slot. Position is advanced before
        /// the checks, so the next call resumes after the entry just returned.
        /// </summary>
        public bool ReadNextValues(string[] a, ProfileSettings b, bool c)
        {
            if (!IsDirty() || Parts == null)
            {
                return false;
            }
            while (Position < Parts.Length)
            {
                a[0] = Parts[Position++];
                // A closed session returns the entry without applying the access rules.
                if (IsClosed())
                {
                    return true;
                }
                FileLocator entry = new FileLocator(Alias, a[0]);
                if (ConnectionHelpers2.ApplyAccessRules(entry, b, version, c))
                {
                    return true;
                }
            }
            return false;
        }

        public void CloseReader()
        {
            if (Reader == null)
            {
                return;
            }
            // An IOException from Close is ignored, and Reader is still cleared afterwards.
            try
            {
                Reader.Close();
            }
            catch (IOException)
            {
            }
            Reader = null;
        }

        /// <summary>
        /// Open bits: 1 sets the header flag, 2 changes the mode and sets the compressed flag, 8
        /// allows a missing file, 16 deletes an existing file, and 4 turns on writing at the end.
        /// Returns 2 when the file is missing and bit 8 is clear.
        /// </summary>
        private int OpenFile(FileLocator a, int b, ProfileSettings c)
        {
            string mode = MelmeTro.Formatters.toitalic.Ⴃ(991548640, 'À', 1) as string;
            if ((b & 1) != 0)
            {
                Flags |= 1;
            }
            if ((b & 2) != 0)
            {
                mode = QueryPreparationStatement.ConcatenateValues<string, string>(mode, ReturnValueCommand.DecodeTableEntry(1079453601, 19, 7, 8L), 789, 771) as string;
                Flags |= 2;
            }
            if ((b & 8) == 0 && !a.HasFile())
            {
                return 2;
            }
            // The existence check above runs before this delete, so bits 8 and 16 together open a
            // fresh file.
            if ((b & 16) != 0 && a.HasFile())
            {
                a.TryDelete();
            }
            if ((b & 4) != 0)
            {
                state.flag = true;
            }
            Reader = new FileBackedStream(a, mode);
            return 0;
        }

        private int OpenFileExtended(FileLocator a, int b, int c, ProfileSettings d)
        {
            throw new AppException(-1, nsoftware.IPWorks.ECertMgr.Ⴍ(10, 6, 675196427));
        }

        /// <summary>
        /// Returns 19 when the location does not exist and 3 when it yields no segments. Otherwise
        /// it resets Position so that ReadNextValues starts from the first entry.
        /// </summary>
        private int OpenDirectory(FileLocator a, int b)
        {
            if (!a.Exists())
            {
                return 19;
            }
            Position = 0;
            Parts = a.GetSegments();
            if (Parts == null)
            {
                return 3;
            }
            for (int i = 0; i < Parts.Length; i++)
            {
                Parts[i] = ResolvePath(Parts[i]);
            }
            // With bit 1 set, only the entries whose combined alias path fails Validate are kept,
            // and Parts is rebuilt at that smaller size.
            if ((b & 1) == 1)
            {
                ItemList entries = new ItemList();
                for (int i = 0; i < Parts.Length; i++)
                {
                    FileLocator entry = new FileLocator(ConditionNormalizer2.ConcatOrReplace<string, string, string>(GetAlias(), TDS.Core.TDS_Token.DecodeCachedString(typeof(PassThroughTransform), 7, 1094167584), Parts[i], 'ʮ', 708));
                    if (!ConnectionHelpers2.Validate(entry))
                    {
                        MelmeTro.core.ValueResultSet.AddToList<object, System.Collections.ArrayList>(entries, Parts[i], 900, 949);
                    }
                }
                Parts = new string[entries.CountItems()];
                for (int i = 0; i < Parts.Length; i++)
                {
                    Parts[i] = (string)entries.GetValueAt(i);
                }
            }
            return 0;
        }

        private string ResolvePath(string a)
        {
            FileLocator locator = new FileLocator(a);
            return locator.GetPath();
        }

        /// <summary>
        /// Runs the registration once, before the first instance is created or any static member is
        /// used.
        /// </summary>
        static ChannelSession2()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
