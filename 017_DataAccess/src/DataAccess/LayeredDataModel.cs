using MelmeTro;
using System;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using System.Security;

namespace DataAccess {
	/// <summary>
	/// Placeholder entries (NullDbInfo) stay in this class's own list, unlocked; everything else
	/// goes to the in-memory store.
	/// </summary>
	sealed partial class LayeredDataModel : DataModelBase
	{
		DataModelBase m_inner;
		JavaArrayList<DbInfoBase> m_databases;

		public LayeredDataModel (){
			m_databases = new JavaArrayList<DbInfoBase> ();
			m_inner = new InMemoryDataModel();
		}

		public override void AddDatabase (DbInfoBase dbInfo)
		{
			if (dbInfo is NullDbInfo) {
				m_databases.Add (dbInfo);
			} else {
				m_inner.AddDatabase (dbInfo);
			}
		}

		public override String[] ListDatabases ()
		{
			String[] inner = m_inner.ListDatabases ();

			// Placeholders come first, then inner names, e.g. 2 placeholders and 3 inner give
			// indexes 0-1 and 2-4.
			String[] sqliteDatabases = new String[inner.Length + m_databases.Size()];
			for (int i = 0; i < m_databases.Size(); ++i) {
				sqliteDatabases [i] = m_databases.Get (i).GetName ();
			}

			for (int i = m_databases.Size(); i < sqliteDatabases.Length; ++i) {
				sqliteDatabases [i] = inner [i - m_databases.Size ()];
			}

			return sqliteDatabases;
		}

		/// <summary>
		/// Only the inner store is searched, so a placeholder entry can never be deleted.
		/// </summary>
		public override void DeleteDatabase (String name)
		{
			m_inner.DeleteDatabase (name);
		}

		public override DbInfoBase GetDatabase (String name)
		{
			// An inner entry wins over a placeholder with the same name.
			object dbInfo = m_inner.GetDatabase(name);
			if (dbInfo != null) {
				return dbInfo as DbInfoBase;
			}

			foreach (object temp in m_databases) {
				dbInfo = temp;
				if (Utilities.EqualIgnoreCase ((dbInfo as DbInfoBase).GetName (), name)) {
					return dbInfo as DbInfoBase;
				}
			}
			return null;
		}

		public override String[] ListUsers ()
		{
			return m_inner.ListUsers ();
		}

		public override void AddUser (UserInfoBase value)
		{
			m_inner.AddUser (value);
		}

		public override void DeleteUser (String userName)
		{
			m_inner.DeleteUser (userName);
		}

		public override UserInfoBase GetUser (String userName)
		{
			return m_inner.GetUser(userName) as UserInfoBase;
		}
	}
}
