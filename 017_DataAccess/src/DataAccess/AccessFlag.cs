namespace DataAccess
{
    /// <summary>
    /// Where AccessController checks a statement kind: Global against the user's own privileges,
    /// Database against the grants of the current database.
    /// </summary>
    internal enum AccessFlag
    {
        Global,
        Database
    }
}
