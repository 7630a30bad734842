/*
 * Turns each trace event's type back into a numeric level and hands the message to a logger built
 * in the constructor; Write and WriteLine output is dropped.
 */
using MelmeTro.core;
using System.Diagnostics;

namespace DataAccess
{
	internal sealed class DaemonTraceListener : TraceListener
	{
		private DesCore.LoggerHolder holder = new DesCore.LoggerHolder();

		internal DaemonTraceListener(string name, string loggerName, int loggerOption)
			: base(name)
		{
			holder.Logger = new DaemonLogger(loggerName, 99, loggerOption);
		}

		public override void Write(string message)
		{
		}

		public override void WriteLine(string message)
		{
		}

		public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
		{
			int level = TraceEventMapper.ToLevelIndex(eventType);
			LogMessage(level, message);
		}

		private void LogMessage(int level, string message)
		{
			// The category is passed as null, so the receiving logger gets only the level and the
			// text.
			holder.Logger.Log(level, null, message);
		}
	}
}
