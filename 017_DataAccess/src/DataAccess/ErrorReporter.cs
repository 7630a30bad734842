using System;
using System.Globalization;
using MelmeTro;

namespace DataAccess
{
	/// <summary>
	/// The session's log: each message becomes a record (script, type, message, timestamp) that is
	/// published on the session's request queue.
	/// </summary>
	internal sealed class ErrorReporter
	{
		private RequestQueue queue;

		internal ErrorReporter(RequestQueue queue)
		{
			this.queue = queue;
		}

		public void LogException(string message, Exception error)
		{
			this.LogException("", message, error);
		}

		/// <summary>Logs the error, then its stack trace and those of its inner exceptions.</summary>
		public void LogException(string script, string message, Exception error)
		{
			string text = "";
			if (message != null)
			{
				text = text + message + " \n";
			}
			if (error is MIRORELException)
			{
				MIRORELException mirorelError = (MIRORELException)error;
				text = text + mirorelError.GetCode() + ": " + mirorelError.GetMessage();
			}
			else
			{
				text += error.Message;
			}
			this.LogMessage(script, "error", text);
			string stackTrace = error.StackTrace;
			Exception inner = error;
			while (inner.InnerException != null)
			{
				inner = inner.InnerException;
				stackTrace += Environment.NewLine;
				stackTrace = stackTrace + "InnerException: " + inner.Message + Environment.NewLine;
				stackTrace += inner.StackTrace;
			}
			this.LogMessage(script, "debug", "StackTrace: " + stackTrace);
		}

		/// <summary>An empty message is not logged. The script path is written from the app root (~/).</summary>
		public void LogMessage(string script, string type, string message)
		{
			if (message != null && message.Length > 0)
			{
				script = script.Replace("\\", "/");
				if (script.StartsWith("/"))
				{
					script = "~" + script;
				}
				if (!script.StartsWith("~"))
				{
					script = "~/" + script;
				}
				ConfigNode record = new ConfigNode();
				record.SetValue("script", script);
				record.SetValue("type", type);
				record.SetValue("message", message);
				record.SetValue("timestamp", ErrorReporter.Timestamp());
				if (this.queue != null)
				{
					this.queue.Publish(ConnectionSession.SettingKeyPrimary, record, null);
				}
			}
		}

		public void WriteTrace(string script, string type, string message)
		{
			this.LogMessage(script, type, message);
		}

		public static string Timestamp()
		{
			return DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff", CultureInfo.InvariantCulture);
		}
	}
}
