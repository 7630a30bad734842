using System;
using System.Text;

namespace DataAccess
{
	/// <summary>
	/// Text the gateway's daemons log: an exception with its stack trace, and data as a hex dump.
	/// </summary>
	internal static class DaemonLogger
	{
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
					text.Append(MelmeTro.core.Utilities.SYS_LINESEPARATOR);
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
