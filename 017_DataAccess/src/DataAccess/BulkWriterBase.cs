/*
 * Holds the data access object, logger and mode flags shared by a bulk writer, and drops a table
 * rebuilt from the given table's parts when the cleanup flag is set.
 */
using System;
using EvdeFen.Sql;
using MelmeTro;
using MelmeTro.core;
using prirolor;

namespace DataAccess {

internal abstract class BulkWriterBase {
    public static readonly int DefaultMode;
    public static readonly int CleanupMode;
    protected internal RealDbDataAccess DataAccess;
    protected internal ILogger Logger;
    protected internal int CurrentFlags;
    public abstract void OnBeforeWrite(SqlTable destTable);
    public abstract void OnAfterWrite(SqlTable destTable);
    public BulkWriterBase(RealDbDataAccess dataAccess, ILogger logger) {
        DataAccess = dataAccess;
        Logger = logger;
        CurrentFlags = DefaultMode;
    }
    public void ExecuteForTable(SqlTable table) {
        // If the drop succeeds, the flags reset to DefaultMode; if it fails, the error is logged
        // and swallowed, and the cleanup flag stays set for the next call.
        if (HasFlag(CleanupMode)) {
            SqlTable tempTable = CloneTable(table);
            try {
                TableOperations.DropTable(DataAccess, tempTable);
                CurrentFlags = DefaultMode;
            }
            catch (Exception negative) {
                if (Logger != null) {
                    Logger.Log(2, "", "", new String[] {table.GetFullName(), Utilities.GetExceptionMessage(negative)});
                }
            }
        }
    }
    public Boolean HasFlag(int flag) {
        // This is a bit test; with CurrentFlags 3, HasFlag(2) gives 2 & 3 = 2 > 0, which is true.
        return ((flag & CurrentFlags) > 0);
    }
    protected internal static SqlTable CloneTable(SqlTable table) {
        return new SqlTable(table.GetCatalog(), table.GetSchema(), table.GetName() + "");
    }
    static BulkWriterBase() {
        DefaultMode = 1;
        CleanupMode = 2;
    }
}
}
