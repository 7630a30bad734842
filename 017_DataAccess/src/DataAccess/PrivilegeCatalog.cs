/*
 * Keeps, for one named holder, a table from each privilege to its value, built on the
 * PrivilegeDescriptor base. Store writes into the table, Fetch reads from it with N as the
 * fallback, and CreateSnapshot makes a new catalog with the same name around a cloned table. A
 * static table from display names to privileges is filled once, when the type is first used. No
 * privilege starts out set, so Fetch returns N for all of them until Store is called.
 */
namespace DataAccess {
    using System;
    using System.Data.Common;
    using System.IO;

    /// <summary>
    /// Instances differ only by name and by the contents of the table held in privilegeMap.
    /// </summary>
    internal sealed class PrivilegeCatalog : PrivilegeDescriptor {
        /// <summary>
        /// Chains to the private constructor with a new empty table, so a fresh catalog reports N
        /// for every privilege.
        /// </summary>
        public PrivilegeCatalog(String name)
            : this(name, new MelmeTro.core.j2cs.JavaHashtable<MelmeTro.core.Privileges, PrivilegeValue>()) {
        }

        /// <summary>
        /// The field initializer runs before the constructor body, so privilegeMap already exists
        /// when the constructor assigns its privileges table.
        /// </summary>
        ArgumentPassThroughFunction.PrivilegeMap privilegeMap = new ArgumentPassThroughFunction.PrivilegeMap();

        /// <summary>
        /// Takes the table as given and does not copy it. CreateSnapshot relies on this by passing
        /// in the cloned table.
        /// </summary>
        PrivilegeCatalog(String name,
            MelmeTro.core.j2cs.JavaHashtable<MelmeTro.core.Privileges, PrivilegeValue> privileges)
            : base(name) {
            privilegeMap.privileges = privileges;
        }

        /// <summary>
        /// Maps display labels to privileges. It is filled by the static constructor and is not
        /// read within this class.
        /// </summary>
        private static readonly MelmeTro.core.j2cs.JavaHashtable<String, MelmeTro.core.Privileges>
            privilegeNames = new MelmeTro.core.j2cs.JavaHashtable<String, MelmeTro.core.Privileges>();

        /// <summary>
        /// Holds 29 entries and leaves out All_priv. Code that loops over this array therefore
        /// visits each single privilege but never the All entry that privilegeNames has.
        /// </summary>
        public static readonly MelmeTro.core.Privileges[] AllPrivileges = new MelmeTro.core.Privileges[29] {
            MelmeTro.core.Privileges.Alter_priv,
            MelmeTro.core.Privileges.Alter_routine_priv, MelmeTro.core.Privileges.Create_priv, MelmeTro.core.Privileges.Create_routine_priv,
            MelmeTro.core.Privileges.Create_tablespace_priv, MelmeTro.core.Privileges.Create_tmp_table_priv, MelmeTro.core.Privileges.Create_user_priv,
            MelmeTro.core.Privileges.Create_view_priv, MelmeTro.core.Privileges.Delete_priv, MelmeTro.core.Privileges.Drop_priv, MelmeTro.core.Privileges.Event_priv,
            MelmeTro.core.Privileges.Execute_priv, MelmeTro.core.Privileges.File_priv, MelmeTro.core.Privileges.Grant_priv, MelmeTro.core.Privileges.Index_priv,
            MelmeTro.core.Privileges.Insert_priv, MelmeTro.core.Privileges.Lock_tables_priv, MelmeTro.core.Privileges.Proxies_priv, MelmeTro.core.Privileges.References_priv,
            MelmeTro.core.Privileges.Reload_priv, MelmeTro.core.Privileges.Repl_client_priv, MelmeTro.core.Privileges.Repl_slave_priv, MelmeTro.core.Privileges.Select_priv, MelmeTro.core.Privileges.Show_db_priv, MelmeTro.core.Privileges.Show_view_priv, MelmeTro.core.Privileges.Shutdown_priv,
            MelmeTro.core.Privileges.Super_priv, MelmeTro.core.Privileges.Trigger_priv, MelmeTro.core.Privileges.Update_priv
        };

        /// <summary>
        /// Registers 30 labels: "All" for All_priv, plus one label for each entry of AllPrivileges.
        /// </summary>
        static PrivilegeCatalog() {
            privilegeNames.Put("All", MelmeTro.core.Privileges.All_priv);
            privilegeNames.Put("Alter", MelmeTro.core.Privileges.Alter_priv);
            privilegeNames.Put("Alter Routine", MelmeTro.core.Privileges.Alter_routine_priv);
            privilegeNames.Put("Create", MelmeTro.core.Privileges.Create_priv);
            privilegeNames.Put("Create Routine", MelmeTro.core.Privileges.Create_routine_priv);
            privilegeNames.Put("Create Tablespace", MelmeTro.core.Privileges.Create_tablespace_priv);
            privilegeNames.Put("Create Tmp Table", MelmeTro.core.Privileges.Create_tmp_table_priv);
            privilegeNames.Put("Create User", MelmeTro.core.Privileges.Create_user_priv);
            privilegeNames.Put("Create View", MelmeTro.core.Privileges.Create_view_priv);
            privilegeNames.Put("Delete", MelmeTro.core.Privileges.Delete_priv);
            privilegeNames.Put("Drop", MelmeTro.core.Privileges.Drop_priv);
            privilegeNames.Put("Event", MelmeTro.core.Privileges.Event_priv);
            privilegeNames.Put("Execute", MelmeTro.core.Privileges.Execute_priv);
            privilegeNames.Put("File", MelmeTro.core.Privileges.File_priv);
            privilegeNames.Put("Grant", MelmeTro.core.Privileges.Grant_priv);
            privilegeNames.Put("Index", MelmeTro.core.Privileges.Index_priv);
            privilegeNames.Put("Insert", MelmeTro.core.Privileges.Insert_priv);
            privilegeNames.Put("Lock Tables", MelmeTro.core.Privileges.Lock_tables_priv);
            privilegeNames.Put("ProxiesPriv", MelmeTro.core.Privileges.Proxies_priv);
            privilegeNames.Put("References", MelmeTro.core.Privileges.References_priv);
            privilegeNames.Put("Reload", MelmeTro.core.Privileges.Reload_priv);
            privilegeNames.Put("Repl Client", MelmeTro.core.Privileges.Repl_client_priv);
            privilegeNames.Put("Repl Slave", MelmeTro.core.Privileges.Repl_slave_priv);
            privilegeNames.Put("Select", MelmeTro.core.Privileges.Select_priv);
            privilegeNames.Put("Show databases", MelmeTro.core.Privileges.Show_db_priv);
            privilegeNames.Put("Show view", MelmeTro.core.Privileges.Show_view_priv);
            privilegeNames.Put("Shutdown", MelmeTro.core.Privileges.Shutdown_priv);
            privilegeNames.Put("Super", MelmeTro.core.Privileges.Super_priv);
            privilegeNames.Put("Trigger", MelmeTro.core.Privileges.Trigger_priv);
            privilegeNames.Put("Update", MelmeTro.core.Privileges.Update_priv);
        }

        /// <summary>
        /// A privilege that already has a value is overwritten, because the table keeps one value
        /// per key.
        /// </summary>
        public override void Store(MelmeTro.core.Privileges privilege, PrivilegeValue value) {
            privilegeMap.privileges.Put(privilege, value);
        }

        /// <summary>
        /// Checks ContainsKey before Get, so a privilege that was never stored gives N and not
        /// whatever Get returns for a missing key.
        /// </summary>
        public override PrivilegeValue Fetch(MelmeTro.core.Privileges privilege) {
            PrivilegeValue result = PrivilegeValue.N;
            if (privilegeMap.privileges.ContainsKey(privilege)) {
                result = privilegeMap.privileges.Get(privilege);
            }
            return result;
        }

        /// <summary>
        /// Keeps GetName() and builds the new catalog around the result of Clone on the current
        /// table. It goes through the private constructor, which installs that table as is.
        /// </summary>
        public override Object CreateSnapshot() {
            return new PrivilegeCatalog(GetName(),
                (MelmeTro.core.j2cs.JavaHashtable<MelmeTro.core.Privileges, PrivilegeValue>)this.privilegeMap.privileges.Clone());
        }
    }
}
