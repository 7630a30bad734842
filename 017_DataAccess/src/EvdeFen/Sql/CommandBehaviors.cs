namespace EvdeFen.Sql
{
    public class CommandBehaviors
    {
        /// <summary>
        /// Values are distinct bits (0, 2, 8), so behaviors can be combined with bitwise OR.
        /// </summary>
        public const int DEFAULT = 0;
        public const int SCHEMA_ONLY = 2;
        public const int SINGLE_ROW = 8;
        static CommandBehaviors()
        {
            // Runs once per type, on first access to a static member or construction; reading the
            // const fields alone does not trigger it, since constants are compiled into the
            // caller.
            DataAccess.QueryNormalizer2.RegisterResourceResolver();
        }
        internal sealed class BehaviorState
        {
            internal DataAccess.ErrorReporter Source;
            internal DataAccess.RequestQueue Options;
            internal int Index;
            internal DataAccess.IQueryResolver Handler;
        }
    }
    public class CommandTypes
    {
        public const int TEXT = 1;
        public const int TABLE = 512;
        public const int PROCEDURE = 4;
        static CommandTypes()
        {
            DataAccess.QueryNormalizer2.RegisterResourceResolver();
        }
    }
    public class DataAccessOptions
    {
        public const int OPTION_TYPE_DEFAULT = 0;
        public const int OPTION_TYPE_ENHANCED_QUERY = 1;
        public static DataAccessOptions Default;
        public static DataAccessOptions EnhancedQuery;
        public readonly int OptionType;
        public readonly System.Type DataContextClass;
        public DataAccessOptions(int optionType, System.Type dataContextClass)
        {
            OptionType = optionType;
            DataContextClass = dataContextClass;
        }
        /// <summary>
        /// Registration runs before Default and EnhancedQuery are built, so it has happened by the
        /// time either static field is read. Both instances pass a null data context class.
        /// </summary>
        static DataAccessOptions()
        {
            DataAccess.QueryNormalizer2.RegisterResourceResolver();
            Default = new DataAccessOptions(OPTION_TYPE_DEFAULT, null);
            EnhancedQuery = new DataAccessOptions(OPTION_TYPE_ENHANCED_QUERY, null);
        }
    }
}
