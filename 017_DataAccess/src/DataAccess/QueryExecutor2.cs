namespace DataAccess
{
	internal sealed partial class QueryExecutor2
	{
		private int pendingOperation;

		private AppException target;

		private string text;

		private bool[] parameterFlags;

		private ResourceApplier.State state = new ResourceApplier.State();

		internal QueryExecutor2(ProtocolSession2 session)
		{
			this.state.node = session;
			this.state.cachedLeft = session.Payload;
		}

		internal void SetTarget(AppException error)
		{
			this.pendingOperation = 4;
			this.target = error;
		}

		internal void SetTextAndTarget(string message, AppException error)
		{
			this.pendingOperation = 7;
			this.text = message;
			this.target = error;
		}

		internal void SetPendingTarget(AppException error)
		{
			this.pendingOperation = 5;
			this.target = error;
		}

		internal void BindParameters(byte[] data, string value, string alias, string tableName, bool[] flags)
		{
			this.pendingOperation = 3;
			this.state.rawBytes = data;
			this.state.textValue = value;
			this.state.alias = alias;
			this.state.tableName = tableName;
			this.parameterFlags = flags;
		}

		internal void SetText(string value)
		{
			this.pendingOperation = 2;
			this.state.tableName = value;
		}

		internal void Dispatch(AppException error)
		{
			this.pendingOperation = 8;
			this.target = error;
			this.state.cachedRight = null;
			this.state.cachedExtra = null;
		}

		internal void Execute()
		{
			object syncRoot = this.state.cachedLeft;
			QueryParser3.Release<object>(syncRoot, 668, 696);
			try
			{
				int operation = pendingOperation;
				pendingOperation = 0;
				switch (operation)
				{
				case 2:
					this.state.node.RaiseSslStatus(this.state.tableName);
					break;
				case 3:
					this.state.node.RaiseServerAuthentication(this.state.rawBytes, this.state.textValue, this.state.alias, this.state.tableName, this.parameterFlags);
					break;
				case 4:
					this.state.node.ConnectSsl(this.target);
					break;
				case 5:
					this.state.node.DisconnectSsl(this.target);
					break;
				case 6:
					this.state.node.ReportError(this.target, this.state.cachedRight, this.state.cachedExtra);
					break;
				case 7:
					this.state.node.LogMessage(this.text, this.target);
					break;
				case 8:
					this.state.node.ConnectSocket(this.target);
					break;
				}
				NetworkUtilities.DisposeObject(this.state.cachedLeft);
			}
			finally
			{
				QueryParser3.Release<object>(syncRoot, 688, 661);
			}
		}

		internal bool IsIdle()
		{
			return pendingOperation == 0;
		}
	}
}
