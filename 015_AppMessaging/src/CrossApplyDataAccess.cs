/*
 * Runs SELECT statements that use CROSS APPLY with JSONTABLE, XMLTABLE, CSVTABLE or DELIMITEDTABLE
 * by rewriting them for the underlying data access and then expanding rows locally.
 * CrossApplyDataAccess checks the parsed statement. It has CrossApplyRewriter clone the statement,
 * strip the cross applies and the conditions that touch their columns, and append one aliased
 * column per cross apply that holds the function's first argument. The rewritten query then runs
 * through the base class. Each cross apply gets a table reader bound to its appended column. Each
 * client column gets an IResultReader that either passes a source value through, yields null, or
 * reads a text field from a table reader. CrossApplyResultSet walks the source rows and, for each
 * one, steps its table readers through two queues to form output rows, converting proxied text to
 * the column types.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
    ///  <summary>
    /// 
    /// CrossApplyDataAccess is the core datamodel object of the proxy driver.
    /// 
    /// </summary>
    internal class CrossApplyDataAccess : ProxyIDataAccess
    {
        /// <summary>
        /// Prefix for the aliases of the columns appended to the rewritten query, one per cross
        /// apply and numbered from 1, so the first is "__ca__1" and the second "__ca__2".
        /// </summary>
        public const string ColumnAliasPrefix = "__ca__";

        /// <summary>
        /// Kept so the result sets built here can be handed the connection cast to ConnectionBase;
        /// a connection of any other type makes that cast throw InvalidCastException.
        /// </summary>
        private IDataConnection connection;

        /// <summary>
        /// The base class is built with the given data access wrapped in an ExecutionModel inside a
        /// DelegatingDataAccess, rather than with the data access itself.
        /// </summary>
        public CrossApplyDataAccess(IDataConnection idc, IDataAccess ida)
            : base(idc, new DelegatingDataAccess(idc, new ExecutionModel(idc, ida)))
        {

            connection = idc;

        }

        /// <summary>
        /// Statements without a root cross apply go straight to the base class. Otherwise the
        /// rewritten query is prepared in place of the client's. The client statement is still used
        /// afterwards to map output columns and to build table readers, which is why RewriteQuery
        /// works on a clone.
        /// </summary>
        public override IResultSet PrepareQuery(SQLQuery sqlStatement)
        {

            if (UsesCrossApply(sqlStatement))
            {
                // One-element array used as an out slot. RewriteQuery stores there the column
                // count of the stripped query, which is also the zero-based ordinal of the first
                // appended argument column; for example, two columns left after stripping put the
                // first cross apply's argument at ordinal 2.
                int[] columnCount = new int[1];
                SQLQuery returningQuery = CrossApplyRewriter.RewriteQuery(sqlStatement, columnCount);
                // Output columns are mapped before the query runs, against the rewritten select
                // list, by matching aliases.
                ColumnSource[] outputColumns = BuildOutputColumns(sqlStatement, returningQuery);

                IResultSet returningReader = base.PrepareQuery(returningQuery);

                // Readers are built after the base call because each one keeps the returned result
                // set and reads its argument column from it when it loads.
                ISqlVisitor[] tableReaders = CreateTableReaders(sqlStatement, columnCount[0], returningReader);
                // Needs the result set's metadata to describe pass-through columns, so it also has
                // to follow the base call.
                IResultReader[] resultReaders = CreateResultReaders(outputColumns, tableReaders, returningReader);

                return new CrossApplyResultSet(returningReader, (ConnectionBase)connection, resultReaders, tableReaders);
            }
            else
            {
                return base.PrepareQuery(sqlStatement);
            }
        }

        /// <summary>
        /// Follows the same path as PrepareQuery but executes with the given parameters and
        /// execution count. Here the executed result set is closed again if building the readers
        /// fails, because the caller never receives it.
        /// </summary>
        public override IResultSet ExecuteQuery(SQLQuery sqlStatement, QueryParameterCollection parameters, int executionCount)
        {

            if (UsesCrossApply(sqlStatement))
            {
                int[] columnCount = new int[1];
                SQLQuery returningQuery = CrossApplyRewriter.RewriteQuery(sqlStatement, columnCount);
                ColumnSource[] outputColumns = BuildOutputColumns(sqlStatement, returningQuery);

                IResultSet returningReader = base.ExecuteQuery(returningQuery, parameters, executionCount);

                // Reader construction can throw after the source query has already run, for
                // example for an unsupported function name or a cross apply without column
                // definitions.
                try
                {
                    ISqlVisitor[] tableReaders = CreateTableReaders(sqlStatement, columnCount[0], returningReader);
                    IResultReader[] resultReaders = CreateResultReaders(outputColumns, tableReaders, returningReader);

                    return new CrossApplyResultSet(returningReader, (ConnectionBase)connection, resultReaders, tableReaders);
                }
                catch (Exception ex)
                {

                    if (returningReader != null)
                    {
                        // A failure while closing is swallowed so that the construction error, not
                        // the close error, reaches the caller.
                        try
                        {
                            returningReader.Close();
                        }
                        catch (Exception)
                        {
                            // Ignore any exception while closing
                        }
                    }

                    throw ex;
                }

            }
            else
            {
                return base.ExecuteQuery(sqlStatement, parameters, executionCount);
            }

        }

        /// <summary>
        /// Determines the output columns the proxy driver is required to output.
        /// The returning query will included proxied columns, these must be
        /// removed prior to the metadata returned from the driver.
        /// </summary>
        private ColumnSource[] BuildOutputColumns(SQLQuery sqlStatement, SQLQuery returningStatement)
        {

            // Head of the client statement's cross apply chain; each entry links to the next
            // through GetCrossApply.
            SqlCrossApply crossApply = sqlStatement.GetQuery().GetSelect().GetTable().GetCrossApply();

            SqlCollection<SqlColumn> clientColumns = sqlStatement.GetQuery().GetSelect().GetColumns();
            SqlCollection<SqlColumn> returningColumns = returningStatement.GetQuery().GetSelect().GetColumns();

            // One entry per client column, in client order, so output ordinals match the client's
            // SELECT list.
            ColumnSource[] outputColumns = new ColumnSource[clientColumns.Size()];

            for (int c = 0; c < clientColumns.Size(); c++)
            {

                SqlColumn clientColumn = clientColumns.Get(c);

                // Check if this is a proxied general column
                if (clientColumn is SqlGeneralColumn)
                {
                    // A column that some cross apply declares gets source index -1 plus that cross
                    // apply, so it is later read from a table reader and not from the source.
                    SqlCrossApply crossApplyEntry = FindDeclaringCrossApply(clientColumn, crossApply);
                    if (crossApplyEntry != null)
                    {
                        outputColumns[c] = new ColumnSource(clientColumn, -1, crossApplyEntry);
                        continue;
                    }
                }

                // Otherwise the column is looked up in the rewritten select list by
                // case-insensitive alias, and the first match gives its zero-based source index.
                for (int r = 0; r < returningColumns.Size(); r++)
                {

                    SqlColumn returningColumn = returningColumns.Get(r);

                    if (StringUtil.EqualsIgnoreCase(clientColumn.GetAlias(), returningColumn.GetAlias()))
                    {
                        outputColumns[c] = new ColumnSource(clientColumn, r, null);
                        break;
                    }

                }

                // A null column output indicates that it is a constant collumn this is the expected output
                // for columns not explicitly declared in our cross apply query. 

                if (outputColumns[c] == null)
                {
                    // No cross apply and no source index is the combination
                    // ColumnSource.IsDirectColumn tests. CreateResultReaders turns it into a
                    // NullColumnAccessor, whose values are always null.
                    outputColumns[c] = new ColumnSource(clientColumn, -1, null);
                }

            }

            return outputColumns;

        }

        /// <summary>
        /// Returns the first cross apply in the chain, starting at the given one, that declares the
        /// column, so earlier entries win when several declare the same name. Columns qualified
        /// with a real table return null at once; only unqualified columns and those on a pseudo
        /// table are checked.
        /// </summary>
        private SqlCrossApply FindDeclaringCrossApply(SqlColumn column, SqlCrossApply crossApply)
        {

            SqlTable columnTable = column.GetTable();

            // We don't need to evaluate columns declared with a table as they can not
            // be proxied from a cross apply.
            if (columnTable != null && !(columnTable.IsPseudoTable()))
            {
                return null;
            }

            // Evaluate each cross apply, this allows us to apply precedence.
            for (SqlCrossApply xApply = crossApply; xApply != null; xApply = xApply.GetCrossApply())
            {

                if (xApply.DeclaresColumn(column, false))
                {
                    return xApply;
                }

            }

            return null;

        }

        /// <summary>
        /// Returns the head of the cross apply chain on a SELECT's root table, or null for any
        /// other statement type. A parse failure stored on the parser is thrown here, so a
        /// statement that failed to parse fails on its first prepare or execute.
        /// </summary>
        private SqlCrossApply GetRootCrossApply(SQLQuery sqlStatement)
        {

            SqlParser query = sqlStatement.GetQuery();
            if (query.failedParseException != null)
            {
                throw query.failedParseException;
            }

            if (query.GetStatementType() != StatementType.SELECT)
            {
                return null;
            }

            SqlQueryStatement select = query.GetSelect();
            SqlTable root = select.GetTable();
            return root.GetCrossApply();
        }

        /// <summary>
        /// Chooses between the rewrite path and a plain base call; it can also throw the stored
        /// parse exception.
        /// </summary>
        private bool UsesCrossApply(SQLQuery sqlStatement)
        {
            return GetRootCrossApply(sqlStatement) != null;
        }

        /// <summary>
        /// Gets each virtual column / table-valued data source to use to proxy data within this query.
        /// </summary>
        private ISqlVisitor[] CreateTableReaders(SQLQuery clientStatement, int returningOrdinalPosition, IResultSet returningReader)
        {

            SqlCrossApply crossApply = clientStatement.GetQuery().GetSelect().GetTable().GetCrossApply();

            ItemList<ISqlVisitor> proxyColumns = new ItemList<ISqlVisitor>();

            // Ordinals advance in the same order in which AppendArgumentColumns appended the
            // argument columns. The n-th cross apply, counting from 0, therefore reads ordinal
            // returningOrdinalPosition + n; with a start of 2, the second cross apply reads
            // ordinal 3.
            int returningOrdinal = returningOrdinalPosition;
            while (crossApply != null)
            {

                string func = CrossApplyRewriter.GetFunctionName(crossApply);
                // Every cross apply needs at least one column definition in its WITH clause,
                // whatever the function.
                if (crossApply.GetColumnDefinitions().Size() == 0)
                {
                    throw ErrorFactory2.Create("SqlException", "Table-valued function requires '{0}' at least 1 column definition in the WITH clause.", new Object[] { func });
                }

                // Function names match without regard to case. CSVTABLE is served by
                // DelimitedTableReader, which reads a header record and yields one row per later
                // record. DELIMITEDTABLE is served by CsvTableReader, which yields one row per
                // field of the first record.
                if (StringUtil.EqualsIgnoreCase("JSONTABLE", func))
                {
                    proxyColumns.Add(new JsonTableReader(returningReader, returningOrdinal, crossApply));
                }

                else if (StringUtil.EqualsIgnoreCase("XMLTABLE", func))
                {
                    proxyColumns.Add(new XmlTableReader(returningReader, returningOrdinal, crossApply));
                }

                else if (StringUtil.EqualsIgnoreCase("CSVTABLE", func))
                {
                    proxyColumns.Add(new DelimitedTableReader(returningReader, returningOrdinal, crossApply));
                }

                else if (StringUtil.EqualsIgnoreCase("DELIMITEDTABLE", func))
                {
                    // CsvTableReader returns the same field whatever column name is asked for, so
                    // more than one column definition is rejected.
                    if (crossApply.GetColumnDefinitions().Size() > 1)
                    {
                        throw ErrorFactory2.Create("SqlException", "DELIMITEDTABLE expression only supports a single column definition.", new Object[] { });
                    }
                    proxyColumns.Add(new CsvTableReader(returningReader, returningOrdinal, crossApply));
                }

                else
                {
                    throw ErrorFactory2.Create("SqlException", "CROSS APPLY clause is followed by unsupported table-valued function '{0}'.", new Object[] { func });
                }

                crossApply = crossApply.GetCrossApply();
                returningOrdinal++;

            }

            // The array is in cross apply chain order, which CrossApplyResultSet also relies on
            // when it resets and queues the readers.
            return proxyColumns.ToArray();

        }

        /// <summary>
        /// Assigns each output column we wish to replace with a TVF proxied instance.
        /// </summary>
        private IResultReader[] CreateResultReaders(ColumnSource[] outputColumns, ISqlVisitor[] proxyColumns, IResultSet returningReader)
        {

            // Metadata of the rewritten query's result, indexed by the source index found in
            // BuildOutputColumns.
            ColumnInfo[] returningMetadata = returningReader.GetMetadata();
            IResultReader[] proxiedMetadata = new IResultReader[outputColumns.Length];

            for (int c = 0; c < proxiedMetadata.Length; c++)
            {

                SqlColumn outputColumn = outputColumns[c].GetColumn();

                // A column with no cross apply and no source index gets a reader that always
                // returns null.
                if (outputColumns[c].IsDirectColumn())
                {
                    proxiedMetadata[c] = new NullColumnAccessor(outputColumn);
                    continue;
                }

                if (outputColumns[c].HasCrossApply())
                {
                    SqlCrossApply outputCrossApply = outputColumns[c].GetCrossApply3();
                    // The column definition is looked up by the client column's name. The table
                    // reader is the one built for the same cross apply instance.
                    SqlColumnDefinition proxyColumnDef = outputCrossApply.GetColumnDef(outputColumn.GetColumnName());
                    ISqlVisitor proxyColumn = FindTableReader(proxyColumns, outputCrossApply);
                    // The output ordinal c is passed on so the column metadata keeps the client's
                    // position.
                    proxiedMetadata[c] = new TableFunctionColumn(c, proxyColumn, proxyColumnDef, outputColumn.GetAlias());
                    continue;
                }

                // For a pass-through column, the source column's metadata is paired with output
                // ordinal c, while values are read from the source at that column's own ordinal.
                proxiedMetadata[c] = new PassThroughColumn(returningMetadata[outputColumns[c].GetSourceIndex()], c);

            }

            return proxiedMetadata;

        }

        /// <summary>
        /// Gets the proxy column/table-valued function match to the column imformation.
        /// </summary>
        private ISqlVisitor FindTableReader(ISqlVisitor[] proxyColumns, SqlCrossApply crossApply)
        {
            // Matches by identity of the SqlCrossApply instance through VisitCrossApply, and
            // returns null when no reader was built for it.
            foreach (ISqlVisitor p in proxyColumns)
            {
                if (p.VisitCrossApply(crossApply)) return p;
            }
            return null;

        }

        /// <summary>
        /// Records where one client column's values come from: a zero-based index into the
        /// rewritten query's columns or -1, plus the declaring cross apply or null.
        /// </summary>
        private sealed class ColumnSource
        {

            private readonly int sourceIndex;
            private readonly SqlCrossApply crossApply;
            private readonly SqlColumn column;

            public ColumnSource(SqlColumn column, int sourceIndex, SqlCrossApply crossApply)
            {
                this.column = column;
                this.sourceIndex = sourceIndex;
                this.crossApply = crossApply;
            }

            //============================================================================
            // GETTERS
            //============================================================================

            public int GetSourceIndex()
            {
                return sourceIndex;
            }

            public SqlColumn GetColumn()
            {
                return column;
            }

            public SqlCrossApply GetCrossApply3()
            {
                return crossApply;
            }

            public bool HasCrossApply()
            {
                return crossApply != null;
            }

            /// <summary>
            /// True only for an unmatched column, one with neither a cross apply nor a source
            /// index.
            /// </summary>
            public bool IsDirectColumn()
            {
                return crossApply == null && sourceIndex < 0;
            }

        }

    }

    /// <summary>
    /// 
    /// CrossApplyRewriter contains utility methods for the TVF proxy driver.
    /// 
    /// </summary>
    internal sealed class CrossApplyRewriter
    {

        /// <summary>
        /// Gets the first argument of a cross apply's table-valued function expression.
        /// </summary>
        public static SqlExpression GetFirstArgument(SqlCrossApply cross)
        {
            return GetArgument(cross, 0);
        }

        /// <summary>
        /// Gets the 'RootPath' argument from the cross apply's table-valued function expression.
        /// </summary>
        public static String GetRootPath(SqlCrossApply cross)
        {

            // The second argument is the root path, and the CSV readers use it as the delimiter.
            // It must be a constant and is evaluated to a string, with "" passed to
            // GetValueAsString. A missing argument gives null, which each reader replaces with its
            // own default.
            SqlExpression rootPath = GetArgument(cross, 1);

            if (rootPath != null)
            {

                if (rootPath.IsEvaluatable() == false)
                {
                    throw ErrorFactory2.Create("SqlException", "Argument '{0}' to table-valued function '{1}' must be a constant expression.", new Object[] { "RootPath", GetFunctionName(cross) });
                }

                return rootPath.Evaluate().GetValueAsString("");

            }

            return null;

        }

        /// <summary>
        /// Gets the 'Flags' argument from the cross apply's table-valued function expression.
        /// </summary>
        public static int GetFlags(SqlCrossApply cross)
        {

            // The third argument holds integer flags, which XmlTableReader uses as its read mode.
            // It must be constant, and when it is absent the result is 0.
            SqlExpression flags = GetArgument(cross, 2);

            if (flags != null)
            {

                if (flags.IsEvaluatable() == false)
                {
                    throw ErrorFactory2.Create("SqlException", "Argument '{0}' to table-valued function '{1}' must be a constant expression.", new Object[] { "Flags", GetFunctionName(cross) });
                }

                return flags.Evaluate().GetValueAsInt(0);

            }

            return 0;

        }

        /// <summary>
        /// Gets the argument at position index from the table-valued function expression.
        /// </summary>
        public static SqlExpression GetArgument(SqlCrossApply cross, int index)
        {

            // Indexes are zero-based. Asking past the last parameter returns null instead of
            // failing, which lets optional arguments be left out.
            SqlFormulaColumn tbv = cross.GetTableValuedFunction();
            if (tbv.GetParameters().Size() > index)
            {
                return tbv.GetParameters().Get(index);
            }

            return null;
        }

        /// <summary>
        /// Gets the name of a cross apply's table-valued function.
        /// </summary>
        public static String GetFunctionName(SqlCrossApply cross)
        {
            return cross.GetTableValuedFunction().GetFullName();
        }

        /// <summary>
        /// Parses a new statement from the source statement which has any cross applies restructured
        /// within the WHERE clause to return any TVF proxied columns directly.
        /// </summary>
        public static SQLQuery RewriteQuery(SQLQuery existingStatement, int[] columnCount)
        {

            // Cloning keeps the client's parsed statement intact, because the caller still reads
            // its cross applies and columns after rewriting.
            SqlParser returningQuery = (SqlParser)existingStatement.GetQuery().Clone();

            CrossApplyStripper stripper = new CrossApplyStripper();
            // Stripping runs first so that the count below leaves out the columns that only the
            // table readers will supply.
            stripper.Modify(returningQuery);

            // Taken before the argument columns are appended, so it equals the ordinal of the
            // first appended column.
            columnCount[0] = returningQuery.GetSelect().GetColumns().Size();

            // The client statement is passed because the stripper has already removed the cross
            // applies from the clone.
            returningQuery = AppendArgumentColumns(existingStatement.GetQuery(), returningQuery);

            // The rewritten statement keeps the client statement's command type, batch id and
            // settings.
            SQLQuery rewritten = new SQLQuery(returningQuery, existingStatement.GetCommandType(), (String)null, existingStatement.GetBatchId());
            rewritten.SetSettings(existingStatement.GetSettings());

            return rewritten;

        }

        private static SqlParser AppendArgumentColumns(SqlParser clientStatement, SqlParser returningStatement)
        {

            SqlQueryStatement select = returningStatement.GetSelect();
            SqlCrossApply crossApply = clientStatement.GetSelect().GetTable().GetCrossApply();

            SqlCollection<SqlColumn> columns = select.GetColumns();

            // Incremented before use, so the generated aliases start at __ca__1 and line up with
            // the table reader ordinals.
            int applyIndex = 0;

            while (crossApply != null)
            {

                applyIndex++;

                SqlExpression expr = GetFirstArgument(crossApply);
                // Every cross apply must have a first argument, because that is the value its
                // table reader parses.
                if (expr == null)
                {
                    throw ErrorFactory2.Create("SqlException", "Table-valued function '{0}' requires a column reference as the first argument.", new Object[] { });
                }

                SqlColumn col = CreateAliasedColumn(expr, (CrossApplyDataAccess.ColumnAliasPrefix + applyIndex));

                columns.Add(col);

                crossApply = crossApply.GetCrossApply();

            }

            // The extended column list is set back on the returning select, and a new parser wraps
            // that select.
            select.SetColumns(columns);

            return new SqlParser(select);

        }

        /// <summary>
        /// Wraps the first argument in a select-list column of the matching kind that carries the
        /// generated alias. General, constant, formula, operation and sub-query forms are copied,
        /// while bare operation and value expressions are wrapped as operation and constant
        /// columns. Any other expression type throws.
        /// </summary>
        private static SqlColumn CreateAliasedColumn(SqlExpression expr, String alias)
        {

            if (expr is SqlGeneralColumn)
            {
                SqlGeneralColumn gc = (SqlGeneralColumn)expr;
                return new SqlGeneralColumn(gc.GetTable(), gc.GetColumnName(), alias);
            }

            if (expr is SqlConstantColumn)
            {
                SqlConstantColumn cc = (SqlConstantColumn)expr;
                return new SqlConstantColumn(alias, (SqlValueExpression)cc.GetExpr());
            }

            if (expr is SqlFormulaColumn)
            {
                SqlFormulaColumn fc = (SqlFormulaColumn)expr;
                return new SqlFormulaColumn(fc.GetColumnName(), alias, fc.GetParameters(), fc.GetOverClause());
            }

            if (expr is SqlOperationColumn)
            {
                SqlOperationColumn oc = (SqlOperationColumn)expr;
                return new SqlOperationColumn(alias, (SqlOperationExpression)oc.GetExpr());
            }

            if (expr is SqlOperationExpression)
            {
                SqlOperationExpression oe = (SqlOperationExpression)expr;
                return new SqlOperationColumn(alias, oe);
            }

            if (expr is SqlValueExpression)
            {
                SqlValueExpression ve = (SqlValueExpression)expr;
                return new SqlConstantColumn(alias, ve);
            }

            if (expr is SqlSubQueryExpression)
            {
                SqlSubQueryExpression sq = (SqlSubQueryExpression)expr;
                return new SqlSubQueryColumn(alias, sq);
            }

            throw new Exception("Invalid expression type");

        }

        /// <summary>
        /// Modifier applied to the cloned statement. It takes the cross apply off the root table,
        /// returns null for columns that a cross apply declares, and prunes the conditions that
        /// contain such a null.
        /// </summary>
        private sealed class CrossApplyStripper : SqlModifier
        {

            /// <summary>
            /// The cross apply taken off the table. It is still needed to recognise proxied columns
            /// once the table no longer carries it.
            /// </summary>
            private SqlCrossApply savedCrossApply;

            protected override SqlTable Visit(SqlTable table)
            {
                if (table.HasCrossApply())
                {
                    savedCrossApply = table.GetCrossApply();
                    // The table is rebuilt from all of its parts except the cross apply, with null
                    // passed in its place.
                    return new SqlTable(table.GetCatalog(), table.GetSchema(), table.GetName(), table.GetAlias(), table.GetJoin(), table.GetNestedJoin(), table.GetQuery(), table.GetTableValueFunction(), null);
                }

                return table;
            }

            /// <summary>
            /// Plain logical conditions go to StripCondition. An IN-select condition is dropped
            /// when its left side is proxied. A criteria is dropped when its left side is proxied,
            /// or its right side in the binary form. Changed parts produce a rebuilt node, and
            /// unchanged nodes of these kinds, like all other kinds, go to the base visit.
            /// </summary>
            protected override SqlConditionNode Visit(SqlConditionNode iv)
            {

                if (iv is SqlCondition)
                {
                    return StripCondition((SqlCondition)iv);
                }
                else if (iv is SqlConditionInSelect)
                {
                    SqlConditionInSelect inx = (SqlConditionInSelect)iv;

                    SqlExpression left = Visit(inx.GetLeft());
                    if (left == null)
                    {
                        return null;
                    }

                    if (!(left == inx.GetLeft()))
                    {
                        return new SqlConditionInSelect(left, inx.GetRightQuery(), inx.IsAll(), inx.GetOperator());
                    }
                }
                else if (iv is SqlCriteria)
                {

                    SqlCriteria cer = (SqlCriteria)iv;

                    SqlExpression left = Visit(cer.GetLeft());

                    // A criteria without a right operand is unary, so only its left side decides.
                    if (cer.GetRight() == null)
                    {

                        if (left == null)
                        {
                            return null;
                        }

                        if (!(left == cer.GetLeft()))
                        {
                            return new SqlCriteria(left, cer.GetOperator(), cer.GetCustomOp(), null, cer.GetEscape());
                        }

                    }

                    else
                    {

                        SqlExpression right = Visit(cer.GetRight());
                        // The escape is visited as well. A changed escape triggers a rebuild, but
                        // an escape that comes back null does not drop the condition.
                        SqlExpression escape = Visit(cer.GetEscape());

                        if (left == null || right == null)
                        {
                            return null;
                        }

                        if (!(left == cer.GetLeft()) || !(right == cer.GetRight()) || escape != cer.GetEscape())
                        {
                            return new SqlCriteria(left, cer.GetOperator(), cer.GetCustomOp(), right, escape);
                        }

                    }
                }

                return base.Visit(iv);

            }

            /// <summary>
            /// Some conditions which reference TVF columns will need to be removed, we aim to return as
            /// many rows as possible and apply the criteria within our driver. 
            /// </summary>
            private SqlConditionNode StripCondition(SqlCondition cond)
            {

                SqlExpression left = Visit(cond.GetLeft());
                SqlExpression right = Visit(cond.GetRight());

                // For example, for a = 1 AND j.x = 2, where j.x is declared by the cross apply,
                // the right side comes back null and only a = 1 is kept. For a = 1 OR j.x = 2 the
                // whole condition is dropped, since keeping only a = 1 would filter out rows the
                // OR allowed.
                if (left == null || right == null)
                {
                    if (cond.GetLogicOp() != SqlLogicalOperator.And)
                    {
                        return null;
                    }
                }

                // A surviving side is returned alone only if it is itself a condition node;
                // otherwise nothing is kept. Both sides null, joined by And, also ends here with
                // null.
                if (left == null)
                {
                    if (right is SqlConditionNode)
                    {
                        return (SqlConditionNode)right;
                    }
                    return null;
                }

                if (right == null)
                {
                    if (left is SqlConditionNode)
                    {
                        return (SqlConditionNode)left;
                    }
                    return null;
                }

                // A new node is built only when a side changed; otherwise the original node is
                // returned as it is.
                if (left != cond.GetLeft() || right != cond.GetRight())
                {
                    return new SqlCondition(left, cond.GetLogicOp(), right);
                }

                return cond;

            }

            protected override SqlColumn Visit(SqlColumn col)
            {

                if (IsProxiedColumn(col))
                {
                    return null;
                }

                return col;

            }

            /// <summary>
            /// Only general columns can be proxied. That is decided by DeclaresColumn, called with
            /// true, on the active cross apply, and the answer is false when there is none.
            /// </summary>
            private bool IsProxiedColumn(SqlColumn column)
            {

                // Return a proxy marker for each column which is declared in a cross apply.

                if (column is SqlGeneralColumn)
                {

                    SqlCrossApply crossApply = GetActiveCrossApply();
                    if (crossApply != null)
                    {
                        return crossApply.DeclaresColumn(column, true);
                    }

                }

                return false;

            }

            private SqlCrossApply GetActiveCrossApply()
            {

                // _statement is the statement being modified. Once its table has been rebuilt
                // without a cross apply, the saved one is used instead, so columns visited after
                // the table are still recognised.
                SqlCrossApply crossApply = _statement.GetTable().GetCrossApply();

                if (crossApply == null)
                {
                    return savedCrossApply;
                }

                return crossApply;

            }

        }

    }

    /// <summary>
    /// 
    /// JsonTableReader implements slot-based json proxied column evaluation.
    /// 
    /// </summary>
    internal sealed class JsonTableReader : ISqlVisitor
    {

        private IResultSet resultSet;
        private SqlCrossApply crossApply;
        private bool isArray;
        /// <summary>
        /// index is the current array element and count the array's child count. index starts at -1
        /// so that the first Advance lands on element 0.
        /// </summary>
        private int index;
        private int count;
        private JsonReader reader;
        private System.String rootPath;
        private int ordinal;
        /// <summary>
        /// Whether the current source row's value has been parsed; only SetFlag(true) clears it.
        /// </summary>
        private bool loaded;

        public JsonTableReader(IResultSet resultSet, int ordinal, SqlCrossApply crossApply)
        {

            this.resultSet = resultSet;
            this.ordinal = ordinal;

            this.rootPath = CrossApplyRewriter.GetRootPath(crossApply);
            this.crossApply = crossApply;

            // Without a root path, the document root "$" is used.
            if (StringUtil.IsNullOrEmpty(this.rootPath))
            {
                this.rootPath = "$";
            }

            this.loaded = false;

        }

        /// <summary>
        /// With true, as for each new source row, the parsed document and the array state are
        /// dropped so the next IsDistinct parses again. With false, as when the result set rewinds
        /// this reader, only the index returns to -1, and the next IsDistinct steps to element 0.
        /// </summary>
        public void SetFlag(bool shouldReset)
        {

            if (shouldReset)
            {
                reader = null;

                this.isArray = false;
                this.loaded = false;

                count = 0;
            }

            index = -1;

        }

        /// <summary>
        /// Steps to the next row and reports whether one exists. The first call after a reset
        /// parses and always reports a row, even for an empty value or an empty array, and GetAlias
        /// then yields null for that row. Later calls advance: for a root that is not an array,
        /// count stays 0 and the second call ends it, while a three-element array gives rows 0, 1
        /// and 2.
        /// </summary>
        public bool IsDistinct()
        {

            if (this.loaded == false)
            {

                Load();

                return true;

            }
            else
            {

                Advance();

                return index < count;

            }

        }

        public bool HasAlias()
        {
            return false;
        }

        /// <summary>
        /// Reads field n relative to the current element. Value types 4 and 3 are returned as
        /// given, type 2 goes through Unquote, and any other type gives null.
        /// </summary>
        public System.String GetAlias(System.String n)
        {

            if (reader == null)
            {
                return null;
            }

            // For a root that is not an array, index -1 is below count 0, so the field is read
            // from the root itself.
            if (index < count && reader.TryMoveTo(n))
            {
                System.String result = null;
                switch (reader.GetValueType())
                {
                    case 4:
                        result = reader.GetValue();
                        break;
                    case 3:
                        result = reader.GetValue();
                        break;
                    case 2:
                        result = Unquote(reader.GetValue());
                        break;
                    default:
                        result = null;
                        break;
                }
                // Moves back to the parent after reading, so the next field lookup starts from the
                // same element.
                reader.MoveTo("..");
                return result;
            }

            return null;

        }

        /// <summary>
        /// Null and empty values are returned unchanged; any other value goes to
        /// StringHelper.Substring with 1 and Length - 1.
        /// </summary>
        private System.String Unquote(System.String value)
        {
            if (value == null || value.Length == 0)
            {
                return value;
            }
            return StringHelper.Substring(value, 1, value.Length - 1);
        }

        public SqlColumnDefinition VisitColumn(SqlColumn column)
        {
            return this.crossApply.GetColumnDef(column);
        }

        /// <summary>
        /// Identity comparison, used by FindTableReader to pair output columns with this reader.
        /// </summary>
        public bool VisitCrossApply(SqlCrossApply other)
        {
            return this.crossApply == other;
        }

        /// <summary>
        /// Sets loaded before anything else, so a negative ordinal or empty content leaves no
        /// parser and the row reads as null. Otherwise the value at the argument ordinal is cast to
        /// string, parsed into a DOM, and the reader moves to the root path.
        /// </summary>
        private void Load()
        {

            this.loaded = true;

            if (this.ordinal < 0)
            {
                return;
            }

            System.String content = (System.String)this.resultSet.GetValue(ordinal);

            if (!StringUtil.IsNullOrEmpty(content))
            {

                reader = new JsonReader();
                reader.SetBuildDom(true);

                reader.SetInputText(content);
                reader.ParseInput();

                reader.MoveTo(this.rootPath);
                // Value type 1 is treated as an array: count becomes its child count and the
                // reader moves to element 0. Value type 0 leaves count at 0 and index at -1, so a
                // single row is read from the root.
                if (reader.GetValueType() == 1)
                {
                    this.isArray = true;

                    this.count = reader.GetChildCount();
                    this.index = -1;

                    Advance();

                }
                else if (reader.GetValueType() == 0)
                {
                    this.isArray = false;

                    this.count = 0;
                    this.index = -1;
                }
            }

        }

        /// <summary>
        /// Moves to rootPath[index], for example "$.items[2]" for root path "$.items" and index 2.
        /// For non-array roots, and for indexes past the end, only the counter changes.
        /// </summary>
        private void Advance()
        {

            this.index++;

            if (this.isArray && this.index < this.count)
            {
                reader.MoveTo(System.String.Concat(new Object[] { this.rootPath, "[", this.index, "]" }));
            }

        }

    }

    /// <summary>
    /// 
    /// XmlTableReader implements slot-based xml proxied column evaluation.
    /// 
    /// </summary>
    internal sealed class XmlTableReader : ISqlVisitor
    {

        /// <summary>
        /// Read modes for the flags argument: attributes only (1), elements only (2), or both (0),
        /// which is also the mode when flags are absent.
        /// </summary>
        internal const int ModeFirst = 1;
        internal const int ModeBoth = 0;
        internal const int ModeSecond = 2;
        private IResultSet resultSet;
        private int ordinal;
        private SqlCrossApply crossApply;
        private System.String rootPath;
        private int mode;
        private XmlNavigator2 navigator;
        private bool loaded;
        /// <summary>
        /// position is the 1-based index appended to the root path; exhausted is set once moving to
        /// the next index fails.
        /// </summary>
        private int position;
        private bool exhausted;

        public XmlTableReader(IResultSet resultSet, int ordinal, SqlCrossApply crossApply)
        {

            this.resultSet = resultSet;
            this.ordinal = ordinal;

            this.rootPath = CrossApplyRewriter.GetRootPath(crossApply);
            this.crossApply = crossApply;
            this.mode = CrossApplyRewriter.GetFlags(crossApply);

            if (StringUtil.IsNullOrEmpty(rootPath))
            {
                rootPath = "/*/*";
            }

        }

        /// <summary>
        /// true drops the parsed document so the next IsDistinct parses the new source row. Both
        /// forms restart at position 0, so the next advance moves to index 1.
        /// </summary>
        public void SetFlag(bool shouldReset)
        {

            if (shouldReset)
            {
                navigator = null;
                this.loaded = false;
            }

            position = 0;
            exhausted = false;

        }

        public bool HasAlias()
        {
            return false;
        }

        /// <summary>
        /// The first call parses and reports a row unless the first move failed. With a negative
        /// ordinal or empty content no navigator exists, and one row of nulls is reported. Later
        /// calls advance, and when there is no navigator the failing move marks the reader
        /// exhausted.
        /// </summary>
        public bool IsDistinct()
        {

            if (!this.loaded)
            {
                Load();
                return !exhausted;
            }

            Advance();
            return !exhausted;

        }

        /// <summary>
        /// Attributes are searched first where the mode allows, and elements only when that gave
        /// null or empty. A mode other than 0, 1 or 2 reads neither and returns null.
        /// </summary>
        public System.String GetAlias(System.String key)
        {

            if (navigator == null)
            {
                return null;
            }

            System.String value = null;

            if (!exhausted)
            {

                if (ReadsAttributes())
                {
                    value = FindAttribute(key);
                }

                if (StringUtil.IsNullOrEmpty(value) && ReadsElements())
                {
                    value = FindElement(key);
                }

            }

            return value;

        }

        public SqlColumnDefinition VisitColumn(SqlColumn column)
        {
            return this.crossApply.GetColumnDef(column);
        }

        public bool VisitCrossApply(SqlCrossApply other)
        {
            return this.crossApply == other;
        }

        private bool ReadsAttributes()
        {
            return this.mode == 1 || this.mode == 0;
        }

        private bool ReadsElements()
        {
            return this.mode == 2 || this.mode == 0;
        }

        private System.String FindAttribute(System.String key)
        {

            // Attribute names compare without regard to case, and the first match wins.
            for (int r = 0; r < navigator.GetAttributeCount(); r++)
            {
                if (StringUtil.EqualsIgnoreCase(key, navigator.GetAttributeName(r)))
                {
                    return navigator.GetAttributeValue(r);
                }
            }

            return null;

        }

        /// <summary>
        /// Moves to key, reads its text and always moves back, and a failing move gives null. The
        /// way back is the saved path with the current position appended; for example, "/root/item"
        /// at position 2 becomes "/root/item[2]".
        /// </summary>
        private System.String FindElement(System.String key)
        {

            System.String xpath = navigator.GetXPath();

            try
            {

                navigator.MoveTo(key);
                return navigator.GetText();

            }
            catch (System.Exception)
            {
                return null;
            }
            finally
            {

                navigator.MoveTo(IndexedPath(xpath, position));

            }

        }

        private void Load()
        {

            this.loaded = true;

            if (ordinal < 0)
            {
                return;
            }

            // Position and exhausted are reset here too, so Load does not depend on SetFlag having
            // run first.
            position = 0;
            exhausted = false;

            System.String content = (System.String)this.resultSet.GetValue(ordinal);

            if (StringUtil.IsNullOrEmpty(content))
            {
                return;
            }

            navigator = new XmlNavigator2();
            navigator.SetBuildDom(true);

            navigator.Parse(content);

            // The first advance moves to index 1, the first row.
            Advance();
        }

        private System.String IndexedPath(System.String path, int index)
        {

            return System.String.Concat(new Object[] { path, "[", index, "]" });
        }

        /// <summary>
        /// XPath indexes start at 1. A move that throws, such as one past the last match, ends the
        /// rows.
        /// </summary>
        private void Advance()
        {

            position++;

            try
            {
                navigator.MoveTo(IndexedPath(rootPath, position));
            }
            catch (System.Exception)
            {
                exhausted = true;
            }

        }

    }

    /// <summary>
    /// 
    /// DelimitedTableReader implements slot-based csv proxied column evaluation.
    /// 
    /// </summary>
    internal sealed class DelimitedTableReader : ISqlVisitor
    {
        private IResultSet resultSet;
        private int ordinal;
        private SqlCrossApply crossApply;
        private bool loaded;
        /// <summary>
        /// Holds the header map and the data rows of the current source row's value.
        /// </summary>
        private DelimitedRowBuffer buffer;

        public DelimitedTableReader(IResultSet resultSet, int ordinal, SqlCrossApply crossApply)
        {
            this.resultSet = resultSet;
            this.ordinal = ordinal;
            this.crossApply = crossApply;
        }

        /// <summary>
        /// true forces a new parse on the next IsDistinct. Both forms put the existing buffer's
        /// cursor back before its first row.
        /// </summary>
        public void SetFlag(bool shouldReset)
        {
            if (shouldReset)
            {
                this.loaded = false;
            }

            if (this.buffer != null)
            {
                this.buffer.Reset();
            }

        }

        /// <summary>
        /// Steps the buffer back one row and reports whether it is still on a row; returns false
        /// when nothing is loaded.
        /// </summary>
        public bool HasAlias()
        {
            return this.buffer != null && this.buffer.MovePrevious();
        }

        /// <summary>
        /// Unlike the JSON and XML readers, an empty value gives a buffer with no rows. The first
        /// call then returns false, and such a cross apply on its own yields no output rows for
        /// that source row.
        /// </summary>
        public bool IsDistinct()
        {
            if (this.loaded == false)
            {
                this.Load();
            }
            return this.buffer != null && this.buffer.MoveNext();
        }

        /// <summary>
        /// Looks the field up in the current row by column name, through the header.
        /// </summary>
        public System.String GetAlias(System.String name)
        {
            if (this.buffer != null)
            {
                return this.buffer.GetField(name);
            }
            return null;
        }

        public SqlColumnDefinition VisitColumn(SqlColumn column)
        {
            return this.crossApply.GetColumnDef(column);
        }

        public bool VisitCrossApply(SqlCrossApply other)
        {
            return this.crossApply == other;
        }

        /// <summary>
        /// The second argument, read through GetRootPath, is the delimiter, and a comma when it is
        /// absent.
        /// </summary>
        private System.String GetDelimiter()
        {

            System.String delimiter = CrossApplyRewriter.GetRootPath(this.crossApply);
            if (StringUtil.IsNullOrEmpty(delimiter))
            {
                return ",";
            }

            return delimiter;

        }

        /// <summary>
        /// A new buffer is always created, even for empty content, and the parser fills it through
        /// its callbacks.
        /// </summary>
        private void Load()
        {

            this.loaded = true;

            System.String content = (System.String)this.resultSet.GetValue(this.ordinal);

            this.buffer = new DelimitedRowBuffer();

            if (!StringUtil.IsNullOrEmpty(content))
            {

                CsvParser parser = new CsvParser(this.buffer, this.GetDelimiter(), true);

                parser.Append(content);
                parser.Finish();

            }
        }

        /// <summary>
        /// Receives the parser's callbacks: WriteLog adds a field and ClearLog closes a record. The
        /// first record fills the header map, and later records become rows.
        /// </summary>
        private sealed class DelimitedRowBuffer : ILogWriter
        {

            private bool headerRead;
            private PropertyMap headerIndexes;
            private ItemList2<ItemList2<System.String>> rows;
            private ItemList2<System.String> currentRow;
            /// <summary>
            /// Row cursor, where -1 means before the first row.
            /// </summary>
            private int position;

            public DelimitedRowBuffer()
            {

                this.headerRead = false;

                this.headerIndexes = new PropertyMap();
                this.rows = new ItemList2<ItemList2<System.String>>();

                this.position = -1;

            }

            public int GetRowCount()
            {
                return rows.Size();
            }

            public bool MoveNext()
            {
                this.position++;
                return this.position < GetRowCount();
            }

            public bool MovePrevious()
            {
                this.position--;
                return this.position >= 0;
            }

            public void Reset()
            {
                this.position = -1;
            }

            /// <summary>
            /// Returns null outside a row, for an unknown header name, or when the row is shorter
            /// than the header index. Names are lower-cased the same way as the header.
            /// </summary>
            public System.String GetField(System.String name)
            {

                if (this.position < 0 || this.position >= GetRowCount())
                {
                    return null;
                }

                ItemList2<System.String> row = rows.Get(this.position);

                name = StringUtil.ToLower(name);

                if (this.headerIndexes.ContainsKey(name))
                {

                    int fieldIndex = (int)this.headerIndexes.Get(name);

                    if (fieldIndex >= 0 && fieldIndex < row.Size())
                    {
                        return row.Get(fieldIndex);
                    }

                }

                return null;

            }

            public void WriteLog(System.String value)
            {
                // The first record is the header. Each field name maps to its position, for
                // example "a,b" maps a to 0 and b to 1. Lookups normalize names the same way
                // through StringUtil.ToLower.
                if (this.headerRead == false)
                {
                    this.headerIndexes.Put(StringUtil.ToLower(value), this.headerIndexes.Size());
                    return;
                }

                if (this.currentRow == null)
                {
                    this.currentRow = new ItemList2<System.String>();
                }

                this.currentRow.Add(value);
            }

            /// <summary>
            /// Ends a record. After the first call the header is complete, and records with no
            /// fields are not kept as rows.
            /// </summary>
            public void ClearLog()
            {
                this.headerRead = true;

                if (this.currentRow != null && this.currentRow.Size() > 0)
                {
                    rows.Add(this.currentRow);
                }

                this.currentRow = null;

            }
        }

    }

    /// <summary>
    /// 
    /// CsvTableReader implements slot-based delimited proxied column evaluation.
    /// 
    /// </summary>
    internal sealed class CsvTableReader : ISqlVisitor
    {

        private IResultSet resultSet;
        private int ordinal;
        private SqlCrossApply crossApply;
        /// <summary>
        /// Fields of the first record of the current value, one per output row; null until loaded.
        /// </summary>
        private ItemList2<System.String> values;
        private int position;

        public CsvTableReader(IResultSet resultSet, int ordinal, SqlCrossApply crossApply)
        {

            this.resultSet = resultSet;
            this.ordinal = ordinal;
            this.crossApply = crossApply;

            this.values = null;

        }

        /// <summary>
        /// true forces a reload on the next use; both forms put the cursor before the first field.
        /// </summary>
        public void SetFlag(bool shouldReset)
        {

            if (shouldReset)
            {
                this.values = null;
            }

            this.position = -1;

        }

        /// <summary>
        /// Loads on first use, then steps back one field and reports whether the cursor is still on
        /// one.
        /// </summary>
        public bool HasAlias()
        {

            if (this.values == null)
            {
                Load();
            }

            position--;
            return position >= 0;

        }

        /// <summary>
        /// Loads on first use, then moves to the next field. For example, "red,green" with the
        /// default comma yields two rows, "red" and then "green".
        /// </summary>
        public bool IsDistinct()
        {

            if (this.values == null)
            {
                Load();
            }

            position++;
            return position < this.values.Size();

        }

        /// <summary>
        /// Ignores the name and returns the current field, or null before the first field and after
        /// the last.
        /// </summary>
        public System.String GetAlias(System.String name)
        {
            if (this.values != null && position >= 0 && position < this.values.Size())
            {
                return this.values.Get(position);
            }
            return null;
        }

        public SqlColumnDefinition VisitColumn(SqlColumn column)
        {
            return this.crossApply.GetColumnDef(column);
        }

        public bool VisitCrossApply(SqlCrossApply other)
        {
            return this.crossApply == other;
        }

        private System.String GetDelimiter()
        {

            System.String delimiter = CrossApplyRewriter.GetRootPath(this.crossApply);
            if (StringUtil.IsNullOrEmpty(delimiter))
            {
                return ",";
            }

            return delimiter;

        }

        /// <summary>
        /// Empty content gives an empty list, so that source row yields no rows.
        /// </summary>
        private void Load()
        {

            System.String content = (System.String)this.resultSet.GetValue(this.ordinal);
            if (StringUtil.IsNullOrEmpty(content))
            {
                this.values = new ItemList2<System.String>();
                return;
            }

            System.String delim = GetDelimiter();

            CsvRowCollector map = new CsvRowCollector();
            CsvParser gen = new CsvParser(map, delim, true);

            gen.Append(content);
            gen.Finish();

            this.values = map.GetRows();

        }

        /// <summary>
        /// Keeps only the fields written before the first record end; later records are ignored.
        /// </summary>
        private sealed class CsvRowCollector : ILogWriter
        {
            private bool headerRead;

            private ItemList2<System.String> values = new ItemList2<System.String>();

            public ItemList2<System.String> GetRows()
            {
                return this.values;
            }

            public void WriteLog(System.String value)
            {
                if (this.headerRead == false)
                {
                    this.values.Add(value);
                }
            }

            public void ClearLog()
            {
                this.headerRead = true;
            }
        }

    }

    /// <summary>
    /// 
    /// PassThroughColumn is the default implementation of a output proxy column.
    /// 
    /// Designed to simply return values from the target database output 
    /// without performing any evaluation.
    /// 
    /// </summary>
    internal sealed class PassThroughColumn : IResultReader
    {

        private ColumnInfo column;
        private int ordinal;

        public PassThroughColumn(ColumnInfo column, int ordinal)
        {
            this.column = column;
            this.ordinal = ordinal;
        }

        /// <summary>
        /// true sends CrossApplyResultSet.ConvertValue straight to ReadValue, with no text
        /// conversion.
        /// </summary>
        public bool HasNext()
        {
            return true;
        }

        public System.Object ReadValue(IResultSet resultSet, int dataType)
        {
            // Reads from the rewritten query's current row at the source column's own ordinal, in
            // the requested type.
            return resultSet.GetValue(this.column.GetOrdinal(), dataType);
        }

        public System.String ReadText(IResultSet resultSet)
        {
            return null;
        }

        public ColumnInfo GetInfo()
        {
            // The metadata keeps the source column's details but takes the output ordinal.
            return new ColumnInfo(this.ordinal, this.column);
        }

    }

    /// <summary>
    /// 
    /// NullColumnAccessor is a proxy column implementation of a constant value.
    /// 
    /// Designed to return data for columns which are not proxied by a CROSS APPLY function.
    /// 
    /// </summary>
    internal sealed class NullColumnAccessor : IResultReader
    {

        private SqlColumn column;

        public NullColumnAccessor(SqlColumn column)
        {
            this.column = column;
        }

        public bool HasNext()
        {
            return true;
        }

        public System.Object ReadValue(IResultSet resultSet, int dataType)
        {
            // Every value of such a column is null, whatever type is requested.
            return null;
        }

        public System.String ReadText(IResultSet resultSet)
        {
            return null;
        }

        public ColumnInfo GetInfo()
        {
            // The metadata carries ordinal -1 and the client column's name and alias.
            return new MetaInfo(-1, "", "", "", "", column.GetColumnName(), column.GetAlias(), 16, 0, 2000, 0, 0, false, false, false, true, true, false, false, null, null, null);
        }

    }

    /// <summary>
    /// 
    /// TableFunctionColumn is a proxy column implementation of a TVF column.
    /// 
    /// </summary>
    internal sealed class TableFunctionColumn : IResultReader
    {

        private ISqlVisitor reader;
        private SqlColumnDefinition columnDef;
        private System.String alias;
        private int ordinal;

        public TableFunctionColumn(int ordinal, ISqlVisitor reader, SqlColumnDefinition columnDef, System.String alias)
        {
            this.ordinal = ordinal;
            this.reader = reader;
            this.columnDef = columnDef;
            this.alias = alias;
        }

        /// <summary>
        /// false makes ConvertValue take the text path: ReadText, then conversion to the column
        /// type.
        /// </summary>
        public bool HasNext()
        {
            return false;
        }

        public System.Object ReadValue(IResultSet resultSet, int dataType)
        {
            return null;
        }

        public System.String ReadText(IResultSet resultSet)
        {
            // Asks the table reader for the field named by the column definition, not by the
            // output alias.
            return this.reader.GetAlias(this.columnDef.ColumnName);
        }

        public ColumnInfo GetInfo()
        {
            // Sizes are derived from the definition's data type and column size, and the first
            // three entries go into the metadata.
            int[] p = SchemaSupport.GetSizes(this.columnDef.GetDataTypeAsMIRORELType(), this.columnDef.ColumnSize, null);
            return new MetaInfo(this.ordinal, "", "", "", "", this.columnDef.ColumnName, this.columnDef.ColumnName, this.columnDef.GetDataTypeAsMIRORELType(), 0, p[0], p[1], p[2], false, false, false, true, true, false, false, null, null, null);
        }

    }

    /// <summary>
    /// 
    /// CrossApplyResultSet is an overriden instance of a deferred read only result set designed to support
    /// unique proxied columns which use table-valued functions to evaluate and return source data.
    /// 
    /// </summary>
    internal sealed class CrossApplyResultSet : ResultSetBase
    {

        private IResultSet source;
        private IResultReader[] readers;
        private ISqlVisitor[] tableReaders;
        /// <summary>
        /// True when the next call to Next must fetch a new source row before stepping the readers.
        /// </summary>
        private bool needsFetch;

        /// <summary>
        /// pending holds readers that still need their first row for the current combination.
        /// active holds readers positioned on a row, in the order they will next be advanced.
        /// </summary>
        private PendingQueue<ISqlVisitor> pending;
        private PendingQueue<ISqlVisitor> active;
        /// <summary>
        /// Zero-based index of the last row returned, or -1 before the first.
        /// </summary>
        private int rowIndex;
        private bool convertToGmt;

        public CrossApplyResultSet(IResultSet source, ConnectionBase connection, IResultReader[] readers, ISqlVisitor[] tableReaders)
            : base(null, connection, null)
        {

            this.source = source;
            this.readers = readers;
            this.tableReaders = tableReaders;
            this.needsFetch = true;

            this.pending = new PendingQueue<ISqlVisitor>();
            this.active = new PendingQueue<ISqlVisitor>();

            this.rowIndex = -1;

            // Metadata comes from the readers, so column index i always describes readers[i].
            this.columns = BuildColumns();
            // Read once from the connection and passed to every text conversion.
            this.convertToGmt = connection.GetBoolProperty("convertdatetimetogmt", false);

        }

        /// <summary>
        /// The result set is forward-only, so moving back or to an absolute position always fails.
        /// </summary>
        public override bool Previous()
        {
            return false;
        }

        /// <summary>
        /// Example with one reader whose values are x, y and z. The first call fetches a source
        /// row, resets the reader and reads x, and the next two calls advance to y and z. The
        /// fourth finds the reader exhausted and rewinds it, then fetches the next source row and
        /// starts again from its first value.
        /// </summary>
        public override bool Next()
        {

            if (this.needsFetch)
            {
                if (FetchSourceRow() == false)
                {
                    return false;
                }
            }

            bool O = AdvanceReaders();

            this.needsFetch = !(O);

            // Loops until some source row yields a reader row or the source ends. FetchSourceRow
            // clears needsFetch, so a failed fetch stops the loop and Next returns false.
            while (this.needsFetch)
            {

                O = FetchSourceRow();

                if (O)
                {
                    O = AdvanceReaders();
                    this.needsFetch = !(O);
                }

            }

            if (O)
            {
                this.rowIndex++;
            }

            return O;

        }

        public override bool Absolute(int x)
        {
            return false;
        }

        public override void Close()
        {
            this.source.Close();
        }

        /// <summary>
        /// Returns rowIndex, which is the number of rows returned so far minus one.
        /// </summary>
        public override int CountRemaining()
        {
            return this.rowIndex;
        }

        public override int GetRowsAffected()
        {
            return this.source.GetRowsAffected();
        }

        public override void AddNextPageWatcher(INextPageWatcher watcher)
        {
            this.source.AddNextPageWatcher(watcher);
        }

        /// <summary>
        /// The clone is built over the same source, the same reader array and the same table reader
        /// array.
        /// </summary>
        public override ResultSetBase CloneResult()
        {
            return new CrossApplyResultSet(this.source, this.connection, this.readers, this.tableReaders);
        }

        /// <summary>
        /// Gets the value at a query result set index; proxied columns may apply
        /// their own value rules.
        /// </summary>
        protected internal override System.Object ConvertValue(int index, int dataType, int option)
        {

            // Out-of-range indexes give null rather than an error.
            if (index < 0 || index >= this.readers.Length)
            {
                return null;
            }

            IResultReader proxiedColumn = this.readers[index];

            if (proxiedColumn.HasNext())
            {
                return proxiedColumn.ReadValue(this.source, dataType);
            }

            System.String value = proxiedColumn.ReadText(this.source);

            // -99 asks for the column's declared type, taken from the metadata built from the
            // readers.
            if (dataType == -99)
            {
                dataType = this.columns[index].GetDataType();
            }

            try
            {

                return this.converter.ConvertValueWith(value, dataType, option, this.convertToGmt);

            }
            catch (System.Exception ex)
            {

                // For data types that IsIgnoredType accepts, a conversion failure is logged on the
                // connection and the value becomes null. For any other type the exception is
                // rethrown.
                if (IsIgnoredType(dataType))
                {

                    if (this.connection != null)
                    {
                        this.connection.WriteLog(MailException.GetMessage(ex), 0);
                    }

                    return null;

                }

                throw ex;

            }

        }

        private ColumnInfo[] BuildColumns()
        {

            ColumnInfo[] result = new ColumnInfo[this.readers.Length];

            for (int c = 0; c < result.Length; c++)
            {
                result[c] = this.readers[c].GetInfo();
            }

            return result;

        }

        /// <summary>
        /// Tries to step one active reader. A reader that steps moves to the back of the queue and
        /// the call succeeds. One that is exhausted is rewound with SetFlag(false) and moved to
        /// pending, and the next active reader is tried. False means every active reader was
        /// exhausted.
        /// </summary>
        private bool AdvanceActive()
        {

            while (this.active.IsEmpty() == false)
            {

                ISqlVisitor tableReader = this.active.Dequeue();

                if (tableReader.IsDistinct())
                {
                    this.active.Enqueue(tableReader);
                    return true;
                }

                tableReader.SetFlag(false);

                this.pending.Enqueue(tableReader);

            }

            return false;

        }

        /// <summary>
        /// Readers are stepped only when none is pending, that is, after the first row of a source
        /// row has been formed. After that, every pending reader, whether new or just rewound, must
        /// yield its first row before it becomes active.
        /// </summary>
        private bool AdvanceReaders()
        {

            if (this.pending.IsEmpty() && !AdvanceActive())
            {
                return false;
            }

            while (this.pending.Count() > 0)
            {

                ISqlVisitor tableReader = this.pending.Dequeue();

                // A pending reader with no values cannot form a row, whatever the active readers
                // step to, so this source row is exhausted (Next fetches the next one, which resets
                // every reader).
                if (!tableReader.IsDistinct())
                {

                    return false;

                }
                this.active.Enqueue(tableReader);

            }

            return true;

        }

        private bool FetchSourceRow()
        {

            this.needsFetch = false;

            bool hasRow = this.source.Next();

            this.pending.Clear();
            this.active.Clear();

            // Readers are reset with SetFlag(true) and queued from last to first, so the last
            // cross apply's reader is the first to be read. This also happens when the source has
            // no more rows.
            for (int r = this.tableReaders.Length - 1; r >= 0; r--)
            {

                this.tableReaders[r].SetFlag(true);

                this.pending.Enqueue(this.tableReaders[r]);

            }

            return hasRow;

        }

    }

}
