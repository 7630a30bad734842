/*
 * Gathers files from disk into a list of archive entries, chooses which entries to leave out, and
 * runs the per-entry extraction loop for derived classes. AddFilesFromList splits a '|' list and
 * either adds a named path, walking folders when recursive is set, or scans a folder for wildcard
 * matches. Paths already listed and the archive file itself are never added. Before output,
 * IsStreamingEnabled fills entryFlags and TotalSize. For extraction, RunExtraction selects entries
 * by pattern, then ProcessEntries calls the abstract ExtractEntry for each chosen entry between
 * BeginSession and EndSession. Patterns in targetFolder and bits in modeFlags both exclude
 * entries, and path comparisons ignore case unless UsesForwardSlash is set.
 */
using System;
using System.IO;

namespace App.Messaging
{
    internal abstract class ArchiveExtractorBase : ArchiveWriterBase
    {
        /**
         * Whether only the file names are used for extracted entries, without their folders.
         */
        private bool extractFilesOnly;

        /**
         * Stores the base directory that entries are written to.
         */
        protected internal string baseDirectory = "";

        /**
         * Stores all information on the files to be processed.
         */
        protected internal ObjectList3 entries = new ObjectList3();

        /**
         * Marks which entries are selected for processing.
         */
        protected internal bool[] entryFlags = new bool[0];

        /**
         * Stores the '|'-separated patterns of files that are skipped.
         */
        protected internal string targetFolder = "";

        /// <summary>
        /// Attribute bits that exclude an entry: ShouldSkipEntry and ProcessEntries leave out any
        /// entry whose r() shares a bit with this value. ParseExcludedAttributes sets it, so "HR"
        /// gives 2|1 = 3.
        /// </summary>
        protected internal int modeFlags;

        /// <summary>
        /// When true, AddEntryByName walks into named folders, ScanDirectory descends into
        /// subfolders, and MatchesAny lets a wildcard pattern match names in folders below the
        /// pattern's own folder.
        /// </summary>
        protected internal bool recursive;

        /// <summary>
        /// Overwriting and recursion both start enabled, and Reset restores the same defaults.
        /// </summary>
        public ArchiveExtractorBase(object l)
            : base(l)
        {
            this.OverwriteDefault = true;
            this.recursive = true;
        }

        /// <summary>
        /// Not allowed while IsBusy reports true (error 125). Before the new name is passed to the
        /// base, each entry is reset through ReleaseEntryStreams and the base output is closed. An
        /// IOException from these steps goes to ThrowWrapped.
        /// </summary>
        public override void SetArchiveFileName(String val)
        {
            if (this.IsBusy())
            {
                this.ThrowError(125, "Component is busy.");
            }

            try
            {
                this.ReleaseEntryStreams();

                base.CloseOutput();
                base.SetArchiveFileName(val);
            }
            catch (IOException ex)
            {
                this.ThrowWrapped(ex);
            }
        }

        /**
         * Resets the stream positions of all entries.
         */
        protected internal void ReleaseEntryStreams()
        {
            for (var index = 0; index < this.entries.Size(); ++index)
            {
                ((ArchiveEntry3)this.entries.Get(index)).N(-1L);
                ((ArchiveEntry3)this.entries.Get(index)).t(-1L);
            }

            return;
        }


        /// <summary>
        /// Passes FromArchivePath(param) to d() on one entry. Error 125 is reported only in State
        /// 3, the state ProcessEntries holds while it runs. In any state except 2, the base output
        /// is closed and entry streams are released before the change.
        /// </summary>
        public void SetEntryPath(int index, String param)
        {
            if (this.State == 3)
            {
                this.ThrowError(125, "Component is busy.");
            }

            try
            {
                if (this.State != 2)
                {
                    base.CloseOutput();
                    this.ReleaseEntryStreams();
                }

                // Valid indexes run from 0 to Size() - 1; anything else reports error 117.
                if (index < 0 || index >= this.entries.Size())
                {
                    this.ThrowError(117, "Index out of range.");
                }

                ((ArchiveEntry3)this.entries.Get(index)).d(this.FromArchivePath(param));
            }
            catch (IOException ex)
            {
                this.ThrowWrapped(ex);
            }
        }


        /// <summary>
        /// Takes the '|' list of exclusion patterns used by ShouldSkipEntry and RunExtraction. It
        /// cannot be changed while busy.
        /// </summary>
        public void SetTargetFolder(string value)
        {
            if (this.IsBusy())
            {
                this.ThrowError(125, "Component is busy.");
            }

            this.targetFolder = value;
        }

        /// <summary>
        /// Returns the exclusion pattern list. Calls written as base.CloseOutput() elsewhere in
        /// this class reach the base class method, not this getter.
        /// </summary>
        public string CloseOutput()
        {
            return this.targetFolder;
        }

        /// <summary>
        /// Returns extractFilesOnly. When it is true, ProcessEntries passes the file-name part of
        /// each entry's ge() to c() before extracting that entry.
        /// </summary>
        public bool GetArchiveFileName()
        {
            return this.extractFilesOnly;
        }

        /// <summary>
        /// Sets extractFilesOnly. Unlike the busy-checked setters, this one is accepted at any
        /// time.
        /// </summary>
        public void SetIgnoreErrors(bool value)
        {
            this.extractFilesOnly = value;
        }

        /// <summary>
        /// The only writer of modeFlags in this class. It is refused while busy.
        /// </summary>
        private void SetExcludedAttributes(int val)
        {
            if (this.IsBusy())
            {
                this.ThrowError(125, "Component is busy.");
            }

            this.modeFlags = val;
        }

        /// <summary>
        /// SetOverwriteMode and GetWriteToFile both work on OverwriteDefault, which the constructor
        /// and Reset set to true.
        /// </summary>
        public void SetOverwriteMode(bool value)
        {
            this.OverwriteDefault = value;
        }

        public bool GetWriteToFile()
        {
            return this.OverwriteDefault;
        }

        /// <summary>
        /// A value that IntWrapper.ParseInt accepts is stored as the bit mask directly. If parsing
        /// throws, the letter form below is used instead.
        /// </summary>
        private void ParseExcludedAttributes(string l)
        {
            int ae;
            try
            {
                ae = IntWrapper.ParseInt(l);
                this.SetExcludedAttributes(ae);
                return;
            }
            catch (Exception)
            {
            }

            // Each of H, S, A and R found anywhere in the upper-cased text adds its bit, and other
            // characters are ignored. For example, "rh" becomes "RH", giving 1|2 = 3.
            ae = 0;
            l = l.ToUpper();
            if (l.IndexOf('H') != -1)
            {
                ae |= 2;
            }

            if (l.IndexOf('S') != -1)
            {
                ae |= 4;
            }

            if (l.IndexOf('A') != -1)
            {
                ae |= 32;
            }

            if (l.IndexOf('R') != -1)
            {
                ae |= 1;
            }

            this.SetExcludedAttributes(ae);
        }

        /// <summary>
        /// Rebuilds the letter form of modeFlags in the fixed order H, S, A, R, so a value of 3
        /// reads back as "HR". Bits other than 1, 2, 4 and 32 do not appear in the result.
        /// </summary>
        public String Abort()
        {
            String cS = "";
            if ((this.modeFlags & 2) == 2)
            {
                cS += "H";
            }

            if ((this.modeFlags & 4) == 4)
            {
                cS += "S";
            }

            if ((modeFlags & 32) == 32)
            {
                cS += "A";
            }

            if ((this.modeFlags & 1) == 1)
            {
                cS += "R";
            }

            return cS;
        }

        /// <summary>
        /// Refused while busy, because a scan or match in progress reads this flag.
        /// </summary>
        public void SetRecursive(bool value)
        {
            if (this.IsBusy())
            {
                this.ThrowError(125, "Component is busy.");
            }

            this.recursive = value;
        }

        public bool IsRecursive()
        {
            return this.recursive;
        }

        /// <summary>
        /// Stores ToArchivePath(value) and appends PathSeparator unless value is empty or already
        /// ends in '/' or '\\'. The ending test is made on value before conversion. WriteEntry
        /// prefixes this string to every non-empty item.
        /// </summary>
        public virtual void SetBaseDirectory(String value)
        {
            this.baseDirectory = this.ToArchivePath(value);
            if (!value.Equals("") && !this.EndsWithSeparator(value))
            {
                baseDirectory += ArchiveWriterBase.PathSeparator;
            }
        }

        public string GetBaseDirectory()
        {
            return this.baseDirectory;
        }

        /// <summary>
        /// Handles three option names itself and passes any other name to the base. For each one,
        /// IsRead chooses between returning the current value as text and applying the given value
        /// and returning "". The excludedattributes option always reads back in letter form from
        /// Abort, even when it was set as a number.
        /// </summary>
        protected internal override String GetOrSetOption(ConfigParser props)
        {
            if (props.IsNamed("excludedattributes"))
            {
                if (props.IsRead())
                {
                    return this.Abort() ?? "";
                }

                ParseExcludedAttributes(props.GetRawValue());
                return "";
            }
            else if (props.IsNamed("GuiAvailable"))
            {
                if (props.IsRead())
                {
                    return this.PP().ToString() ?? "";
                }

                this.RUK(props.GetBool());
                return "";
            }
            else if (props.IsNamed("ExtractFilesOnly"))
            {
                if (props.IsRead())
                {
                    return this.GetArchiveFileName().ToString() ?? "";
                }

                this.SetIgnoreErrors(props.GetBool());
                return "";
            }

            return base.GetOrSetOption(props);
        }

        /**
         * Method for writing a file to disk or OutputStream
         **/
        protected internal bool WriteEntry(String item, string val, ByteStream2 stream, long size, int time)
        {
            // Only a non-empty item written to a file goes through this block. The base directory
            // is prefixed and parent directories are created. If a directory already has that
            // path, the call succeeds only when val ends with "/" and otherwise reports error 112.
            // All other cases go to ExtractEntry. False is returned only if ThrowWrapped returns
            // after an IOException.
            if (!item.Equals("") && base.WriteToFile)
            {
                item = this.baseDirectory + item;
                this.CreateParentDirectories(item);
                if (this.DirectoryExists(item))
                {
                    if (!val.EndsWith("/"))
                    {
                        throw new MailException(112, "Can't write file " + item +
                                ": a directory of that name already exists.");
                    }

                    if (this.PreserveModifiedTime)
                    {
                        new CommandDetector(item).SetLastModified(size);
                    }

                    return true;
                }
            }

            try
            {
                return this.ExtractEntry(item, val, stream, size, time, false);
            }
            catch (IOException ex)
            {
                this.ThrowWrapped(ex);
            }

            return false;
        }

        /// <summary>
        /// True means the entry is left out. An entry whose ge() is empty is never skipped.
        /// Otherwise the entry is skipped when its r() shares a bit with modeFlags, when its full
        /// path equals the full path of ArchiveFileName, or when it matches a targetFolder pattern,
        /// where both sides are first resolved to full paths.
        /// </summary>
        protected internal bool ShouldSkipEntry(int index)
        {
            if (((ArchiveEntry3)this.entries.Get(index)).ge().Equals(""))
            {
                return false;
            }

            if ((this.modeFlags & ((ArchiveEntry3)this.entries.Get(index)).r()) != 0)
            {
                return true;
            }

            if (!this.ArchiveFileName.Equals(""))
            {
                var str = new CommandDetector(((ArchiveEntry3)this.entries.Get(index)).ge()).GetFullPath();
                var str2 = new CommandDetector(this.ArchiveFileName).GetFullPath();
                if (str.Equals(str2))
                {
                    return true;
                }
            }

            return MatchesAny(((ArchiveEntry3)this.entries.Get(index)).ge(), this.targetFolder, true);
        }

        /// <summary>
        /// Returns false when the entry can be processed and true when it cannot. An entry with a
        /// gW() needs a non-empty u() (error 124 otherwise) and is never opened from disk. An empty
        /// file name gives true, and a folder gives false.
        /// </summary>
        protected internal bool CanReadEntry(String file, int index)
        {
            if (((ArchiveEntry3)this.entries.Get(index)).gW() != null)
            {
                if (((ArchiveEntry3)this.entries.Get(index)).u().Length == 0)
                {
                    throw new MailException(124,
                            "Must specify a compressed name when using the InputStream functionality.");
                }

                return false;
            }

            if (file.Equals(""))
            {
                return true;
            }

            if (new CommandDetector(file).IsDirectory())
            {
                return false;
            }

            try
            {
                // The file is opened and closed at once only to test that it can be read. On
                // failure, error 111 is reported for this entry and true is returned.
                new FileContentStream(file).Close();
            }
            catch (IOException)
            {
                ReportFileError("Could not open file for read.", 111, index, file);
                return true;
            }

            return false;
        }

        /**
         * Additional pre-processing for Compress() calls.
         */
        protected internal bool IsStreamingEnabled()
        {
            // Refused while busy. It resets the counters and, for each entry with an empty u(),
            // passes the file-name part of ge() to d(). Each flag is then set to the inverse of
            // ShouldSkipEntry. Kept entries add gW().E.Length to TotalSize when they have a gW(),
            // and gg() otherwise. The result is always true.
            if (this.IsBusy())
            {
                this.ThrowError(125, "Component is busy.");
            }

            base.CloseOutput();
            this.BytesProcessed = 0L;
            this.TotalSize = 0L;
            // entryFlags only grows, so flags beyond Size() left from an earlier, longer list keep
            // their old values.
            if (this.entryFlags.Length < this.entries.Size())
            {
                this.entryFlags = new bool[this.entries.Size()];
            }

            int index = 0;
            while (index < this.entries.Size())
            {
                if (((ArchiveEntry3)this.entries.Get(index)).u().Equals(""))
                {
                    ((ArchiveEntry3)this.entries.Get(index)).d(this.GetFileNamePart(((ArchiveEntry3)this.entries.Get(index)).ge()));
                }

                var flag = this.ShouldSkipEntry(index);
                this.entryFlags[index] = !flag;
                if (!flag)
                {
                    if (((ArchiveEntry3)this.entries.Get(index)).gW() != null)
                    {
                        this.TotalSize += ((ArchiveEntry3)this.entries.Get(index)).gW().E.Length;
                    }
                    else
                    {
                        this.TotalSize += ((ArchiveEntry3)this.entries.Get(index)).gg();
                    }
                }

                ++index;
            }

            return true;
        }

        /**
         * Additional pre-processing before the output is prepared.
         */
        protected internal override bool PrepareOutput()
        {
            // The && stops early, so if base.PrepareOutput returns false, entry selection is not
            // run and entryFlags and TotalSize keep their previous values.
            if (this.IsBusy())
            {
                this.ThrowError(125, "Component is busy.");
            }

            base.CloseOutput();
            return base.PrepareOutput() && this.IsStreamingEnabled();
        }


        /**
         * Main data processing routine.
         */
        private void ProcessEntries(bool flag)
        {
            // State 3 marks the loop as running. The loop stops at the first entry seen after
            // IsCancelled is set. Each entry is processed only if its skip decision stays false
            // and its r() has no bit of modeFlags. NotifyEntry follows every processed entry, even
            // when its extraction failed.
            this.State = 3;
            for (var index = 0; index < this.entries.Size(); ++index)
            {
                if (this.IsCancelled)
                {
                    break;
                }

                // The one-element array lets ConfirmCode hand back a changed skip decision. It
                // starts true only in matching mode for an unselected entry. For example, with
                // flag true and entryFlags[index] false, the entry is skipped unless ConfirmCode
                // clears the value.
                var flagArray = new bool[] { flag ? !this.entryFlags[index] : false };
                this.ConfirmCode(index, flagArray);
                if (!flagArray[0] && (((ArchiveEntry3)this.entries.Get(index)).r() & this.modeFlags) == 0)
                {
                    this.BeforeEntry(index);
                    try
                    {
                        if (this.GetArchiveFileName())
                        {
                            ((ArchiveEntry3)this.entries.Get(index)).c(this.GetFileNamePart(((ArchiveEntry3)this.entries.Get(index)).ge()));
                        }

                        ExtractEntry(index);
                    }
                    catch (MailException ex)
                    {
                        // A MailException from one entry is reported with State set to 1, then
                        // State returns to 3 and the loop moves on to the next entry.
                        this.State = 1;
                        this.ReportFileError(ex.GetDescription(), ex.ErrorCodeValue(), index, ((ArchiveEntry3)this.entries.Get(index)).ge());
                        this.State = 3;
                    }

                    this.NotifyEntry(index);
                }
            }

            this.State = 1;
        }

        protected internal abstract void ExtractEntry(int p0);

        public abstract void Prepare();

        public abstract void Finish();

        protected internal abstract void BeginSession();

        protected internal abstract void EndSession();

        protected internal virtual void BeforeEntry(int l)
        {
        }


        /// <summary>
        /// Shared body of ExtractAllEntries and ExtractMatching. It clears IsCancelled, calls
        /// Finish when State is not 1, opens the session, recomputes TotalSize, runs ProcessEntries
        /// and closes the session. On any exception, the entry list is cleared and the base output
        /// closed before ThrowWrapped, so the entries must be listed again after a failure.
        /// </summary>
        private void RunExtraction(bool flag, string str)
        {
            try
            {
                this.IsCancelled = false;
                if (this.IsBusy())
                {
                    this.ThrowError(125, "Component is busy.");
                }

                if (this.State != 1)
                {
                    this.Finish();
                }

                this.BeginSession();
                this.BytesProcessed = 0L;
                this.TotalSize = 0L;
                if (flag)
                {
                    if (this.entryFlags.Length < this.entries.Size())
                    {
                        this.entryFlags = new bool[this.entries.Size()];
                    }

                    for (var index = 0; index < this.entries.Size(); ++index)
                    {
                        // In matching mode an entry is selected when its u() matches str and no
                        // targetFolder pattern, and only selected entries add to TotalSize. For
                        // example, targetFolder "tmp/" excludes "tmp/b.txt", because a pattern
                        // ending in a separator matches every name that starts with it.
                        this.entryFlags[index] = this.MatchesAny(((ArchiveEntry3)this.entries.Get(index)).u(), str, false) &&
                            !this.MatchesAny(((ArchiveEntry3)this.entries.Get(index)).u(), this.targetFolder, false);
                        if (this.entryFlags[index])
                        {
                            this.TotalSize += ((ArchiveEntry3)this.entries.Get(index)).gg();
                        }
                    }
                }
                else
                {
                    int index = 0;
                    while (index < this.entries.Size())
                    {
                        this.TotalSize += ((ArchiveEntry3)this.entries.Get(index)).gg();
                        ++index;
                    }
                }

                this.ProcessEntries(flag);
                this.EndSession();
            }
            catch (Exception ex)
            {
                this.entries.Clear();
                base.CloseOutput();
                this.ThrowWrapped(ex);
            }
        }

        /// <summary>
        /// ProcessEntries gets flag false here, so entryFlags is not consulted, and every entry
        /// counts toward TotalSize.
        /// </summary>
        public virtual void ExtractAllEntries()
        {
            this.RunExtraction(false, "");
        }


        /// <summary>
        /// str is a '|' list of patterns, matched against each entry's u() without resolving
        /// folders to full paths.
        /// </summary>
        public virtual void ExtractMatching(string str)
        {
            this.RunExtraction(true, str);
        }

        /// <summary>
        /// Adds the file or folder at path l as an entry named ae. When an is set, it then adds the
        /// folder's contents recursively. A caller that already has ak and al can pass them in;
        /// when ak is null, both are worked out from l. The archive file itself is left out, and
        /// paths already present in ag are ignored.
        /// </summary>
        protected internal void CollectEntries(string l, string ae, ObjectList3 ag, CommandDetector ak, bool al, bool an)
        {
            if (ak == null)
            {
                ak = new CommandDetector(l);
                al = ak.IsDirectory();
            }

            var str = ak.GetFullPath();
            if (!this.ArchiveFileName.Equals(""))
            {
                var str2 = new CommandDetector(this.ArchiveFileName).GetFullPath();
                if (str.Equals(str2))
                {
                    return;
                }
            }

            if (!ag.Contains((object)str))
            {
                // A folder gets its own entry only when ae is non-empty, and its name gains a
                // trailing "/". For example, folder "docs" named "docs" becomes "docs/". A folder
                // with an empty name is only walked.
                if (!al || ae.Length > 0)
                {
                    this.AddEntry();
                    if (al && !this.EndsWithSeparator(ae))
                    {
                        ae += "/";
                    }

                    ((ArchiveEntry3)this.entries.Get(this.entries.Size() - 1)).d(ae);
                    ((ArchiveEntry3)this.entries.Get(this.entries.Size() - 1)).c(l);
                    var attrs = this.GetFileAttributes(ak, al);
                    ((ArchiveEntry3)this.entries.Get(this.entries.Size() - 1)).g(new IntWrapper(attrs).GetValue());
                }

                // Children are passed a null ak, so each one works out from its own path whether
                // it is a folder. For example, with l "src" and ae "src/", the child "a.cs" gets
                // path "src" + PathSeparator + "a.cs" and name "src/a.cs". A null listing ends the
                // walk at this level.
                if (al & an)
                {
                    var strArray = ak.GetAbsoluteFile().ListFiles();
                    if (strArray == null)
                    {
                        return;
                    }

                    int index = 0;
                    while (index < strArray.Length)
                    {
                        var str2 = AppendSeparator(l) + strArray[index];
                        var str3 = AppendSeparator(ae) + strArray[index];
                        this.CollectEntries(str2, str3, ag, (CommandDetector)null, false, an);
                        ++index;
                    }
                }
            }
        }

        protected internal virtual void AddEntry()
        {
            this.entries.Add((object)new ArchiveEntry3());
        }

        /// <summary>
        /// An empty string stays empty, so a child of an unnamed root keeps its bare name. A string
        /// already ending in PathSeparator or '/' is returned unchanged, and any other string gets
        /// PathSeparator appended.
        /// </summary>
        private static string AppendSeparator(string str)
        {
            if (str.Length == 0)
            {
                return "";
            }

            var chr = str[str.Length - 1];
            if (chr == ArchiveWriterBase.PathSeparator || chr == '/')
            {
                return str;
            }

            return str + ArchiveWriterBase.PathSeparator;
        }

        /// <summary>
        /// Lists folder str2 and hands each name that matches pattern str to CollectEntries, with
        /// str3 as the archive-name prefix. Subfolders are considered only when recursive is set. A
        /// matching folder gets its own entry without being walked, and ScanDirectory then descends
        /// into every subfolder, matching or not, adding name + "/" to the prefix. IsCancelled
        /// stops the loop.
        /// </summary>
        protected internal void ScanDirectory(string str, string str2, string str3, ObjectList3 hashtable)
        {
            if (str2.Equals(""))
            {
                // An empty folder part means the current directory. This replacement also keeps
                // str2 non-empty, so reading its last character below stays in range.
                str2 = ".";
            }

            var strArray = new CommandDetector(str2).GetAbsoluteFile().ListFiles();
            var str4 = "";
            if (strArray != null)
            {
                int index = 0;
                while (index < strArray.Length)
                {
                    if (this.IsCancelled)
                    {
                        break;
                    }

                    this.RUh(0);
                    str4 = str2;
                    var ch = str2[str2.Length - 1];
                    if (ch != ArchiveWriterBase.PathSeparator && ch != '/')
                    {
                        str4 += ArchiveWriterBase.PathSeparator;
                    }

                    str4 += strArray[index];
                    var file = new CommandDetector(str4);
                    var flag = file.IsDirectory();
                    if (flag)
                    {
                        if (this.recursive)
                        {
                            if (this.WildcardMatch(strArray[index], str))
                            {
                                this.CollectEntries(str4, str3 + strArray[index] + "/", (ObjectList3)hashtable, file, flag,
                                     false);
                            }

                            this.ScanDirectory(str, str4, str3 + strArray[index] + "/", (ObjectList3)hashtable);
                        }
                    }
                    else if (this.WildcardMatch(strArray[index], str))
                    {
                        this.CollectEntries(str4, str3 + strArray[index], (ObjectList3)hashtable, file, flag, false);
                    }

                    ++index;
                }
            }

            return;
        }

        /// <summary>
        /// A name without wildcards is added under its file-name part and walked according to
        /// recursive. A name with wildcards scans its folder part with its file-name part as the
        /// pattern, and entries are named relative to that folder, since the prefix starts as "".
        /// </summary>
        protected internal void AddEntryByName(string str, ObjectList3 hashtable)
        {
            if (!this.HasWildcards(str))
            {
                this.CollectEntries(str, this.GetFileNamePart(str), hashtable, (CommandDetector)null, false, this.recursive);
                return;
            }

            this.ScanDirectory(this.GetFileNamePart(str), this.GetDirectoryPart(str), "", (ObjectList3)hashtable);
        }

        /// <summary>
        /// Full paths of the ge() values of entries already listed. CollectEntries compares against
        /// these to ignore repeats.
        /// </summary>
        private ObjectList3 GetExistingPaths()
        {
            var hashtable = new ObjectList3();
            int index = 0;
            while (index < this.entries.Size())
            {
                hashtable.Add((object)new CommandDetector(((ArchiveEntry3)this.entries.Get(index)).ge()).GetFullPath());
                ++index;
            }

            return hashtable;
        }


        /// <summary>
        /// Splits str on '|' and adds each trimmed name. The repeat list is built once, before the
        /// loop, from the entries that existed before this call. If cancelled, Reset clears the
        /// whole component, not only the names added here.
        /// </summary>
        public void AddFilesFromList(string str)
        {
            if (this.IsBusy())
            {
                this.ThrowError(125, "Component is busy.");
            }

            try
            {
                base.CloseOutput();
                var hashtable = this.GetExistingPaths();
                var tokenizer = new StringTokenizer(str, "|");
                while (tokenizer.j() && !this.IsCancelled)
                {
                    this.AddEntryByName(tokenizer.Q().Trim(), (ObjectList3)hashtable);
                }

                if (this.IsCancelled)
                {
                    this.Reset();
                }
            }
            catch (IOException ex)
            {
                this.ThrowWrapped(ex);
            }
        }


        /// <summary>
        /// Restores every setting to its default and empties the entry list. Several of these
        /// setters report error 125 when busy, so Reset cannot complete while an operation runs.
        /// </summary>
        public virtual void Reset()
        {
            this.SetArchiveFileName("");
            this.entries.Clear();
            this.SetExcludedAttributes(0);
            this.SetOverwriteAll(false);
            this.SetStreamingEnabled(false);
            this.SetTargetFolder("");
            this.SetBaseDirectory("");
            this.SetOverwriteMode(true);
            this.SetRecursive(true);
            this.SetTextEncoding("");
            this.IsCancelled = false;
        }

        /// <summary>
        /// Disposing first resets all settings and clears the entries, then lets the base dispose.
        /// </summary>
        public override void Dispose(bool flag)
        {
            this.Reset();
            base.Dispose(flag);
        }

        /// <summary>
        /// Returns true if l matches any non-empty trimmed pattern in the '|' list ae. When ag is
        /// set, the folder parts of the pattern and of l are first turned into full paths. A
        /// pattern is skipped when either folder part throws an IOException while being resolved.
        /// </summary>
        protected internal bool MatchesAny(string l, string ae, bool ag)
        {
            var tokenizer = new StringTokenizer(ae, "|");
            while (tokenizer.j())
            {
                var str = tokenizer.Q().Trim();
                if (str.Length != 0)
                {
                    String file;
                    if (ag)
                    {
                        if (!this.GetDirectoryPart(str).Equals(""))
                        {
                            try
                            {
                                var str2 = new CommandDetector(this.GetDirectoryPart(str)).GetFullPath();
                                if (!this.EndsWithSeparator(str2))
                                {
                                    str2 += ArchiveWriterBase.PathSeparator;
                                }

                                str = str2 + this.GetFileNamePart(str);
                            }
                            catch (IOException)
                            {
                                continue;
                            }
                        }

                        if (!this.GetDirectoryPart(l).Equals(""))
                        {
                            try
                            {
                                var str3 = new CommandDetector(this.GetDirectoryPart(l)).GetFullPath();
                                if (!this.EndsWithSeparator(str3))
                                {
                                    str3 += ArchiveWriterBase.PathSeparator;
                                }

                                l = str3 + this.GetFileNamePart(l);
                            }
                            catch (IOException)
                            {
                                continue;
                            }
                        }
                    }

                    if (this.PathEquals(l, str))
                    {
                        return true;
                    }

                    // A pattern ending in a separator matches any l it is a prefix of. A shorter l
                    // also matches when l plus '\\' or '/' equals the pattern. For example,
                    // pattern "tmp/" matches l "tmp", because "tmp/" equals the pattern.
                    if (this.EndsWithSeparator(str))
                    {
                        if (str.Length <= l.Length)
                        {
                            if (this.PathEquals(StringHelper.Substring(l, 0, str.Length), str))
                            {
                                return true;
                            }
                        }
                        else if (!this.EndsWithSeparator(l))
                        {
                            if (this.PathEquals(l + "\\", str) || this.PathEquals(l + "/", str))
                            {
                                return true;
                            }
                        }
                    }

                    var str4 = this.GetFileNamePart(str);
                    if (!str4.Equals(str))
                    {
                        // A pattern with a folder part matches a file name in the same folder.
                        // With recursive set and wildcards in the pattern, it also matches in a
                        // folder whose path starts with the pattern's folder. A plain name with a
                        // folder part therefore matches only in that exact folder.
                        if (this.PathEquals(this.GetDirectoryPart(str), GetDirectoryPart(l)) || this.recursive && this.PathStartsWith(this.GetDirectoryPart(l),
                                this.GetDirectoryPart(str)) && this.HasWildcards(str))
                        {
                            file = this.GetFileNamePart(l);
                            if (file.Length > 0 && this.WildcardMatch(file, str4))
                            {
                                return true;
                            }
                        }
                    }
                    else if (this.HasWildcards(str) && this.WildcardMatch(this.GetFileNamePart(l), str))
                    {
                        return true;
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// Treats PathSeparator and '/' as the same and, unless UsesForwardSlash is set, ignores
        /// case by upper-casing both strings. For example, when PathSeparator is '\\' and
        /// UsesForwardSlash is false, "A\\b" equals "a/B".
        /// </summary>
        protected internal bool PathEquals(string l, string ae)
        {
            l = l.Replace(ArchiveWriterBase.PathSeparator, '/');
            ae = ae.Replace(ArchiveWriterBase.PathSeparator, '/');
            if (!ArchiveWriterBase.UsesForwardSlash)
            {
                l = l.ToUpper();
                ae = ae.ToUpper();
            }

            return l.Equals(ae);
        }

        /// <summary>
        /// Unlike PathEquals, this method does not normalise separators; it only folds case.
        /// </summary>
        protected internal bool PathStartsWith(string l, string ae)
        {
            if (!ArchiveWriterBase.UsesForwardSlash)
            {
                l = l.ToUpper();
                ae = ae.ToUpper();
            }

            return l.StartsWith(ae);
        }

        /// <summary>
        /// Case is folded in the same way as PathEquals, and the pattern test itself is left to
        /// WildcardMatcher3.IsMatch.
        /// </summary>
        protected internal bool WildcardMatch(string l, string ae)
        {
            if (!ArchiveWriterBase.UsesForwardSlash)
            {
                l = l.ToUpper();
                ae = ae.ToUpper();
            }

            return WildcardMatcher3.IsMatch(l, ae);
        }

        /// <summary>
        /// Only '*', '&lt;' and character code 63 count as wildcard markers.
        /// </summary>
        protected internal bool HasWildcards(string l)
        {
            for (var index = 0; index < l.Length; ++index)
            {
                var chr = l[index];
                if (chr == 63 || chr == '*' || chr == '<')
                {
                    return true;
                }
            }
            return false;
        }

        protected internal bool DirectoryExists(string l)
        {
            return new CommandDetector(l).IsDirectory();
        }

        /// <summary>
        /// Accepts both '/' and '\\', whatever PathSeparator is. An empty string never ends in a
        /// separator.
        /// </summary>
        protected internal bool EndsWithSeparator(string l)
        {
            if (l.Length == 0)
            {
                return false;
            }

            var chr = l[l.Length - 1];
            return chr == '/' || chr == '\\';
        }

        protected internal bool IsDirectoryWildcard(string l)
        {
            if (l.Length < 2)
            {
                return false;
            }

            var chr = l[l.Length - 1];
            var chr2 = l[l.Length - 2];
            return chr == '*' && (chr2 == '/' || chr2 == '\\');
        }

        protected internal override bool UsesCustomCounter()
        {
            return true;
        }

        protected internal static int DefaultCapacity = 256;

    }
}
