/*
 * Logs through a shared Logger looked up by name and drops any entry whose severity is above the
 * configured level. The three-argument constructor sets UsesLogName, so the logger is created on
 * demand with the given path; otherwise an existing logger is fetched by name. Byte arrays are
 * written as hex dumps and exceptions as message, type name and stack trace, and both routes end
 * in the virtual four-argument Log.
 */
using System;
using App.Messaging;
using EvdeFen.Sql;

namespace App.Messaging {
	internal class FileLogger2 : ILogger  {
		private const int ChunkSize = 4096;
		private static char[] HexDigits = new char[] {'0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F'};
		private String name;
		private String path;
		private int level;
		internal bool UsesLogName;
		public FileLogger2 (String name, int level) : base(){
			this.name = name;
			this.level = level;
		}
		public FileLogger2 (String name, String path, int level) : base(){
			this.name = name;
			this.path = path;
			this.level = level;
			this.UsesLogName = true;
		}
		public void Log (int severity, String prefix, String message) {
			this.Log(severity, prefix, message, (String[]) null);
		}
		public void Log (int severity, String prefix, byte[] data) {
			if (severity > this.level) return;
			TextBuilder text = new TextBuilder();
			text.Append("\r\n");
			bool first = true;
			String title = prefix;
			int offset = 0;
			// Each pass writes up to 4096 bytes as two hex digits and a space, with a line break
			// after every 16 bytes, and then logs that chunk. A 5000-byte array gives one entry of
			// 4096 bytes under prefix and one of 904 bytes under prefix plus " (Continued)".
			while (offset < ((int) data.Length)) {
				for (int count = 1; (offset < ((int) data.Length)) && (count <= FileLogger2.ChunkSize); offset++, count++) {
					byte value = data[offset];
					text.Append(FileLogger2.HexDigits[(value >> 4)  & 15]);
					text.Append(FileLogger2.HexDigits[value & 15]);
					text.Append(" ");
					if (0 == (count % 16)) text.Append("\r\n");
				}
				this.Log(severity, title, text.ToString());
				text.SetLength(0);
				text.Append("\r\n");
				if (first) title = prefix + " (Continued)";
				first = false;
			}
		}
		public virtual void Log (int severity, String prefix, String message, String[] args) {
			if (severity > this.level) return;
			// Any failure to get the logger or to write to it is swallowed, so a logging problem
			// does not reach the caller.
			try {
				if (null != this.name) {
					Logger logger;
					if (this.UsesLogName) {
						logger = Logger.GetOrCreate(this.name, this.level, this.path);
					} else {
						logger = Logger.Get(this.name);
					}
					String text = (null != prefix) ? (prefix + message) : message;
					logger.LogFormat(severity, text, args);
				}
			} catch (Exception) {
			}
		}
		public void LogException (int severity, String prefix, Exception error) {
			if (severity > this.level) return;
			String typeName = error.GetType().FullName;
			this.Log(severity, prefix, MailException.GetMessage(error) + "\r\n" + typeName + "\r\n" + StringUtil.GetStackTrace(error));
		}
		public void Close () {
			Logger.Release(this.name);
		}
	}
}
