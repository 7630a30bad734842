namespace DataAccess
{
	/// <summary>
	/// One entry of a ProviderBase's list: the name it is read from (GetUserName), its name in the
	/// target (GetPassword), its attribute bits (GetRetryCount, which the provider's StateFlags
	/// exclude), its length, the stream it is read from when it is no file, and the two size limits
	/// ThrowPending clears with -1. Only the names are set after it is created.
	/// </summary>
	internal class ConnectionContext2
	{
		private string userName;

		private string password;

		private int retryCount;

		private long length;

		private MelmeTro.core.j2cs.CoreStream stream;

		private long lengthLimit = -1L;

		private long maxSize = -1L;

		public string GetUserName()
		{
			return userName;
		}

		public void SetUserName(string value)
		{
			userName = value;
		}

		public string GetPassword()
		{
			return password;
		}

		public void SetPassword(string value)
		{
			password = value;
		}

		public int GetRetryCount()
		{
			return retryCount;
		}

		public long GetLength()
		{
			return length;
		}

		public MelmeTro.core.j2cs.CoreStream GetOrCreateStream()
		{
			return stream;
		}

		public void SetLengthLimit(long value)
		{
			lengthLimit = value;
		}

		public void SetMaxSize(long value)
		{
			maxSize = value;
		}
	}
}
