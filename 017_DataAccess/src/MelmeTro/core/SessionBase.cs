using System;

namespace MelmeTro.core
{
	/// <summary>
	/// A client session of a gateway daemon: the user and the remote end it came from, the
	/// database it has selected, and its status and idle time (from which the daemon closes idle
	/// sessions).
	/// </summary>
	public abstract partial class SessionBase
	{
		private readonly string userName;
		private readonly string remoteHost;
		private readonly int remotePort;
		private string selectedDatabase;
		private SessionStatus status = SessionStatus.Idle;
		private long lastIdleTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
		private DataModelBase dbInfo;

		protected SessionBase(string userName, string remoteHost, int remotePort)
		{
			this.userName = userName;
			this.remoteHost = remoteHost;
			this.remotePort = remotePort;
		}

		public abstract void Close();

		public abstract bool GetConnected();

		public string GetUserName()
		{
			return userName;
		}

		public string GetRemoteHost()
		{
			return remoteHost;
		}

		public int GetRemotePort()
		{
			return remotePort;
		}

		public string GetSelectedDatabase()
		{
			return selectedDatabase;
		}

		public bool HasSelectedDatabase()
		{
			return !Utilities.IsNullOrEmpty(selectedDatabase);
		}

		/// <summary>
		/// Selects the database of the name; an empty name selects nothing and gives false.
		/// </summary>
		public bool TrySetSelectDatabase(string name)
		{
			if (Utilities.IsNullOrEmpty(name))
			{
				return false;
			}
			selectedDatabase = name;
			return true;
		}

		public SessionStatus GetSessionStatus()
		{
			return status;
		}

		public void SetSessionStatus(SessionStatus value)
		{
			status = value;
		}

		public void SetLastIdleTime(long value)
		{
			lastIdleTime = value;
		}

		/// <summary>
		/// The users and databases the session is checked against.
		/// </summary>
		public DataModelBase GetDbInfo()
		{
			return dbInfo;
		}

		public void SetDbInfo(DataModelBase value)
		{
			dbInfo = value;
		}

		/// <summary>
		/// Milliseconds since 1970 (UTC) of the moment the session last became idle.
		/// </summary>
		public long GetLastIdleTime()
		{
			return lastIdleTime;
		}
	}
}
