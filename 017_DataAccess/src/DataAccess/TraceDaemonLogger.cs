/*
 * Formats log entries and publishes them through a TraceSource, whose attached listeners decide
 * where they go. Log drops entries above the configured maximum level and splits long messages
 * into chunks. WriteEntry builds each line from the prefix, timestamp, level name, category and
 * text, then emits it as a trace event typed by TraceEventMapper.
 */
using MelmeTro.core;
using MelmeTro.core.j2cs;
using System;
using System.Diagnostics;

namespace DataAccess
{
	internal sealed class TraceDaemonLogger : IDaemonLogger
	{
		private object syncRoot = new object();

		private int maxLevel;

		private string name;

		private static readonly int MaxBytesPerEntry = 1024;

		private static readonly int MaxMessageLength = 32566;

		private static readonly bool SplitLongMessages = true;

		private string prefix;

		private static string[] levelNames = new string[] { "", "", "", "" };

		private Md5Hasher2.TraceHolder traceHolder;

		public TraceDaemonLogger(string name, int level)
		{
			this.name = name;
			maxLevel = level;
			traceHolder.Tracer = new TraceSource(name, SourceLevels.All);
		}

		public void SetPrefix(string value)
		{
			prefix = value;
		}

		public TraceDaemonLogger(string name)
			: this(name, 0)
		{
		}

		public void AddListener(TraceListener listener)
		{
			lock (syncRoot)
			{
				traceHolder.Tracer.Listeners.Add(listener);
			}
		}

		private void WriteEntry(int level, string category, string message)
		{
			// Lower numbers are more severe, and the one-argument constructor sets maxLevel to 0,
			// so with it only level 0 entries pass.
			if (level <= maxLevel)
			{
				ByteBuffer buffer = new ByteBuffer();
				TraceEventType eventType = TraceEventMapper.ToEventType(level);
				buffer.Append("");
				if (prefix != null && prefix.Length > 0)
				{
					buffer.Append(prefix).Append(" ");
				}
				buffer.Append(DateParameterHelper.GetCurrentDate(546, 558).ToString("yyyy-MM-dd HH:mm:ss.fff")).Append(" - ");
				buffer.Append(levelNames[level]);
				int eventId = -1;
				if (category != null && category.Length > 0)
				{
					buffer.Append(" [").Append(category);
					try
					{
						// A numeric category doubles as the event id; if parsing throws, the id
						// stays -1.
						eventId = Utilities.GetValueAsInt(category, -1);
					}
					catch (Exception)
					{
					}
				}
				buffer.Append("] ");
				buffer.Append(message);
				traceHolder.Tracer.TraceEvent(eventType, eventId, buffer.ToString());
			}
		}

		public void Log(int level, string category, string message)
		{
			if (message == null || message.Length == 0)
			{
				return;
			}
			// Example: a 70000-character message becomes three entries of 32566, 32566 and 4868
			// characters, each with its own header.
			if (!SplitLongMessages || message.Length <= MaxMessageLength)
			{
				WriteEntry(level, category, message);
			}
			else if (level <= maxLevel)
			{
				int remaining = message.Length;
				int offset = 0;
				while (remaining > 0)
				{
					int count = (remaining <= MaxMessageLength) ? remaining : MaxMessageLength;
					WriteEntry(level, category, Converter.GetSubstring(message, offset, offset + count));
					remaining -= count;
					offset += count;
				}
			}
		}

		public void Log(int level, string category, string message, byte[] data)
		{
			if (level <= maxLevel)
			{
				int remaining = data.Length;
				// This is a do-while loop, so empty data still produces one entry holding the
				// message and zero formatted bytes. Each slice goes through Log, which checks its
				// length again and may split it.
				do
				{
					int count = (remaining <= MaxBytesPerEntry) ? remaining : MaxBytesPerEntry;
					Log(level, category, message + Utilities.SYS_LINESEPARATOR + DaemonLogger.FormatBytes(data, data.Length - remaining, count));
					remaining -= count;
				}
				while (remaining > 0);
			}
		}
	}
}
