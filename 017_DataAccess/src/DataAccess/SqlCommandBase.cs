/*
 * Builds a list of file items from path patterns, picks which of them take part in a transfer, and
 * runs each picked item through subclass hooks while tracking totals and state. ProcessFile splits
 * a pattern list into tokens and expands each one into items through CollectFiles, ExpandDirectory
 * and Expand, skipping full names already present. RunTransfer, reached through GetKeepAlive or
 * TransferMatching, marks each item in rowFlags, sums FileSize, then calls Reset, TransferAll
 * (which calls ProcessIndex per item) and Finish. MatchPattern and its helpers compare paths and
 * patterns, ignoring case when IsSlashSeparator is false. GetStatusMessage puts all settings back
 * to their starting values and also runs on disposal.
 */
using System;
using System.IO;

namespace DataAccess
{
    /// <summary>
    /// Subclasses supply the per-item work (ProcessIndex) and the Open, Close, Reset and Finish
    /// steps around each run; this class owns the item list, the selection array and the flag mask
    /// those steps read.
    /// </summary>
    internal abstract class SqlCommandBase : FileTransferBase2
    {
        /// <summary>
        /// When true, directory expansion descends into subdirectories and MatchPattern lets
        /// wildcard patterns match files in subdirectories of the pattern's directory.
        /// </summary>
        protected internal bool keepOpen;
        protected internal static int DefaultBufferSize = 256;

        /// <summary>
        /// Called once per chosen item by TransferAll, inside a try that reports AppException for
        /// that item and continues with the next one.
        /// </summary>
        protected internal abstract void ProcessIndex(int index);
        public abstract void Open();
        public abstract void Close();
        protected internal abstract void Reset();
        protected internal abstract void Finish();

        /// <summary>
        /// Prefix that TryRun puts in front of a local file name; BuildPath replaces it.
        /// </summary>
        protected internal string currentPath = ResponseParser.Encode(8, 333513050, '\\');
        /// <summary>
        /// Holds SessionHandler3 entries; the casts throughout this class expect every entry to be
        /// of that type.
        /// </summary>
        protected internal ItemList Items = new ItemList();
        /// <summary>
        /// One entry per item, true when the item takes part in the current run; it is only grown,
        /// so it can be longer than Items.
        /// </summary>
        protected internal bool[] rowFlags = new bool[0];
        /// <summary>
        /// Pattern list for exclusion: SetFlags and RunTransfer treat a match against it as a
        /// reason to leave an item out.
        /// </summary>
        protected internal string basePath = ResponseParser.Encode(4, 333513046, 'q');
        /// <summary>
        /// Bit mask: items whose GetOsMajorVersion shares a bit with it are left out by TransferAll
        /// and counted as excluded by SetFlags.
        /// </summary>
        protected internal int stateFlags = 0;
        private bool textMode = false;

        /// <summary>
        /// Recursion and subdirectory handling both start switched on.
        /// </summary>
        public SqlCommandBase(object owner) : base(owner)
        {
            IsRecursive2 = true;
            keepOpen = true;
        }

        public override void SetCurrentFile(string path)
        {
            // The boolean base PumpWorker result acts as a guard; when it is true error 125 is
            // reported before the change goes ahead, a check repeated by most setters here.
            if (base.PumpWorker())
                ReportError(125, ResponseParser.GetString2(8, 851919358, 'þ'));
            try
            {
                // Resets timeout and end position on every item before the base class switches to
                // the new file.
                this.PumpWorker();
                base.GetStatusText();
                base.SetCurrentFile(path);
            }
            catch (IOException ex)
            {
                RethrowError(ex);
            }
        }

        /// <summary>
        /// Hides the base member of the same name; it sets -1 as timeout and end position on each
        /// item in Items.
        /// </summary>
        protected internal new void PumpWorker()
        {
            for (int index = 0; index < Items.CountItems(); index++)
            {
                ((SessionHandler3)Items.GetItem(index)).SetTimeout(-1L);
                ((SessionHandler3)Items.GetItem(index)).SetEndPosition(-1L);
            }
        }

        /// <summary>
        /// Replaces the exclusion pattern list used by SetFlags and RunTransfer.
        /// </summary>
        public new void GetValueLength(string patterns)
        {
            if (base.PumpWorker())
                ReportError(125, ResponseParser.GetString2(4, 851919346, ')'));
            basePath = patterns;
        }

        private void SetStateFlags(int flags)
        {
            if (base.PumpWorker())
                ReportError(125, ResponseParser.GetString2(7, 851919345, 'Î'));
            stateFlags = flags;
        }

        /// <summary>
        /// First tries PathResolver.ParseFlags; if that throws, it reads letters instead,
        /// case-insensitively: H gives 2, S gives 4, A gives 32 and R gives 1. For example "rh"
        /// becomes "RH" and yields 1 | 2 = 3.
        /// </summary>
        private void ParseStateFlags(string value)
        {
            try
            {
                int parsed = PathResolver.ParseFlags(value);
                this.SetStateFlags(parsed);
            }
            catch (Exception)
            {
                int flags = 0;
                value = value.ToUpper();
                if (value.IndexOf('H') != -1)
                    flags |= 2;
                if (value.IndexOf('S') != -1)
                    flags |= 4;
                if (value.IndexOf('A') != -1)
                    flags |= 32;
                if (value.IndexOf('R') != -1)
                    flags |= 1;
                this.SetStateFlags(flags);
            }
        }

        /// <summary>
        /// Builds text from the mask by appending one decoded piece per set bit, in the order 2, 4,
        /// 32, 1, starting from a constant.
        /// </summary>
        public string GetActive()
        {
            string text = ResponseParser.Encode(3, 333513041, 'q');
            if ((stateFlags & 2) == 2)
                text = text + StringResolver.DecodeString(15L, null, 994137555, 7);
            if ((stateFlags & 4) == 4)
                text = text + MelmeTro.core.ConnectionOption.DecodeString(7, 1116021744, 0);
            if ((stateFlags & 32) == 32)
                text = text + MelmeTro.Formatters.toitalic.DecodeString(991559524, 'Ç', 0);
            if ((stateFlags & 1) == 1)
                text = text + MelmeTro.core.ConnectionOption.DecodeString(9, 1116022034, 8);
            return text;
        }

        /// <summary>
        /// Hides the base member; in TransferAll a true value makes each item's path be set from
        /// GetParentPath of its quote string before ProcessIndex.
        /// </summary>
        public new bool GetStatusText()
        {
            return textMode;
        }

        public new void SetTextMode(bool value)
        {
            textMode = value;
        }

        /// <summary>
        /// Stores the value in IsRecursive2.
        /// </summary>
        public void SetReady(bool value)
        {
            IsRecursive2 = value;
        }

        public void SetStatusBit(bool value)
        {
            if (base.PumpWorker())
                ReportError(125, ResponseParser.GetString2(3, 851919349, '>'));
            keepOpen = value;
        }

        /// <summary>
        /// Appends PathSeparator to the normalized path unless the given path equals the constant
        /// or already ends with '/' or '\'; the check looks at the argument, not at the normalized
        /// result.
        /// </summary>
        public virtual void BuildPath(string path)
        {
            currentPath = this.NormalizePath(path);
            if (path != ResponseParser.Encode(8, 333513050, ',') && !this.IsDirectory(path))
                currentPath = currentPath + PathSeparator;
        }

        /// <summary>
        /// Handles three option keys; for each one, HasNoSeparator means the current value is read
        /// back, and otherwise the parsed value is stored and a constant is returned. Keys not
        /// matched here go to the base class.
        /// </summary>
        protected internal override string ReadValue(QueryParser parser)
        {
            if (parser.ContainsValue(nsoftware.IPWorks.ECertMgr.DecodeString(3, 5, 675233262)))
            {
                if (parser.HasNoSeparator())
                    return GetActive() ?? ResponseParser.Encode(1, 333513043, 'g');
                ParseStateFlags(parser.GetSourceValue());
                return ResponseParser.Encode(5, 333513047, '\u001C');
            }
            if (parser.ContainsValue(MelmeTro.Formatters.toitalic.DecodeString(991541592, 'k', 8)))
            {
                if (parser.HasNoSeparator())
                    return this.SupportsSecure().ToString();
                this.OnSecureChanged(parser.ValidateTokens());
                return ResponseParser.Encode(4, 333513046, 'ë');
            }
            if (parser.ContainsValue(ReturnValueCommand.DecodeTableEntry(1079443321, 9, 8, 13L)))
            {
                if (parser.HasNoSeparator())
                    return this.GetStatusText().ToString();
                SetTextMode(parser.ValidateTokens());
                return ResponseParser.Encode(8, 333513050, 'µ');
            }
            return base.ReadValue(parser);
        }

        /// <summary>
        /// When resuming is allowed and the local file exists, no transfer happens: an entry name
        /// that fails the StringMatcher3 check raises AppException 112, and with ContinueOnError
        /// the file only gets its creation time set before returning true.
        /// </summary>
        protected internal bool TryRun(string localFile, string entryName, ByteStream stream, long modifiedTime, int index)
        {
            if (localFile != ResponseParser.Encode(4, 333513046, 'É') && AllowResume)
            {
                // Only this branch puts currentPath in front of the name; the transfer below gets
                // the name unchanged when the branch is skipped.
                localFile = currentPath + localFile;
                base.GetValueLength(localFile);
                if (this.CanOpen(localFile))
                {
                    if (!StringMatcher3.Matches<string, string>(entryName, ResponseParser.Encode(5, 333515557, 'ô'), 'ě', 'ź'))
                        throw new AppException(112, string.Concat(MelmeTro.core.ConnectionOption.DecodeString(index, 1116051724, 4), localFile, MelmeTro.Formatters.toitalic.DecodeString(991511792, 'Û', 7)));
                    if (ContinueOnError)
                    {
                        new FileLocator(localFile).TrySetCreationTime(modifiedTime);
                        return true;
                    }
                }
            }
            bool result;
            try
            {
                result = TransferFile(localFile, entryName, stream, modifiedTime, index, false);
            }
            catch (IOException ex)
            {
                // If RethrowError comes back without throwing, the result is false.
                RethrowError(ex);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Returns true when the item is to be left out: its flags share a bit with stateFlags, it
        /// is the current file by full name, or it matches basePath with full-path resolution. An
        /// item whose quote string equals the constant is never left out.
        /// </summary>
        protected internal bool SetFlags(int index)
        {
            SessionHandler3 item = (SessionHandler3)Items.GetItem(index);
            if (item.GetQuoteString() == ResponseParser.Encode(4, 333513046, 'Ï'))
                return false;
            if ((stateFlags & item.GetOsMajorVersion()) != 0)
                return true;
            if (CurrentFile != ResponseParser.Encode(8, 333513050, '9'))
            {
                string itemName = new FileLocator(item.GetQuoteString()).GetFullName();
                string currentName = new FileLocator(CurrentFile).GetFullName();
                if (itemName == currentName)
                    return true;
            }
            return MatchPattern(item.GetQuoteString(), basePath, true);
        }

        /// <summary>
        /// Returns false when the item already has a stream (AppException 124 if its GetCrLf is
        /// empty) or when the path exists. Otherwise it test-opens the path for reading and, on
        /// IOException, raises error 111 for that item and returns true.
        /// </summary>
        protected internal bool OpenFile(string path, int index)
        {
            if (((SessionHandler3)Items.GetItem(index)).CreateStream() != null)
            {
                if (((SessionHandler3)Items.GetItem(index)).GetCrLf().Length == 0)
                    throw new AppException(124, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.SQLBrokerCliConfig), 6, 1094133806));
                return false;
            }
            if (path == ResponseParser.Encode(6, 333513044, '¤'))
                return true;
            if (new FileLocator(path).Exists())
                return false;
            try
            {
                if (IsSecure7)
                {
                    FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                    stream.Close();
                }
                else
                {
                    FileBuffer buffer = new FileBuffer(path);
                    buffer.Close();
                }
            }
            catch (IOException)
            {
                this.RaiseError(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.tomonth), 6, 1094134243), 111, index, path);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Recomputes the selection and the byte total before a queued run and returns true once
        /// the loop completes.
        /// </summary>
        protected internal bool GetStopRequested()
        {
            if (base.PumpWorker())
                ReportError(125, ResponseParser.GetString2(3, 851919349, 'Û'));
            base.GetStatusText();
            BytesTransferred = 0L;
            FileSize = 0L;
            // Grown before the loop so that every item index has a slot.
            if (rowFlags.Length < Items.CountItems())
                rowFlags = new bool[Items.CountItems()];
            for (int index = 0; index < Items.CountItems(); index++)
            {
                SessionHandler3 item = (SessionHandler3)Items.GetItem(index);
                // Items whose GetCrLf equals the constant get their name from their own quote
                // string.
                if (item.GetCrLf() == ResponseParser.Encode(6, 333513044, 'Õ'))
                    item.SetName(this.GetParentPath(item.GetQuoteString()));
                bool excluded = this.SetFlags(index);
                rowFlags[index] = !excluded;
                if (excluded)
                    continue;
                // Items that have a stream add its length; the others add their end position.
                if (item.CreateStream() == null)
                    FileSize += item.GetEndPosition();
                else
                    FileSize += item.CreateStream().Stream.Length;
            }
            return true;
        }

        /// <summary>
        /// Runs the base queue step first and only recomputes the selection when that step
        /// succeeds.
        /// </summary>
        protected internal override bool ProcessQueue()
        {
            if (base.PumpWorker())
                ReportError(125, ResponseParser.GetString2(0, 851919350, '\u009A'));
            base.GetStatusText();
            if (!base.ProcessQueue())
                return false;
            return GetStopRequested();
        }

        /// <summary>
        /// Keeps State at 3 while items run, switching to 1 only while an AppException is reported
        /// and after the loop; a cancel stops the loop before the next item.
        /// </summary>
        private void TransferAll(bool selectedOnly)
        {
            State = 3;
            for (int index = 0; index < Items.CountItems(); index++)
            {
                if (IsCancelled)
                    break;
                // A one-element array so NotifyBeginFile can set the skip decision for the caller
                // to read back.
                bool[] skip = new bool[1];
                // Short-circuiting keeps rowFlags from being read when every item is to run.
                skip[0] = selectedOnly && !rowFlags[index];
                this.NotifyBeginFile(index, skip);
                if (skip[0])
                    continue;
                // Items with a flag bit in stateFlags are skipped after NotifyBeginFile but get no
                // NotifyEndFile.
                if ((((SessionHandler3)Items.GetItem(index)).GetOsMajorVersion() & stateFlags) != 0)
                    continue;
                this.FormatNumber(index);
                try
                {
                    if (this.GetStatusText())
                        ((SessionHandler3)Items.GetItem(index)).SetPath(this.GetParentPath(((SessionHandler3)Items.GetItem(index)).GetQuoteString()));
                    this.ProcessIndex(index);
                }
                catch (AppException ex)
                {
                    State = 1;
                    this.RaiseError(ex.GetDescription(), ex.GetCode(), index, ((SessionHandler3)Items.GetItem(index)).GetQuoteString());
                    State = 3;
                }
                // Reached for items that ran or failed with AppException; other exceptions leave
                // the loop and reach RunTransfer's handler.
                base.NotifyEndFile(index);
            }
            State = 1;
        }

        /// <summary>
        /// Empty hook run just before ProcessIndex for each item that is not skipped.
        /// </summary>
        protected internal virtual void FormatNumber(int index)
        {
        }

        /// <summary>
        /// Order matters: Close runs only when State is not 1, Reset always runs, the totals are
        /// rebuilt, then TransferAll and Finish. Any exception clears Items before it is passed on.
        /// </summary>
        private void RunTransfer(bool selectedOnly, string includePatterns)
        {
            try
            {
                IsCancelled = false;
                if (base.PumpWorker())
                    ReportError(125, ResponseParser.GetString2(6, 851919344, 'Ô'));
                if (State != 1)
                    this.Close();
                this.Reset();
                BytesTransferred = 0L;
                FileSize = 0L;
                if (selectedOnly)
                {
                    if (rowFlags.Length < Items.CountItems())
                        rowFlags = new bool[Items.CountItems()];
                    for (int index = 0; index < Items.CountItems(); index++)
                    {
                        SessionHandler3 item = (SessionHandler3)Items.GetItem(index);
                        // Chosen when the item's GetCrLf matches includePatterns and does not
                        // match basePath, both without full-path resolution; only chosen items add
                        // to FileSize.
                        rowFlags[index] = MatchPattern(item.GetCrLf(), includePatterns, false) && !MatchPattern(item.GetCrLf(), basePath, false);
                        if (rowFlags[index])
                            FileSize = FileSize + item.GetEndPosition();
                    }
                }
                else
                {
                    // Without selection every item adds its end position and rowFlags is left as
                    // it is.
                    for (int index = 0; index < Items.CountItems(); index++)
                        FileSize = FileSize + ((SessionHandler3)Items.GetItem(index)).GetEndPosition();
                }
                TransferAll(selectedOnly);
                this.Finish();
            }
            catch (Exception ex)
            {
                Items.Clear();
                base.GetStatusText();
                RethrowError(ex);
            }
        }

        public virtual void GetKeepAlive()
        {
            this.RunTransfer(false, ResponseParser.Encode(8, 333513050, 'ç'));
        }

        public virtual void TransferMatching(string includePatterns)
        {
            this.RunTransfer(true, includePatterns);
        }

        /// <summary>
        /// Adds one item for the path unless it is the current file or its full name is already in
        /// fullNames, then, for a directory with recursive set, calls itself for each child. A
        /// directory given with an empty entry name adds no item but can still be descended into.
        /// </summary>
        protected internal void Expand(string localPath, string entryName, ItemList fullNames, FileLocator locator, bool isDirectory, bool recursive)
        {
            if (locator == null)
            {
                // Children are passed a null locator, so their directory state is worked out here
                // from the path.
                locator = new FileLocator(localPath);
                isDirectory = locator.Exists();
            }
            string fullName = locator.GetFullName();
            if (CurrentFile != ResponseParser.Encode(8, 333513050, 'û'))
            {
                string currentName = new FileLocator(CurrentFile).GetFullName();
                if (fullName == currentName)
                    return;
            }
            if (fullNames.Contains(fullName))
                return;
            if (!(isDirectory && entryName.Length <= 0))
            {
                // ResetBuffers must add the new item first, because the following calls fill the
                // last item in the list.
                this.ResetBuffers();
                // Directory names get '/' appended so IsDirectory recognises them later, e.g.
                // "docs" becomes "docs/".
                if (isDirectory && !this.IsDirectory(entryName))
                    entryName = entryName + '/';
                ((SessionHandler3)Items.GetItem(Items.CountItems() - 1)).SetName(entryName);
                ((SessionHandler3)Items.GetItem(Items.CountItems() - 1)).SetPath(localPath);
                int flags = ComputeFlags(locator, isDirectory);
                ((SessionHandler3)Items.GetItem(Items.CountItems() - 1)).SetAttributeText(new PathResolver(flags).FormatFlags());
                // Recording the full name stops the same file from being added twice through
                // overlapping patterns.
                fullNames.Add(fullName);
            }
            if (!isDirectory || !recursive)
                return;
            string[] entries = ((FileLocator)locator.Clone()).GetSegments();
            if (entries == null)
                return;
            for (int index = 0; index < entries.Length; index++)
            {
                // Both the disk path and the entry name grow by one segment, keeping each child's
                // name relative to the starting entry.
                string childPath = EnsureTrailingSeparator(localPath) + entries[index];
                string childName = EnsureTrailingSeparator(entryName) + entries[index];
                this.Expand(childPath, childName, fullNames, null, false, recursive);
            }
        }

        /// <summary>
        /// Overrides may add a different item; Expand relies on the new item ending up last in
        /// Items.
        /// </summary>
        protected internal virtual void ResetBuffers()
        {
            Items.Add(new SessionHandler3());
        }

        /// <summary>
        /// An empty path returns a constant; a path already ending in PathSeparator or '/' is
        /// returned as is; otherwise PathSeparator is appended, so "dir" becomes "dir" plus
        /// PathSeparator.
        /// </summary>
        private static string EnsureTrailingSeparator(string path)
        {
            if (path.Length == 0)
                return ResponseParser.Encode(7, 333513045, '\u0096');
            char last = path[path.Length - 1];
            if (last == PathSeparator || last == '/')
                return path;
            return path + PathSeparator;
        }

        /// <summary>
        /// Walks the entries of one directory and adds those whose name matches the pattern,
        /// building relative names with '/'. Directories are descended into only when keepOpen is
        /// set, and a matching directory is added without recursion because the walk itself goes
        /// deeper.
        /// </summary>
        protected internal void ExpandDirectory(string pattern, string directory, string relativePath, ItemList fullNames)
        {
            // A directory equal to the first constant is replaced by a different one before
            // listing.
            if (directory == ResponseParser.Encode(0, 333513042, '\u0011'))
                directory = TDS.Core.TDS_Token.DecodeCachedString(typeof(NntpConnection), 4, 1094158634);
            string[] entries = ((FileLocator)new FileLocator(directory).Clone()).GetSegments();
            string path = ResponseParser.Encode(6, 333513044, 'J');
            if (entries == null)
                return;
            for (int index = 0; index < entries.Length; index++)
            {
                // Checked before each entry so a cancel stops the walk at the next entry.
                if (IsCancelled)
                    return;
                this.WaitForDelay(0);
                path = directory;
                char last = directory[directory.Length - 1];
                if (last != PathSeparator && last != '/')
                    path = path + PathSeparator;
                path = path + entries[index];
                FileLocator entry = new FileLocator(path);
                bool isDirectory = entry.Exists();
                if (isDirectory && keepOpen)
                {
                    if (this.IsSamePath(entries[index], pattern))
                        this.Expand(path, relativePath + entries[index] + '/', fullNames, entry, isDirectory, false);
                    this.ExpandDirectory(pattern, path, relativePath + entries[index] + '/', fullNames);
                }
                else if (this.IsSamePath(entries[index], pattern))
                {
                    this.Expand(path, relativePath + entries[index], fullNames, entry, isDirectory, false);
                }
            }
        }

        /// <summary>
        /// Patterns with wildcards are expanded by listing their directory part and matching the
        /// GetParentPath part; plain paths go straight to Expand, with keepOpen deciding whether a
        /// directory's contents are added too.
        /// </summary>
        protected internal void CollectFiles(string pattern, ItemList fullNames)
        {
            if (this.HasWildcard(pattern))
                this.ExpandDirectory(this.GetParentPath(pattern), this.GetDirectoryPart(pattern), ResponseParser.Encode(3, 333513041, 'ê'), fullNames);
            else
                this.Expand(this.GetFileName(pattern), this.GetParentPath(this.GetFileName(pattern)), fullNames, null, false, keepOpen);
        }

        /// <summary>
        /// Gives the full names of the items already present so ProcessFile does not add them
        /// again.
        /// </summary>
        private ItemList CollectFullNames()
        {
            ItemList fullNames = new ItemList();
            for (int index = 0; index < Items.CountItems(); index++)
                fullNames.Add(new FileLocator(((SessionHandler3)Items.GetItem(index)).GetQuoteString()).GetFullName());
            return fullNames;
        }

        /// <summary>
        /// Splits the pattern list on a delimiter constant and expands each trimmed token; a cancel
        /// stops the loop and then resets everything through GetStatusMessage, dropping items
        /// already added.
        /// </summary>
        public void ProcessFile(string patterns)
        {
            if (base.PumpWorker())
                ReportError(125, ResponseParser.GetString2(7, 851919345, 'Z'));
            try
            {
                base.GetStatusText();
                ItemList fullNames = CollectFullNames();
                StringResultCursor cursor = new StringResultCursor(patterns, ResponseParser.GetString2(6, 851951764, '\u0098'));
                while (cursor.Advance() && !IsCancelled)
                    CollectFiles(cursor.ReadToken().Trim(), fullNames);
                if (IsCancelled)
                    this.GetStatusMessage();
            }
            catch (IOException ex)
            {
                RethrowError(ex);
            }
        }

        /// <summary>
        /// Puts the current file, items, flag mask, modes, exclusion patterns, path prefix and
        /// default path back to their starting values and clears IsCancelled.
        /// </summary>
        public virtual void GetStatusMessage()
        {
            this.SetCurrentFile(ResponseParser.Encode(5, 333513047, 'â'));
            Items.Clear();
            this.SetStateFlags(0);
            SetSkipExisting(false);
            base.SetTextMode(false);
            this.SetTextMode(false);
            GetValueLength(ResponseParser.Encode(2, 333513040, '¾'));
            BuildPath(ResponseParser.Encode(6, 333513044, 'G'));
            this.SetReady(true);
            SetStatusBit(true);
            this.SetDefaultPath(ResponseParser.Encode(2, 333513040, 'Ó'));
            IsCancelled = false;
        }

        /// <summary>
        /// Settings and items are reset before the base class disposes.
        /// </summary>
        public override void OnDisposing(bool disposing)
        {
            this.GetStatusMessage();
            base.OnDisposing(disposing);
        }

        /// <summary>
        /// Returns true when any nonempty token in patterns matches the path. A token ending in a
        /// separator matches paths under it by prefix; a token without a directory part is
        /// wildcard-matched against the path's GetParentPath part; other tokens need equal
        /// directory parts, or, with keepOpen and a wildcard token, a path directory that starts
        /// with the token's.
        /// </summary>
        protected internal bool MatchPattern(string path, string patterns, bool resolveFullPaths)
        {
            StringResultCursor cursor = new StringResultCursor(patterns, ResponseParser.GetString2(4, 851951766, '#'));
            while (cursor.Advance())
            {
                string pattern = cursor.ReadToken().Trim();
                if (pattern.Length == 0)
                    continue;
                // Directory parts of both token and path are swapped for full names; a token is
                // skipped if that throws IOException. The rewritten path stays in use for later
                // tokens.
                if (resolveFullPaths)
                {
                    if (this.GetDirectoryPart(pattern) != ResponseParser.Encode(8, 333513050, '\u00AD'))
                    {
                        try
                        {
                            string directory = new FileLocator(this.GetDirectoryPart(pattern)).GetFullName();
                            if (!this.IsDirectory(directory))
                                directory = directory + PathSeparator;
                            pattern = directory + this.GetParentPath(pattern);
                        }
                        catch (IOException)
                        {
                            continue;
                        }
                    }
                    if (this.GetDirectoryPart(path) != ResponseParser.Encode(6, 333513044, 'ø'))
                    {
                        try
                        {
                            string directory = new FileLocator(this.GetDirectoryPart(path)).GetFullName();
                            if (!this.IsDirectory(directory))
                                directory = directory + PathSeparator;
                            path = directory + this.GetParentPath(path);
                        }
                        catch (IOException)
                        {
                            continue;
                        }
                    }
                }
                if (this.NormalizedEquals(path, pattern))
                    return true;
                if (this.IsDirectory(pattern))
                {
                    // Prefix test on the separator-ended token: with keepOpen ignored here, "a/"
                    // matches "a/b/c.txt" because the first two characters are equal after
                    // normalizing.
                    if (pattern.Length <= path.Length && this.NormalizedEquals(StringDecoder.Substring(path, 0, pattern.Length), pattern))
                        return true;
                    if (!this.IsDirectory(path))
                    {
                        // Also accepts a path that is not separator-ended when adding one of two
                        // suffix constants makes it equal to the token.
                        if (this.NormalizedEquals(path + TDS.Core.TDS_Token.DecodeCachedString(typeof(IdleTask), 2, 1094167589), pattern)
                            || this.NormalizedEquals(path + ResponseParser.Encode(2, 333515554, 'â'), pattern))
                            return true;
                    }
                }
                string namePattern = this.GetParentPath(pattern);
                // GetParentPath returning the token unchanged means the token has no directory
                // part, so only a wildcard token can match, against the path's own name part.
                if (namePattern == pattern)
                {
                    if (this.HasWildcard(pattern) && this.IsSamePath(this.GetParentPath(path), pattern))
                        return true;
                    continue;
                }
                bool skip;
                if (this.NormalizedEquals(this.GetDirectoryPart(pattern), this.GetDirectoryPart(path)))
                    skip = false;
                else if (keepOpen && StartsWithPath(this.GetDirectoryPart(path), this.GetDirectoryPart(pattern)))
                    skip = !this.HasWildcard(pattern);
                else
                    skip = true;
                if (skip)
                    continue;
                string name = this.GetParentPath(path);
                if (name.Length > 0 && this.IsSamePath(name, namePattern))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Treats PathSeparator and '/' as the same and ignores case when IsSlashSeparator is
        /// false; with PathSeparator '\' that makes "A\b" equal to "a/B".
        /// </summary>
        protected internal bool NormalizedEquals(string first, string second)
        {
            first = first.Replace(PathSeparator, '/');
            second = second.Replace(PathSeparator, '/');
            if (!IsSlashSeparator)
            {
                first = first.ToUpper();
                second = second.ToUpper();
            }
            return first.Equals(second);
        }

        /// <summary>
        /// Unlike NormalizedEquals, separators are not unified here, only case is folded.
        /// </summary>
        protected internal bool StartsWithPath(string path, string prefix)
        {
            if (!IsSlashSeparator)
            {
                path = path.ToUpper();
                prefix = prefix.ToUpper();
            }
            return path.StartsWith(prefix);
        }

        /// <summary>
        /// Folds case before the wildcard test when IsSlashSeparator is false, so "*.TXT" matches
        /// "a.txt" in that case.
        /// </summary>
        protected internal bool IsSamePath(string name, string pattern)
        {
            if (!IsSlashSeparator)
            {
                name = name.ToUpper();
                pattern = pattern.ToUpper();
            }
            return WildcardMatcher.MatchPattern(name, pattern);
        }

        /// <summary>
        /// '?' and '*' always count, and '[' counts unless a backslash comes right before it;
        /// "a\[b" has no wildcard while "[ab]" does.
        /// </summary>
        protected internal bool HasWildcard(string value)
        {
            for (int index = 0; index < value.Length; index++)
            {
                char c = value[index];
                if (c == '?' || c == '*')
                    return true;
                if (c == '[')
                {
                    if (index == 0 || value[index - 1] != '\\')
                        return true;
                }
            }
            return false;
        }

        protected internal bool CanOpen(string path)
        {
            bool exists = new FileLocator(path).Exists();
            return exists;
        }

        /// <summary>
        /// Purely textual: a path counts as a directory when it ends in '/' or '\', and an empty
        /// path does not, whatever is on disk.
        /// </summary>
        protected internal bool IsDirectory(string path)
        {
            if (path.Length == 0)
                return false;
            char last = path[path.Length - 1];
            return last == '/' || last == '\\';
        }

        protected internal override bool IsResumable()
        {
            return true;
        }
    }
}
