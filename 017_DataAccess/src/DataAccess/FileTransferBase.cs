/*
 * Copies data from a source stream into a local file, reporting progress and errors through an
 * optional listener and exposing named settings. TryTransfer checks State and the target path,
 * creates the parent directory and calls OpenSource to decide whether the target may be written.
 * CopyFile then runs the read/write loop, closes the streams, and either deletes the partial file
 * on cancel or sets its modification time. Listener callbacks receive one-element arrays that they
 * may change, and the code reads them back afterwards to choose between continuing, throwing or
 * using a replaced path.
 */
using System;
using System.IO;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using MelmeTro.Formatters;
using TDS.Core;
using nsoftware.IPWorks;

namespace DataAccess
{
    internal abstract class FileTransferBase : ConnectionBuffer
    {
        /// <summary>
        /// Set to 4096 by the static constructor; CopyFile allocates a new buffer of this size on
        /// every call.
        /// </summary>
        protected internal static int BufferSize;
        /// <summary>
        /// Taken from JavaFile once per process; the path helpers below convert between this
        /// character and '/'.
        /// </summary>
        protected internal static char PathSeparator;
        protected internal static bool UsesForwardSlash;

        protected internal long Offset6 = 0;
        /// <summary>
        /// BuildConnectionString reports true only for the values 2 and 3, and while it does,
        /// SetSealed, SetTarget and TryTransfer throw error 125; GetException resets it to 0.
        /// </summary>
        protected internal int State = 0;
        protected internal string RootPath = ResponseParser.DecodeStringAlternate(7, 333513045, '}');
        /// <summary>
        /// Set by UpdateTimeout and cleared at the start of TryTransfer; CopyFile checks it once
        /// per block and, after the loop, uses it to decide between deleting the file and
        /// timestamping it.
        /// </summary>
        protected internal bool Cancelled = false;
        /// <summary>
        /// In CopyFile, a cancelled copy deletes the partially written target only while this is
        /// true.
        /// </summary>
        protected internal bool AllowOverwrite = true;
        protected internal bool AllowRetry = true;
        protected internal bool AllowDelete = true;
        /// <summary>
        /// When false, CopyFile opens no target file, so data only reaches the listener.
        /// </summary>
        protected internal bool ShouldContinue = true;
        /// <summary>
        /// Controls whether CopyFile sets the target's last-modified time after a copy that was not
        /// cancelled.
        /// </summary>
        protected internal bool IsEnabled9 = true;
        protected internal CoreStream InputStream = null;
        protected internal CoreStream OutputStream = null;
        /// <summary>
        /// When true, CopyFile compares the bytes read against source.Available() taken before the
        /// loop and raises error 156 on a mismatch.
        /// </summary>
        protected internal bool SkipExisting = false;
        protected internal string StringSetting = ResponseParser.DecodeStringAlternate(8, 333513050, '\u00B0');
        /// <summary>
        /// Every callback is skipped when this is null, so the arrays passed to it keep their
        /// starting values; for example, ReportErrorWithFlag then throws unless ForceRetry or
        /// ignore is true.
        /// </summary>
        internal IProgressSink Listener = null;
        /// <summary>
        /// Starting value of the overwrite flag that OpenSource offers the listener; with no
        /// listener and an unchanged path, OpenSource's result equals this value.
        /// </summary>
        protected internal bool KeepSource = true;
        protected internal bool ForceRetry = false;
        /// <summary>
        /// In OpenSource, decides whether an existing read-only target is unlocked and deleted
        /// (true) or refused with error 112 (false).
        /// </summary>
        protected internal bool ExcludeHidden = false;
        protected internal int Priority2 = 4;
        /// <summary>
        /// When true, CopyFile passes the block bytes to the listener instead of null, and certain
        /// path cases are accepted without an input stream.
        /// </summary>
        protected internal bool IsVerbose = false;
        protected internal long BytesTransferred = 0;
        /// <summary>
        /// Divisor for the progress percentage; while it is 0, progress stays 0 and CopyFile sends
        /// a final empty chunk at 100.
        /// </summary>
        protected internal long TotalLength = 0;
        protected internal string TargetPath = ResponseParser.DecodeStringAlternate(8, 333513050, '/');

        /// <summary>
        /// Registers the resource resolver before the first use of any static field, then derives
        /// the separator flags from the platform separator.
        /// </summary>
        static FileTransferBase()
        {
            QueryNormalizer2.RegisterResourceResolver();
            BufferSize = 4096;
            PathSeparator = JavaFile.getSeparatorChar();
            UsesForwardSlash = '/' == PathSeparator;
        }

        public FileTransferBase(object context)
            : base(context)
        {
            this.SetPosition(0);
        }

        protected internal abstract void Execute();

        /// <summary>
        /// Returns true only when State is 2 or 3; the setters use it as a guard before changing
        /// transfer parameters.
        /// </summary>
        protected internal bool BuildConnectionString()
        {
            return State == 2 || State == 3;
        }

        /// <summary>
        /// Passes directoryKnown as true, so the caller's isDirectory value is used and the file
        /// system is not queried for it.
        /// </summary>
        protected internal int GetFileFlags(JavaFile file, bool isDirectory)
        {
            return ComputeAttributeMask(file, isDirectory, true);
        }

        /// <summary>
        /// Builds a bit mask: 16 for a directory, 2 hidden, 1 read-only, 32 archive and 4 system.
        /// These are the numeric values of FileAttributes, so a hidden read-only directory gives
        /// 16|2|1 = 19, and SetFileAttributes can cast the mask back directly.
        /// </summary>
        protected internal int ComputeAttributeMask(JavaFile file, bool isDirectory, bool directoryKnown)
        {
            int flags = 0;

            if (!directoryKnown)
                isDirectory = file.isDirectory();

            if (isDirectory)
                flags |= 16;

            FileAttributes att = new FileInfo(file.getPath()).Attributes;
            if ((att & FileAttributes.Hidden) == FileAttributes.Hidden)
                flags |= 2;

            if ((att & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                flags |= 1;

            if ((att & FileAttributes.Archive) == FileAttributes.Archive)
                flags |= 32;

            if ((att & FileAttributes.System) == FileAttributes.System)
                flags |= 4;

            return flags;
        }

        /// <summary>
        /// Casts the mask straight to FileAttributes, relying on the bit values that
        /// ComputeAttributeMask shares with that enum.
        /// </summary>
        protected internal void SetFileAttributes(JavaFile file, int att)
        {
            System.IO.File.SetAttributes(file.getPath(), (FileAttributes)att);
        }

        public void SetShouldContinue(bool value)
        {
            this.ShouldContinue = value;
        }

        /// <summary>
        /// Only returns StringSetting, the value that ReadSettingValue can query or replace;
        /// nothing is closed here.
        /// </summary>
        public string CloseFile()
        {
            return StringSetting;
        }

        /// <summary>
        /// Always throws, so code after a call to it never runs.
        /// </summary>
        protected internal void ThrowTransferError(int errNo, String desc)
        {
            unsetFileContext();
            throw new ProtocolException(errNo, desc);
        }

        /// <summary>
        /// Always throws: a ProtocolException is rethrown, and any other exception is wrapped in a
        /// new one.
        /// </summary>
        protected internal void HandleException(Exception e)
        {
            unsetFileContext();
            if (!(e is ProtocolException))
                throw new ProtocolException(e);
            else
                throw (ProtocolException)e;
        }

        protected internal void ReportError(string message, int errNo, int index, string filePath)
        {
            ReportErrorWithFlag(message, errNo, index, filePath, false);
        }

        /// <summary>
        /// The listener may change vals[0], which starts as ForceRetry || ignore. If it stays or
        /// becomes true, the error is swallowed; otherwise a ProtocolException is thrown. With
        /// ForceRetry false and no listener, every report throws.
        /// </summary>
        protected internal void ReportErrorWithFlag(string message, int errNo, int index, string filePath, bool ignore)
        {
            bool[] vals = new bool[1];
            vals[0] = ForceRetry || ignore;
            DispatchCopy(message, errNo, index, filePath, vals);
            if (vals[0])
                return;

            throw new ProtocolException(errNo, message);
        }

        private void unsetFileContext()
        {

        }

        /// <summary>
        /// Runs Execute only when State is nonzero and ignores IOException only. Any other
        /// exception propagates and leaves State unchanged; otherwise State ends at 0.
        /// </summary>
        protected internal void GetException()
        {
            if (State != 0)
            {
                try
                {
                    Execute();
                }
                catch (IOException)
                {
                }
            }
            State = 0;
        }

        /// <summary>
        /// Runs Execute once when disposing an object that is not yet disposed, and ignores every
        /// exception so that base disposal always happens.
        /// </summary>
        public override void DisposeManaged(bool disposing)
        {
            if (disposing && !IsDisposed)
            {
                try
                {
                    Execute();
                }
                catch (Exception)
                {
                }
            }
            base.DisposeManaged(disposing);
        }

        /// <summary>
        /// Clamps the value to 0..6, so 9 becomes 6 and -3 becomes 0.
        /// </summary>
        public virtual void SetPriority(int priority)
        {
            Priority2 = priority;
            if (Priority2 < 0)
                Priority2 = 0;
            else if (Priority2 > 6)
                Priority2 = 6;
        }

        /// <summary>
        /// Sets ForceRetry, which makes ReportError default to not throwing.
        /// </summary>
        public void SetOverwrite(bool value)
        {
            ForceRetry = value;
        }

        public void SetSealed(bool value)
        {
            if (BuildConnectionString())
                this.ThrowTransferError(125, ResponseParser.DecodeStringFromTable(8, 851919358, '\t'));
            IsVerbose = value;
        }

        public bool GetVerbose()
        {
            return IsVerbose;
        }

        protected internal void SetRootPath(string path)
        {
            RootPath = path;
        }

        public virtual void SetTarget(string path)
        {
            if (BuildConnectionString())
                this.ThrowTransferError(125, ResponseParser.DecodeStringFromTable(7, 851919345, 'T'));
            TargetPath = path;
        }

        /// <summary>
        /// Sets only the cancel flag; CopyFile sees it after its next read and stops before writing
        /// that block.
        /// </summary>
        public virtual void UpdateTimeout()
        {
            this.Cancelled = true;
        }

        /// <summary>
        /// paths is a one-element array so that the listener, through SetSources, can replace the
        /// path; the caller reads paths[0] back. The method returns whether the target may be
        /// written and, unless skipCreate is set, creates or empties the file.
        /// </summary>
        internal bool OpenSource(string[] paths, int errorIndex, bool skipCreate)
        {
            bool result = false;
            string original = paths[0];
            JavaFile file = new JavaFile(paths[0]);

            if (file.exists())
            {
                bool[] overwrite = new bool[1];
                overwrite[0] = KeepSource;
                SetSources(paths, overwrite);
                // Writing is allowed when the listener changed the path or left the overwrite flag
                // true.
                result = !SmpSessionTable.KeysEqual<string, string>(original, paths[0], '\u017A', '\u0114') || overwrite[0];

                // Rebuilt because paths[0] may now name a different file.
                file = new JavaFile(paths[0]);
                if (file.exists() && result)
                {
                    FileInfo info = new FileInfo(paths[0]);
                    if ((info.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        if (ExcludeHidden)
                        {
                            // The read-only bit is cleared before the delete so that it does not
                            // block the deletion; result stays true.
                            info.Attributes = info.Attributes & ~FileAttributes.ReadOnly;
                            file.delete();
                        }
                        else
                        {
                            result = false;
                            // result is already false; ReportError throws unless ForceRetry or the
                            // listener suppresses the error.
                            ReportError(ConditionNormalizer2.ConcatOrReplace<string, string, string>(StringResolver.DecodeString(0L, null, 994125838, 3), paths[0], ECertMgr.DecodeText(8, 8, 675233276), '\u0380', 1002), 112, errorIndex, paths[0]);
                        }
                    }
                }
            }
            else
            {
                result = true;
            }

            // CopyFile passes its append flag as skipCreate, so an append keeps the existing
            // contents instead of emptying the file here.
            if (result && !skipCreate)
            {
                try
                {
                    CoreStream stream = new FileWriteStream(paths[0]);
                    stream.Close();
                }
                catch (IOException e)
                {
                    // A failure to create the file is reported as 112; if the report is
                    // suppressed, the method returns false.
                    ReportError(QueryPreparationStatement.ConcatenateValues<string, string>(StringResolver.DecodeString(8L, null, 994137523, 0), ProtocolException.FormatException(e), 589, 603), 112, errorIndex, paths[0]);
                    return false;
                }
            }
            return result;
        }

        /// <summary>
        /// Checks State, resets the byte count and the cancel flag, and then either accepts a
        /// particular target value without opening a file or prepares the target file through
        /// OpenSource.
        /// </summary>
        protected internal virtual bool TryTransfer()
        {
            if (BuildConnectionString())
                this.ThrowTransferError(125, ResponseParser.DecodeStringFromTable(3, 851919349, '\n'));

            BytesTransferred = 0;
            this.Cancelled = false;

            if (SmpSessionTable.KeysEqual<string, string>(TargetPath, ResponseParser.DecodeStringAlternate(5, 333513047, '\u00AE'), '\u01C1', '\u01AF'))
            {
                // For this target value, either an InputStream or IsVerbose must be present;
                // otherwise error 119 is thrown.
                if (InputStream == null && !IsVerbose)
                    this.ThrowTransferError(119, ResponseParser.DecodeStringAlternate(8, 333547257, '\u00FB'));
                return true;
            }

            try
            {
                string[] paths = new string[1];
                paths[0] = TargetPath;
                // The parent directory must exist before OpenSource creates the file.
                ProcessEntry(paths[0]);
                bool opened = OpenSource(paths, 0, false);
                TargetPath = paths[0];
                // Repeated because the listener may have moved the target into a directory that
                // does not exist yet.
                if (opened)
                    ProcessEntry(TargetPath);
                return opened;
            }
            catch (IOException e)
            {
                // HandleException always throws, so the return that follows is never reached.
                this.HandleException(e);
                return false;
            }
        }

        /// <summary>
        /// Creates the missing parent directory of path and throws error 113 when that fails; a
        /// null or empty parent is skipped.
        /// </summary>
        protected internal void ProcessEntry(string path)
        {
            string parent = this.GetParentPath(path);
            if (parent != null && parent.Length != 0)
            {
                if (!new JavaFile(parent).exists())
                {
                    if (!TryCreateDirectory(parent))
                        this.ThrowTransferError(113, ReturnValueCommand.DecodeTableEntry(1079443238, 22, 1, 13L));
                }
            }
        }

        /// <summary>
        /// Turns any exception from directory creation into false.
        /// </summary>
        private bool TryCreateDirectory(string path)
        {
            try
            {
                string fullPath = new JavaFile(path).getPath();
                JsonNode.CreateDirectory<string>(StringConverter2.ToPathString<string>(fullPath, 'I', 'U'), 647, 698);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Streams source into path block by block. The target is opened only when ShouldContinue
        /// is true and path is not a particular value. Each block updates BytesTransferred and
        /// notifies the listener. Afterwards the method closes the streams and deletes or
        /// timestamps the file. Returns false when the path is refused.
        /// </summary>
        internal bool CopyFile(string path, string name, CoreStream source, long lastModified, int errorIndex, bool append)
        {
            CoreStream target = null;

            if (SmpSessionTable.KeysEqual<string, string>(path, ResponseParser.DecodeStringAlternate(1, 333513043, '\u0013'), '\u0317', '\u0379') && !IsVerbose)
                return false;

            if (!SmpSessionTable.KeysEqual<string, string>(path, ResponseParser.DecodeStringAlternate(2, 333513040, '\u00FE'), '\u02A9', '\u02C7') && ShouldContinue)
            {
                // Refuses to write onto TargetPath itself by comparing the two normalized paths;
                // this IOException is thrown outside the try below, so HandleException does not
                // wrap it.
                if (!SmpSessionTable.KeysEqual<string, string>(TargetPath, ResponseParser.DecodeStringAlternate(8, 333513050, 'P'), '\u034B', '\u0325')
                    && SmpSessionTable.KeysEqual<string, string>(new JavaFile(path).getPath(), new JavaFile(TargetPath).getPath(), '\u03FF', '\u0391'))
                    throw new IOException(MIMEPart.DecodeText(null, 5, 'E', 278922781));

                string[] paths = new string[1];
                paths[0] = path;
                // With append true, OpenSource skips emptying the file, so the appending stream
                // keeps the existing bytes.
                if (!OpenSource(paths, errorIndex, append))
                    return false;

                path = paths[0];
                target = new FileWriteStream(path, append);
            }

            try
            {
                byte[] buffer = new byte[BufferSize];
                int written = 0;
                int available = 0;
                int count;

                // Read before the loop so that the final count can be checked against it.
                if (SkipExisting)
                    available = source.Available();

                while ((count = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // Checked after the read, so a block read at the moment of cancel is
                    // discarded.
                    if (this.Cancelled)
                        break;

                    // An ICounterSource supplies its own running total unless CheckComplete
                    // returns true; CheckComplete is false in this class, so such sources set
                    // BytesTransferred directly.
                    if (!(source is ICounterSource) || CheckComplete())
                        BytesTransferred += count;
                    else
                        BytesTransferred = ((ICounterSource)source).GetCounterValue();

                    // The listener receives either the bytes or null with a count of 0, and
                    // WriteBuffer forwards the latter unchanged.
                    if (IsVerbose)
                        WriteBuffer(buffer, count, name, BytesTransferred);
                    else
                        WriteBuffer(null, 0, name, BytesTransferred);

                    written += count;
                    if (target != null)
                        target.Write(buffer, 0, count);
                    this.Wait(0);
                }

                // With no known total the percentage is always 0, so an empty chunk at 100 marks
                // the end.
                if (TotalLength == 0)
                    WriteChunk(DeferredResult.EmptyBytes, name, 0L, 100);

                if (SkipExisting && written != available && !this.Cancelled)
                {
                    // Unlike ReportErrorWithFlag, handled starts false, so without a listener a
                    // size mismatch always throws 156.
                    bool[] handled = new bool[1];
                    string message = toitalic.DecodeText(991511634, '\u0091', 0);
                    DispatchCopy(message, 156, errorIndex, path, handled);
                    if (!handled[0])
                        this.ThrowTransferError(156, message);
                }
            }
            catch (Exception ex)
            {
                // The target is closed before HandleException, which always throws, so the code
                // below runs only after a successful loop.
                try
                {
                    if (target != null)
                        target.Close();
                }
                catch (Exception)
                {
                }
                this.HandleException(ex);
            }

            try
            {
                // Sources of these two types are left open; all others are closed here.
                if (!(source is FileDecoder || source is WaitHelper))
                    source.Close();
            }
            catch (ProtocolException ex)
            {
                try
                {
                    if (target != null)
                        target.Close();
                }
                catch (Exception)
                {
                }

                // Only code 127 is tolerated here; it is reported as an error unless the copy was
                // cancelled.
                if (ex.getCode() != 127)
                    throw ex;

                if (!this.Cancelled)
                    ReportError(ECertMgr.DecodeText(2, 4, 675232882), 127, errorIndex, path);
            }

            // When ShouldContinue is false no target stream was opened, so the method returns
            // without closing or timestamping.
            if (SmpSessionTable.KeysEqual<string, string>(path, ResponseParser.DecodeStringAlternate(4, 333513046, 'R'), '\u0345', '\u032B') || !ShouldContinue)
                return true;

            target.Close();
            // A cancelled copy deletes the partial file when AllowOverwrite is true, ignoring
            // failures; otherwise the source time is applied, and a refusal or an exception is
            // reported as 128.
            if (this.Cancelled && AllowOverwrite)
            {
                try
                {
                    new JavaFile(path).delete();
                }
                catch (Exception)
                {
                }
            }
            else if (IsEnabled9)
            {
                try
                {
                    if (!new JavaFile(path).setLastModified(lastModified))
                        ReportError(MIMEPart.DecodeText(null, 0, '(', 278922845), 128, errorIndex, path);
                }
                catch (Exception)
                {
                    ReportError(MIMEPart.DecodeText(null, 8, 'O', 278922837), 128, errorIndex, path);
                }
            }
            return true;
        }

        /// <summary>
        /// Each recognized name either returns the current value as text for a query or assigns the
        /// new value and returns a fixed string. The first match wins, and unknown names go to the
        /// base class.
        /// </summary>
        protected internal override string ReadSettingValue(ConfigSetting setting)
        {
            if (setting.Matches(ResponseParser.DecodeStringFromTable(7, 851944721, '\u00FF')))
            {
                if (setting.IsQuery())
                    return RootPath;
                this.SetRootPath(setting.GetValue());
                return ResponseParser.DecodeStringAlternate(1, 333513043, '\u00C6');
            }

            if (setting.Matches(TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.dxAccess), 8, 1094134089)))
            {
                if (setting.IsQuery())
                    return SubExpressionWrapper.ToText<object>(ExcludeHidden, '\u0317', 852);
                ExcludeHidden = setting.GetValueAsBoolean();
                return ResponseParser.DecodeStringAlternate(5, 333513047, '\u00F9');
            }

            if (setting.Matches(ConnectionOption.DecodeString(3, 1116051756, 8)))
            {
                if (setting.IsQuery())
                    return SubExpressionWrapper.ToText<object>(AllowOverwrite, '\u00E4', 167);
                AllowOverwrite = setting.GetValueAsBoolean();
                return ResponseParser.DecodeStringAlternate(8, 333513050, '\u0081');
            }

            if (setting.Matches(ResponseParser.DecodeStringFromTable(7, 851919118, '\u00FB')))
            {
                if (setting.IsQuery())
                    return SubExpressionWrapper.ToText<object>(AllowRetry, '9', 122);
                AllowRetry = setting.GetValueAsBoolean();
                return ResponseParser.DecodeStringAlternate(0, 333513042, '\u0005');
            }

            if (setting.Matches(StringResolver.DecodeString(12L, null, 994137616, 7)))
            {
                if (setting.IsQuery())
                    return SubExpressionWrapper.ToText<object>(AllowDelete, '\u0376', 821);
                AllowDelete = setting.GetValueAsBoolean();
                return ResponseParser.DecodeStringAlternate(7, 333513045, 'g');
            }

            if (setting.Matches(MIMEPart.DecodeText(null, 0, 't', 278922936)))
            {
                if (setting.IsQuery())
                    return SubExpressionWrapper.ToText<object>(ShouldContinue, '\u0117', 340);
                ShouldContinue = setting.GetValueAsBoolean();
                return ResponseParser.DecodeStringAlternate(6, 333513044, '\u00E9');
            }

            if (setting.Matches(TDS_Token.DecodeCachedString(typeof(CompositeWriter3), 8, 1094134112)))
            {
                if (setting.IsQuery())
                    return SubExpressionWrapper.ToText<object>(IsEnabled9, '\u01B8', 507);
                IsEnabled9 = setting.GetValueAsBoolean();
                return ResponseParser.DecodeStringAlternate(6, 333513044, 'F');
            }

            if (setting.Matches(MIMEPart.DecodeText(null, 4, 'M', 278922894)))
            {
                if (setting.IsQuery())
                    return StringSetting ?? ResponseParser.DecodeStringAlternate(5, 333513047, '\u00C2');
                StringSetting = setting.GetValueAsString();
                return ResponseParser.DecodeStringAlternate(0, 333513042, '\u00E3');
            }

            return base.ReadSettingValue(setting);
        }

        /// <summary>
        /// Progress is 100 * position / TotalLength in long arithmetic, truncated; position 1500 of
        /// 4000 gives 37. A partial block is copied into an exact-length array, so a 1000-byte read
        /// from a 4096-byte buffer reaches the listener as 1000 bytes. A zero count or a full block
        /// is passed on unchanged.
        /// </summary>
        public void WriteBuffer(byte[] buffer, int count, string name, long position)
        {
            long progress = 0;
            if (TotalLength != 0)
                progress = 100 * position / TotalLength;

            if (count == 0 || count >= buffer.Length)
            {
                WriteChunk(buffer, name, position, (int)progress);
            }
            else
            {
                byte[] chunk = new byte[count];
                TimeHelper.CopyBlock(buffer, 0, chunk, 0, count);
                WriteChunk(chunk, name, position, (int)progress);
            }
        }

        /// <summary>
        /// Overridable hook; this implementation forwards to the listener when one is set.
        /// </summary>
        protected internal virtual void WriteChunk(byte[] buffer, string name, long position, int progress)
        {
            if (Listener != null)
                Listener.OnChunk(buffer, name, position, progress);
        }

        /// <summary>
        /// Listener forwarders: the listener may write into the passed arrays, and without a
        /// listener those arrays keep their starting values.
        /// </summary>
        public void SetSources(string[] paths, bool[] vals)
        {
            if (Listener != null)
                Listener.OnList(paths, vals);
        }

        public void DispatchCopy(string message, int errNo, int index, string filePath, bool[] vals)
        {
            if (Listener != null)
                Listener.OnRecord(message, errNo, index, filePath, vals);
        }

        public void SetFlags(int code, bool[] vals)
        {
            if (Listener != null)
                Listener.OnCode(code, vals);
        }

        public void SetDelay(int count)
        {
            if (Listener != null)
                Listener.OnCount(count);
        }

        /// <summary>
        /// Turns '/' into the platform separator; on platforms that use '/' the string is
        /// unchanged.
        /// </summary>
        protected internal string NormalizeSeparators(string val)
        {
            return val.Replace('/', PathSeparator);
        }

        /// <summary>
        /// Drops everything up to and including the last ':' and then turns platform separators
        /// into '/'. On Windows, "C:\dir\a.txt" becomes "\dir\a.txt" and then "/dir/a.txt".
        /// </summary>
        protected internal string StripDrivePrefix(string val)
        {
            int index = val.LastIndexOf(':');
            if (index != -1)
                val = Converter.GetSubstring(val, index + 1);
            return val.Replace(PathSeparator, '/');
        }

        /// <summary>
        /// A separator at index 0 yields just that root character. For "C:\a" the separator follows
        /// a ':', so the separator is kept, giving "C:\". For "/tmp/a.txt" the result is "/tmp". A
        /// path with no separator returns a fixed fallback string.
        /// </summary>
        protected internal string GetParentPath(string val)
        {
            int index = this.FindLastSeparator(val);
            if (index == 0)
                return Converter.GetSubstring(val, 0, 1);

            if (index == -1)
                return ResponseParser.DecodeStringAlternate(8, 333513050, '\u00D5');

            if (index > 1 && val[index - 1] == ':')
                return Converter.GetSubstring(val, 0, index + 1);

            return Converter.GetSubstring(val, 0, index);
        }

        /// <summary>
        /// Returns the part after the last separator, so "dir/a.txt" gives "a.txt"; with no
        /// separator the whole string comes back.
        /// </summary>
        protected internal string GetRelativePath(string val)
        {
            int index = this.FindLastSeparator(val);
            if (index == -1)
                return val;
            return Converter.GetSubstring(val, index + 1);
        }

        /// <summary>
        /// Accepts both '\' and '/' whatever the platform, and returns whichever occurs later; -1
        /// when neither occurs.
        /// </summary>
        protected internal int FindLastSeparator(string val)
        {
            int a = val.LastIndexOf('\\');
            int b = val.LastIndexOf('/');
            if (a > b)
                return a;
            return b;
        }

        /// <summary>
        /// Subclasses return true to make CopyFile add block sizes itself instead of trusting an
        /// ICounterSource's counter.
        /// </summary>
        protected internal virtual bool CheckComplete()
        {
            return false;
        }
    }
}
