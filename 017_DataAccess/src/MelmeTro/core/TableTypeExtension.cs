using EvdeFen.Sql;

namespace MelmeTro.core
{
    /// <summary>
    /// TableTypeExtension that allows for customization of SQL93Schema columns
    /// You can set a list of strings that act as your Table Types and a list of strings that act as View Types
    /// </summary>
    public class TableTypeExtension : ITableTypeExtension
    {
        readonly string[] TableTypes;
        readonly string[] ViewTypes;

        /// <summary>
        /// The arrays are stored as given, not copied or checked, so null or later changes by the
        /// caller show through both getters.
        /// </summary>
        public TableTypeExtension(string[] tableTypes, string[] viewTypes)
        {
            TableTypes = tableTypes;
            ViewTypes = viewTypes;
        }

        /// <summary>
        /// Returns the array of strings that will be used to populate TableType column in 93Schema Tables and in sys_tables
        /// </summary>
        public string[] GetTableTypes()
        {
            // Returns the same array instance each call, so a caller writing into it changes what
            // later listings see.
            return TableTypes;
        }

        /// <summary>
        /// Returns the array of strings that will be used to populate TableType column in 93Schema Views and in sys_tables
        /// </summary>
        public string[] GetViewTypes()
        {
            return ViewTypes;
        }


    }
}
