/*
 * Carries out an UPDATE against a data connection by choosing an execution mode while preparing
 * and then acting on it when the query executes. OnPrepare resolves parameters, normalizes the
 * query and checks the SET columns. When a boolean connection property (default true) is on, it
 * stores the mode from GetInsertRowMode in BatchState. At execution, mode 0 runs the prepared
 * query unchanged. Other modes first fetch the key values of the target rows, either from an IN
 * list on the single key column or from a generated SELECT. Mode 1 then stages those rows in a
 * bulk rows table and runs one generated statement; any other mode issues one parameterized UPDATE
 * per row. _preparedSchemas is built lazily, the first time it is found null, and is then shared
 * by normalization, column checks and criteria validation.
 */
namespace DataAccess
{
    using System;
    using System.Collections;
    using EvdeFen.Sql;
    using MelmeTro.core;
    using MelmeTro.core.j2cs;
    using MelmeTro;

    /// <summary>
    /// Overrides the preparation and execution hooks of BulkInsertStatement and relies on its
    /// inherited state: _query, _dataConnection, _table, _preparedSchemas, _commandParameters and
    /// BatchState.
    /// </summary>
    internal class SqlQueryExecutor : BulkInsertStatement
    {
        /// <summary>
        /// Key looked up in each column's extra info by GetInsertRowMode; a non-key column whose
        /// value for it reads as true counts as an optional criteria column in CriteriaCoversKeys.
        /// It is assigned once in the static constructor.
        /// </summary>
        public static string ExtraInfoKey;

        /// <summary>
        /// Mode 0 returns the prepared query's result directly. For any other mode the key rows are
        /// selected first, then mode 1 goes through UpdateInBulk and every other value through
        /// UpdateRows with no cached row.
        /// </summary>
        protected internal override IResultSet ExecuteQuery()
        {
            object obj;
            if (BatchState == 0)
            {
                return (IResultSet)RunPreparedQuery();
            }
            IResultSet set = null;
            try
            {
                set = SelectRowsToUpdate();
                if (BatchState == 1)
                {
                    obj = UpdateInBulk(set);
                }
                else
                {
                    obj = UpdateRows(set, null);
                }
            }
            finally
            {
                if (set != null)
                {
                    set.Close();
                }
            }
            return (IResultSet)obj;
        }

        /// <summary>
        /// After the base checks, and only while the accessibility constraint is enabled, the call
        /// passes if the connection allows the UPDATE constraint. Otherwise it throws only when the
        /// query carries an update statement, so a query without one still passes.
        /// </summary>
        protected internal override void OnVerifyQueryCanExecute()
        {
            base.OnVerifyQueryCanExecute();
            if (_enableAccessibilityConstraint)
            {
                if (_dataConnection.CheckConstraint(MelmeTro.core.ConstraintTypes.UPDATE))
                {
                    return;
                }
                bool flag = _query.GetUpdate() == null;
                if (!flag)
                {
                    throw MelmeTro.core.CoreProviderExceptions.Exception(nsoftware.IPWorks.ECertMgr.Ⴍ(2, 1, 675275041), nsoftware.IPWorks.ECertMgr.Ⴍ(0, 6, 675257416), new object[] { MelmeTro.Formatters.toitalic.Ⴃ(991554881, 'R', 4) });
                }
            }
        }

        /// <summary>
        /// With query passthrough on, no preparation happens at all. Parameters are resolved before
        /// normalization so the normalized statement sees their values.
        /// </summary>
        protected internal override void OnPrepare()
        {
            if (_dataConnection.GetQueryPassthrough())
            {
                return;
            }
            ResolveParametersValue();
            if (NormalizeQuery())
            {
                // _table is refreshed only when normalization reports a change; later steps such
                // as GetInsertRowMode and BuildSelectSqlText read whatever _table holds at that
                // point.
                _table = GetTable();
            }
            // NormalizeQuery has already built _preparedSchemas by this point, which
            // CheckUpdateColumns needs; it silently skips its checks if the schemas are still
            // null.
            CheckUpdateColumns(_dataConnection, _query.GetUpdate() as SqlUpdateStatement, _preparedSchemas);
            // When this property is true, only the execution mode is computed and the WHERE-clause
            // filtering below is skipped.
            bool flag = _dataConnection.GetConnectionPropertyAsBoolean(ResponseParser.DecodeStringAlternate(4, 333528016, 'Ì'), true);
            if (flag)
            {
                BatchState = GetInsertRowMode(CreateMetadata(), _query.GetStatement());
                return;
            }
            if (null == _preparedSchemas)
            {
                _preparedSchemas = _dataConnection.BuildSchemas(_query.GetStatement());
            }
            // The filter receives the statement's resolved columns and the target table;
            // UpdateQuery runs only when Modify reports that it changed the query.
            if (new App.Messaging.WhereClauseColumnFilter(_dataConnection.ResolveStatementColumns(_query.GetStatement()), GetTable(), true).Modify(_query))
            {
                UpdateQuery(_query);
            }
        }

        /// <summary>
        /// Ensures the schemas exist before the base normalization runs, because OnPrepare and
        /// GetInsertRowMode read _preparedSchemas afterwards.
        /// </summary>
        public override bool NormalizeQuery()
        {
            if (null == _preparedSchemas)
            {
                _preparedSchemas = _dataConnection.BuildSchemas(_query.GetStatement());
            }
            return base.NormalizeQuery();
        }

        /// <summary>
        /// True only when the update statement has a SELECT source; GetInsertRowMode then always
        /// picks mode 0 for it.
        /// </summary>
        protected internal override bool HasInsertSource()
        {
            if ((this._query == null) || ((this._query.GetUpdate() == null) || (this._query.GetUpdate().GetSelect() == null)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the table of the update's SELECT source. It returns null when there is no SELECT
        /// or when that table is not a SqlTable.
        /// </summary>
        protected internal override SqlTable GetInsertTable()
        {
            object select;
            if (((this._query != null) && (this._query.GetUpdate() != null)) && (this._query.GetUpdate().GetSelect() != null))
            {
                select = this._query.GetUpdate().GetSelect();
                return ((SqlQueryStatement)select).GetTable() as SqlTable;
            }
            return null;
        }

        /// <summary>
        /// True only when the connection's batch capabilities for this statement contain one
        /// specific value and the BatchOperationMode option does not equal another value, compared
        /// case-insensitively.
        /// </summary>
        protected internal override bool SupportsBatchOperations()
        {
            return (MelmeTro.core.Utilities.Contains(_dataConnection.GetBatchCapabilities(_query.GetStatement()), StringResolver.DecodeString(9L, null, 994152539, 8)) && !MelmeTro.core.Utilities.EqualIgnoreCase(TDS.Core.TDS_Token.DecodeCachedString(typeof(XPathCursor), 6, 1094176029), _dataConnection.GetDbOptionAsString(EvdeFen.Sql.DbOptions.BatchOperationMode)));
        }

        /// <summary>
        /// Called by UpdateInBulk with the extra SET columns and the selected key-row metadata. The
        /// column list text from cols, plus one fragment per pkCols name, is captured first.
        /// </summary>
        protected internal override string BuildCreateTempTableSql(SqlCollection<SqlColumn> cols, ColumnInfo[] pkCols)
        {
            object obj2 = SqlBuilder.CreateBuilder();
            IComparable comparable = (obj2 as SqlBuilder).BuildColumns(cols);
            ByteBuffer buffer = new ByteBuffer(comparable as string);
            foreach (ColumnInfo info in pkCols)
            {
                buffer.Append(MelmeTro.core.ConnectionOption.DecodeString(3, 1116034570, 2)).Append(info.GetColumnName()).Append(StringResolver.DecodeString(1L, null, 994157576, 5));
            }
            // This captured text is inserted twice into the final statement, so it is taken before
            // the buffer is cleared.
            comparable = ValueConverter.GetValueOr<object>(buffer, 326, 'ű');
            // The same buffer is reused for the whole statement, which joins the target table, the
            // captured column text and the temporary table that SqlUtilities.BuildTempTable
            // derives from _table.
            buffer.SetLength(0);
            object obj5 = ((SqlBuilder)obj2).BuildTable(_table);
            buffer.Append(ResponseParser.DecodeStringAlternate(4, 333521174, 'w')).Append((string)obj5).Append(ResponseParser.DecodeStringAlternate(3, 333521167, '×')).Append((object)comparable as string).Append(StringResolver.DecodeString(5L, null, 994179209, 5)).Append((object)comparable as string).Append(ReturnValueCommand.DecodeTableEntry(1079457248, 1, 4, 12L)).Append((obj2 as SqlBuilder).BuildTable(SqlUtilities.BuildTempTable(_table))).Append(MelmeTro.core.ConnectionOption.DecodeString(12, 1116023032, 2));
            IComparable f = ValueConverter.GetValueOr<object>(buffer, 273, 'Ħ');
            return (string)(object)f;
        }

        /// <summary>
        /// Returns 0 (run as prepared) for a table without a name, an update with a SELECT source,
        /// a connection allowing updates without a key, or a query the evaluator can run
        /// completely. It also returns 0 when the criteria pin down every key. Otherwise it returns
        /// 1 if batch operations are supported and every SET value can be evaluated, else 2.
        /// </summary>
        protected internal override int GetInsertRowMode(IDataMetadata metadata, SqlStatement update)
        {
            if (MelmeTro.core.Utilities.IsNullOrEmpty(_table.GetName()))
            {
                return 0;
            }
            if (HasInsertSource())
            {
                return 0;
            }
            if (_dataConnection.GetDbOptionAsBoolean(EvdeFen.Sql.DbOptions.AllowUpdatesWithoutKey, false))
            {
                return 0;
            }
            if (_dataConnection.CreateQueryEvaluation().CanExecute(new SQLQuery(_query, _commandType, (string)null, (string)null)).GetResultInfo() == ResultInfo.Complete)
            {
                return 0;
            }
            SqlCollection<SqlColumn> keyColumns = new SqlCollection<SqlColumn>();
            SqlCollection<SqlColumn> optionalColumns = new SqlCollection<SqlColumn>();
            // Splits the table's columns into keys and optional columns; a column that is a key is
            // never also counted as optional.
            foreach (ColumnInfo info in (ColumnInfo[])LoadColumnInfo(metadata))
            {
                string colName = info.GetColumnName();
                bool flag = MelmeTro.core.Utilities.GetValueAsBool(info.GetExtraInfo(ExtraInfoKey), false);
                if (info.GetIsKey())
                {
                    keyColumns.Add(new SqlGeneralColumn(colName, colName));
                    continue;
                }
                if (flag)
                {
                    optionalColumns.Add(new SqlGeneralColumn(colName, colName));
                }
            }
            // Example: with key id, WHERE id = 5 returns 0 after validation, while WHERE name =
            // 'x' falls through to 1 or 2. An update with no condition-node criteria also falls
            // through, because ContainsOnlyComparison is false for a null tree.
            if (CriteriaCoversKeys(update.GetCriteria() as SqlConditionNode, keyColumns, optionalColumns))
            {
                // Schemas may still be unset when this runs outside OnPrepare, and
                // ValidateStatementCriteria throws 405 if they are null.
                if (null == _preparedSchemas)
                {
                    _preparedSchemas = _dataConnection.BuildSchemas(_query.GetStatement());
                }
                ValidateStatementCriteria(_query.GetUpdate(), _preparedSchemas);
                return 0;
            }
            if (SupportsBatchOperations() && AreUpdateValuesEvaluatable(update))
            {
                return 1;
            }
            return 2;
        }

        /// <summary>
        /// Produces the update text with the given SET columns and no WHERE clause; UpdateRows
        /// appends its own per-row key conditions after it.
        /// </summary>
        protected internal virtual string BuildUpdateSqlText(SqlCollection<SqlColumn> vals)
        {
            SqlStatement query = GetQuery().GetUpdate();
            object obj2 = SqlBuilder.CreateBuilder();
            (obj2 as SqlBuilder).SetUpdateStatement(query as SqlUpdateStatement);
            (obj2 as SqlBuilder).SetUpdateColumns(vals);
            (obj2 as SqlBuilder).SetCriteria(null);
            return ((SqlBuilder)obj2).Build() as string;
        }

        /// <summary>
        /// Throws when no columns are given, which happens when the table has no key columns. The
        /// SELECT reads the given columns from _table and reuses the statement's criteria only when
        /// they are a SqlConditionNode; otherwise it has no filter and reads every row.
        /// </summary>
        protected internal virtual string BuildSelectSqlText(SqlCollection<SqlColumn> insCols)
        {
            ISqlElement criteria;
            if (insCols.Size() == 0)
            {
                throw new Exception(ResponseParser.DecodeStringAlternate(5, 333529872, 'ö'));
            }
            criteria = GetQuery().GetStatement().GetCriteria();
            object element = new SqlSelectStatement((Dialect)null);
            (element as SqlSelectStatement).SetColumns(insCols);
            (element as SqlSelectStatement).SetTable(_table);
            if (criteria is SqlConditionNode)
            {
                (element as SqlSelectStatement).SetCriteria(criteria as SqlConditionNode);
            }
            object obj2 = SqlBuilder.CreateBuilder();
            (obj2 as SqlBuilder).SetStatement(element as SqlSelectStatement);
            return (string)((SqlBuilder)obj2).Build();
        }

        /// <summary>
        /// Returns true for a null update, or when its columns are not a SqlCollection. It returns
        /// false at the first SET column whose value expression is missing or cannot be evaluated.
        /// </summary>
        private bool AreUpdateValuesEvaluatable(SqlStatement p_update)
        {
            object sets;
            if (p_update == null)
            {
                return true;
            }
            sets = p_update.GetColumns();
            if (sets is SqlCollection<SqlColumn>)
            {
                foreach (SqlColumn column in (SqlCollection<SqlColumn>)sets)
                {
                    SqlExpression p_valueExpr = (SqlExpression)column.GetValueExpr();
                    if ((p_valueExpr == null) || !p_valueExpr.IsEvaluatable())
                    {
                        return false;
                    }
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// The IN-list shortcut avoids a round trip. When it yields nothing, the generated key
        /// SELECT runs with the original command parameters so its reused criteria can bind them.
        /// </summary>
        private IResultSet SelectRowsToUpdate()
        {
            object p_parser;
            p_parser = BuildInListResultSet(_query.GetStatement());
            if (!(p_parser is IResultSet))
            {
                p_parser = ExecuteParsedQuery(BuildSelectParser(), _commandParameters);
            }
            return (IResultSet)p_parser;
        }

        /// <summary>
        /// Builds key rows in memory, without querying, only when the table has exactly one key
        /// column and the whole criteria is a single IN comparison on that column. Example: WHERE
        /// id IN (1, 2, 3) gives three rows holding id values 1, 2 and 3. Any other shape, or an
        /// empty list, returns null.
        /// </summary>
        private IResultSet BuildInListResultSet(SqlStatement so_far)
        {
            ItemCollectionBase<ColumnInfo> mQ;
            mQ = new ColumnCollection();
            object columns = LoadColumnInfo(CreateMetadata());
            foreach (ColumnInfo info in (ColumnInfo[])columns)
            {
                if (info.GetIsKey())
                {
                    ((ColumnCollection)mQ).Add(info);
                }
            }
            JavaArrayList<MIRORELItem> data = new JavaArrayList<MIRORELItem>();
            ISqlElement expr = so_far.GetCriteria();
            if ((expr is SqlConditionNode) && (expr is SqlCriteria) && (((SqlCriteria)expr).GetLeft() is SqlGeneralColumn))
            {
                SqlCriteria p_criteria = (SqlCriteria)expr;
                SqlGeneralColumn col = (SqlGeneralColumn)p_criteria.GetLeft();
                if ((p_criteria.GetOperator() == ComparisonType.IN) && (((ColumnCollection)mQ).GetCount() == 1)
                    && SmpSessionTable.KeysEqual<string, string>(col.GetColumnName(), ((ColumnCollection)mQ).GetItem(0).GetColumnName(), 'Ĥ', 'Ŋ'))
                {
                    object right = p_criteria.GetRight();
                    if (right is SqlExpressionList)
                    {
                        SqlExpression[] exprList = (SqlExpression[])((SqlExpressionList)right).GetExprList();
                        for (int i = 0; i < exprList.Length; i++)
                        {
                            // Each list element must be a value expression; its parameter value is
                            // stored as a string under the key column's name.
                            SqlValueExpression expr4 = (SqlValueExpression)exprList[i];
                            MIRORELItem item = MelmeTroUtil.GetEmptyItem() as MIRORELItem;
                            item.SetAttr(col.GetColumnName(), expr4.GetParameterValueAsString());
                            data.Add(item);
                        }
                    }
                }
            }
            if (data.Size() > 0)
            {
                ColumnInfo columnInfo = ((ColumnCollection)mQ).GetColumnInfo(0);
                // The in-memory result set exposes one column, described by the key column's own
                // metadata, so callers read it like a real SELECT of the key.
                MetaInfo p_updatableMeta = MetaInfo.CreateFrom(-1, null, null, columnInfo.GetColumnName(), columnInfo.GetColumnName(), columnInfo) as MetaInfo;
                SqlSelectStatement select = new SqlSelectStatement((Dialect)null);
                select.SetTable(new SqlTable(StringResolver.DecodeString(2L, null, 994154083, 8)));
                SqlCollection<SqlColumn> selectColumns = new SqlCollection<SqlColumn>();
                SqlGeneralColumn column = new SqlGeneralColumn(columnInfo.GetColumnName());
                SqlColumnMeta meta = new SqlColumnMeta(p_updatableMeta);
                meta.OriginalName = columnInfo.GetColumnName();
                column.SetMetadata(meta);
                selectColumns.Add(column);
                select.SetColumns(selectColumns);
                QueryResultSet resultSet = new QueryResultSet(select, (ICoreConnection)_dataConnection, (EvdeFenStatement)null);
                resultSet.SetRows(data);
                resultSet.Initialize();
                return resultSet;
            }
            return null;
        }

        /// <summary>
        /// Selects only the key columns, in table order; with no key columns BuildSelectSqlText
        /// throws.
        /// </summary>
        private SqlParser BuildSelectParser()
        {
            object str;
            object cols = new SqlCollection<SqlColumn>();
            object columns = LoadColumnInfo(CreateMetadata());
            foreach (ColumnInfo info2 in (ColumnInfo[])columns)
            {
                object s = info2.GetColumnName();
                if (info2.GetIsKey())
                {
                    (cols as SqlCollection<SqlColumn>).Add((SqlColumn)new SqlGeneralColumn((string)s, (string)s));
                }
            }
            str = BuildSelectSqlText(cols as SqlCollection<SqlColumn>);
            return SqlParser.Parse((string)str);
        }

        /// <summary>
        /// Throws error 405 unless an UPDATE or DELETE without a SELECT has criteria that name every
        /// key column of its table, which has at least one. Statements with a SELECT, and other
        /// statement types, return without checks.
        /// </summary>
        private static void ValidateStatementCriteria(SqlStatement p_stmt, JavaHashtable<string, ColumnCollection> ic)
        {
            bool flag;
            bool flag2;
            // Missing schemas are treated the same as failing criteria and raise the same 405
            // error.
            if ((p_stmt == null) || (ic == null))
            {
                throw ExceptionHelper.CreateException(405);
            }
            if (p_stmt is SqlUpdateStatement)
            {
                flag = ((SqlUpdateStatement)p_stmt).GetSelect() != null;
            }
            else
            {
                flag = false;
            }
            if (p_stmt is SqlDeleteStatement)
            {
                flag2 = ((SqlDeleteStatement)p_stmt).GetSelect() != null;
            }
            else
            {
                flag2 = false;
            }
            if (flag || flag2)
            {
                return;
            }
            if (!(p_stmt is SqlUpdateStatement) && !(p_stmt is SqlDeleteStatement))
            {
                return;
            }
            // Schemas are keyed by lowercased table name, matching how the other lookups in this
            // class read them.
            ColumnCollection mQ = ic.Get(StringCleaner.ToLower<string>(p_stmt.GetTableName(), '͢', '\u0378'));
            if (p_stmt.GetCriteria() == null)
            {
                throw ExceptionHelper.CreateException(405);
            }
            int num = 0;
            bool flag3 = true;
            JavaArrayList<SqlColumn> criteriaColumns = ColumnCollector.CollectColumns(p_stmt.GetCriteria());
            // Stops at the first key column not named in the criteria. Example: with keys a and b,
            // WHERE a = 1 throws, while WHERE a = 1 AND b = 2 passes.
            for (int j = 0; j < mQ.GetCount(); j++)
            {
                if (mQ.GetIsKey(j))
                {
                    num++;
                    object obj2 = mQ.GetColumnName(j);
                    // Criteria column names are matched to key names case-insensitively.
                    if (!criteriaColumns.Exists(column => string.Equals(column.GetColumnName(), obj2 as string, StringComparison.OrdinalIgnoreCase)))
                    {
                        flag3 = false;
                        break;
                    }
                }
            }
            if ((num == 0) || !flag3)
            {
                throw ExceptionHelper.CreateException(405);
            }
        }

        /// <summary>
        /// Returns without checking when there is no update, no schemas, a SELECT source, or no
        /// schema entry for the table. Otherwise each SET column goes through
        /// EvdeFenStatement.CheckColumnCanUpdate, which may reject it.
        /// </summary>
        private static void CheckUpdateColumns(EvdeFenConnection p_connection, SqlUpdateStatement p_update, JavaHashtable<string, ColumnCollection> ic)
        {
            if ((p_update == null) || (ic == null))
            {
                return;
            }
            if (p_update.GetSelect() != null)
            {
                return;
            }
            ColumnCollection c = ic.Get(StringCleaner.ToLower<string>(p_update.GetTableName(), '˴', 'ˮ'));
            if (c == null)
            {
                return;
            }
            foreach (SqlColumn col in p_update.GetColumns())
            {
                EvdeFenStatement.CheckColumnCanUpdate(p_connection, col, c);
            }
        }

        /// <summary>
        /// Walks the condition tree recursively. Any node that is not a SqlCondition, null
        /// included, counts as a leaf and passes, and every SqlCondition must use p_op. Example: a
        /// = 1 AND (b = 2 OR c = 3) fails for AND.
        /// </summary>
        private static bool IsJoinedOnlyBy(SqlExpression e, SqlLogicalOperator p_op)
        {
            if (!(e is SqlCondition))
            {
                return true;
            }
            SqlCondition condition = (SqlCondition)e;
            if (condition.GetLogicOp() != p_op)
            {
                return false;
            }
            return IsJoinedOnlyBy(condition.GetLeft(), p_op) && IsJoinedOnlyBy(condition.GetRight(), p_op);
        }

        /// <summary>
        /// Every leaf must be a SqlCriteria using p_op; any other leaf, null included, makes the
        /// result false. Example: a = 1 AND b &gt; 2 fails for EQUAL.
        /// </summary>
        private static bool ContainsOnlyComparison(SqlExpression a, ComparisonType p_op)
        {
            if (a is SqlCondition)
            {
                SqlCondition condition = (SqlCondition)a;
                return ContainsOnlyComparison(condition.GetLeft(), p_op) && ContainsOnlyComparison(condition.GetRight(), p_op);
            }
            if (a is SqlCriteria)
            {
                return ((SqlCriteria)a).GetOperator() == p_op;
            }
            return false;
        }

        /// <summary>
        /// True when the criteria are only ANDed equalities, name every required column, and name
        /// no column other than required or optional ones. With no required columns, the shape
        /// check alone decides.
        /// </summary>
        private bool CriteriaCoversKeys(SqlConditionNode p_criteria, SqlCollection<SqlColumn> requiredColumns, SqlCollection<SqlColumn> optionalColumns)
        {
            if (!IsJoinedOnlyBy(p_criteria, SqlLogicalOperator.And))
            {
                return false;
            }
            if (!ContainsOnlyComparison(p_criteria, ComparisonType.EQUAL))
            {
                return false;
            }
            if (requiredColumns.Size() == 0)
            {
                return true;
            }
            object criteriaColumns = ColumnCollector.CollectColumns(p_criteria);
            if (!(criteriaColumns is JavaArrayList<SqlColumn>) || (((JavaArrayList<SqlColumn>)criteriaColumns).Size() == 0))
            {
                return false;
            }
            // Criteria columns are keyed by lowercased name, so a column repeated in the criteria
            // counts once.
            JavaHashtable<string, SqlColumn> jH = new JavaHashtable<string, SqlColumn>();
            foreach (SqlColumn column in (JavaArrayList<SqlColumn>)criteriaColumns)
            {
                jH.Put(StringCleaner.ToLower<string>(column.GetColumnName(), 'ˆ', '˜'), column);
            }
            foreach (SqlColumn column in requiredColumns)
            {
                if (!ShellChannel.ContainsKeyOf<Hashtable, object>(jH, StringCleaner.ToLower<string>(column.GetColumnName(), 'Ģ', 'ĸ'), 229, 247))
                {
                    return false;
                }
            }
            int num = 0;
            foreach (SqlColumn column in optionalColumns)
            {
                if (ShellChannel.ContainsKeyOf<Hashtable, object>(jH, StringCleaner.ToLower<string>(column.GetColumnName(), 'Ȥ', 'Ⱦ'), 935, 949))
                {
                    num++;
                }
            }
            // Example: with required {id} and optional {ver}, WHERE id = 1 AND ver = 2 gives 1 + 1
            // = 2 distinct columns, so true. WHERE id = 1 AND name = 'x' gives 1 + 0, which is not
            // 2, so false.
            return requiredColumns.Size() + num == jH.Size();
        }

        /// <summary>
        /// Keeps, in table order, every key column plus each other column whose name matches one in
        /// mName case-insensitively. With mName null only the keys remain.
        /// </summary>
        private ColumnInfo[] GetTempTableColumns(SqlCollection<SqlColumn> mName, ColumnInfo[] rColumns)
        {
            JavaArrayList<ColumnInfo> arrayList = new JavaArrayList<ColumnInfo>();
            for (int i = 0; i < rColumns.Length; i++)
            {
                ColumnInfo info = rColumns[i];
                if (info.GetIsKey())
                {
                    arrayList.Add(info);
                    continue;
                }
                if (mName == null)
                {
                    continue;
                }
                foreach (SqlColumn column in mName)
                {
                    string name = column.GetColumnName();
                    if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(name, info.GetColumnName()))
                    {
                        arrayList.Add(info);
                        break;
                    }
                }
            }
            return (ColumnInfo[])arrayList.ToArray(typeof(ColumnInfo));
        }

        /// <summary>
        /// Fills c with name-to-position entries and d with leading values shared by all rows. The
        /// extra columns come first, keyed by lowercased name; their evaluated values are converted
        /// to strings, with a fixed string used for non-SqlValue results. The rColumns names
        /// follow, unlowered, at the next positions. Example: extra [status] and rColumns [id] give
        /// c {status: 0, id: 1} and d holding one status value.
        /// </summary>
        private void BuildKeyIndex(
            SqlCollection<SqlColumn> mName,
            ColumnInfo[] rColumns,
            JavaHashtable c,
            JavaVector d)
        {
            int i = 0;
            if (mName != null)
            {
                object converter = _dataConnection.GetServerTypeConverter();
                foreach (SqlColumn column in mName)
                {
                    object obj3 = column.EvaluateValue();
                    string e = (obj3 is SqlValue)
                        ? ((CoreTypeConverter)converter).ConvertToString(((SqlValue)obj3).GetOriginalValue())
                        : MelmeTro.core.ConnectionOption.DecodeString(4, 1116016129, 7);
                    c.Put(StringCleaner.ToLower<string>(column.GetColumnName(), '͚', '̀'), (object)i++);
                    ValueResultSet.AddToList<object, ArrayList>(d, e, 113, 64);
                }
            }
            if (rColumns != null)
            {
                for (int j = 0; j < rColumns.Length; j++)
                {
                    c.Put(rColumns[j].GetColumnName(), (object)i++);
                }
            }
        }

        /// <summary>
        /// Returns the statement's columns whose names match no column in p_tableCols, ignoring
        /// case, in their original order. It returns null instead of an empty collection, and null
        /// when p_selColumns is null.
        /// </summary>
        private SqlCollection<SqlColumn> GetExtraColumns(SqlCollection<SqlColumn> p_selColumns,
                                            ColumnInfo[] p_tableCols)
        {
            SqlCollection<SqlColumn> columns;
            if (p_selColumns == null)
            {
                columns = null;
            }
            else
            {
                columns = new SqlCollection<SqlColumn>();
                foreach (SqlColumn column in p_selColumns)
                {
                    string p_selColumnName = column.GetColumnName();
                    bool found = false;
                    foreach (ColumnInfo p_tableColumnInfo in p_tableCols)
                    {
                        found = MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(p_selColumnName, p_tableColumnInfo.GetColumnName());
                        if (found)
                        {
                            break;
                        }
                    }
                    if (!found)
                    {
                        columns.Add(column);
                    }
                }
                if (columns.Size() == 0)
                {
                    columns = null;
                }
            }
            return columns;
        }

        /// <summary>
        /// Stages the selected key rows in the connection's bulk rows table, then acts on the row
        /// count. Zero rows give an empty result and run nothing. One row drops the staging table
        /// and falls back to UpdateRows, passing that row's values as the cache. More rows run the
        /// generated temp-table statement.
        /// </summary>
        private IResultSet UpdateInBulk(IResultSet rowsToInsert)
        {
            object resultSet;
            object bulk = _dataConnection.GetBulkRowsTable();
            try
            {
                ColumnInfo[] tableCols = (ColumnInfo[])rowsToInsert.GetMetadata();
                SqlCollection<SqlColumn> selCols = GetExtraColumns(GetQuery().GetStatement().GetColumns(), tableCols);
                // The staging table holds the key columns and the extra SET columns of the target
                // table, as read from the connection's column list.
                ColumnInfo[] pkCols = GetTempTableColumns(selCols,
                                   _dataConnection.GetColumns(_table.GetCatalog(),
                                       _table.GetSchema(), _table.GetName()));
                ((App.Messaging.BulkRowsTable)bulk).CreateTable(_table, pkCols);
                object converter = _dataConnection.GetServerTypeConverter();
                JavaHashtable tableKeyHashtable = new JavaHashtable();
                JavaVector valCols = new JavaVector();
                BuildKeyIndex(selCols, tableCols, tableKeyHashtable, valCols);
                JavaArrayList<object> vals = new JavaArrayList<object>();
                int valsCount = 0;
                while (rowsToInsert.Next())
                {
                    vals.Clear();
                    MIRORELItem bulkRow = MelmeTroUtil.GetEmptyItem() as MIRORELItem;
                    bulkRow.UseVectorItem(true);
                    // Each row starts from a copy of the shared extra values and appends its own
                    // converted values, so positions line up with tableKeyHashtable.
                    JavaVector vals2 = (JavaVector)StringHelpers.CloneList<ArrayList>(valCols, 413, 400);
                    for (int i = 0; i < rowsToInsert.GetColumnCount(); i++)
                    {
                        object val = rowsToInsert.GetValue(i);
                        // Raw values are kept as well, because the one-row fallback needs them
                        // unconverted as parameter values.
                        vals.Add(val);
                        string text = ((CoreTypeConverter)converter).ConvertToString(val);
                        ValueResultSet.AddToList<object, ArrayList>(vals2, text, 903, 950);
                    }
                    bulkRow.SetKeyIndex(tableKeyHashtable);
                    bulkRow.SetValues(vals2);
                    ((App.Messaging.BulkRowsTable)bulk).InsertRow(_table, bulkRow);
                    valsCount++;
                }
                if (valsCount == 0)
                {
                    resultSet = new UpdateResultSet(0);
                }
                else if (valsCount == 1)
                {
                    ((App.Messaging.BulkRowsTable)bulk).DropTable(_table);
                    resultSet = UpdateRows(rowsToInsert, vals);
                }
                else
                {
                    // The temporary table statement is built from the extra columns and the
                    // selected key-row metadata.
                    string cmd = BuildCreateTempTableSql(selCols, tableCols);
                    // A batch option is set for the last results before the generated statement
                    // runs.
                    PrepareLastResults(GetNewBatchOption(ResponseParser.DecodeStringFromTable(6, 851967159, 'º')));
                    resultSet = ExecuteParsedQuery(SqlParser.Parse(cmd), (QueryParameterCollection)null);
                }
            }
            finally
            {
                ((App.Messaging.BulkRowsTable)bulk).DropTable(_table);
                ((App.Messaging.BulkRowsTable)bulk).Close();
            }
            return (IResultSet)resultSet;
        }

        /// <summary>
        /// Builds the update text once, then runs one parameterized statement per row and sums the
        /// affected counts into an UpdateResultSet. A cached row from UpdateInBulk goes first,
        /// followed by any rows still readable from p_rowsToUpdate.
        /// </summary>
        private IResultSet UpdateRows(IResultSet p_rowsToUpdate, JavaArrayList<object> bValsCache)
        {
            ColumnInfo[] tableCols = (ColumnInfo[])p_rowsToUpdate.GetMetadata();
            SqlCollection<SqlColumn> selCols = GetExtraColumns(GetQuery().GetStatement().GetColumns(), tableCols);
            string update1 = BuildUpdateSqlText(selCols);
            int rowsAffected = 0;
            QueryParameterCollection parCols = _commandParameters;
            JavaArrayList<object[]> cmds = new JavaArrayList<object[]>();
            if (bValsCache != null && bValsCache.Size() > 0)
            {
                cmds.Add(bValsCache.ToArray());
            }
            while (p_rowsToUpdate.Next())
            {
                object[] vals = new object[tableCols.Length];
                for (int i = 0; i < tableCols.Length; i++)
                {
                    vals[i] = p_rowsToUpdate.GetValue(i);
                }
                cmds.Add(vals);
            }
            // Each statement gets a fresh parameter list that starts with copies of the original
            // command parameters, so their existing references stay valid.
            for (int row = 0; row < cmds.Size(); row++)
            {
                ByteBuffer builder = new ByteBuffer(update1);
                builder.Append(ReturnValueCommand.DecodeTableEntry(1079455842, 6, 6, 11L));
                QueryParameterCollection pars = new QueryParameterCollection();
                // Generated parameter names are numbers starting one past the count of existing
                // parameters. Example: with 2 command parameters, the first non-null value becomes
                // parameter 3.
                int col = parCols.Size() + 1;
                foreach (QueryParameter parameter in parCols)
                {
                    pars.Add(parameter);
                }
                object[] rowcmd = cmds.Get(row);
                for (int i2 = 0; i2 < p_rowsToUpdate.GetColumnCount(); i2++)
                {
                    object val = rowcmd[i2];
                    // Conditions after the first are joined by a separator fragment.
                    if (i2 > 0)
                    {
                        builder.Append(ResponseParser.DecodeStringAlternate(5, 333520876, '\u0085'));
                    }
                    builder.Append(MelmeTro.Formatters.toitalic.Ⴃ(991545752, 'l', 2)).Append(tableCols[i2].GetColumnName()).Append(StringResolver.DecodeString(15L, null, 994157582, 3));
                    // A null value gets a fixed fragment and no parameter, so nulls do not use up
                    // a parameter number.
                    if (val == null)
                    {
                        builder.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.sqlite3_file), 3, 1094178762));
                        continue;
                    }
                    // Example: for row (7, null, 9) with no command parameters, 7 becomes
                    // parameter 1 and 9 becomes parameter 2.
                    string pname = (col++).ToString();
                    // Each parameter takes its data type from the matching selected column, so
                    // values bind with the key column's type.
                    QueryParameter par = new QueryParameter(pname, tableCols[i2].GetDataType(), val);
                    pars.Add(par);
                    builder.Append(ResponseParser.DecodeStringAlternate(1, 333513746, '\u00AD')).Append(QueryPreparationStatement.ConcatenateValues<string, string>(nsoftware.IPWorks.ECertMgr.Ⴍ(8, 6, 675265712), pname, 829, 811));
                }
                object update2 = ValueConverter.GetValueOr<object>(builder, 507, 'ǌ');
                IResultSet initialResult = null;
                try
                {
                    initialResult = (IResultSet)ExecuteParsedQuery(SqlParser.Parse(update2 as string), pars);
                    rowsAffected += initialResult.GetRowsAffected();
                }
                finally
                {
                    // Each per-row result is closed even when execution throws, and the exception
                    // then stops the remaining rows.
                    if (initialResult != null)
                    {
                        initialResult.Close();
                    }
                }
            }
            object resultSet = new UpdateResultSet(rowsAffected);
            return (IResultSet)resultSet;
        }

        /// <summary>
        /// Runs once, before the type is first used; it registers the resource resolver and then
        /// assigns ExtraInfoKey.
        /// </summary>
        static SqlQueryExecutor()
        {
            QueryNormalizer2.RegisterResourceResolver();
            ExtraInfoKey = MelmeTro.Formatters.toitalic.Ⴃ(991557893, '\u009B', 3);
        }
    }
}
