namespace DataAccess
{
    /// <summary>
    /// The kind of a client's statement, as SqlStatementInfo classifies it and AccessController
    /// checks it. A parsed query is a SELECT and a parsed EXEC is a procedure call, so Query and
    /// Exec are the same kinds as Select and Call.
    /// </summary>
    internal enum StatementKind
    {
        Other,
        Select,
        Insert,
        Update,
        Delete,
        Upsert,
        Call,
        Alter,
        CreateTable,
        CreateUser,
        CreateDatabase,
        Drop,
        Grant,
        Revoke,
        Kill,
        Describe,
        ShowTables,
        ShowColumns,
        ShowDatabases,
        ShowIndex,
        ShowVariables,
        ShowSchemas,
        ShowCatalogs,
        Select2,
        Insert2,
        Update2,
        Alias,
        ColumnList,
        Join,
        Command,
        CommandPrimary,
        CommandSecondary,
        TableName,
        NameValue,
        Identifier,
        Table,
        Query = Select,
        Exec = Call
    }
}
