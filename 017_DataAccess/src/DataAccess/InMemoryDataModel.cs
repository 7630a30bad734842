/*
 * Keeps database and user descriptors in two in-memory lists and handles add, list, lookup and
 * delete calls against them. Every public member takes the lock on m_sync, so calls from several
 * threads run one at a time over both lists. Lookups and deletes scan in list order and match
 * names through Utilities.EqualIgnoreCase, while adds do no duplicate check.
 */
using MelmeTro;
using System;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using System.Security;
using System.Runtime.CompilerServices;
using Community.CsharpSqlite.SQLiteClient;

namespace DataAccess {	
	sealed class InMemoryDataModel : DataModelBase
	{
		private readonly JavaArrayList<DbInfoBase> m_databases;
		private readonly JavaArrayList<UserInfoBase> m_users;
		/// <summary>
		/// This is the single lock object that every member shares, and the constructor sets it
		/// once.
		/// </summary>
		private object m_sync;

		public override void AddDatabase (DbInfoBase dbInfo)
		{
			lock (m_sync) {
				m_databases.Add (dbInfo);
			}
		}

		/// <summary>
		/// Builds a fresh name array under the lock, so the caller gets a snapshot in insertion
		/// order. With no databases the array is empty, not null.
		/// </summary>
		public override string[] ListDatabases ()
		{
			lock (m_sync) {
				String[] databaseNames = new String[m_databases.Size ()];
				for (int i = 0; i < databaseNames.Length; ++i) {
					databaseNames [i] = m_databases.Get (i).GetName ();
				}
				return databaseNames;
			}
		}

		/// <summary>
		/// Removes only the first matching entry, and the break stops the loop before the list
		/// shifts under the index. An unknown name is ignored.
		/// </summary>
		public override void DeleteDatabase (String name)
		{
			lock (m_sync) {
				object dbInfo = null; 
				for (int i = 0; i < m_databases.Size(); ++i) {
					dbInfo = m_databases.Get (i);
					if (Utilities.EqualIgnoreCase (name, ((DbInfoBase)dbInfo).GetName ())) {
						m_databases.Remove ((DbInfoBase)dbInfo);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Returns the first match in insertion order, or null when no name matches.
		/// </summary>
		public override DbInfoBase GetDatabase (String name)
		{
			lock (m_sync) {
				object dbInfo = null;
				for (int i = 0; i < m_databases.Size(); ++i) {
					dbInfo = m_databases.Get (i);
					if (Utilities.EqualIgnoreCase (name, ((DbInfoBase)dbInfo).GetName ())) {
						return dbInfo as DbInfoBase;
					}
				}
				return null;
			}
		}

		public override String[] ListUsers ()
		{
			lock (m_sync) {
				String[] userNames = new String[m_users.Size ()];
				for (int i = 0; i < userNames.Length; ++i) {
					userNames [i] = m_users.Get (i).GetName ();
				}
				return userNames;
			}
		}

		public override void AddUser (UserInfoBase value)
		{
			lock (m_sync) {
				m_users.Add (value);
			}
		}

		public override void DeleteUser (String userName)
		{
			lock (m_sync) {
				object dbInfo = null;
				for (int i = 0; i < m_users.Size (); ++i) {
					dbInfo = m_users.Get (i);
					if (Utilities.EqualIgnoreCase (userName, ((UserInfoBase)dbInfo).GetName ())) {
						m_users.Remove ((UserInfoBase)dbInfo);
						break;
					}
				}
			}
		}

		public override UserInfoBase GetUser (String userName)
		{
			lock (m_sync) {
				object user = null;
				foreach (UserInfoBase currentUser in m_users) {
					user = currentUser;
					if (Utilities.EqualIgnoreCase(currentUser.GetName(), userName)) {
						return user as UserInfoBase;
					}
				}
				return null;
			}
		}

		public InMemoryDataModel ()
		{
			object syncRoot = new object ();
			m_sync = syncRoot;
			m_databases = new JavaArrayList<DbInfoBase> ();
			m_users = new JavaArrayList<UserInfoBase>() as JavaArrayList<UserInfoBase>;
		}
	}
}
