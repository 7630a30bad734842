/*
 * Writes each trace event's message and each WriteLine call to standard error.
 */
using System;
using System.Diagnostics;

namespace DataAccess
{
	internal sealed class WriterTraceListener : TraceListener
	{
		internal WriterTraceListener(string name)
			: base(name)
		{
		}

		/// <summary>
		/// Write output is discarded, so only whole lines reach standard error.
		/// </summary>
		public override void Write(string message)
		{
		}

		public override void WriteLine(string message)
		{
			Console.Error.WriteLine(message);
		}

		public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
		{
			Console.Error.WriteLine(message);
		}
	}
}
