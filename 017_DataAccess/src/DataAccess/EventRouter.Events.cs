namespace DataAccess
{
	internal sealed partial class EventRouter : ChunkedStreamWriter
	{
		/// <summary>
		/// Unpacks the four fields of the entry in a fixed order; the listener sees them as first
		/// through fourth.
		/// </summary>
		private void HandleEntry(SqlExpression3 entry)
		{
			this.RaiseEntry(entry.GetOsMajorVersion(), entry.GetCrLf(), entry.ReadScope(), entry.ReadTimeoutText());
		}

		public void RaiseEntry(string first, string second, string third, string fourth)
		{
			// Every Raise/On/Forward method here is a no-op when no listener is attached, so
			// notifications are dropped rather than queued.
			if (this.state.eventSink != null)
			{
				this.state.eventSink.FireEntry(first, second, third, fourth);
			}
		}

		public void RaiseProperty(string name, string value, bool flag)
		{
			if (this.state.eventSink != null)
			{
				this.state.eventSink.FireProperty(name, value, flag);
			}
		}

		public override void OnConnected(int statusCode, string description)
		{
			if (this.state.eventSink != null)
			{
				this.state.eventSink.FireConnected(statusCode, description);
			}
		}

		public override void OnDisconnected(int statusCode, string description)
		{
			// The base class handles the disconnect before the listener is told, so the listener
			// observes the post-disconnect state.
			base.OnDisconnected(statusCode, description);
			if (this.state.eventSink != null)
			{
				this.state.eventSink.FireDisconnected(statusCode, description);
			}
		}

		public override void ForwardHeader(string field, string value)
		{
			// Only Set-Cookie headers update state; any Connection header is excluded first. Every
			// header, including Set-Cookie, is still forwarded to the listener afterwards.
			if (!StringDecoder.EqualsIgnoreCase(field, "Connection") && StringDecoder.EqualsIgnoreCase(field, "Set-Cookie"))
			{
				this.ApplyState(value);
			}
			if (this.state.eventSink != null)
			{
				this.state.eventSink.FireHeader(field, value);
			}
		}

		public override void ForwardCookie(string name, string value, string expires, string domain, string path, bool secure)
		{
			if (this.state.eventSink != null)
			{
				this.state.eventSink.FireSetCookie(name, value, expires, domain, path, secure);
			}
		}

		public override void OnProgress(int direction)
		{
			// Only direction 1 is reported; transfer start, progress and end for any other
			// direction are silently ignored.
			if (direction == 1)
			{
				if (this.state.eventSink != null)
				{
					this.state.eventSink.FireStartTransfer(direction);
				}
			}
		}

		public override void ForwardTransfer(int direction, long bytesTransferred, int percentDone, byte[] text)
		{
			if (direction == 1)
			{
				if (this.state.eventSink != null)
				{
					this.state.eventSink.FireTransfer(direction, bytesTransferred, percentDone, text);
				}
			}
		}

		public override void OnEnd(int direction)
		{
			if (direction == 1)
			{
				if (this.state.eventSink != null)
				{
					this.state.eventSink.FireEndTransfer(direction);
				}
			}
		}

		public override void FireError(int errorCode, string description)
		{
			if (this.state.eventSink != null)
			{
				this.state.eventSink.FireError(errorCode, description);
			}
		}

		public override void ForwardStatus(string httpVersion, int statusCode, string description)
		{
			if (this.state.eventSink != null)
			{
				this.state.eventSink.FireStatus(httpVersion, statusCode, description);
			}
		}

		/// <summary>
		/// SSL status is surfaced to the listener as a log event, with the level and type passed
		/// through unchanged.
		/// </summary>
		public override void OnSslStatus(int logLevel, string message, string logType)
		{
			if (this.state.eventSink != null)
			{
				this.state.eventSink.FireLog(logLevel, message, logType);
			}
		}

		static EventRouter()
		{
			// These three bytes are the UTF-8 byte order mark.
			EventRouter.keyBytes = new byte[] { 239, 187, 191 };
		}
	}
}
