/*
 * Privilege kinds with explicit values 0 to 33, named privileges in alphabetical order from
 * Alter_priv to Update_priv, then All_priv and Unknown_priv.
 */
namespace MelmeTro.core
{
    public enum Privileges {
        Alter_priv = 0,
        Alter_routine_priv = 1,
        Create_priv = 2,
        Create_role_priv = 3,
        Create_routine_priv = 4,
        Create_tablespace_priv = 5,
        Create_tmp_table_priv = 6,
        Create_user_priv = 7,
        Create_view_priv = 8,
        Delete_priv = 9,
        Drop_priv = 10,
        Drop_role_priv = 11,
        Event_priv = 12,
        Execute_priv = 13,
        File_priv = 14,
        Grant_priv = 15,
        Index_priv = 16,
        Insert_priv = 17,
        Lock_tables_priv = 18,
        Process_priv = 19,
        Proxies_priv = 20,
        References_priv = 21,
        Reload_priv = 22,
        Repl_client_priv = 23,
        Repl_slave_priv = 24,
        Select_priv = 25,
        Show_db_priv = 26,
        Show_view_priv = 27,
        Shutdown_priv = 28,
        Super_priv = 29,
        Trigger_priv = 30,
        Update_priv = 31,
        /// <summary>
        /// The named privileges hold 0 to 31, so inserting a new one in alphabetical order would
        /// shift every later value, including All_priv and Unknown_priv.
        /// </summary>
        All_priv = 32,
        Unknown_priv = 33
    }; // END enum - Privileges
}
