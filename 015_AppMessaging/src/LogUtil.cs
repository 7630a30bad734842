/*
 * Routes log text from shared, reference-counted Logger instances through an in-memory queue to a
 * background writer thread that drains it to the console or to a file with size-based rotation,
 * and separately compiles infix expression strings into trees of Expression nodes and evaluates
 * them against positional arguments. GetOrCreate keeps one Logger per upper-cased resolved name in
 * a static map under its lock, and Write formats a line, optionally hands it to a sink and
 * enqueues it, pulsing the writer. LogWriter.Run swaps out the queue contents under the same lock,
 * writes each batch and exits after an idle timeout or a stop request. Tokenizer splits expression
 * text into tokens, Compile reduces them with an operator stack into UnaryExpression and
 * BinaryExpression nodes, and Calculate renders the evaluated object as text. LogEncoding wraps a
 * System.Text.Encoding chosen by code page or name.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace App.Messaging
{
	/// <summary>
	/// A log utility.
	/// </summary>
	internal class Logger
	{
		/// <summary>
		/// Kind codes returned by GetKind: a name beginning with SinkEventPrefix gives
		/// SinkEventKind, one beginning with ConsolePrefix gives ConsoleKind, and every other name,
		/// including a plain path, gives FileKind.
		/// </summary>
		public const int FileKind = 1;
		public const int ConsoleKind = 2;
		public const int SinkEventKind = 3;
		public const String SinkEventPrefix = "SINKEVENT://";
		public const String ConsolePrefix = "STDOUT://";
		/// <summary>
		/// Once the queue holds this many lines, Write discards further lines and only counts them
		/// in droppedCount until the writer thread drains the queue.
		/// </summary>
		private const int MaxQueuedMessages = 25000;
		/// <summary>
		/// Format of the timestamp that Write puts at the start of each header, followed by a tab,
		/// the level and another tab.
		/// </summary>
		private const String DateFormat = "yyyy-MM-dd'T'HH:mm:ss.fffzzzz";

		/// <summary>
		/// Lines waiting for the writer thread; the same object is handed to the LogWriter and
		/// serves as the lock and Monitor object for Enqueue, StopWriter, IsIdle and the writer's
		/// batch swap.
		/// </summary>
		private ObjectList3 queue;
		private String key;
		private String path;
		/// <summary>
		/// Highest level that Write passes on; GetOrCreate raises it to the largest level any
		/// caller asked for.
		/// </summary>
		private int maxLevel;
		/// <summary>
		/// Number of GetOrCreate calls for this key not yet matched by Release; when Release brings
		/// it to zero the writer is stopped and the entry removed.
		/// </summary>
		private int refCount;
		/// <summary>
		/// Lines discarded because the queue was full, reported by a single notice line once space
		/// frees up.
		/// </summary>
		private long droppedCount;
		private long maxFileSize; // Maximum log file size allowed (in bytes).
		private LogWriter writer;
		private Thread workerThread;
		/// <summary>
		/// When set, each formatted line is passed to sink.Wait, the level filter is skipped and no
		/// timestamp header is added.
		/// </summary>
		private IWaitable sink;
		private String tag;
		private int kind;

		/// <summary>
		/// Starts with an empty queue and no writer; the writer object and its thread are created
		/// by EnsureWriter on the first Enqueue.
		/// </summary>
		private Logger(String upperKey, String logPath, int logKind)
		{
			queue = new ObjectList3();
			key = upperKey;
			path = logPath;
			maxLevel = 0;
			maxFileSize = 0;
			refCount = 0;
			writer = null;
			workerThread = null;
			kind = logKind;
		}

		public void SetSink(IWaitable value)
		{
			sink = value;
		}

		public String GetKey()
		{
			return key;
		}

		public String GetPath()
		{
			return path;
		}

		public int GetMaxLevel()
		{
			return maxLevel;
		}

		public void SetTag(String value)
		{
			tag = value;
		}

		public static Logger GetOrCreate(String name, int level, String maxSize)
		{ lock (instances) {
		    Logger logger = null;
			String resolved = name;
			int logKind = GetKind(resolved);
			if (resolved != null && logKind == FileKind)
			{
				CommandDetector locator = new CommandDetector(name);
				resolved = locator.GetPath();
			}
			if (resolved != null && resolved.Length > 0)
			{
				String upperKey = resolved.ToUpper();
				if (instances.ContainsKey(upperKey))
				{
					logger = (Logger)instances.Get(upperKey);
					logger.refCount++;
					if (level > logger.maxLevel)
					{
						logger.maxLevel = level;
					}
				}
				else
				{
					logger = new Logger(upperKey, resolved, logKind);
					logger.maxLevel = level;
					logger.maxFileSize = StringUtil.ParseSize(maxSize);
					logger.refCount = 1;
					instances.Put(upperKey, logger);
				}
			}
			return logger;
		} }

		/// <summary>
		/// Resolves the name as GetOrCreate does but never changes refCount; an unregistered name
		/// yields a new Logger that is not put into instances and has maxLevel and maxFileSize of
		/// zero.
		/// </summary>
		public static Logger Get(String name)
		{ lock (instances) {
		    Logger logger = null;
			String resolved = name;
			int logKind = GetKind(resolved);
			if (resolved != null && logKind == FileKind)
			{
				CommandDetector locator = new CommandDetector(name);
				resolved = locator.GetPath();
			}
			if (resolved != null && resolved.Length > 0)
			{
				String upperKey = resolved.ToUpper();
				if (instances.ContainsKey(upperKey))
				{
					logger = (Logger)instances.Get(upperKey);
				}
				else
				{
					logger = new Logger(upperKey, resolved, logKind);
				}
			}
			return logger;
		} }

		/// <summary>
		/// The name is looked up exactly as given, not resolved or upper-cased, so callers pass the
		/// key returned by GetKey. At refCount zero the writer is asked to stop and this call waits
		/// for its thread to end, all while holding the instances lock, before the entry is
		/// removed.
		/// </summary>
		public static void Release(String name)
		{ lock (instances) {
			if (!StringUtil.IsNullOrEmpty(name) && instances.ContainsKey(name))
			{
				Logger logger = (Logger)instances.Get(name);
				logger.refCount--;
				if (logger != null && logger.refCount == 0)
				{
					logger.StopWriter();
					logger.WaitForWorker();
					if (instances.ContainsKey(name))
					{
						instances.Remove(name);
					}
				}
			}
		} }

		/// <summary>
		/// Loops until the worker thread has finished, and returns at once when no thread was ever
		/// started; the thread ends after Run sees the stop request and drains the queue, or after
		/// its idle timeout.
		/// </summary>
		public void WaitForWorker()
		{
			if (workerThread != null)
			{
				while (workerThread.IsAlive)
				{
					// do nothing.
				}
			}
		}

		public void Log(int level, String message)
		{
			Write(level, message, null, true);
		}

		public void LogFormat(int level, String message, String[] args)
		{
			Write(level, message, args, true);
		}

		/// <summary>
		/// Builds one line as the tag, then the header (leading CR, LF and tab characters of the
		/// text, the timestamp, a tab, the level, a tab) and the rest of the text, or the bare text
		/// when addHeader is false or a sink is set. Example: level 2 and text "\nDone" with no tag
		/// give "\n" + timestamp + "\t2\tDone". The line goes to the sink if one is set and, for
		/// every kind but SinkEventKind, onto the queue.
		/// </summary>
		public void Write(int level, String message, String[] args, bool addHeader)
		{
			if (StringUtil.IsNullOrEmpty(path) || message == null)
			{
				return;
			}

			// Level -1 always passes this filter, and a set sink receives every level.
			if (sink == null && level != -1 && level > maxLevel)
			{
				return;
			}

			String text = message;
			if (args != null && args.Length != 0)
			{
				text = StringUtil.Format(message, args);
			}

			TextBuilder line = new TextBuilder();
			if (!StringUtil.IsNullOrEmpty(tag))
			{
				line.Append(tag);
			}

			if (addHeader && sink == null)
			{
				String timestamp = DateTime.Now.ToString(DateFormat);
				int start = 0;
				// Copies leading CR, LF and tab characters ahead of the timestamp so blank lines
				// or indentation at the start of a message stay before the header; start ends at
				// the first other character.
				for (start = 0; start < text.Length; start++)
				{
					char ch = text[start];
					if (ch != '\r' && ch != '\n' && ch != '\t')
					{
						break;
					}
					line.Append(ch);
				}
				line.Append(timestamp).Append("\t").Append(level).Append("\t").Append(StringHelper.Substring(text, start));
			}
			else
			{
				line.Append(text);
			}

			if (sink != null)
			{
				sink.Wait(line.ToString(), level);
			}

			// Sink-event loggers never use the queue or a writer thread, so their lines reach only
			// the sink.
			if (kind != SinkEventKind)
			{
				if (queue.Size() >= MaxQueuedMessages)
				{
					droppedCount++;
					return;
				}
				else if (droppedCount > 0)
				{
					// droppedCount is cleared before the nested Log call so that nested Write does
					// not report again; the notice is enqueued ahead of the current line, at the
					// same level.
					String notice = "Dropped " + droppedCount + " messages due to exceeding the maximum log messages size.";
					droppedCount = 0;
					Log(level, notice);
				}

				Enqueue(line.ToString());
			}
		}

		/// <summary>
		/// True when nothing is queued and there is no writer or it has been asked to stop; both
		/// are read under the queue lock that Enqueue and the writer's batch swap use.
		/// </summary>
		public bool IsIdle()
		{
			lock (queue) {
				bool stopped = (writer == null || writer.IsStopRequested());
				return (queue.Size() == 0 & stopped);
		    }
		}

		/// <summary>
		/// Only sets the stop flag; Run sees it at the start of its next pass, after any current
		/// batch and a wait of up to 100 ms on an empty queue, and drains what is left before
		/// returning.
		/// </summary>
		private void StopWriter()
		{
		    lock (queue) {
				if (writer != null)
				{
					writer.RequestStop();
				}
		    }
		}

		/// <summary>
		/// Adds the line, makes sure a writer thread is running and wakes a writer waiting on the
		/// queue; Monitor.PulseAll must be called while holding the lock on its object, which is
		/// why it runs inside this lock.
		/// </summary>
		private void Enqueue(String entry)
		{
			lock (queue) {
				queue.Add(entry);
				EnsureWriter();
				NotifyAll(queue);
		    }
		}

		/// <summary>
		/// Creates the writer once per Logger, a ConsoleLogWriter for ConsoleKind and a
		/// FileLogWriter otherwise, and starts a new thread on that same writer whenever none is
		/// alive, as after Run has ended on its idle timeout. Run clears the stop flag when it
		/// starts, so a restarted thread also clears an earlier stop request. Called only from
		/// Enqueue under the queue lock.
		/// </summary>
		private void EnsureWriter()
		{
			if (writer == null)
			{
				if (kind == ConsoleKind)
				{
					writer = new ConsoleLogWriter(path, queue);
				}
				else
				{
					writer = new FileLogWriter(path, maxFileSize, queue);
				}
			}
			if (workerThread == null || !workerThread.IsAlive)
			{
				workerThread = new Thread(new ThreadStart(writer.Run));
				workerThread.Start();
			}
		}

		/// <summary>
		/// SinkEventPrefix is tested before ConsolePrefix; a name with neither prefix is treated as
		/// a file path.
		/// </summary>
		internal static int GetKind(String name)
		{
			if (StringUtil.StartsWith(name, SinkEventPrefix, true))
			{
				return SinkEventKind;
			}
			else if (StringUtil.StartsWith(name, ConsolePrefix, true))
			{
				return ConsoleKind;
			}
			return FileKind;
		}

		private static void NotifyAll(object target) {
			 System.Threading.Monitor.PulseAll(target);
		}

		/// <summary>
		/// Static map from upper-cased resolved name to Logger, also used as the lock object for
		/// GetOrCreate, Get and Release.
		/// </summary>
		private static PropertyMap instances = new PropertyMap();
	}

	/// <summary>
	/// A log writer.
	/// </summary>
	internal abstract class LogWriter
	{
		/// <summary>
		/// Run ends once this many milliseconds pass with no lines; EnsureWriter starts a fresh
		/// thread when the next line arrives.
		/// </summary>
		private const int IdleTimeoutMillis = 2000;
		/// <summary>
		/// Tick count subtracted in CurrentTimeMillis; DateTime ticks are 100-nanosecond units.
		/// </summary>
		private const long UnixEpochTicks = 621355968000000000L;

		protected internal String target;

		/// <summary>
		/// The owning Logger's queue object, shared so both sides lock and signal on it.
		/// </summary>
		private ObjectList3 queue;
		/// <summary>
		/// Set by RequestStop from other threads, cleared when Run starts and set again when Run
		/// finishes.
		/// </summary>
		private bool stopped;

		public LogWriter(String logTarget, ObjectList3 entries)
		{
			target = logTarget;
			queue = entries;
			stopped = false;
		}

		/// <summary>
		/// Each pass copies the whole queue into a batch and clears it under the lock, so writing
		/// happens without blocking Enqueue, then writes the batch, flagging its last entry so
		/// FileLogWriter flushes once per batch. An empty batch waits up to 100 ms for a pulse, and
		/// a non-empty one moves the idle deadline 2000 ms ahead. Any exception from Open or
		/// WriteEntry ends the loop silently, and the finally block closes the target and sets
		/// stopped, also after the return inside the loop.
		/// </summary>
		public void Run()
		{
			stopped = false;
			// With no target the thread marks itself stopped and never opens anything.
			if (StringUtil.IsNullOrEmpty(target))
			{
				stopped = true;
				return;
			}
			try
			{
				Open();
				bool exiting = false;
				long deadline = CurrentTimeMillis() + IdleTimeoutMillis;
				while (true)
				{
					// exiting is set only at the top of a pass, so a stop request seen here still
					// lets this pass drain the queue before the check below returns, and a request
					// arriving during a pass gives one more full pass.
					if (stopped)
					{
						exiting = true;
					}

				    ObjectList3 batch;
					int count;

					lock (queue) {
						batch = (ObjectList3)queue.Clone();
						queue.Clear();
					}

					count = batch.Size();

					// Leaves only when the deadline has passed and there is nothing to write, so a
					// steady stream of lines keeps the thread alive.
					if (CurrentTimeMillis() > deadline && count == 0)
					{
						break;
					}
					for (int index = 0; index < count; index++)
					{
						WriteEntry((String)batch.Get(index), index == (count - 1));
					}

					lock (queue) {
						if (stopped && exiting)
						{
							return;
						}
						if (count == 0)
						{
							// Monitor.Wait releases the queue lock while waiting and returns on a
							// PulseAll from Enqueue or after 100 ms.
							WaitOn(queue, 100);
						}
						else
						{
							deadline = CurrentTimeMillis() + IdleTimeoutMillis;
						}
					}
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				try
				{
					Close();
					stopped = true;
				}
				catch (Exception)
				{
				}
			}
		}

		public void RequestStop()
		{
			stopped = true;
		}
		
		public bool IsStopRequested()
		{
		    return stopped;
		}

		private static void WaitOn(object target, int timeout)
		{
		    System.Threading.Monitor.Wait(target, timeout);
		}

		private static long CurrentTimeMillis()
		{
			// Dividing by 10000 turns ticks into milliseconds; it reads local time, and the result
			// is only compared with the deadlines Run sets.
			return (DateTime.Now.Ticks - UnixEpochTicks) / 10000;
		}

		protected internal abstract void Open();

		/// <summary>
		/// Receives one queued line and whether it is the last of the current batch.
		/// </summary>
		protected internal abstract void WriteEntry(String p0, bool p1);

		protected internal abstract void Close();

		/// <summary>
		/// Shared by every writer, so console and file writes from different Logger threads,
		/// including a file rotation, are serialized with one another.
		/// </summary>
		protected internal static object syncRoot = new object();
	}

	// Gets created when the log filename begins with: STDOUT.
	// Logs output to the standard output.
	sealed class ConsoleLogWriter : LogWriter
	{
		public ConsoleLogWriter(String group, ObjectList3 entries) : base(group, entries)
		{

		}
		
		/// <summary>
		/// Writes each non-null line with Console.WriteLine under syncRoot; Open and Close have
		/// nothing to manage.
		/// </summary>
		protected internal override void WriteEntry(String entry, bool last)
		{
			lock (syncRoot) {
			if (entry != null)
			{
				Console.WriteLine(entry);
			}
		} }

		protected internal override void Close()
		{
			// do nothing.
		}

		protected internal override void Open()
		{
			// do nothing
		}
	}

	/// <summary>
	/// A log file writer.
	/// </summary>
	sealed class FileLogWriter : LogWriter
	{
		/// <summary>
		/// Bytes of text written since the last flush after which WriteEntry flushes even in the
		/// middle of a batch.
		/// </summary>
		private const int FlushThreshold = 512000;
		/// <summary>
		/// Rotation limit in bytes; zero or less turns rotation off.
		/// </summary>
		private long maxFileSize;
		/// <summary>
		/// Size taken from CommandDetector's Length for the target when opening, after each flush
		/// and on close.
		/// </summary>
		private long fileSize;
		private long pendingBytes;
		private TextWriter writer;

		public FileLogWriter(String fileName, long maxSize, ObjectList3 entries) : base(fileName, entries)
		{
			maxFileSize = maxSize;
			fileSize = 0;
			pendingBytes = 0;
		}

		/// <summary>
		/// FileMode.Append creates the file when it is absent; a writer already open makes this a
		/// no-op.
		/// </summary>
		protected internal override void Open()
		{
			lock (LogWriter.syncRoot) {
			if (writer == null)
			{
				writer = new StreamWriter(new FileStream(target, FileMode.Append), Encoding.UTF8);
				fileSize = new CommandDetector(target).Length;
				pendingBytes = 0;
			}
		} }

		/// <summary>
		/// Checks rotation before each line from the last known size plus unflushed bytes, so one
		/// line may take the file past maxFileSize before the next check rotates it. Example:
		/// maxFileSize 1000, fileSize 900 and pendingBytes 150 give 1050, so the file is rotated
		/// before this line is written.
		/// </summary>
		protected internal override void WriteEntry(String entry, bool last)
		{
			lock (LogWriter.syncRoot) {
			if (writer != null && entry != null)
			{
				RotateIfNeeded();

				writer.WriteLine(entry);
				// pendingBytes counts the bytes of the text from StringUtil.GetUtf8Bytes, not the line
				// terminator, so the size estimate between flushes runs slightly low.
				pendingBytes += StringUtil.GetUtf8Bytes(entry).Length;

				// The size is reread after the flush so the next rotation check starts from what
				// CommandDetector reports.
				if (last || pendingBytes > FlushThreshold)
				{
					writer.Flush();
					pendingBytes = 0;
					fileSize = new CommandDetector(target).Length;
				}
			}
		} }

		/// <summary>
		/// Setting writer to null lets the next Open create a fresh stream; the size is reread
		/// after closing so it includes everything flushed.
		/// </summary>
		protected internal override void Close()
		{
			lock (LogWriter.syncRoot) {
			if (writer != null)
			{
				writer.Close();
			}
			fileSize = new CommandDetector(target).Length;
			pendingBytes = 0;
			writer = null;
		} }

		/// <summary>
		/// Runs inside WriteEntry's lock on syncRoot; Close and Open take that lock again, which a
		/// C# lock allows on the thread already holding it.
		/// </summary>
		protected internal void RotateIfNeeded()
		{
			if (maxFileSize <= 0)
			{
				return;
			}
			if (pendingBytes + fileSize >= maxFileSize)
			{
				Close();
				// The writer is closed before StringUtil.MoveFileAside is called on the path, so the file is
				// no longer held open. Open then appends to a new file at the same path.
				StringUtil.MoveFileAside(target);
				Open();
			}
		}
	}

	internal class LogException : MirorelException
	{
	    public LogException(String message, String detail) : base(message, detail)
	    {}

	    /// <summary>
	    /// The cause is turned into text by StringUtil.GetExceptionMessage and passed on as the
	    /// detail; the exception object itself is not handed to the base class.
	    /// </summary>
	    public LogException(String message, Exception cause) : this(message, StringUtil.GetExceptionMessage(cause))
	    {}
	}

	// A string decoder (i.e. Character Encoding Map)
	class LogEncoding
	{
		/// <summary>
		/// Shared instances; the first three are built from the same name.
		/// </summary>
		public static LogEncoding Utf8Encoding = new LogEncoding("UTF-8");
		public static LogEncoding Utf8Writer = new LogEncoding("UTF-8");
		public static LogEncoding Utf8Reader = new LogEncoding("UTF-8");
		public static LogEncoding AsciiEncoding = new LogEncoding("ASCII");
		public static LogEncoding ShiftJisEncoding = new LogEncoding("932");

		private Encoding encoding;

		/// <summary>
		/// A numeric name is used as a code page. Otherwise the code page comes out as -1 (or
		/// ParseInt throws), Encoding.GetEncoding rejects it, and the name is looked up instead, an
		/// empty name meaning UTF-8; if that lookup fails too, Encoding.UTF8 is used, so the
		/// constructor does not throw.
		/// </summary>
		public LogEncoding(String name)
		{
			try
			{
				try
				{
					int codePage = StringUtil.ParseInt(name, -1);
					encoding = Encoding.GetEncoding(codePage);
				}
				catch (Exception)
				{
					encoding = System.Text.Encoding.GetEncoding(StringUtil.DefaultIfEmpty(name, "UTF-8"));
				}
			}
			catch (Exception)
			{
				encoding = Encoding.UTF8;
			}
		}

		public char[] DecodeChars(byte[] data)
		{
			return this.DecodeCharRange(data, 0, data.Length);
		}

		public char[] DecodeCharRange(byte[] data, int offset, int count)
		{
			return encoding.GetChars(data, offset, count);
		}

		public String DecodeString(byte[] data)
		{
			return DecodeStringRange(data, 0, data.Length);
		}

		public String DecodeStringRange(byte[] data, int offset, int count)
		{
			return encoding.GetString(data, offset, count);
		}

		public byte[] EncodeChars(char[] chars)
		{
			return EncodeCharRange(chars, 0, chars.Length);
		}

		public byte[] EncodeCharRange(char[] chars, int offset, int count)
		{
			return encoding.GetBytes(chars, offset, count);
		}

		public byte[] EncodeString(String text)
		{
			return encoding.GetBytes(text);
		}

		public String GetEncodingName()
		{
			return encoding.EncodingName;
		}
	}

	abstract class Expression
	{
		public const String ErrorMarker = "#Error!";
		/// <summary>
		/// Operator codes are grouped in tens: code / 10 is the precedence level, and a lower level
		/// binds tighter, from prefix operators in the 10s to logical or in the 110s. Codes 1 and 2
		/// mark parentheses and sit below PrefixLevel so the reduction loops in Compile stop at
		/// them; SentinelPrecedence marks the bottom of the operator stack.
		/// </summary>
		public const int OpenParen = 1;
		public const int CloseParen = 2;
		public const int PrefixLevel = 10;
		public const int UnaryNegate = 11;
		public const int LogicalNot = 12;
		public const int BitwiseNot = 13;
		public const int PowerLevel = 20;
		public const int Power = 21;
		public const int MultiplyLevel = 30;
		public const int Multiply = 31;
		public const int Divide = 32;
		public const int Modulo = 33;
		public const int IntegerDivide = 34;
		public const int AdditiveLevel = 40;
		public const int Add = 41;
		public const int Subtract = 42;
		public const int ComparisonLevel = 50;
		public const int LessThan = 51;
		public const int LessThanOrEqual = 52;
		public const int GreaterThanOrEqual = 53;
		public const int GreaterThan = 54;
		public const int EqualityLevel = 60;
		public const int Equal = 61;
		public const int NotEqual = 62;
		public const int WildcardMatch = 63;
		public const int RegexMatch = 64;
		public const int BitwiseAndLevel = 70;
		public const int BitwiseAnd = 71;
		public const int XorLevel = 80;
		public const int BitwiseXor = 81;
		public const int OrLevel = 90;
		public const int BitwiseOr = 91;
		public const int LogicalAndLevel = 100;
		public const int LogicalAnd = 101;
		public const int LogicalOrLevel = 110;
		public const int LogicalOr = 111;
		public const int TerminalLevel = 120;
		public const int SentinelPrecedence = 100000;
		/// <summary>
		/// Mode flags are bits tested with &amp;; NumericMode also makes the Tokenizer read quoted
		/// strings, and StringMode makes ValueExpression return its text unparsed.
		/// </summary>
		public const int DefaultMode = 0;
		public const int NumericMode = 1;
		public const int StringMode = 2;

		protected internal int mode;
		/// <summary>
		/// Code of the operator in Compile's last reduction, which builds the root node, set only
		/// on that root and -1 when the expression is a single operand; Calculate uses it to print
		/// comparison and logical results as true or false.
		/// </summary>
		internal int resultIndex = -1;

		protected internal Expression(int expressionMode)
		{
			mode = expressionMode;
		}

		/// <summary>
		/// Mode 0 leaves quotes unrecognized and parses operands as numbers.
		/// </summary>
		public static Expression Parse(String text)
		{
			return Compile(text, 0);
		}

		/// <summary>
		/// Operator-precedence parse with a stack of operand nodes and a stack of operator codes
		/// seeded with SentinelPrecedence. For an incoming operator with code c, limit = (c / 10 +
		/// 1) * 10 is the start of the next looser level, and stacked operators below it are
		/// reduced first, so equal levels group left to right: in 5-2+1, 5-2 is reduced when +
		/// arrives, giving 4. A closing parenthesis reduces back to its opening one, and the end of
		/// input reduces back to the sentinel. Null or empty text returns null.
		/// </summary>
		public static Expression Compile(String text, int compileMode)
		{
			if (StringUtil.IsNullOrEmpty(text))
			{
				return null;
			}

			int lastOperator = -1;
			ValueStack operands = new ValueStack();
			ValueStack operators = new ValueStack();
			operators.Push(SentinelPrecedence);

			Tokenizer tokenizer = new Tokenizer(text, compileMode);
			int current = SentinelPrecedence;
			int previousType = -1;
			try
			{
				while (tokenizer.HasMore())
				{
					String token = tokenizer.NextToken();
					int tokenType = tokenizer.GetTokenType();

					switch (tokenType)
					{
						case Tokenizer.OperandToken:
							operands.Push(new ValueExpression(tokenizer.GetPosition(), token, compileMode));
							break;
						case Tokenizer.StringToken:
							operands.Push(new StringExpression(tokenizer.GetPosition(), token, compileMode));
							break;
						case Tokenizer.OperatorToken:
							current = GetOperator(token, previousType, current);
							int top;
							if (current > PrefixLevel)
							{
								int limit = (current / PrefixLevel + 1) * PrefixLevel;
								// Only prefix operators (codes 11 to 13) compute a limit of 20;
								// replacing it with 10 makes the loop reduce nothing, so they just
								// stack. Power still reduces stacked prefix operators and earlier
								// powers, so -2**2 is (-2)**2 = 4 and 2**3**2 is (2**3)**2 = 64.
								if (PowerLevel == limit)
								{
									limit = PrefixLevel;
								}
								while ((top = PopInt(operators)) < limit && top > PrefixLevel)
								{
									Reduce(operands, top, compileMode);
								}
								// The code that stopped the loop goes back on the stack before the
								// new operator is pushed.
								operators.Push(top);
								operators.Push(current);
							}
							else if (current == OpenParen)
							{
								operators.Push(current);
							}
							else if (current == CloseParen)
							{
								// Reduces until a code of PrefixLevel or less is popped, which
								// discards the matching opening parenthesis.
								while ((top = PopInt(operators)) > PrefixLevel)
								{
									lastOperator = top;
									Reduce(operands, top, compileMode);
								}
							}
							break;
						default:
							throw new ExpressionException(tokenizer.GetPosition(), "Unknown token: " + token + ".");
					}
					// Kept so GetOperator can tell a binary minus after an operand from a unary
					// one.
					previousType = tokenizer.GetTokenType();
				}

				while ((current = PopInt(operators)) < SentinelPrecedence)
				{
					lastOperator = current;
					Reduce(operands, current, compileMode);
				}
			}
			catch (ExpressionException ex)
			{
				// Errors raised without a position, such as those from GetOperator and Reduce,
				// take the tokenizer's current position; any other exception is wrapped with that
				// position.
				if (ex.GetPosition() == -1)
				{
					ex.SetPosition(tokenizer.GetPosition());
				}
				throw ex;
			}
			catch (Exception ex)
			{
				throw new ExpressionException(tokenizer.GetPosition(), StringUtil.GetExceptionMessage(ex));
			}

			// Exactly one operand must remain; for example (1)(2) leaves two and raises Invalid
			// expression.
			if (operands.Count() != 1)
			{
				throw new ExpressionException(-1, "Invalid expression");
			}

			Expression result = (Expression)operands.Pop();
			result.resultIndex = lastOperator;
			return result;
		}

		public abstract int GetPosition();

		/// <summary>
		/// ErrorMarker raises an ExpressionException at the node's position. In numeric mode a
		/// non-number result, such as concatenated text, is returned as its ToString text.
		/// Otherwise a number under a root comparison, match or logical operator prints "true" when
		/// above zero and "false" otherwise, so 2&gt;1 gives "true"; other results go through
		/// StringUtil.FormatDouble, a non-number in default mode becoming NaN first.
		/// </summary>
		public String Calculate(String[] args)
		{
			object result = Evaluate(args);
			if (result.Equals(ErrorMarker))
			{
				String message = "Unable to evaluate the expr. Index: ";
				message = message + GetPosition();
				message = message + ".";
				throw new ExpressionException(GetPosition(), message);
			}

			if (IsNumericMode() && !IsNumber(result))
			{
				return result.ToString();
			}

			double number = ToNumber(result);
			if (IsNumber(result))
			{
				if (resultIndex == LessThan || resultIndex == LessThanOrEqual || resultIndex == GreaterThanOrEqual || resultIndex == GreaterThan || resultIndex == Equal || resultIndex == NotEqual || resultIndex == LogicalAnd || resultIndex == LogicalOr || resultIndex == LogicalNot || resultIndex == WildcardMatch || resultIndex == RegexMatch)
				{
					if (!(number > 0d))
					{
						return "false";
					}
					return "true";
				}
			}
			return StringUtil.FormatDouble(number);
		}

		protected internal abstract object Evaluate(String[] args);

		protected internal bool IsNumericMode()
		{
			return (mode & NumericMode) == NumericMode;
		}

		protected internal bool IsStringMode()
		{
			return (mode & StringMode) == StringMode;
		}

		private static int PopInt(ValueStack stack)
		{
			return (int)stack.Pop();
		}

		/// <summary>
		/// Maps the whole token text to an operator code; only minus depends on context, and an
		/// unrecognized token raises an error with position -1 that Compile fills in.
		/// </summary>
		private static int GetOperator(String token, int previousType, int previousOperator)
		{
			if (token.Equals("("))
			{
				return OpenParen;
			}
			else if (token.Equals(")"))
			{
				return CloseParen;
			}
			else if (token.Equals("-"))
			{
				// Minus is unary when it does not follow an operand and the previous operator is a
				// real operator (code 10 or more), or at the start, where the sentinel is current.
				// After "(" (code 1), minus is unary as well. After ")" (code 2) it is read as
				// Subtract.
				if (previousType != Tokenizer.OperandToken && (previousOperator >= PrefixLevel || previousOperator == OpenParen))
				{
					return UnaryNegate;
				}
				return Subtract;
			}
			else if (token.Equals("!"))
			{
				return LogicalNot;
			}
			else if (token.Equals("~"))
			{
				return BitwiseNot;
			}
			else if (token.Equals("**"))
			{
				return Power;
			}
			else if (token.Equals("*"))
			{
				return Multiply;
			}
			else if (token.Equals("/"))
			{
				return Divide;
			}
			else if (token.Equals("%"))
			{
				return Modulo;
			}
			else if (token.Equals("\\"))
			{
				return IntegerDivide;
			}
			else if (token.Equals("+"))
			{
				return Add;
			}
			else if (token.Equals("<"))
			{
				return LessThan;
			}
			else if (token.Equals("<="))
			{
				return LessThanOrEqual;
			}
			else if (token.Equals(">="))
			{
				return GreaterThanOrEqual;
			}
			else if (token.Equals(">"))
			{
				return GreaterThan;
			}
			else if (token.Equals("=="))
			{
				return Equal;
			}
			else if (token.Equals("!="))
			{
				return NotEqual;
			}
			else if (token.Equals("=~"))
			{
				return WildcardMatch;
			}
			else if (token.Equals("=#"))
			{
				return RegexMatch;
			}
			else if (token.Equals("&"))
			{
				return BitwiseAnd;
			}
			else if (token.Equals("^"))
			{
				return BitwiseXor;
			}
			else if (token.Equals("|"))
			{
				return BitwiseOr;
			}
			else if (token.Equals("&&"))
			{
				return LogicalAnd;
			}
			else if (token.Equals("||"))
			{
				return LogicalOr;
			}
			throw new ExpressionException(-1, "Cannot parse operator: " + token + ".");
		}
		
		/// <summary>
		/// Inverse of GetOperator for Reduce's error messages; Subtract and UnaryNegate both print
		/// as "-".
		/// </summary>
		private static String GetOperatorText(int op)
		{
			switch (op)
			{
				case OpenParen:
					return "(";
				case CloseParen:
					return ")";
				case UnaryNegate:
					return "-";
				case LogicalNot:
					return "!";
				case BitwiseNot:
					return "~";
				case Power:
					return "**";
				case Multiply:
					return "*";
				case Divide:
					return "/";
				case Modulo:
					return "%";
				case IntegerDivide:
					return "\\";
				case Add:
					return "+";
				case Subtract:
					return "-";
				case LessThan:
					return "<";
				case LessThanOrEqual:
					return "<=";
				case GreaterThanOrEqual:
					return ">=";
				case GreaterThan:
					return ">";
				case Equal:
					return "==";
				case NotEqual:
					return "!=";
				case WildcardMatch:
					return "=~";
				case RegexMatch:
					return "=#";
				case BitwiseAnd:
					return "&";
				case BitwiseXor:
					return "^";
				case BitwiseOr:
					return "|";
				case LogicalAnd:
					return "&&";
				case LogicalOr:
					return "||";
				default:
					throw new ExpressionException(-1, "Unknown operator index.");
			};
		}

		/// <summary>
		/// The first pop is the right-hand operand because it was pushed last, and BinaryExpression
		/// takes it before the left one; prefix operators consume only that operand. Too few
		/// operands, as in 1+, raise Missing operands.
		/// </summary>
		private static void Reduce(ValueStack operands, int op, int expressionMode)
		{
			if (operands.Count() < 1)
			{
				throw new ExpressionException(-1, "Missing operands for " + GetOperatorText(op) + ".");
			}
			Expression operand = (Expression)operands.Pop();
			if (op == UnaryNegate || op == LogicalNot || op == BitwiseNot)
			{
				operands.Push(new UnaryExpression(op, operand, expressionMode));
				return;
			}

			if (operands.Count() < 1)
			{
				throw new ExpressionException(-1, "Missing operands for " + GetOperatorText(op) + ".");
			}

			Expression other = (Expression)operands.Pop();
			operands.Push(new BinaryExpression(op, operand, other, expressionMode));
		}
		
		/** Tests whether the specified value is a <code>double</code> or an 
		<code>int</code>.
		* @param value The value being tested.
		* @return <code>true</code> if the value is a <code>double</code> or
		* an <code>int</code>; otherwise, <code>false</code>.
		*/
		protected internal static bool IsNumber(object value)
		{
			return value is double || value is Int32;
		}

		/// <summary>
		/// Comparison, logical and bitwise results arrive as Int32 and arithmetic results as
		/// double; anything else, including strings and bool, maps to NaN.
		/// </summary>
		protected internal static double ToNumber(object value)
		{
			if (value is double) {
				return (double)value;
			} else if (value is Int32) {
				return Convert.ToDouble(value);
			}
			return double.NaN;
		}
	}

	// A numeric literal or a positional argument (@p1, @p2, ...).
	sealed class ValueExpression : Expression
	{
	    internal int position;
		private String text;

		public ValueExpression(int tokenPosition, String value, int expressionMode) : base(expressionMode)
		{
			position = tokenPosition;
			text = value;
		}

		protected internal override object Evaluate(string[] args)
		{
			try
			{
				if (text.StartsWith("@p"))
				{
					int index = StringUtil.ParseInt(StringHelper.Substring(text, 2), -1) - 1;
					if (args != null && args.Length > index && index > -1)
					{
						String arg = args[index];
						try
						{
							if (!StringUtil.IsNullOrEmpty(arg) && !IsStringMode() && !IsQuoted(arg))
							{
								return StringUtil.ParseDouble(arg, 0d);
							}
						}
						catch (Exception)
						{
						}
						return Unquote(arg);
					}
				}

				// A literal stays as text in string mode and is otherwise parsed by
				// StringUtil.ParseDouble with default 0; an exception from either path is rethrown
				// as an ExpressionException at this token's position.
				if (IsStringMode())
				{
					return text;
				}
				return StringUtil.ParseDouble(text, 0d);
			}
			catch (Exception ex)
			{
				String message = "Unable to convert the value [" + text + "] to a double.";
				throw new ExpressionException(position, message, ex);
			}
		}

		public override int GetPosition()
		{
			return position;
		}

		private static bool IsQuoted(String value)
		{
			// Requires the same quote character at both ends and at least two characters, so a
			// lone ' is not quoted.
			return !StringUtil.IsNullOrEmpty(value) && ((value.StartsWith("'") && value.EndsWith("'") && value.Length >= 2) || (value.StartsWith("\"") && value.EndsWith("\"") && value.Length >= 2));
		}
		
		private static String Unquote(string value)
		{
			if (IsQuoted(value))
			{
				// Substring here takes start and end positions, so 'ab' in quotes becomes ab.
				return StringHelper.Substring(value, 1, value.Length - 1);
			}
			return value;
		}
	}

	sealed class StringExpression : Expression
	{
	    internal int position;
		private String text;

		public StringExpression(int tokenPosition, String value, int expressionMode) : base(expressionMode)
		{
		    position = tokenPosition;
			text = value;
		}

		/// <summary>
		/// Returns the quoted token's text, which the Tokenizer produces only in numeric mode, with
		/// quotes and escape backslashes already removed.
		/// </summary>
		protected internal override object Evaluate(String[] args)
		{
			return text;
		}

		public override int GetPosition()
		{
			return position;
		}
	}

	// Operator with a single operand.
	sealed class UnaryExpression : Expression
	{
		private int op;
		private Expression operand;

		public UnaryExpression(int unaryOperator, Expression inner, int expressionMode) : base(expressionMode)
		{
			op = unaryOperator;
			operand = inner;
		}

		/// <summary>
		/// On a number, negation returns a double, logical not returns Int32 1 for zero or less and
		/// 0 above zero, and bitwise not truncates to int first, so ~5.7 is ~5 = -6. In numeric
		/// mode logical not also accepts the strings true and false in any case and returns a bool,
		/// which IsNumber rejects, so Calculate prints it through ToString as False or True.
		/// Everything else yields ErrorMarker.
		/// </summary>
		protected internal override Object Evaluate(String[] args)
		{
			Object value = operand.Evaluate(args);
			if (IsNumber(value))
			{
				double number = ToNumber(value);
				switch (op)
				{
				    case UnaryNegate:
						return 0.0 - number;
					case LogicalNot:
						return (number > 0.0 ? 0 : 1);
					case BitwiseNot:
		              	return ~(int)number;
				}
			}
			else if (op == LogicalNot && IsNumericMode() && value != null)
			{
				if (StringUtil.EqualsIgnoreCase((String)value, "true"))
				{
				    return false;
				}
				else if (StringUtil.EqualsIgnoreCase((String)value, "false"))
				{
				    return true;
				}
			}
			return Expression.ErrorMarker;
		}

		/// <summary>
		/// Uses the operand's position, since the node has no token of its own.
		/// </summary>
		public override int GetPosition()
		{
			return operand.GetPosition();
		}
	}

	// Takes 2 operands and a binary operator & yields a result.
	sealed class BinaryExpression : Expression
	{
		private int op;
		private Expression right;
		private Expression left;

		/// <summary>
		/// Takes the right operand first, matching the pop order in Reduce.
		/// </summary>
		public BinaryExpression(int binaryOperator, Expression rightOperand, Expression leftOperand, int expressionMode) : base(expressionMode)
		{
			right = rightOperand;
			left = leftOperand;
			op = binaryOperator;
		}

		/// <summary>
		/// For =~ and =# both operands are switched to string mode, which stays set on those nodes,
		/// so their literal text is compared instead of parsed. The right side is evaluated before
		/// the left. Two numbers go to ApplyToNumbers; anything else goes to ApplyToStrings in
		/// numeric mode and yields ErrorMarker in other modes.
		/// </summary>
		protected internal override Object Evaluate(String[] args)
		{
			if (op == WildcardMatch || op == RegexMatch)
			{
				right.mode |= StringMode;
				left.mode |= StringMode;
			}
			Object rightValue = right.Evaluate(args);
			Object leftValue = left.Evaluate(args);
			if (!IsNumber(rightValue) || !IsNumber(leftValue))
			{
				// Mixed or string operands are only allowed in numeric mode. Numbers are first
				// formatted with StringUtil.FormatDouble so they can be compared or concatenated as text.
				if (!IsNumericMode())
				{
					return ErrorMarker;
				}
				return ApplyToStrings(IsNumber(rightValue) ? StringUtil.FormatDouble(Expression.ToNumber(rightValue)) : rightValue.ToString(), IsNumber(leftValue) ? StringUtil.FormatDouble(Expression.ToNumber(leftValue)) : leftValue.ToString());
			}
			return ApplyToNumbers(Expression.ToNumber(rightValue), Expression.ToNumber(leftValue));
		}

		/// <summary>
		/// Only +, comparisons, equality, matches and logical operators are defined for text;
		/// others such as - or * give ErrorMarker. Results other than concatenation are Int32 1 or
		/// 0. Comparisons use String.CompareTo, which follows the current culture, while == and !=
		/// use exact Equals.
		/// </summary>
		private Object ApplyToStrings(String rightText, String leftText)
		{
			int current = op;
			switch (current)
			{
				case Add:
					return leftText + rightText;
				case LessThan:
					return leftText.CompareTo(rightText) < 0 ? 1 : 0;
				case LessThanOrEqual:
					int lessOrEqual;
					if (leftText.CompareTo(rightText) > 0)
					{
						lessOrEqual = 0;
					}
					else
					{
						lessOrEqual = 1;
					}
					return lessOrEqual;
				case GreaterThanOrEqual:
					int greaterOrEqual;
					if (leftText.CompareTo(rightText) < 0)
					{
						greaterOrEqual = 0;
					}
					else
					{
						greaterOrEqual = 1;
					}
					return greaterOrEqual;
				case GreaterThan:
					return leftText.CompareTo(rightText) > 0 ? 1 : 0;
				case Equal:
					return leftText.Equals(rightText) ? 1 : 0;
				case NotEqual:
					return leftText.Equals(rightText) ? 0 : 1;
				case WildcardMatch:
					// The left text is tested against the right text as the wildcard pattern.
					return WildcardMatcher.Match(leftText, rightText) ? 1 : 0;
				case RegexMatch:
					// The right text is the regular expression and the left is the input; a
					// pattern the Regex constructor rejects throws out of Calculate.
					return new System.Text.RegularExpressions.Regex(rightText).Match(leftText).Success ? 1 : 0;
				case LogicalAnd:
					try
					{
						int both;
						// ParseBool with default false decides truth; if it throws, a non-empty
						// string counts as true instead.
						if (!StringUtil.ParseBool(leftText, false) || !StringUtil.ParseBool(rightText, false))
						{
							both = 0;
						}
						else
						{
							both = 1;
						}
						return both;
					}
					catch (Exception)
					{
						int bothSet;
						if (StringUtil.IsNullOrEmpty(leftText) || StringUtil.IsNullOrEmpty(rightText))
						{
							bothSet = 0;
						}
						else
						{
							bothSet = 1;
						}
						return bothSet;
					}

				case LogicalOr:
					try
					{
						int either;
						if (!StringUtil.ParseBool(leftText, false) && !StringUtil.ParseBool(rightText, false))
						{
							either = 0;
						}
						else
						{
							either = 1;
						}
						return either;
					}
					catch (Exception)
					{
						int eitherSet;
						if (StringUtil.IsNullOrEmpty(leftText) && StringUtil.IsNullOrEmpty(rightText))
						{
							eitherSet = 0;
						}
						else
						{
							eitherSet = 1;
						}
						return eitherSet;
					}

			}
			return ErrorMarker;
		}

		/// <summary>
		/// IntegerDivide truncates toward zero, so 7\2 gives 3 and -7\2 gives -3; the bitwise
		/// operators truncate both sides to int, so 6.9 &amp; 3 is 6 &amp; 3 = 2. The logical
		/// operators treat only values above zero as true, so -1 &amp;&amp; 1 gives 0.
		/// </summary>
		private Object ApplyToNumbers(double rightNumber, double leftNumber)
		{
			int current = op;
			switch (current)
			{
				case Power:
					return System.Math.Pow(leftNumber, rightNumber);
				case Multiply:
					return leftNumber * rightNumber;
				case Divide:
					return leftNumber / rightNumber;
				case Modulo:
					return leftNumber % rightNumber;
				case IntegerDivide:
					return (int)(leftNumber / rightNumber);
				case Add:
					return leftNumber + rightNumber;
				case Subtract:
					return leftNumber - rightNumber;
				case LessThan:
					return leftNumber < rightNumber ? 1 : 0;
				case LessThanOrEqual:
					int lessOrEqual;
					if (leftNumber <= rightNumber)
					{
						lessOrEqual = 1;
					}
					else
					{
						lessOrEqual = 0;
					}
					return lessOrEqual;
				case GreaterThanOrEqual:
					int greaterOrEqual;
					if (leftNumber >= rightNumber)
					{
						greaterOrEqual = 1;
					}
					else
					{
						greaterOrEqual = 0;
					}
					return greaterOrEqual;
				case GreaterThan:
					return leftNumber > rightNumber ? 1 : 0;
				case Equal:
					return leftNumber == rightNumber ? 1 : 0;
				case NotEqual:
					int notEqual;
					if (leftNumber == rightNumber)
					{
						notEqual = 0;
					}
					else
					{
						notEqual = 1;
					}
					return notEqual;
				case BitwiseAnd:
					int andMask = (int)rightNumber;
					return (int)leftNumber & andMask;
				case BitwiseXor:
					int xorMask = (int)rightNumber;
					return (int)leftNumber ^ xorMask;
				case BitwiseOr:
					int orMask = (int)rightNumber;
					return (int)leftNumber | orMask;
				case LogicalAnd:
					int both;
					if (leftNumber > 0d && rightNumber > 0d)
					{
						both = 1;
					}
					else
					{
						both = 0;
					}
					return both;
				case LogicalOr:
					int either;
					if (!(leftNumber > 0d) && !(rightNumber > 0d))
					{
						either = 0;
					}
					else
					{
						either = 1;
					}
					return either;
			}
			return ErrorMarker;

		}

		public override int GetPosition()
		{
			return left.GetPosition();
		}
	}

	/**
	* This class is used to convert an expression (string) into a list of
	* exprWord. An expression word (exprWord) is either an argument (string, date, etc),
	* an operator (+, -, etc.), or a control value (left brace, right brace, etc.).
	*/
	sealed class Tokenizer
	{
		public const int UnknownToken = -1;
		public const int OperatorToken = 1;
		public const int OperandToken = 2;
		public const int StringToken = 3;
		/// <summary>
		/// Quote states of NextToken; the escape states remember which quote to return to after the
		/// character following a backslash.
		/// </summary>
		private const int StateNone = 0;
		private const int StateSingleQuote = 1;
		private const int StateDoubleQuote = 2;
		private const int StateSingleEscape = 3;
		private const int StateDoubleEscape = 4;

		private String expression;
		private int position;
		private int tokenType;
		/// <summary>
		/// Mode bits from Compile; only NumericMode is tested, and it turns on quoted strings.
		/// </summary>
		private int flags;

		public Tokenizer(String text) : this(text, 0)
		{
		}

		public Tokenizer(String text, int mode)
		{
			// Positions reported later count within this trimmed text.
			expression = StringUtil.TrimToEmpty(text);
			position = 0;
			tokenType = UnknownToken;
			flags = mode;
		}

		/**
		* Returns true if another exprWord is available; otherwise false.
		*/
		public bool HasMore()
		{
			return (!StringUtil.IsNullOrEmpty(expression) && position < expression.Length);
		}

		/**
		* Returns the next exprWord if available; otherwise null.
		* exprWord type can be retrieved afterwards by calling GetTokenType.
		*/
		public String NextToken()
		{
		    // Reads one token from position and leaves position at the first character not yet
		    // consumed. Operators end right after their one or two characters, while an operand
		    // ends when an operator character follows, which is left for the next call: 2*3 gives
		    // 2, *, 3. The type of the returned token stays in tokenType.
		    if (!HasMore())
			{
				return null;
			}

			tokenType = UnknownToken;
			TextBuilder buffer = new TextBuilder();
			int state = StateNone;
			for (; position < expression.Length; position++)
			{
				char ch = expression[position];
				// In numeric mode a quote opens a string, a backslash drops itself and takes the
				// next character literally, and the matching quote ends the token, so 'it\'s'
				// yields it's. If the text ends before the closing quote, the token comes back as
				// UnknownToken, which Compile rejects.
				if ((flags & Expression.NumericMode) != 0)
				{
					if (state == StateNone)
					{
						if (ch == '\'')
						{
							state = StateSingleQuote;
						}
						else if (ch == '"')
						{
							state = StateDoubleQuote;
						}

						if (state != StateNone)
						{
							continue;
						}
					}
					else
					{
						if (ch == '\\' && state != StateSingleEscape && state != StateDoubleEscape)
						{
							state = state == StateSingleQuote ? StateSingleEscape : StateDoubleEscape;
							continue;
						}

						if ((state == StateSingleQuote && ch == '\'') || (state == StateDoubleQuote && ch == '"'))
						{
							position++;
							if (tokenType == UnknownToken)
							{
								tokenType = StringToken;
							}

							state = StateNone;
							return buffer.ToString();
						}

						if (state == StateSingleEscape)
						{
							state = StateSingleQuote;
						}
						if (state == StateDoubleEscape)
						{
							state = StateDoubleQuote;
						}
						buffer.Append(ch);
						continue;
					}
				}

				// Whitespace is skipped without ending the current token.
				if (!Char.IsWhiteSpace(ch))
				{
					if (Char.IsDigit(ch) || ch == '.' || ch == '@')
					{
						if (tokenType == UnknownToken)
						{
							tokenType = OperandToken;
						}

						if (tokenType == OperandToken)
						{
							// A leading dot gets a zero, so .5 becomes 0.5.
							if (ch == '.' && buffer.Length == 0)
							{
								buffer.Append('0');
							}
							buffer.Append(ch);
						}
						else if (tokenType == OperatorToken)
						{
							return buffer.ToString();
						}
					}
					else if (Char.IsLetter(ch))
					{
						if (tokenType == UnknownToken)
						{
							tokenType = OperandToken;
						}

						if (buffer.Length > 0)
						{
							buffer.Append(ch);
						}
						else
						{
							// At the start of a token, true and false in any case become the
							// operands 1 and 0; only the keyword's own characters are compared.
							if (this.MatchKeyword("true"))
							{
								return "1";
							}
							if (this.MatchKeyword("false"))
							{
								return "0";
							}
							buffer.Append(ch);
						}
					}
					else
					{
						if (tokenType == UnknownToken)
						{
							tokenType = OperatorToken;
						}

						if (tokenType == OperatorToken)
						{
							buffer.Append(ch);
							switch (ch) {
							    case '*':
								{
									AppendIfNext(buffer, '*');
									break;
								}
							    case '<':
								{
									AppendIfNext(buffer, '=');
									break;
								}
	                            case '>':
								{
									AppendIfNext(buffer, '=');
									break;
								}
	                           case '=':
								{
									// A lone = is not an operator; it must form ==, =~ or =#, and
									// the error position points one past the =.
									if (!(AppendIfNext(buffer, '=') || AppendIfNext(buffer, '~') || AppendIfNext(buffer, '#')))
									{
									    throw new ExpressionException(position + 1, "Unknown operator.");
									}
							    break;
								}
						        case '!':
								{
									AppendIfNext(buffer, '=');
				                    break;
								}
					            case '&':
								{
									AppendIfNext(buffer, '&');
									break;
								}
					    		case '|':
								{
									AppendIfNext(buffer, '|');
									break;
								}
						    }
						    // Moves past the last operator character; AppendIfNext has already
						    // stepped onto the second one of a pair.
						    position++;
						    return buffer.ToString();
						}
						else if (tokenType == OperandToken)
						{
							// An operator character after an operand ends the operand without
							// being consumed.
							return buffer.ToString();
						}
					}
				}
			}
			return buffer.ToString();
		}

		/**
		* Resets the word reading position to the beginning of the expression.
		*/
		public void Reset()
		{
			position = 0;
		}

		public int GetPosition()
	    {
	        return position;
		}

		/**
		* Returns the word type of the last exprWord returned by the NextToken
		* function.
		*/
		public int GetTokenType()
		{
			return tokenType;
		}

		/**
		* Tests whether the expression continues with the specified keyword
		* (ignoring case) and, if so, moves past it.
		*/
		private bool MatchKeyword(String keyword)
		{
			int length = keyword.Length;
			// StringHelper.Substring is called with start and end positions, so the argument is position +
			// length, not length.
			if (expression.Length >= position + length && StringHelper.Substring(expression, position, position + length).ToLower().Equals(keyword.ToLower()))
			{
				// Moving past the keyword lets NextToken return without reading it again.
				position += length;
				return true;
			}
			return false;
		}

		private bool AppendIfNext(TextBuilder buffer, char expected)
		{
			// Looks at the character after the current one and, if it matches, appends it and
			// steps onto it.
			if (position + 1 < expression.Length && expression[position + 1] == expected)
			{
				buffer.Append(expected);
				position++;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Prints each token on its own line in mode 0, stopping at the first empty token, or
		/// prints the message of a tokenizing error.
		/// </summary>
		public static void PrintTokens(String text)
		{
			Tokenizer tokenizer = new Tokenizer(text);
			try
			{
				String token;
				while (!StringUtil.IsNullOrEmpty(token = tokenizer.NextToken()))
				{
					Console.WriteLine(token);
				}
			}
			catch (ExpressionException ex)
			{
				Console.WriteLine(StringUtil.GetExceptionMessage(ex));
			}
		}
	}

	class ExpressionException : Exception
	{
		/// <summary>
		/// Position of the error in the trimmed expression, or -1 when unknown; Compile replaces -1
		/// with the tokenizer's position.
		/// </summary>
		private int position;

		public ExpressionException(int errorPosition)
		{
			position = errorPosition;
		}

		public ExpressionException(int errorPosition, String message) : base(message)
		{
			position = errorPosition;
		}

		public ExpressionException(int errorPosition, String message, Exception inner) : base(message, inner)
		{
			position = errorPosition;
		}

		public int GetPosition()
		{
			return position;
		}

		public void SetPosition(int errorPosition)
		{
			position = errorPosition;
		}
	}

}
