/*
 * Builds a result set of user privileges, with one row for each user of each database that the
 * owner lists. For every pair it asks the database info whether the user holds each of eleven
 * privileges and records "Y" or "N". No data source registry is passed to the base class, so all
 * data comes from the owner.
 */
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;

using EvdeFen.Sql;

#pragma warning disable 1591

namespace DataAccess
{
	internal sealed class UserPrivilegeQuery : QueryResultBuilder
	{
		private readonly DataModelBase _owner;
		
		public UserPrivilegeQuery(SqlQueryStatement ss, DataModelBase owner, MetaInfo[] results) : base(ss, null, results)
		{
			_owner = owner;
		}
		
		public override IResultSet BuildResultSet()
		{
			JavaArrayList<MIRORELItem> driver = new JavaArrayList<MIRORELItem>();
			string[] gettpvar = _owner.ListDatabases();
			// One builder serves every row; each iteration sets all thirteen attributes on it
			// before BuildItem is called.
			ItemBuilder builder = new TagItemBuilder();
			for (int i = 0; i < gettpvar.Length; i++)
			{
				string db = (string) gettpvar[i];
				DbInfoBase dbinfo = _owner.GetDatabase(db);
				string[] getvar = dbinfo.ListUsers();
				for (int j = 0; j < getvar.Length; j++)
				{
					string user = (string) getvar[j];
					// Each flag is "Y" only when Authorized returns true; for example, a user
					// allowed only to select gets Select_priv "Y" and "N" for the other ten.
					builder.WithAttribute("user", user).WithAttribute("db", db).WithAttribute("Select_priv", (dbinfo.Authorized(user, Privileges.Select_priv)) ? "Y" : "N").WithAttribute("Insert_priv", (dbinfo.Authorized(user, Privileges.Insert_priv)) ? "Y" : "N").WithAttribute("Update_priv", (dbinfo.Authorized(user, Privileges.Update_priv)) ? "Y" : "N").WithAttribute("Delete_priv", (dbinfo.Authorized(user, Privileges.Delete_priv)) ? "Y" : "N").WithAttribute("Create_priv", (dbinfo.Authorized(user, Privileges.Create_priv)) ? "Y" : "N").WithAttribute("Drop_priv", (dbinfo.Authorized(user, Privileges.Drop_priv)) ? "Y" : "N").WithAttribute("Grant_priv", (dbinfo.Authorized(user, Privileges.Grant_priv)) ? "Y" : "N").WithAttribute("Show_db_priv", (dbinfo.Authorized(user, Privileges.Show_db_priv)) ? "Y" : "N").WithAttribute("Show_view_priv", (dbinfo.Authorized(user, Privileges.Show_view_priv)) ? "Y" : "N").WithAttribute("Alter_priv", (dbinfo.Authorized(user, Privileges.Alter_priv)) ? "Y" : "N").WithAttribute("Lock_tables_priv", (dbinfo.Authorized(user, Privileges.Lock_tables_priv)) ? "Y" : "N");
					driver.Add(builder.BuildItem());
				}
			}
			return (new DaemonSysResultSet(ColumnInfos, driver, TypeConverter));
		}
	}
}
