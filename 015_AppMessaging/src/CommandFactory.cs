/*
 * Turns SQL command text into executable statement objects and rewrites parsed SQL so that literal
 * values in column lists become named query parameters. CommandFactory.BuildPlan optionally
 * escapes backslashes, splits or wraps the text into one or more SqlParser instances, and hands
 * each to BuildCommand. BuildCommand chooses a StatementBase subclass from the parser's contents
 * and binds the connection and parser to it. ParameterizingModifier is a SqlModifier visitor that
 * shares one QueryParameterCollection and a list of taken names across every column it rewrites,
 * so parameter names stay unique within one statement.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging {

    /// <summary>
    /// Visitor that strips table-name suffixes and moves literal values out of column lists into
    /// the shared parameter collection.
    /// </summary>
    internal sealed class ParameterizingModifier : SqlModifier {

        /// <summary>
        /// Used only to look up column metadata, which sets the type code of string parameters.
        /// </summary>
        private ConnectionBase connection;
        private QueryParameterCollection parameters;
        /// <summary>
        /// Names already taken, seeded from the supplied collection so generated names never
        /// collide with existing parameters.
        /// </summary>
        private ItemList<string> usedParamNames;

        /// <summary>
        /// A null collection is tolerated here (no names are seeded), but Visit(SqlColumn) later
        /// adds to it.
        /// </summary>
        public ParameterizingModifier(ConnectionBase conn, QueryParameterCollection queryParameters) : base() {
            this.connection = conn;
            this.parameters = queryParameters;
            this.usedParamNames = new ItemList<string>();
            if (this.parameters != null) {
                for (int i = 0; i < queryParameters.Size(); i++) {
                    this.usedParamNames.Add(queryParameters.Get(i).GetName());
                }
            }
        }

        /// <summary>
        /// Rebuilds the table only when stripping the suffix changes the name beyond case, because
        /// the comparison ignores case. An alias equal to the old name is renamed as well, so "X AS
        /// X" keeps its alias in step with the stripped name. Every other part (catalog, schema,
        /// join, nested join, subquery, table-valued function) is copied unchanged.
        /// </summary>
        protected override SqlTable Visit(SqlTable table) {
            string name = table.GetName();
            if (!StringUtil.IsNullOrEmpty(name)) {
                string stripped = SqlMetadataHelper.StripTableSuffix(name);
                if (!StringUtil.EqualsIgnoreCase(name, stripped)) {
                    string alias = table.GetAlias();
                    if (StringUtil.EqualsIgnoreCase(name, alias)) {
                        alias = stripped;
                    }
                    return new SqlTable(table.GetCatalog(), table.GetSchema(), stripped, alias, table.GetJoin(), table.GetNestedJoin(), table.GetQuery(), table.GetTableValueFunction());
                }
            }
            return base.Visit(table);
        }

        /// <summary>
        /// `columns` is local, so the metadata lookup below happens at most once per visited
        /// column, not once per statement.
        /// </summary>
        protected override SqlColumn Visit(SqlColumn column) {
            ColumnInfoCollection columns = null;
            // Only general columns in a COLUMNS clause that are not already parameters are
            // rewritten; everything else goes through the base visitor unchanged.
            if (_clause == SqlModifier.CLAUSE_TYPE.COLUMNS && column is SqlGeneralColumn && !column.IsValueParameter()) {
                SqlValue value = column.EvaluateValue();
                SqlValueType valueType = value.GetValueType();
                // NULL literals stay inline and get no parameter.
                if (valueType == SqlValueType.NULL) {
                    return column;
                }
                SqlGeneralColumn replacement;
                // Picks the lowest free "paramN" starting at 0; with "param0" and "param1" taken,
                // the result is "param2".
                string paramName = GetUniqueName("param", this.usedParamNames, 0);
                if (column.HasAlias()) {
                    replacement = new SqlGeneralColumn(column.GetTable(), column.GetColumnName(), column.GetAlias(), new SqlValueExpression("@" + paramName));
                }
                else {
                    replacement = new SqlGeneralColumn(column.GetTable(), column.GetColumnName(), new SqlValueExpression("@" + paramName));
                }
                // Reserving the name before the next column is visited keeps two columns of one
                // statement from sharing a placeholder.
                this.usedParamNames.Add(paramName);
                QueryParameter parameter;
                if (valueType == SqlValueType.BOOLEAN) {
                    parameter = new QueryParameter(paramName, 3, i_bool(value));
                }
                else if (valueType == SqlValueType.NUMBER) {
                    parameter = new QueryParameter(paramName, 8, value.GetValueAsDouble(0.0));
                }
                else if (valueType == SqlValueType.STRING) {
                    // Default type code for string values, replaced by the target column's type
                    // when the metadata lists the column.
                    int dataType = 16;
                    string columnName;
                    if (columns == null) {
                        // Metadata comes from the statement's target table after suffix stripping,
                        // matching the name that Visit(SqlTable) produces.
                        string tableName = SqlMetadataHelper.StripTableSuffix(this._statement.GetTableName());
                        columns = this.connection.FindColumns(null, null, tableName);
                    }
                    columnName = column.GetColumnName();
                    if (columns.ContainsColumn(columnName)) {
                        dataType = columns.DataTypeByName(columnName);
                    }
                    // Column types 5 and 6 convert the string to a date, with DateValue.Now() as
                    // the fallback argument; any other type keeps the string, with "" as the
                    // fallback.
                    if (dataType == 5 || dataType == 6) {
                        parameter = new QueryParameter(paramName, dataType, value.GetValueAsDate(DateValue.Now()));
                    }
                    else {
                        parameter = new QueryParameter(paramName, dataType, value.GetValueAsString(""));
                    }
                }
                else {
                    // Other value kinds use the untyped constructor with the value as originally
                    // parsed.
                    parameter = new QueryParameter(paramName, value.GetOriginalValue());
                }
                this.parameters.Add(parameter);
                return replacement;
            }
            return base.Visit(column);
        }

        private static object i_bool(SqlValue value) {
            return value.GetValueAsBool(false);
        }

        /// <summary>
        /// Linear probe from `index` upward; the caller must add the returned name to `used`
        /// itself, since this method does not.
        /// </summary>
        private static string GetUniqueName(string prefix, ItemList<string> used, int index) {
            while (used.Contains(prefix + index)) {
                index++;
            }
            return prefix + index;
        }
    }

    /// <summary>
    /// Builds statement objects for the two command types it handles and rejects any other type
    /// with an error.
    /// </summary>
    internal class CommandFactory : IPlanBuilder {

        /// <summary>
        /// Returns a single statement or a MultiCommand. The statement's Connection, Query and
        /// CommandType are set only after every validation check passes.
        /// </summary>
        public StatementBase BuildPlan(ConnectionBase connection, int commandType,string commandText) {
            StatementBase statement;
            statement = null;
            bool offline = connection.GetOfflineFlag();
            SqlParser parser;
            Dialect dialect;
            // With EscapedSQL turned off, each backslash is doubled before parsing, so the text
            // a\b becomes a\\b.
            if (connection.GetBoolProperty("EscapedSQL",true) == false && commandText != null)
            {
                int index;
                TextBuilder builder = new TextBuilder();
                for (index = 0; index < commandText.Length; index++)
                {
                    char ch;
                    ch = commandText[index];
                    if (ch == '\\')
                    {
                        builder.Append('\\');
                    }
                    builder.Append(ch);
                }
                commandText = builder.ToString();
            }
            parser = null;
            dialect = connection.GetDialect();
            // Command type 1 is parsed as SQL text. On a transport connection with the ParseSql
            // option off, parsing is skipped and one UNPARSED parser carries the raw text.
            if (commandType == 1)
            {
                SqlParser[] parsers = null;
                if (connection.GetTransportFlag() && !DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.ParseSql, true))
                {
                    parsers = new SqlParser[] { new SqlParser(commandText,null,StatementType.UNPARSED) };
                }
                else {
                    parsers = SqlParser.ParseAll(commandText,dialect);
                }
                // An empty parse result leaves `statement` null, which reaches the
                // invalid-statement error below.
                if (parsers.Length == 1) {
                    parser = parsers[0];
                    statement = BuildCommand(connection, parsers[0]);
                }
                else if (parsers.Length > 1) {
                    // Several statements are each built separately and wrapped in a MultiCommand;
                    // the first parser becomes the plan's Query.
                    int index;
                    parser = parsers[0];
                    StatementBase[] statements = new StatementBase[parsers.Length];
                    for (index = 0; index < statements.Length; index++)
                    {
                        statements[index] = BuildCommand(connection, parsers[index]);
                    }
                    statement = new MultiCommand(connection, statements);
                }
            } else if (commandType == 4) {
                // Type 4 always yields a ProcedureStatement. Trimmed text wrapped in braces and
                // longer than two characters is parsed with the dialect from index 1; other text
                // becomes an SP-type parser over the untrimmed command text.
                statement = new ProcedureStatement();
                string trimmed = commandText == null ? null : commandText.Trim();
                if ((trimmed == null ? false : trimmed.Length > 2) && trimmed.StartsWith("{") && trimmed.EndsWith("}")) {
                    parser = SqlParser.Parse(StringHelper.Substring(trimmed, 1, trimmed.Length - 1).Trim(),dialect);
                }
                else
                {
                    parser = new SqlParser(commandText,null,StatementType.SP);
                }
            }
            if (statement == null) {
                throw ErrorFactory2.Create("EvdeFenStatement", "Invalid statement for the command type specified. " + commandText, new object[0]);
            }
            // A stored parse failure is rethrown only when online, off transport, not pass-through
            // and not an SP parse; otherwise a partly parsed statement is still returned.
            if (!offline && !connection.GetTransportFlag() && !(parser.GetStatement() is SqlPassThroughStatement) && parser != null && parser.GetFailedParseException() != null && parser.GetStatementType() != StatementType.SP) {
                throw parser.GetFailedParseException();
            }
            // These bindings overwrite what BuildCommand set on single statements and set the
            // properties on the MultiCommand wrapper.
            statement.Connection = connection;
            statement.Query = parser;
            statement.CommandType = commandType;
            return statement;
        }

        /// <summary>
        /// Maps one parsed statement to its handler class, binds connection and parser, and may
        /// load table data straight away.
        /// </summary>
        public StatementBase BuildCommand(ConnectionBase connection, SqlParser parser)
        {
            bool offline = connection.GetOfflineFlag();
            // Updategram XML is honoured only when the connection property allowupdategrams is
            // set; it defaults to false.
            bool allowUpdategrams = connection.GetBoolProperty("allowupdategrams", false);
            bool skip = false;
            StatementBase statement;
            statement = null;
            // The order of these checks sets the precedence. Updategram XML comes first, then
            // commit, reset, system tables, a CACHE statement, offline mode (every other statement
            // runs on the cache database) and temp tables, and only then the ordinary kinds of
            // statement.
            if (allowUpdategrams && parser.GetXml() != null)
            {
                statement = new UpdategramStatement();
            }
            else if (parser.GetCommit() != null)
            {
                statement = new NoOpStatement();
            }
            else if (parser.GetReset() != null)
            {
                statement = new ResetSchemaStatement();
            }
            else if (IsSystemTableQuery(connection, parser))
            {
                statement = new LiveDataTableQuery();
            }
            else if (parser.GetCache() != null)
            {
                // CACHE statements also get the connection's custom functions as their row
                // transform.
                statement = new CacheStatementExecutor();
                ((CacheStatementExecutor)statement).SetRowTransform(connection.GetCustomFunctions());
            }
            else if (offline)
            {
                statement = new CachedQueryExecutor();
            }
            else if (!skip)
            {
                // Temp-table detection looks at the generic statement's table name, so it wins
                // over the SELECT, UPDATE and other checks below.
                if (IsTempTableStatement(parser))
                {
                    statement = new TableStatementHandler();
                }
                else if (parser.GetSelectInto() != null)
                {
                    statement = new SelectIntoExecutor();
                }
                else if (parser.GetSelect() != null)
                {
                    // Within SELECT, FROM LAST comes first, then a bare SCOPE_IDENTITY query, then
                    // the dual table, and finally a plain SelectExecutor.
                    if (parser.GetSelect().GetFromLast())
                    {
                        statement = new FromLastSelectHandler();
                    }
                    else if (IsScopeIdentityQuery(parser, parser.GetSelect().GetTableName()))
                    {
                        // A bare SCOPE_IDENTITY select has no table.
                        statement = new CachedSelectHandler();
                    }
                    else if ((connection.GetBoolProperty("IncludeDualTable", false) ? parser.GetSelect().GetTableName().ToLower().Equals("dual") : false))
                    {
                        // "dual" is matched without regard to case, and only when IncludeDualTable
                        // is enabled.
                        statement = new DualTableQuery();
                    }
                    else
                    {
                        statement = new SelectExecutor();
                    }
                }
                else if (parser.GetUpdate() != null)
                {
                    statement = new UpdateStatementHandler();
                }
                else if (parser.GetInsert() != null)
                {
                    statement = new BatchExecutor();
                }
                else if (parser.GetDelete() != null)
                {
                    statement = new DeleteStatementHandler();
                }
                else if (parser.GetUpsert() != null)
                {
                    statement = new UpsertStatementHandler();
                }
                else if (parser.GetMerge() != null)
                {
                    statement = new PassThroughStatementHandler();
                }
                else if (parser.GetExec() != null)
                {
                    statement = new ExecProcedureStatement();
                }
                else if (parser.GetGetDeleted() != null)
                {
                    statement = new DirectQueryHandler();
                }
                else if (parser.GetCreateTable() != null)
                {
                    statement = new PlainQueryHandler();
                }
                else if (parser.GetDrop() != null)
                {
                    statement = new ScalarQueryHandler();
                }
                else if (parser.GetAlterTable() != null)
                {
                    statement = new RawQueryHandler();
                }
                else if (parser.GetGetDeleted() != null)
                {
                    statement = new DirectQueryHandler();
                }
                else if (parser.IsStoredProcedure())
                {
                    statement = new ProcedureStatement();
                }
                else if ((connection.GetTransportFlag() || parser.GetStatement() is SqlPassThroughStatement))
                {
                    statement = new NoOpStatementHandler();
                }
            }
            // No handler matched. A stored parse failure is rethrown in preference to the generic
            // error, so the caller sees the parser's own message.
            if (statement == null)
            {
                if (parser.failedParseException != null)
                {
                    throw parser.failedParseException;
                }
                throw ErrorFactory2.Create("EvdeFenStatement", "Invalid statement for the command type specified. " + parser.GetOriginal(), new object[0]);
            }
            // These bindings must happen before LoadTable, which runs on the bound connection and
            // query.
            statement.SetConnection(connection);
            statement.SetQuery(parser);
            // Always type 1, because this method handles parsed SQL text.
            statement.SetCommandType(1);
            // The table is loaded now when the connection is open, or when bit 2 of the execution
            // mode is clear.
            if (connection.IsOpen() || (statement.GetExecutionMode() & 2) == 0)
            {
                statement.LoadTable();
                return statement;
            }
            return statement;
        }

        /// <summary>
        /// Table names are lower-cased, and only names starting with "sys_" go to the exact
        /// system-name check.
        /// </summary>
        private static bool IsSystemTableQuery(ConnectionBase connection, SqlParser parser) {
            if (parser.GetSelect() != null) {
                string tableName = parser.GetSelect().GetTableName();
                if (!StringUtil.IsNullOrEmpty(tableName)) {
                    tableName = tableName.ToLower();
                    if (tableName.StartsWith("sys_")) {
                        return SqlMetadataHelper.IsSystemTableNameExact(tableName);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True only for a table name that is empty rather than null, with exactly one column that
        /// is a formula named SCOPE_IDENTITY in any case.
        /// </summary>
        private static bool IsScopeIdentityQuery(SqlParser parser, string tableName) {
            return tableName != null && tableName.Equals("") && (parser.GetSelect() != null && parser.GetSelect().GetColumns().Size() == 1) && (parser.GetSelect().GetColumns().Get(0) is SqlFormulaColumn && parser.GetSelect().GetColumns().Get(0).GetColumnName().ToUpper().Equals("SCOPE_IDENTITY"));
        }

        /// <summary>
        /// Parsers with no generic statement, such as ones that recognised nothing, are never
        /// treated as temp-table statements.
        /// </summary>
        private static bool IsTempTableStatement(SqlParser parser) {
            if (parser.GetStatement() == null) {
                return false;
            }
            string tableName = parser.GetStatement().GetTableName();
            return tableName != null && SqlUtilities.IsTempTable(tableName);
        }
    }

}
