/*
 * Lets scripts log messages. Writing info, error or warning, with the name matched ignoring case,
 * stores the text as that level's last message and sends it, together with the response URL, to
 * the request's error logger. Reading one of those names returns the last stored text. Other names
 * read as null, and writes to them are ignored.
 */
using System;               // Exception
using System.Collections;   // Queue
using System.IO;            // Stream

namespace App.Messaging
{
	internal sealed class LogItem : DynamicItem
	{
		public static string LogName = "_log";

		// internal
		internal ErrorLogger LogSink;
		internal RequestContext requestContext;
		internal string InfoMessage = ""; // info
		internal string ErrorMessage = ""; // error
		internal string WarningMessage = ""; // warning

		public LogItem(RequestContext context)
		{
			this.ItemName = LogName;
			this.requestContext = context;
		}

		public override DataRecord WithFilter(string filter, bool flag)
		{
			// Filtering returns this same instance, so the stored messages stay shared.
			return this;
		}
		public override string GetAttr(string name, bool flag)
		{
			if (name.ToLower().Equals("info"))
			{
				return InfoMessage;
			}

			if (name.ToLower().Equals("error"))
			{
				return ErrorMessage;
			}


			if (name.ToLower().Equals("warning"))
			{
				return WarningMessage;
			}

			return null;
		}
		public override void WriteAttr(string name, string value)
		{
			// The logger is taken from the context on the first write and then kept.
			if (LogSink == null)
			{
				LogSink = this.requestContext.Log;
			}

			// Without a logger nothing is stored either, so later reads still return the empty
			// defaults.
			if (LogSink != null)
			{
				if (name.ToLower().Equals("info"))
				{
					InfoMessage = value;
					LogSink.LogMessage(this.requestContext.responseState.Url, "info", value);
				}
				else
				{
					if (name.ToLower().Equals("error"))
					{
						ErrorMessage = value;
						LogSink.LogMessage(this.requestContext.responseState.Url, "error", value);
					}
					else
					{
						if (name.ToLower().Equals("warning"))
						{
							WarningMessage = value;
							LogSink.LogMessage(this.requestContext.responseState.Url, "warning", value);
						}
					}
				}
			}
		}
		public override ObjectList3 ListAttrs(string pattern, bool flag)
		{
			return new ObjectList3() { "error", "info", "warning" };
		}
	}
}
