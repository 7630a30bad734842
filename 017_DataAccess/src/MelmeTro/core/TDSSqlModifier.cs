using EvdeFen.Sql;

namespace MelmeTro.core
{
    /// <summary>
    /// The rewrite StatementRouter runs over every statement a TDS client sends, before it tests the
    /// statement's kind. Its rules over the statement's parts exist nowhere in this tree: it walks
    /// the statement (SqlModifier) and keeps it as it is.
    /// </summary>
    internal class TDSSqlModifier : SqlModifier
    {
        public TDSSqlModifier(string databaseName)
        {
        }
    }
}
