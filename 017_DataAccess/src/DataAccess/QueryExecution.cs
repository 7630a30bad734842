namespace DataAccess
{
	/// <summary>
	/// One connection event that arrived on a thread other than the connection's worker, held until
	/// the worker runs it (Execute) while the sender waits for IsIdle: 015's PendingOperation under
	/// 017's names.
	/// </summary>
	internal sealed class QueryExecution
	{
		private BufferedDataStream owner;
		private int pending;
		private ProtocolException error;
		private string text;
		private byte[] data;
		private string fingerprint;
		private string issuer;
		private string status;
		private bool[] accept;

		internal QueryExecution(BufferedDataStream owner)
		{
			this.owner = owner;
		}

		internal void SetName(string value)
		{
			pending = 2;
			text = value;
		}

		internal void SetRequestData(byte[] certEncoded, string fingerprint, string issuer, string status, bool[] accept)
		{
			pending = 3;
			data = certEncoded;
			this.fingerprint = fingerprint;
			this.issuer = issuer;
			this.status = status;
			this.accept = accept;
		}

		internal void SetResult(ProtocolException value)
		{
			pending = 4;
			error = value;
		}

		internal void SetFault(ProtocolException value)
		{
			pending = 5;
			error = value;
		}

		internal void SetKeyAndResult(string message, ProtocolException value)
		{
			pending = 7;
			text = message;
			error = value;
		}

		internal void Reset(ProtocolException value)
		{
			pending = 8;
			error = value;
		}

		/// <summary>
		/// Runs the held event once (the code is cleared first, so a failing one is not run again)
		/// and wakes the waiting sender.
		/// </summary>
		internal void Execute()
		{
			lock (owner.CurrentValue)
			{
				int operation = pending;
				pending = 0;
				switch (operation)
				{
					case 2:
						owner.SendName(text);
						break;
					case 3:
						owner.SendMessage(data, fingerprint, issuer, status, accept);
						break;
					case 4:
						owner.ProcessResult(error);
						break;
					case 5:
						owner.CloseSession(error);
						break;
					case 7:
						owner.SendMessage(text, error);
						break;
					case 8:
						owner.ReportFailure(error);
						break;
				}
				NetworkHelper.PulseAll(owner.CurrentValue);
			}
		}

		internal bool IsIdle()
		{
			return pending == 0;
		}
	}
}
