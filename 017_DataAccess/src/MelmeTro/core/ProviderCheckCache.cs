using EvdeFen.Sql;

namespace MelmeTro.core
{
    /// <summary>
    /// Runs a CHECKCACHE statement (ConstraintCheckedStatement): the check is the data source's, as
    /// 015's BaseDataAccess executes CHECKCACHE among the statements it runs itself, so the
    /// statement goes to the data access the command runs on and its result comes back.
    /// </summary>
    internal sealed class ProviderCheckCache
    {
        public ProviderCheckCache(EvdeFenConnection connection)
        {
        }

        public object CheckCache(IDataAccess dataAccess, SqlCheckCacheStatement statement)
        {
            return dataAccess.ExecuteQuery(new SQLQuery(new SqlParser(statement), 1), null, 0);
        }
    }
}
