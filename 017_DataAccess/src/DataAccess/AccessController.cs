/*
 * Decides whether an alias may run a given kind of statement. One static table sorts each
 * statement kind into global or database scope, and a second names the privilege that kind needs.
 * IsAuthorized reads the scope first. Global kinds are checked against the user record the data
 * model returns for the alias, and database kinds against the DbInfoBase held by the instance.
 * Instances come only from Create, which builds the controller and then attaches the database
 * info, so database-scope checks use whatever DbInfo Create was given.
 */
using System.Data;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
	#region Using Directives

	#endregion

	internal sealed partial class AccessController
	{
		/// <summary>
		/// Scope for each statement kind; GetAccessFlag treats any kind missing from this table as
		/// global.
		/// </summary>
		private static JavaHashtable<StatementKind, AccessFlag> htAccessFlags;
		/// <summary>
		/// Privilege each statement kind needs, and several kinds share one: Revoke needs
		/// Grant_priv just as Grant does, and CreateTable and CreateDatabase both need Create_priv.
		/// </summary>
		private static JavaHashtable<StatementKind, Privileges> htPrivileges;

		private DataModelBase DataModelBase;
		private DbInfoBase DbInfo;

		/// <summary>
		/// Fills both tables once, before any instance is used; both tables list the same statement
		/// kinds, so every kind given a scope also has a privilege.
		/// </summary>
		static AccessController()
		{
			htAccessFlags = new JavaHashtable<StatementKind, AccessFlag>();
			htPrivileges = new JavaHashtable<StatementKind, Privileges>();

			htAccessFlags.Put(StatementKind.Alter, AccessFlag.Global);
			htAccessFlags.Put(StatementKind.Select, AccessFlag.Database);
			htAccessFlags.Put(StatementKind.CreateTable, AccessFlag.Global);
			htAccessFlags.Put(StatementKind.CreateUser, AccessFlag.Global);
			htAccessFlags.Put(StatementKind.CreateDatabase, AccessFlag.Global);
			htAccessFlags.Put(StatementKind.Drop, AccessFlag.Global);
			htAccessFlags.Put(StatementKind.Delete, AccessFlag.Database);
			htAccessFlags.Put(StatementKind.Grant, AccessFlag.Global);
			htAccessFlags.Put(StatementKind.Insert, AccessFlag.Database);
			htAccessFlags.Put(StatementKind.Revoke, AccessFlag.Global);
			htAccessFlags.Put(StatementKind.ShowTables, AccessFlag.Database);
			htAccessFlags.Put(StatementKind.ShowColumns, AccessFlag.Database);
			htAccessFlags.Put(StatementKind.ShowDatabases, AccessFlag.Global);
			htAccessFlags.Put(StatementKind.ShowIndex, AccessFlag.Database);
			htAccessFlags.Put(StatementKind.ShowVariables, AccessFlag.Global);
			htAccessFlags.Put(StatementKind.Kill, AccessFlag.Global);
			htAccessFlags.Put(StatementKind.Update, AccessFlag.Database);
			htAccessFlags.Put(StatementKind.Upsert, AccessFlag.Database);
			htAccessFlags.Put(StatementKind.ShowSchemas, AccessFlag.Global);
			htAccessFlags.Put(StatementKind.Call, AccessFlag.Database);
			htAccessFlags.Put(StatementKind.ShowCatalogs, AccessFlag.Global);
			htAccessFlags.Put(StatementKind.Describe, AccessFlag.Database);

			htPrivileges.Put(StatementKind.Alter, Privileges.Alter_priv);
			htPrivileges.Put(StatementKind.Select, Privileges.Select_priv);
			htPrivileges.Put(StatementKind.CreateTable, Privileges.Create_priv);
			htPrivileges.Put(StatementKind.CreateUser, Privileges.Create_user_priv);
			htPrivileges.Put(StatementKind.CreateDatabase, Privileges.Create_priv);
			htPrivileges.Put(StatementKind.Drop, Privileges.Drop_priv);
			htPrivileges.Put(StatementKind.Delete, Privileges.Delete_priv);
			htPrivileges.Put(StatementKind.Grant, Privileges.Grant_priv);
			htPrivileges.Put(StatementKind.Insert, Privileges.Insert_priv);
			htPrivileges.Put(StatementKind.Revoke, Privileges.Grant_priv);
			htPrivileges.Put(StatementKind.ShowTables, Privileges.Select_priv);
			htPrivileges.Put(StatementKind.ShowColumns, Privileges.Select_priv);
			htPrivileges.Put(StatementKind.ShowDatabases, Privileges.Show_db_priv);
			htPrivileges.Put(StatementKind.ShowIndex, Privileges.Select_priv);
			htPrivileges.Put(StatementKind.ShowVariables, Privileges.Select_priv);
			htPrivileges.Put(StatementKind.Kill, Privileges.Super_priv);
			htPrivileges.Put(StatementKind.Update, Privileges.Update_priv);
			htPrivileges.Put(StatementKind.Upsert, Privileges.Update_priv);
			htPrivileges.Put(StatementKind.ShowSchemas, Privileges.Show_db_priv);
			htPrivileges.Put(StatementKind.Call, Privileges.Execute_priv);
			htPrivileges.Put(StatementKind.ShowCatalogs, Privileges.Show_db_priv);
			htPrivileges.Put(StatementKind.Describe, Privileges.Select_priv);
		}

#pragma warning disable 1591
		/// <summary>
		/// Private, so callers must go through Create, which also sets DbInfo.
		/// </summary>
		private AccessController(DataModelBase _dataModel)
		{
			DataModelBase = _dataModel;
		}
#pragma warning restore 1591

		protected Privileges GetPrivileges(StatementKind _key)
		{
			return htPrivileges.Get(_key);
		}

		private void SetDbInfo(DbInfoBase _dbInfo)
		{
			DbInfo = _dbInfo;
		}

		/// <summary>
		/// Example: Select is database-scope, so the result is DbInfo.Authorized(alias,
		/// Select_priv); Kill is global, so the user record found for the alias must hold
		/// Super_priv.
		/// </summary>
		public bool IsAuthorized(string _alias, StatementKind _key)
		{
			if (GetAccessFlag(_key) == AccessFlag.Global)
			{
				object obj = DataModelBase.GetUser(_alias);
				// A missing user, or a GetUser result of another type, yields false instead of
				// throwing.
				if (null == obj as UserInfoBase)
				{
					return false;
				}
				return (obj as UserInfoBase).Authorized(GetPrivileges(_key));
			}

			// With no database info attached, every database-scope statement is denied.
			if (ReferenceEquals(null, DbInfo))
			{
				return false;
			}
			return DbInfo.Authorized(_alias, GetPrivileges(_key));
		}

		public static AccessController Create(DataModelBase _dataModel, DbInfoBase _dbInfo)
		{
			AccessController controller = new AccessController(_dataModel);
			controller.SetDbInfo(_dbInfo);
			return controller;
		}

		/// <summary>
		/// Unknown statement kinds fall back to global scope, which sends them to the user-level
		/// check.
		/// </summary>
		private static AccessFlag GetAccessFlag(StatementKind _key)
		{
			if (!htAccessFlags.ContainsKey(_key))
			{
				return AccessFlag.Global;
			}
			return htAccessFlags.Get(_key);
		}
	}
}
