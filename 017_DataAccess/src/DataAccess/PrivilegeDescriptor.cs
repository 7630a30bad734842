/*
 * Base for objects that hold privilege settings under a name, which is the text given at
 * construction and returned by GetName. Subclasses decide how a PrivilegeValue is stored and
 * fetched for each privilege and what a snapshot holds. A static table shared by all instances
 * gives the SQL keyword text for each privilege.
 */
using System;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
	#region Using Directives

	#endregion

	internal abstract class PrivilegeDescriptor
	{
		/// <summary>
		/// Maps privileges to their SQL keyword text, which does not always follow the enum name:
		/// Lock_tables_priv is "LOCK" and Show_db_priv is "SHOW DATABASES".
		/// </summary>
		private static JavaHashtable<Privileges, string> htPrivileges;

		private String strippedSQL;

		static PrivilegeDescriptor()
		{
			htPrivileges = new JavaHashtable<Privileges, string>();

			htPrivileges.Put(Privileges.All_priv, "ALL PRIVILEGES");
			htPrivileges.Put(Privileges.Alter_priv, "ALTER");
			htPrivileges.Put(Privileges.Alter_routine_priv, "ALTER ROUTINE");
			htPrivileges.Put(Privileges.Create_priv, "CREATE");
			htPrivileges.Put(Privileges.Create_routine_priv, "CREATE ROUTINE");
			htPrivileges.Put(Privileges.Create_tablespace_priv, "CREATE TABLESPACE");
			htPrivileges.Put(Privileges.Create_tmp_table_priv, "CREATE TEMPORARY TABLES");
			htPrivileges.Put(Privileges.Create_user_priv, "CREATE USER");
			htPrivileges.Put(Privileges.Create_view_priv, "CREATE VIEW");
			htPrivileges.Put(Privileges.Delete_priv, "DELETE");
			htPrivileges.Put(Privileges.Drop_priv, "DROP");
			htPrivileges.Put(Privileges.Event_priv, "EVENT");
			htPrivileges.Put(Privileges.Execute_priv, "EXECUTE");
			htPrivileges.Put(Privileges.File_priv, "FILE");
			htPrivileges.Put(Privileges.Grant_priv, "GRANT");
			htPrivileges.Put(Privileges.Index_priv, "INDEX");
			htPrivileges.Put(Privileges.Insert_priv, "INSERT");
			htPrivileges.Put(Privileges.Lock_tables_priv, "LOCK");
			htPrivileges.Put(Privileges.Proxies_priv, "PROXY");
			htPrivileges.Put(Privileges.References_priv, "REFERENCES");
			htPrivileges.Put(Privileges.Reload_priv, "RELOAD");
			htPrivileges.Put(Privileges.Repl_client_priv, "REPLICATION CLIENT");
			htPrivileges.Put(Privileges.Repl_slave_priv, "REPLICATION SLAVE");
			htPrivileges.Put(Privileges.Select_priv, "SELECT");
			htPrivileges.Put(Privileges.Show_db_priv, "SHOW DATABASES");
			htPrivileges.Put(Privileges.Show_view_priv, "SHOW VIEW");
			htPrivileges.Put(Privileges.Shutdown_priv, "SHUTDOWN");
			htPrivileges.Put(Privileges.Super_priv, "SUPER");
			htPrivileges.Put(Privileges.Trigger_priv, "TRIGGER");
			htPrivileges.Put(Privileges.Update_priv, "UPDATE");
		}

		/// <summary>
		/// Protected, so only subclasses construct; GetName returns the stored text unchanged.
		/// </summary>
		protected PrivilegeDescriptor(String _strippedSQL)
		{
			strippedSQL = _strippedSQL;
		}

		public String GetName()
		{
			return this.strippedSQL;
		}

		/// <summary>
		/// Store and Fetch both take a privilege as the key; CreateSnapshot returns an untyped
		/// object whose form each subclass chooses.
		/// </summary>
		public abstract void Store(Privileges _privilege, PrivilegeValue _settings);
		public abstract PrivilegeValue Fetch(Privileges _privilege);
		public abstract Object CreateSnapshot();
	}
}
