/*
 * Base class for moving one file's bytes between a source stream and a local file, with progress,
 * overwrite and error notifications routed through an optional Events sink. ProcessQueue or
 * TransferFile call TryTransfer to settle the target path. TryTransfer asks the overwrite handler,
 * clears read-only targets and checks that the file can be opened. TransferFile then pumps the
 * source in BufferSize6 chunks, reports progress through WriteChunk, and afterwards deletes a
 * cancelled file or stamps a time on it. State 2 or 3 marks a running transfer, and setters reject
 * changes while it holds.
 */
using System;
using System.IO;
using MelmeTro.core;
namespace DataAccess
{
	abstract class FileTransferBase2 : ConnectionHandler2

	{
		/// <summary>
		/// Chunk size for the read loop in TransferFile, set to 4096 by the static constructor.
		/// </summary>
		protected internal static int BufferSize6;
		protected internal static char PathSeparator;
		protected internal static bool IsSlashSeparator;
		protected internal abstract void RunTransfer();

/// <summary>
/// True while a transfer is running. Setters and starters raise error 125 in that state rather than
/// change fields mid-transfer.
/// </summary>
protected internal bool PumpWorker() {return State == 2 || State == 3;}

		protected internal long TotalBytes = 0;
		/// <summary>
		/// Any nonzero value makes GetStatusText call RunTransfer once before resetting to 0.
		/// </summary>
		protected internal int State = 0;
		protected internal string DefaultPath = ResponseParser.DecodeStringAlternate(7, 333513045, 'W');

		protected internal bool IsCancelled = false;

		protected internal bool AllowOverwrite2 = true;
		protected internal bool AllowRename = true;

		protected internal bool CreateDirectories = true;

		protected internal bool AllowResume = true;

		protected internal bool ContinueOnError = true;

		protected internal ByteStream CurrentStream = null;
		protected internal ByteStream ResponseBuffer = null;
		protected internal bool UseBuffering = false;
		protected internal string ContentType3 = ResponseParser.DecodeStringAlternate(5, 333513047, '\u0001');
		protected internal bool IsSecure7 = false;
		internal nsoftware.core.IBaseEvents Events = null;
		protected internal bool IsRecursive2 = true;

		protected internal bool SkipExisting2 = false;

		protected internal bool KeepSource = false;
		protected internal int RetryCount6 = 4;

		protected internal bool TextMode = false;
		/// <summary>
		/// Running count for progress. ProcessQueue zeroes it, and TransferFile either adds each
		/// chunk or replaces it with the source's own length.
		/// </summary>
		protected internal long BytesTransferred = 0;
		/// <summary>
		/// Divisor for progress percentages. A value of 0 makes WriteChunk report 0% and
		/// TransferFile report a final 100% once the loop ends.
		/// </summary>
		protected internal long FileSize = 0;
		protected internal string CurrentFile = ResponseParser.DecodeStringAlternate(5, 333513047, 'Ò');

		public FileTransferBase2(object a) : base(a)
		{  SetCounter(0); }

protected internal int ComputeFlags(FileLocator a, bool b) { return BuildFlags(a, b, true); }
/// <summary>
/// Builds a bit mask: 16 = exists, 2 = hidden, 1 = read-only, 32 = archive, 4 = system. A hidden
/// read-only existing file gives 16|2|1 = 19. When c is false the existence bit comes from the file
/// itself instead of b.
/// </summary>
protected internal int BuildFlags(FileLocator a, bool b, bool c) {int d = 0;
if (!c) b = a.Exists();
if (b) d |= 16;
FileAttributes e = execmodel.PredicateFunc.GetAttributes<FileSystemInfo>(new FileInfo(a.GetFullName()), 979, 1022);
if ((e & FileAttributes.Hidden) == FileAttributes.Hidden) d |= 2;
if ((e & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) d |= 1;
if ((e & FileAttributes.Archive) == FileAttributes.Archive)  d |= 32;
if ((e & FileAttributes.System) == FileAttributes.System)  d |= 4;
return d;}
/// <summary>
/// Always throws, so code after a call is never reached.
/// </summary>
protected internal void ReportError(int a, string b) {OnBeforeError();throw new AppException(a, b);}
/// <summary>
/// Keeps an AppException as is so its code survives, and wraps any other exception.
/// </summary>
protected internal void RethrowError(Exception a) {
OnBeforeError();
if (a is AppException) throw (AppException)a;
throw new AppException(a);}
protected internal void RaiseError(string a, int b, int c, string d) {RaiseErrorFlagged(a, b, c, d, false);}
/// <summary>
/// The flag starts true when SkipExisting2 or e is set. The error handler may flip it, and the
/// exception is thrown only if it ends false, so a handler can downgrade an error to a notice.
/// </summary>
protected internal void RaiseErrorFlagged(string a, int b, int c, string d, bool e) {bool[] f = new bool[1]; f[0] = (SkipExisting2 || e);
NotifyError(a, b, c, d, f); 
if (!f[0]) throw new AppException(b, a);}
private void OnBeforeError() {}
protected internal void InitializeStream(byte[] a) { 
	if (PumpWorker()) ReportError(125, ResponseParser.DecodeStringFromTable(4, 851919346, '8'));
	// Ends any prior transfer before the byte array replaces ResponseBuffer and CurrentFile is
	// reset.
	GetStatusText();
	ResponseBuffer = new MemoryWrapper(a); 
	CurrentFile = ResponseParser.DecodeStringAlternate(0, 333513042, '\u0082');}
protected internal void GetStatusText() {
if (State != 0) {
// Only IOException is swallowed here. Other failures from RunTransfer propagate, and State is then
// left unchanged.
try {RunTransfer();}
catch (IOException) {}}
State = 0;}
public override void OnDisposing(bool a) 
{
// Runs RunTransfer once on an explicit dispose and ignores every exception, so disposal always
// reaches the base class.
if (a && !IsDisposed)
{
try 
{RunTransfer();}
catch (Exception) {}}
base.OnDisposing(a);}
public int GetWorkerThread() {return RetryCount6;}
/// <summary>
/// Clamps the value to 0..6, so -3 is stored as 0 and 9 as 6.
/// </summary>
public virtual void SetRetryCount(int a)
{
 RetryCount6 = a;
if (RetryCount6 < 0)
{RetryCount6 = 0;}
if (RetryCount6 > 6)
{ RetryCount6 = 6;}}
public void SetSkipExisting(bool a)
{
 SkipExisting2 = a;}
 
public void SetTextMode(bool a)
{
if (PumpWorker()) ReportError(125, ResponseParser.DecodeStringFromTable(0, 851919350, '§'));
 TextMode = a;
}
public bool StopThreads()
{return TextMode;}
protected internal void SetDefaultPath(string a) {DefaultPath = a;}	
public virtual void SetCurrentFile(string a)
{
if (PumpWorker()) ReportError(125, ResponseParser.DecodeStringFromTable(3, 851919349, '\u0016'));
 CurrentFile = a;}	
public string GetStatusDetail()
{
return CurrentFile;}
public virtual void Cancel()
{IsCancelled = true;}

/// <summary>
/// a is a one-element array so the overwrite handler can replace the path, and callers read the
/// final path back from a[0]. The method returns whether the target may be written. With c true it
/// skips the directory and open checks.
/// </summary>
internal bool TryTransfer(string[] a, int b, bool c)
{
bool d = false;
string e = a[0];
FileLocator f = new FileLocator(a[0]);
// A missing target needs no permission. An existing one is offered to the overwrite handler with
// IsRecursive2 as the default answer.
if (!f.HasFile()) d = true;
else {
bool[] g = new bool[1];
g[0] = IsRecursive2;
NotifyOverwrite(a, g);
// The handler's answer counts only when KeysEqual matches the path against the original. Otherwise
// d is set true for the path the handler supplied.
if (SmpSessionTable.KeysEqual<string, string>(e, a[0], '\u0005', 'k')) d = g[0];
else d = true;}
// Re-created because the handler may have changed a[0].
f = new FileLocator(a[0]);
if (f.HasFile() && d) {
FileInfo h = new FileInfo(a[0]);
// A read-only target is refused with error 112 unless KeepSource is set. In that case the
// read-only bit is cleared and the file deleted first.
if ((OpenpgpEngine.ReadFileAttributes<FileSystemInfo>(h, 789, 'ͩ') & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) {
if (!KeepSource) {
d = false;
RaiseError(ConditionNormalizer2.ConcatOrReplace<string, string, string>(StringResolver.DecodeString(8L, null, 994125834, 7), a[0], nsoftware.IPWorks.ECertMgr.Ⴍ(13, 4, 675233264), 'ϧ', 909), 112, b, a[0]);}
else {
AesDecryptor.ApplyFileAttributes<FileSystemInfo>(h, OpenpgpEngine.ReadFileAttributes<FileSystemInfo>(h, 494, 'ƒ') & ~FileAttributes.ReadOnly, 994, 970);
f.TryDelete();}}}
if (!d || c) return d;
// Creates the parent directory, then opens and closes a stream on the path, so an unusable target
// fails here with error 112 before any data moves.
try {
GetValueLength(a[0]);
FileInputStream i = new FileInputStream(a[0]);
i.CloseStream();}
catch (IOException j)
{RaiseError(QueryPreparationStatement.ConcatenateValues<string, string>(StringResolver.DecodeString(1L, null, 994137525, 6), AppException.GetMessage(j), 72, 94), 112, b, a[0]); return false;}
return d;}
protected internal virtual bool ProcessQueue()
{
// Each run starts with a zero byte count and a cleared cancel flag.
if (PumpWorker()) ReportError(125, ResponseParser.DecodeStringFromTable(2, 851919348, 'J'));
BytesTransferred = 0;
IsCancelled = false;
// When CurrentFile matches this table string no file is prepared, and the run needs either
// CurrentStream or TextMode (error 119 otherwise).
if (SmpSessionTable.KeysEqual<string, string>(CurrentFile, ResponseParser.DecodeStringAlternate(7, 333513045, '.'), 'I', '\'')) {
if (CurrentStream == null && !TextMode) ReportError(119, ResponseParser.DecodeStringAlternate(7, 333547254, '¾'));
return true;}
bool d;
try {
string[] f = new string[1];
f[0] = CurrentFile;
bool b = TryTransfer(f, 0, false);
CurrentFile = f[0];
if (b) GetValueLength(CurrentFile);
d = b;}
catch (IOException ioe) {RethrowError(ioe); d = false;}
return d;}
protected internal void GetValueLength(string a)
{
string b = GetDirectoryPart(a);
// Missing directories are created only for a non-empty directory part. Creation failure raises
// error 113.
if (b != null && execmodel.ExistsExecutor.ParseOrLength<string>(b, '̚', '̮') != 0)
{
if (!new FileLocator(b).HasFile() && !TryCreateDirectory(b))
ReportError(113, ReturnValueCommand.DecodeTableEntry(1079443237, 10, 2, 0L));}}
/// <summary>
/// Reports failure as false instead of throwing, leaving GetValueLength to choose the error.
/// </summary>
private bool TryCreateDirectory(string a)
{
try {
string b = new FileLocator(a).GetFullName();
MelmeTro.core.JsonNode.CreateDirectory<string>(StringConverter2.ToLowerOrFullPath<string>(b, '́', '̝'), 860, 865);}
catch (Exception) {return false;}
return true;}
/// <summary>
/// a is the local path, b the name reported in progress, c the source, d the time stamped on the
/// file, e the index passed to error events, and f is passed to TryTransfer and FileInputStream.
/// Returns false when no transfer is done.
/// </summary>
internal bool TransferFile(string a, string b, ByteStream c, long d, int e, bool f)
{
ByteStream g = null;
if (SmpSessionTable.KeysEqual<string, string>(a, ResponseParser.DecodeStringAlternate(2, 333513040, '\u007F'), 'ɛ', 'ȵ') && !TextMode)
return false;
if (!SmpSessionTable.KeysEqual<string, string>(a, ResponseParser.DecodeStringAlternate(1, 333513043, '\u008F'), 'ȕ', 'ɻ') && AllowResume)
{
// Throws when the target resolves to the same full path as CurrentFile.
if (!SmpSessionTable.KeysEqual<string, string>(CurrentFile, ResponseParser.DecodeStringAlternate(3, 333513041, 'v'), 'ý', '\u0093')
&& SmpSessionTable.KeysEqual<string, string>(new FileLocator(a).GetFullName(), new FileLocator(CurrentFile).GetFullName(), '\u0003', 'm'))
throw new IOException(MelmeTro.core.MIMEPart.Ⴃ(null, 0, '\u0095', 278922776));
string[] h = new string[1];
h[0] = a;
if (!TryTransfer(h, e, f)) return false;
a = h[0];
// g is the local output and stays null when AllowResume is false or the path matches the table
// string, so data is then only reported.
g = (ByteStream)(Stream)new DelegatingStream(new FileInputStream(a, f));}
try
{
byte[] i = new byte[BufferSize6];
int j;
int k = 0;
int l = 0;
// With UseBuffering, the source's Available count is taken before reading and later compared with
// the bytes actually read.
if (UseBuffering) l = c.Available();
while ((j = c.Read(i, 0, i.Length)) > 0)
{
if (IsCancelled) break;
// Sources implementing ILengthProvider report their own length unless IsResumable returns true.
if (!(c is ILengthProvider) || IsResumable()) BytesTransferred += j;
else BytesTransferred = ((ILengthProvider)c).GetLength();
// Chunk bytes are passed to progress listeners only in TextMode. Otherwise listeners get counts
// without data.
if (TextMode) WriteChunk(i, j, b, BytesTransferred);
else WriteChunk(null, 0, b, BytesTransferred);
k += j;
if (g != null) g.Write(i, 0, j);
WaitForDelay(0);}
if (FileSize == 0) NotifyProgress(DataChannelBase.EmptyBytes, b, 0L, 100);
// A short or long read (k != l) raises error 156 unless the error handler suppresses it.
// Cancellation skips the check.
if (UseBuffering && k != l && !IsCancelled)
{
bool[] m = new bool[1];
string n = MelmeTro.Formatters.toitalic.Ⴃ(991511632, '`', 2);
NotifyError(n, 156, e, a, m);
if (!m[0]) ReportError(156, n);}}
catch (Exception o)
{
try {if (g != null) g.CloseStream();}
catch (Exception) {}
RethrowError(o);}
try
{
// GzipEntryReader and PageConnection sources are left open.
if (!(c is GzipEntryReader) && !(c is PageConnection)) c.CloseStream();}
catch (AppException q)
{
try {if (g != null) g.CloseStream();}
catch (Exception) {}
// A close failure with code 127 becomes a suppressible error. Any other code is rethrown.
if (q.GetCode() != 127) throw;
if (!IsCancelled) RaiseError(nsoftware.IPWorks.ECertMgr.Ⴍ(0, 6, 675232880), 127, e, a);}
// g is closed only on the path where it may have been opened.
if (SmpSessionTable.KeysEqual<string, string>(a, ResponseParser.DecodeStringAlternate(3, 333513041, 'q'), 'ŕ', 'Ļ') || !AllowResume)
return true;
g.CloseStream();
// A cancelled transfer removes the partial file when AllowOverwrite2 is set.
if (IsCancelled && AllowOverwrite2)
{
try {new FileLocator(a).TryDelete();}
catch (Exception) {}
return true;}
// ContinueOnError gates stamping d as the creation time. Failure or an exception raises error 128.
if (ContinueOnError)
{
try {
if (!new FileLocator(a).TrySetCreationTime(d))
RaiseError(MelmeTro.core.MIMEPart.Ⴃ(null, 8, 'Ö', 278922837), 128, e, a);}
catch (Exception)
{RaiseError(MelmeTro.core.MIMEPart.Ⴃ(null, 5, 'q', 278922840), 128, e, a);}}
return true;}

/// <summary>
/// Each recognised option works as a getter when the query has no separator, returning the current
/// value as text. Otherwise it sets the field from the query and returns a fixed string. Unknown
/// options go to the base class.
/// </summary>
protected internal override string ReadValue(QueryParser a)
{
if (a.ContainsValue(ResponseParser.DecodeStringFromTable(4, 851944722, '¤'))) {
if (a.HasNoSeparator()) return DefaultPath;
SetDefaultPath(a.GetSourceText());
return ResponseParser.DecodeStringAlternate(1, 333513043, 'W');}
if (a.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.SqlCacheOption), 5, 1094134084))) {
if (a.HasNoSeparator()) return SubExpressionWrapper.ToText<object>(KeepSource, 'Ɉ', 523) as string;
KeepSource = a.ValidateTokens();
return ResponseParser.DecodeStringAlternate(4, 333513046, '\u000C');}
if (a.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(13, 1116051746, 6))) {
if (a.HasNoSeparator()) return SubExpressionWrapper.ToText<object>(AllowOverwrite2, '̂', 833) as string;
AllowOverwrite2 = a.ValidateTokens();
return ResponseParser.DecodeStringAlternate(6, 333513044, '\u0014');}
if (a.ContainsValue(ResponseParser.DecodeStringFromTable(2, 851919115, 'ç'))) {
if (a.HasNoSeparator()) return SubExpressionWrapper.ToText<object>(AllowRename, 'έ', 1006) as string;
AllowRename = a.ValidateTokens();
return ResponseParser.DecodeStringAlternate(0, 333513042, '>');}
if (a.ContainsValue(StringResolver.DecodeString(8L, null, 994137618, 5))) {
if (a.HasNoSeparator()) return SubExpressionWrapper.ToText<object>(CreateDirectories, 'ƈ', 459) as string;
CreateDirectories = a.ValidateTokens();
return ResponseParser.DecodeStringAlternate(7, 333513045, '±');}
if (a.ContainsValue(MelmeTro.core.MIMEPart.Ⴃ(null, 3, 'm', 278922939))) {
if (a.HasNoSeparator()) return SubExpressionWrapper.ToText<object>(AllowResume, '7', 116) as string;
AllowResume = a.ValidateTokens();
return ResponseParser.DecodeStringAlternate(7, 333513045, 'g');}
if (a.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.JsonStream), 4, 1094134124))) {
if (a.HasNoSeparator()) return SubExpressionWrapper.ToText<object>(ContinueOnError, 'ɵ', 566) as string;
ContinueOnError = a.ValidateTokens();
return ResponseParser.DecodeStringAlternate(4, 333513046, 'N');}
if (a.ContainsValue(MelmeTro.core.MIMEPart.Ⴃ(null, 8, 'j', 278922882))) {
if (a.HasNoSeparator()) return ContentType3 ?? ResponseParser.DecodeStringAlternate(2, 333513040, 'ý');
ContentType3 = a.GetSourceValue();
return ResponseParser.DecodeStringAlternate(1, 333513043, 'Ù');}
if (a.ContainsValue(nsoftware.IPWorks.ECertMgr.Ⴍ(6, 7, 675240904))) {
if (a.HasNoSeparator()) return SubExpressionWrapper.ToText<object>(IsSecure7, '\u008A', 201) as string;
IsSecure7 = a.ValidateTokens();
return ResponseParser.DecodeStringAlternate(0, 333513042, '(');}
return base.ReadValue(a);}
public void WriteChunk(byte[] a, int b, string c, long d)
{long l = 0;
// Percentage from bytes so far: d = 2048 of FileSize 8192 gives 25.
if (FileSize != 0) l = 100 * d / FileSize;
// A count of 0 or one covering the whole buffer passes the array as is. A partial count copies
// just those bytes, so listeners never see stale tail data.
if (b == 0 || b >= a.Length) {
this.NotifyProgress(a, c, d, (int)(l));}
else {
byte[] bytes = new byte[b];
TimeHelper.CopyBlock(a, 0, bytes, 0, b);
this.NotifyProgress(bytes, c, d, (int)(l));}}
/// <summary>
/// Every Notify method is a no-op when no Events sink is attached.
/// </summary>
protected internal virtual void NotifyProgress(byte[] a, string b, long c, int d) {
if (Events != null)
Events.FireProgress(a,b,c,d);}
public void NotifyOverwrite(String[] a, bool[] b)
{
if (Events != null)
Events.FireOverwrite(a,b);}
public void NotifyError(string a, int b, int c, string d, bool[] e)
{
if (Events != null)
Events.FireError(a,b,c,d,e);}
public void NotifyBeginFile(int a, bool[] b)
{
if (Events != null)
Events.FireBeginFile(a,b);}
public void NotifyEndFile(int a) {
if (Events != null) Events.FireEndFile(a);}
/// <summary>
/// Converts '/' to the platform separator.
/// </summary>
protected internal string NormalizePath(string a)
{string temp = TableAliasNormalizer.ReplaceChars<string>(a, '/', PathSeparator, 'ƺ', 'Ʋ');
return temp;}
/// <summary>
/// Drops everything through the last ':' and converts platform separators to '/', so "C:\dir\f"
/// with '\' as separator becomes "/dir/f".
/// </summary>
protected internal string GetRelativePath(string a) {
int b = MelmeTro.Formatters.lessthan.FindLastCharIndex<string>(a, ':', 1004, 1007);
if (b != -1) a = StringDecoder.SubstringFrom(a, b + 1);
return TableAliasNormalizer.ReplaceChars<string>(a, PathSeparator, '/', 'ǘ', 'ǐ');}
/// <summary>
/// A separator at index 0 keeps just the root character. A drive form keeps its separator, so
/// "C:\f" gives "C:\", while "dir/sub/f" gives "dir/sub".
/// </summary>
protected internal string GetDirectoryPart(string a) {
int i = FindLastSeparator(a);
if (i == 0) {return StringDecoder.Substring(a, 0, 1);}
if (i == -1) {return ResponseParser.DecodeStringAlternate(4, 333513046, 'g');}
if (i > 1 && EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(a, i - 1, '́', 879) == ':')
return StringDecoder.Substring(a, 0, i + 1);
return StringDecoder.Substring(a, 0, i);}
protected internal string GetFileName(string a) {
 
return execmodel.CompilationResult.TargetRankComparator.ReplaceText<string, string, string>(execmodel.CompilationResult.TargetRankComparator.ReplaceText<string, string, string>(a, ResponseParser.DecodeStringAlternate(8, 333564295, 'i'), MelmeTro.Formatters.toitalic.Ⴃ(991545753, 'Á', 3), 958, 955), ResponseParser.DecodeStringFromTable(5, 851904553, 'L'), StringResolver.DecodeString(10L, null, 994157582, 3), 61, 56) as string;}
/// <summary>
/// Returns the text after the last separator, or the whole string when there is none.
/// </summary>
protected internal string GetParentPath(string a) {
int i = FindLastSeparator(a);
if (i == -1) {return a;}
return StringDecoder.SubstringFrom(a, i + 1);}
/// <summary>
/// Takes whichever of '\' or '/' appears last. In "a/b\c" that is index 3, and the result is -1
/// when neither occurs.
/// </summary>
protected internal int FindLastSeparator(string a) {
int i = MelmeTro.Formatters.lessthan.FindLastCharIndex<string>(a, '\\', 113, 114);
int j = MelmeTro.Formatters.lessthan.FindLastCharIndex<string>(a, '/', 851, 848);
if (i > j) j = i;
return j;}
protected internal virtual bool IsResumable()
{return false;}
/// <summary>
/// Runs once per type, before any instance uses the buffer size or separator.
/// </summary>
static FileTransferBase2()
{
 QueryNormalizer2.RegisterResourceResolver();
 BufferSize6 = 4096; PathSeparator = FileLocator.DirectorySeparatorChar();
IsSlashSeparator = '/' == PathSeparator;}}}
