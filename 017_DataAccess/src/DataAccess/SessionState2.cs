/*
 * Holds the state of one transfer session. Counters and offsets are plain fields, and a ChunkState
 * carries the payload, name, target, both attached streams and a flag saying whether this instance
 * owns them. A session starts closed. OpenFile, SetOutput or SetInput attaches a stream and marks
 * the session open, and Close flushes and releases the streams. OpenFile reads resumeOffset to
 * choose between refusing, appending and overwriting, so set resumeOffset before calling it. The
 * static OpenForRead opens a FileBuffer on an existing file, seeks to an offset and reports the
 * file size through an array.
 */
using System.IO;

namespace DataAccess
{
	internal sealed class SessionState2
	{
		/// <summary>
		/// A nonzero value lets OpenFile accept an existing file without overwrite and makes it
		/// require that the file exists.
		/// </summary>
		private long resumeOffset;

		private long inputPosition;

		private long transferred;

		private long checkpoint;

		private bool closed;

		private DateValue timestamp;

		public BoundedIntStack Options;

		public long Total;

		/// <summary>
		/// Holds the payload, the name (Key), the target (Value), the output (Head) and input
		/// (Tail) streams, and IsComplete, which Close reads as stream ownership.
		/// </summary>
		private TwoMonthsAheadRange.ChunkState chunk;

		public void SetPayload(byte[] payload)
		{
			chunk.Payload = payload;
		}

		public byte[] GetPayload()
		{
			return chunk.Payload;
		}

		public long GetResumeOffset()
		{
			return resumeOffset;
		}

		public void SetResumeOffset(long value)
		{
			resumeOffset = value;
		}

		public long GetInputPosition()
		{
			return inputPosition;
		}

		public void SetInputPosition(long value)
		{
			inputPosition = value;
		}

		public long GetPosition()
		{
			return chunk.Position;
		}

		public void SetPosition(long value)
		{
			chunk.Position = value;
		}

		public long GetCheckpoint()
		{
			return checkpoint;
		}

		public void SetCheckpoint(long value)
		{
			checkpoint = value;
		}

		public long GetLength()
		{
			return chunk.Length;
		}

		public void SetLength(long value)
		{
			chunk.Length = value;
		}

		public ByteStream GetOutput()
		{
			return chunk.Head;
		}

		public ByteStream GetInput()
		{
			return chunk.Tail;
		}

		public bool IsClosed()
		{
			return closed;
		}

		public DateValue GetTimestamp()
		{
			return timestamp;
		}

		public void SetTimestamp(DateValue value)
		{
			timestamp = value;
		}

		public long GetTransferred()
		{
			return transferred;
		}

		public void AddTransferred(long value)
		{
			transferred += value;
		}

		public long GetOffset()
		{
			return chunk.Offset;
		}

		public void AddOffset(long value)
		{
			chunk.Offset = chunk.Offset + value;
		}

		public void SetName(string value)
		{
			chunk.Key = value;
		}

		public string GetName()
		{
			return chunk.Key;
		}

		public void SetTarget(string value)
		{
			chunk.Value = value;
		}

		public string GetTarget()
		{
			return chunk.Value;
		}

		/// <summary>
		/// Starts closed, with the ownership flag set and every counter at zero. Key and Value
		/// first get decoded defaults. Key is then replaced by name, so only Value keeps its
		/// default until SetTarget, OpenFile or SetInput changes it.
		/// </summary>
		internal SessionState2(string name, byte[] payload)
		{
			chunk = new TwoMonthsAheadRange.ChunkState();
			chunk.Payload = null;
			resumeOffset = 0L;
			inputPosition = 0L;
			transferred = 0L;
			chunk.Offset = 0L;
			chunk.Length = 0L;
			chunk.Position = 0L;
			checkpoint = 0L;
			closed = true;
			chunk.Head = null;
			chunk.Tail = null;
			chunk.IsComplete = true;
			timestamp = null;
			chunk.Key = ResponseParser.DecodeStringAlternate(4, 333513046, '\u00E7');
			chunk.Value = ResponseParser.DecodeStringAlternate(3, 333513041, '\u00C9');
			Options = new BoundedIntStack();
			Total = 0L;
			chunk.Key = name;
			chunk.Payload = payload;
		}

		public void Close()
		{
			// Close never throws an IOException. Flush and CloseStream failures are swallowed so that
			// both streams are always released and closed is always set.
			if (chunk.Head != null)
			{
				try
				{
					chunk.Head.Flush();
				}
				catch (IOException)
				{
				}
				// CloseStream is called only when this instance owns the streams. Streams handed over
				// with ownsStreams false are flushed but otherwise left to the caller.
				if (chunk.IsComplete)
				{
					try
					{
						chunk.Head.CloseStream();
					}
					catch (IOException)
					{
					}
				}
				// Clearing the reference makes a second Close skip this block.
				chunk.Head = null;
			}
			// The input stream is closed but never flushed.
			if (chunk.Tail != null)
			{
				if (chunk.IsComplete)
				{
					try
					{
						chunk.Tail.CloseStream();
					}
					catch (IOException)
					{
					}
				}
				chunk.Tail = null;
			}
			closed = true;
		}

		public void OpenFile(string path, bool overwrite)
		{
			// A stream is opened only when GetLength reports a positive length. Otherwise the
			// session is still marked open, with no output stream, and the path is stored as the
			// target.
			if (execmodel.ExistsExecutor.GetLength<string>(path, '\u009B', '\u00AF') > 0)
			{
				FileLocator locator = new FileLocator(path);
				// Without overwrite, an existing file is refused unless a resume is pending.
				if (!overwrite && locator.HasFile() && resumeOffset == 0L)
				{
					throw new AppException(1108, ResponseParser.DecodeStringFromTable(8, 851918574, '\u00C0'));
				}
				if (resumeOffset > 0L && !locator.HasFile())
				{
					throw new AppException(1107, MelmeTro.core.ConnectionOption.DecodeString(6, 1116074278, 6));
				}
				try
				{
					// The append flag is true unless overwriting a fresh transfer. For example,
					// overwrite true with resumeOffset 0 passes false, and overwrite true with
					// resumeOffset 500 passes true.
					chunk.Head = new FileInputStream(path, !overwrite || resumeOffset > 0L);
				}
				catch (IOException ex)
				{
					throw new AppException(306, QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.DecodeStringFromTable(4, 851918522, '\u00A0'), AppException.GetMessage(ex), 418, 436));
				}
			}
			chunk.Value = path;
			// The opened file is owned, so Close will close it.
			chunk.IsComplete = true;
			closed = false;
		}

		public static ByteStream OpenForRead(string path, long[] size, long offset)
		{
			ByteStream stream = null;
			// An empty path and a missing file both fail with code 1107.
			if (execmodel.ExistsExecutor.GetLength<string>(path, '\u00A6', '\u0092') == 0)
			{
				throw new AppException(1107, DaemonDataSourceFactory.ResolveName('\u0089', 2, 1485146495, typeof(InnerStream.Segment)));
			}
			FileLocator locator = new FileLocator(path);
			if (!locator.HasFile())
			{
				throw new AppException(1107, ReturnValueCommand.DecodeTableEntry(1079320315, 22, 0, offset));
			}
			// The size is written before the stream is opened, so size needs at least one element
			// and is filled even if opening fails. The caller owns the returned stream.
			size[0] = locator.Size();
			try
			{
				stream = new FileBuffer(path);
			}
			catch (IOException ex)
			{
				throw new AppException(303, QueryPreparationStatement.ConcatenateValues<string, string>(TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.core.IOpenpgpEvents), 7, 1094155721), AppException.GetMessage(ex), 1003, 1021));
			}
			// With a zero or negative offset, reading starts at the beginning.
			if (offset > 0L)
			{
				try
				{
					stream.Seek(offset);
				}
				catch (IOException ex2)
				{
					throw new AppException(303, QueryPreparationStatement.ConcatenateValues<string, string>(nsoftware.IPWorks.ECertMgr.DecodeString(2, 6, 675196071), AppException.GetMessage(ex2), 228, 242));
				}
			}
			return stream;
		}

		public void SetOutput(ByteStream stream, bool ownsStreams)
		{
			closed = false;
			chunk.Head = stream;
			// ownsStreams decides whether Close calls CloseStream on the attached streams.
			chunk.IsComplete = ownsStreams;
		}

		/// <summary>
		/// SetInput shares IsComplete with SetOutput, so whichever is called last decides whether
		/// Close closes both streams. inputPosition restarts at zero for the new input.
		/// </summary>
		public void SetInput(string target, ByteStream stream, bool ownsStreams)
		{
			chunk.Value = target;
			closed = false;
			chunk.Tail = stream;
			chunk.IsComplete = ownsStreams;
			inputPosition = 0L;
		}

		/// <summary>
		/// Registers the resolver once, before any instance or static member is used.
		/// </summary>
		static SessionState2()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
