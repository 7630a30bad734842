/*
 * Forwards log lines to an IPathWriter: entries above the configured level are dropped unless the
 * severity is -1, then the prefix is prepended, any arguments are formatted in, and the text is
 * written.
 */
using System;
using App.Messaging;
using EvdeFen.Sql;

namespace App.Messaging {
	internal sealed class CallbackLogger : FileLogger2  {
		private IPathWriter writer;
		private int maxLevel;
		internal CallbackLogger (IPathWriter writer, int level) : base("", level){
			this.writer = writer;
			this.maxLevel = level;
		}
		public override void Log (int severity, String prefix, String message, String[] args) {
			if ((severity != -1) && (severity > this.maxLevel)) return;
			String line = (null != prefix) ? (prefix + message) : message;
			String text = line;
			if ((null != args) && (0 < ((int) args.Length))) {
				text = StringUtil.Format(line, args);
			}
			if (null != this.writer) this.writer.WritePath(text);
		}
	}
}
