/*
 * Keeps databases and users behind abstract storage methods and grants privileges to them under
 * one lock per instance. Each Grant overload locks the shared root, looks up its target through
 * the abstract getters and changes nothing when the lookup returns null.
 */
namespace MelmeTro.core
{
	public abstract class DataModelBase
	{
		private MIRORELRetryException.SyncLockHolder syncLock;

		public void Grant(string database, string user, int privilege)
		{
			object syncRoot = null;
			// The locked object is kept in a local so the finally block releases exactly the
			// object that was entered.
			System.Threading.Monitor.Enter(syncRoot = syncLock.SyncRoot);
			try
			{
				// An unknown database is skipped without error.
				DbInfoBase db = GetDatabase(database);
				if (db != null)
				{
					db.Grant(user, privilege);
				}
			}
			finally
			{
				System.Threading.Monitor.Exit(syncRoot);
			}
		}

		public void Grant(string database, string user, Privileges privilege)
		{
			object syncRoot = null;
			System.Threading.Monitor.Enter(syncRoot = syncLock.SyncRoot);
			try
			{
				DbInfoBase db = GetDatabase(database);
				if (db != null)
				{
					db.Grant(user, privilege);
				}
			}
			finally
			{
				System.Threading.Monitor.Exit(syncRoot);
			}
		}

		public void Grant(string user, int privilege)
		{
			object syncRoot = null;
			System.Threading.Monitor.Enter(syncRoot = syncLock.SyncRoot);
			try
			{
				// An unknown user is skipped without error.
				UserInfoBase u = GetUser(user);
				if (u != null)
				{
					u.Grant(privilege);
				}
			}
			finally
			{
				System.Threading.Monitor.Exit(syncRoot);
			}
		}

		public void Grant(string user, Privileges privilege)
		{
			object syncRoot = null;
			System.Threading.Monitor.Enter(syncRoot = syncLock.SyncRoot);
			try
			{
				UserInfoBase u = GetUser(user);
				if (u != null)
				{
					u.Grant(privilege);
				}
			}
			finally
			{
				System.Threading.Monitor.Exit(syncRoot);
			}
		}

		public abstract void AddDatabase(DbInfoBase dbInfo);

		public abstract DbInfoBase GetDatabase(string database);

		public abstract string[] ListDatabases();

		public abstract void DeleteDatabase(string database);

		public abstract string[] ListUsers();

		public abstract void AddUser(UserInfoBase user);

		public abstract void DeleteUser(string user);

		public abstract UserInfoBase GetUser(string user);

		protected DataModelBase()
		{
			// Each instance gets its own fresh lock object, so Grant calls on different models do
			// not block each other.
			syncLock = new MIRORELRetryException.SyncLockHolder();

			object syncRoot = new object();
			syncLock.SyncRoot = syncRoot;
		}
	}
}
