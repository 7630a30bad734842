using System;
using System.Text;

namespace MelmeTro.core
{
	/// <summary>
	/// A service's log file, as DaemonTraceListener writes the daemons' entries to it, and the text
	/// the daemons log: an exception with its stack trace, and data as a hex dump.
	/// </summary>
	internal sealed class DaemonLogger
	{
		private readonly AsyncLogger log;

		/// <summary>
		/// The writer of the file (015's Logger as AsyncLogger gives it), keeping levels up to the
		/// given one and rolling the file over at the rotation size; no file, no writer.
		/// </summary>
		public DaemonLogger(string logFile, int level, int rotation)
		{
			if (!string.IsNullOrEmpty(logFile))
			{
				log = AsyncLogger.Instance(logFile, level, rotation.ToString(), 0);
			}
		}

		/// <summary>
		/// The listener hands on text TraceDaemonLogger has formatted, its category included, so no
		/// category is added here.
		/// </summary>
		public void Log(int level, string category, string message)
		{
			if (log != null)
			{
				log.Log(level, message);
			}
		}

		public static string GetStackTrace(Exception exception)
		{
			return exception.ToString();
		}

		/// <summary>
		/// count bytes of data from offset, 16 a line: the offset in the dump, the bytes in hex and
		/// as characters ('.' for those that do not print).
		/// </summary>
		public static string FormatBytes(byte[] data, int offset, int count)
		{
			StringBuilder text = new StringBuilder();
			for (int line = 0; line < count; line += 16)
			{
				int length = Math.Min(16, count - line);
				if (line > 0)
				{
					text.Append(Utilities.SYS_LINESEPARATOR);
				}
				text.Append(line.ToString("X4")).Append("  ");
				for (int i = 0; i < 16; i++)
				{
					text.Append(i < length ? data[offset + line + i].ToString("X2") + " " : "   ");
				}
				text.Append(' ');
				for (int i = 0; i < length; i++)
				{
					byte b = data[offset + line + i];
					text.Append(b >= 32 && b < 127 ? (char)b : '.');
				}
			}
			return text.ToString();
		}
	}
}
