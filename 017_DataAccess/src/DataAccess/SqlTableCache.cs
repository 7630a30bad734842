/*
 * Keeps an eleven-column cache table: it creates and drops the table, reads one stored row by key,
 * inserts rows, and updates rows. The static Columns array is built once in the static
 * constructor. It fixes the column order that Begin, Apply, Revert, Replicate and ReadField all
 * depend on. Bind returns a new instance that holds the connection, data access, table and cache
 * options. Begin, Finish, Replicate, Apply and Revert must run on that returned instance, because
 * access and table are set nowhere else. Begin creates the table before rows are written, and
 * Finish drops it.
 */
using System;

using EvdeFen.Sql;

using nsoftware.IPWorks;

using MelmeTro.core;

namespace DataAccess {
    sealed class SqlTableCache : UpgradeStep {

        /// <summary>
        /// Shared by every instance and assigned once, at the end of the static constructor. Column
        /// order matters: Apply and Revert number their parameters by position, and Revert uses
        /// element 0 as the row key.
        /// </summary>
        protected internal static ColumnInfo[] Columns;
        /// <summary>
        /// Set only by Bind. On an instance that did not come from Bind this stays null, and any
        /// method that queries through it fails.
        /// </summary>
        private IDataAccess access;
        private SqlTable table;
        /// <summary>
        /// The initializer gives each instance its own session state, so connections and options
        /// set by Bind are never shared between bound instances.
        /// </summary>
        private CacheSession.SessionState state = new CacheSession.SessionState();

        /// <summary>
        /// Depends only on the type of the manager's first step, not on which instance is asked, so
        /// every instance gives the same answer.
        /// </summary>
        public override bool IsCurrent() {
            return (StatusTableUpgradeManager.GetFirstStep() is SqlTableCache);
        }

        public override bool ColumnsMatch(ColumnInfo[] cols) {
            return ColumnsEqual(Columns, cols);
        }

        /// <summary>
        /// Leaves this instance untouched and returns a new one, so one unbound instance can
        /// produce any number of independently bound steps.
        /// </summary>
        public override UpgradeStep Bind(EvdeFenConnection conn, IDataAccess access, SqlTable table, CacheOptions cacheOptions){
            SqlTableCache tbl = new SqlTableCache();
            tbl.state.Connection = conn;
            tbl.access = access;
            tbl.table = table;
            tbl.state.CacheOptions = cacheOptions;
            return tbl;
        }

        public override void Begin()
        {
            // Builds one definition per entry of Columns, in array order, so the created table has
            // its columns in the order that Apply and Revert number their parameters.
            SqlCollection<SqlColumnDefinition> columnDefinitions = new SqlCollection<SqlColumnDefinition>();
            foreach (var Column in Columns) {
                columnDefinitions.Add(DataAccessHelper.CreateColumnDefinition(Column));
            }

            var statement = new SqlCreateTableStatement((Dialect)null);
            statement.SetColumnDefinition(columnDefinitions);
            statement.SetTable(table);

            string sql = SqlBuilder.CreateBuilder(DaemonDataSourceFactory.ResolveName('Ä', 1, 1485131744, typeof(Community.CsharpSqlite.Sqlite3.dxWrite))).Build(statement);


            IResultSet rset = null;
            try
            {
                // The statement runs with no parameters. The result set is closed in the finally
                // block, and any exception from Close is discarded. A failed close therefore
                // neither replaces an exception from ExecuteQuery nor makes the step fail.
                rset = access.ExecuteQuery(new SQLQuery(SqlParser.Parse(sql), 1), null, 0);
            }
            finally
            {
                if (rset != null)
                {
                    try
                    {
                        rset.Close();
                    }
                    catch (Exception exc)
                    {
                    }
                }
            }
        }

        public override void Finish()
        {
            // Uses the bound access and table, so it must be called on the instance returned by
            // Bind.
            App.Messaging.TableHelper.DropTable(access, table);
        }

        public override ExpressionContext Replicate(SqlReplicateStatement query, string searched, string next) {
            // The query text is a formatted template filled with a key built from all of Columns
            // and the table's full name.
            string sql = Utilities.FormatString(ConnectionOption.DecodeString(15, 1116040296, 2),
                                      new string[] { BuildColumnKey(Columns), table.GetFullName() }
                                      );

            // The lookup key combines the statement key with searched and next, so the same
            // statement with different searched or next values reads a different row.
            string key = CacheLoader.BuildCacheKey(GetStatementKey(query), searched, next);
            QueryParameterCollection parameters = new QueryParameterCollection();
            parameters.Add(new QueryParameter(ResponseParser.DecodeStringFromTable(7, 851939183, '\u0087'), 16, key));

            // Any result that is not an object array, including null, makes the method return null
            // instead of building a context.
            object[] values = QueryValues(access, sql, parameters) as object[];
            if (values == null) {
                return null;
            }

            // The values are paired with the static Columns, and the context records both this
            // step and the originating query, so later calls can reach them.
            ExpressionContext results = new ExpressionContext(Columns, values);
            results.SetNegatedCondition(this);
            results.SetReplicateStatement(query);
            return results;
        }

        /// <summary>
        /// Builds an insert that sets every column to a numbered parameter. Each value is resolved
        /// from data by column name, so data must supply all eleven names.
        /// </summary>
        public override void Apply(ExpressionContext data) {
            SqlCollection<SqlColumn> columns = new SqlCollection<SqlColumn>();
            QueryParameterCollection parameters = new QueryParameterCollection();
            for (int i = 0; i < Columns.Length; i++) {
                ColumnInfo column = Columns[i];
                // Parameter numbers start at i + 1, so the eleven columns use numbers 1 through 11
                // in Columns order. The placeholder in the column list and the parameter name
                // below are built with the same number, which keeps them paired.
                columns.Add(new SqlGeneralColumn(column.GetColumnName(), new SqlValueExpression(SQLBrokerSettingsBuilder.Concat2<object, object>(ResponseParser.DecodeStringAlternate(7, 333518376, '/'), i + 1, 'ǜ', 398))));
                parameters.Add(new QueryParameter(SQLBrokerSettingsBuilder.Concat2<object, object>(ResponseParser.DecodeStringFromTable(5, 851964414, '\u0091'), i + 1, '͛', 777), column.GetDataType(), data.ResolveValue(column.GetColumnName())));
            }

            SqlBuilder builder = SqlBuilder.CreateBuilder();
            // The SQLite build options are set on this builder before Build is called. Begin uses
            // a different builder instead.
            builder.SetBuildOptions(RebuildOptions.SQLite);
            SqlInsertStatement statement = new SqlInsertStatement((Dialect)null);
            statement.SetTable(table);
            statement.SetColumns(columns);

            IResultSet rset = null;
            try
            {
                SQLQuery sqlQuery = new SQLQuery(SqlParser.Parse(builder.Build(statement)), 1);
                rset = access.ExecuteQuery(sqlQuery, parameters, 0);
            }
            finally
            {
                if (rset != null)
                {
                    try
                    {
                        rset.Close();
                    }
                    catch (Exception exc)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Builds an update that sets all eleven columns and selects the row whose first column
        /// equals that column's value taken from data.
        /// </summary>
        public override void Revert(ExpressionContext data) {
            SqlCollection<SqlColumn> columns = new SqlCollection<SqlColumn>();
            QueryParameterCollection parameters = new QueryParameterCollection();
            // Numbers the SET parameters exactly as Apply does: 1 through 11 for the eleven
            // columns.
            for (int i = 0; i < Columns.Length; i++) {
                ColumnInfo column = Columns[i];
                columns.Add(new SqlGeneralColumn(column.GetColumnName(), new SqlValueExpression(SQLBrokerSettingsBuilder.Concat2<object, object>(ResponseParser.DecodeStringAlternate(5, 333518378, '\u0089'), i + 1, 'Ǆ', 406))));
                parameters.Add(new QueryParameter(SQLBrokerSettingsBuilder.Concat2<object, object>(ResponseParser.DecodeStringFromTable(6, 851964413, '¹'), i + 1, 'ǩ', 443), column.GetDataType(), data.ResolveValue(column.GetColumnName())));
            }

            ColumnInfo keyColumn = Columns[0];
            // Size() is 11 after the loop, so the key placeholder is numbered 12.
            SqlCriteria criteria = new SqlCriteria(new SqlGeneralColumn(keyColumn.GetColumnName()), ComparisonType.EQUAL, new SqlValueExpression(SQLBrokerSettingsBuilder.Concat2<object, object>(ResponseParser.DecodeStringAlternate(0, 333518383, '\u0001'), parameters.Size() + 1, '÷', 165)));
            // Size() is evaluated before Add runs, so it is still 11 here and this parameter is
            // also numbered 12, matching the criteria. The key value is resolved again from data,
            // so the row is found by the same first-column value it is given.
            parameters.Add(new QueryParameter(SQLBrokerSettingsBuilder.Concat2<object, object>(ResponseParser.DecodeStringFromTable(1, 851964410, 'ó'), parameters.Size() + 1, '\u001F', 77), keyColumn.GetDataType(), data.ResolveValue(keyColumn.GetColumnName())));

            SqlBuilder builder = SqlBuilder.CreateBuilder();
            builder.SetBuildOptions(RebuildOptions.SQLite);
            SqlUpdateStatement statement = new SqlUpdateStatement((Dialect)null);
            statement.SetTable(table);
            statement.SetColumns(columns);
            statement.AddCondition(criteria);

            IResultSet rset = null;
            try
            {
                SQLQuery sqlQuery = new SQLQuery(SqlParser.Parse(builder.Build(statement)), 1);
                rset = access.ExecuteQuery(sqlQuery, parameters, 0);
            }
            finally
            {
                if (rset != null)
                {
                    try
                    {
                        rset.Close();
                    }
                    catch (Exception exc)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Returns the row value at a fixed position chosen by matching the name against eleven
        /// names in turn. Positions run from 0 to 10, so row.Values must hold at least as many
        /// entries as the matched position needs. A name that matches none of them throws.
        /// </summary>
        public override object ReadField(string columnName, ExpressionContext row) {
            object value;
            if (SmpSessionTable.KeysEqual<string, string>(columnName, ECertMgr.Ⴍ(6, 4, 675263643), 'æ', '\u0088')) {
                value = row.Values[0];
            } else if (SmpSessionTable.KeysEqual<string, string>(columnName, ResponseParser.DecodeStringFromTable(1, 851942325, '6'), 'ʌ', 'ˢ')) {
                value = row.Values[1];
            } else if (SmpSessionTable.KeysEqual<string, string>(columnName, StringResolver.DecodeString(8L, null, 994173676, 1), 'Ƃ', 'Ǭ')) {
                value = row.Values[2];
            } else if (SmpSessionTable.KeysEqual<string, string>(columnName, ConnectionOption.DecodeString(12, 1116035814, 2), '͗', '̹')) {
                value = row.Values[3];
            } else if (SmpSessionTable.KeysEqual<string, string>(columnName, ReturnValueCommand.DecodeTableEntry(1079446853, 28, 1, 7L), 'ɮ', 'Ȁ')) {
                value = row.Values[4];
            } else if (SmpSessionTable.KeysEqual<string, string>(columnName, MIMEPart.Ⴃ(null, 1, 'o', 278972607), 'ˏ', 'ʡ')) {
                value = row.Values[5];
            } else if (SmpSessionTable.KeysEqual<string, string>(columnName, ReturnValueCommand.DecodeTableEntry(1079449468, 8, 7, 2L), '±', 'ß')) {
                value = row.Values[6];
            } else if (SmpSessionTable.KeysEqual<string, string>(columnName, ECertMgr.Ⴍ(13, 4, 675276150), 'ϩ', '·')) {
                value = row.Values[7];
            } else if (SmpSessionTable.KeysEqual<string, string>(columnName, ConnectionOption.DecodeString(10, 1116035857, 7), '͚', '̴')) {
                value = row.Values[8];
            } else if (SmpSessionTable.KeysEqual<string, string>(columnName, MIMEPart.Ⴃ(null, 0, 'ý', 278965451), 'Û', 'µ')) {
                value = row.Values[9];
            } else if (columnName.Equals(MIMEPart.Ⴃ(null, 0, '×', 278972582))) {
                value = row.Values[10];
            } else {
                throw new Exception(MIMEPart.Ⴃ(null, 0, 'J', 278984116));
            }

            return value;
        }

        /// <summary>
        /// Prefers an explicit key found in the statement's options. Otherwise it hashes a clone
        /// with its options emptied, so the passed query is never modified and statements that
        /// differ only in options hash the same.
        /// </summary>
        private static string GetStatementKey(SqlReplicateStatement query) {
            string key = CacheLoader.ExtractOptionValue(query.GetOptions());
            if (key == null) {
                SqlReplicateStatement copy = (SqlReplicateStatement)query.Clone();
                copy.SetOptions(new SqlCollection<SqlCacheOption>());
                key = CacheLoader.ComputeStatementHash(copy);
            }
            return key;
        }

        /// <summary>
        /// Registers the resolver before any column is built. The array is filled in a local and
        /// assigned to Columns only when complete, and the type initializer finishes before other
        /// code can read Columns, so it is never seen partly filled.
        /// </summary>
        static SqlTableCache() {
            QueryNormalizer2.RegisterResourceResolver();

            // Each entry gets its position (1 to 11) as its first argument. The entries differ in
            // names and numeric arguments, while the boolean and trailing null arguments are the
            // same for all eleven.
            ColumnInfo[] columns = new ColumnInfo[11];
            columns[0] = new ColumnInfo(1, ResponseParser.DecodeStringAlternate(5, 333513047, ' '), ResponseParser.DecodeStringAlternate(2, 333513040, '_'), ResponseParser.DecodeStringAlternate(0, 333513042, '\u0093'), ResponseParser.DecodeStringAlternate(0, 333513042, 'Ó'), ECertMgr.Ⴍ(4, 3, 675263644), null, 16, 255, -1, -1, false, false, false, true, true, false, false, null, null, null);
            columns[1] = new ColumnInfo(2, ResponseParser.DecodeStringAlternate(0, 333513042, '\u008E'), ResponseParser.DecodeStringAlternate(1, 333513043, '¼'), ResponseParser.DecodeStringAlternate(6, 333513044, '\u0005'), ResponseParser.DecodeStringAlternate(3, 333513041, 'é'), ResponseParser.DecodeStringFromTable(6, 851942322, '\u0081'), null, 16, 255, -1, -1, false, false, false, true, true, false, false, null, null, null);
            columns[2] = new ColumnInfo(3, ResponseParser.DecodeStringAlternate(1, 333513043, 'Å'), ResponseParser.DecodeStringAlternate(2, 333513040, '\u0089'), ResponseParser.DecodeStringAlternate(2, 333513040, '-'), ResponseParser.DecodeStringAlternate(1, 333513043, 'w'), StringResolver.DecodeString(7L, null, 994173669, 8), null, 16, 4000, -1, -1, false, false, false, true, true, false, false, null, null, null);
            columns[3] = new ColumnInfo(4, ResponseParser.DecodeStringAlternate(3, 333513041, 'V'), ResponseParser.DecodeStringAlternate(1, 333513043, 'ê'), ResponseParser.DecodeStringAlternate(8, 333513050, '*'), ResponseParser.DecodeStringAlternate(4, 333513046, 'Ò'), ConnectionOption.DecodeString(14, 1116035811, 7), null, 16, 4000, -1, -1, false, false, false, true, true, false, false, null, null, null);
            columns[4] = new ColumnInfo(5, ResponseParser.DecodeStringAlternate(0, 333513042, '\u009B'), ResponseParser.DecodeStringAlternate(4, 333513046, '\u0003'), ResponseParser.DecodeStringAlternate(1, 333513043, 'è'), ResponseParser.DecodeStringAlternate(6, 333513044, '!'), ReturnValueCommand.DecodeTableEntry(1079446852, 1, 0, 10L), null, 16, 4000, -1, -1, false, false, false, true, true, false, false, null, null, null);
            columns[5] = new ColumnInfo(6, ResponseParser.DecodeStringAlternate(1, 333513043, '$'), ResponseParser.DecodeStringAlternate(4, 333513046, '('), ResponseParser.DecodeStringAlternate(7, 333513045, 'Ý'), ResponseParser.DecodeStringAlternate(7, 333513045, '\u001C'), MIMEPart.Ⴃ(null, 8, 'p', 278972598), null, 6, 20, -1, -1, false, false, false, true, true, false, false, null, null, null);
            columns[6] = new ColumnInfo(7, ResponseParser.DecodeStringAlternate(5, 333513047, 'î'), ResponseParser.DecodeStringAlternate(8, 333513050, 'é'), ResponseParser.DecodeStringAlternate(6, 333513044, 'g'), ResponseParser.DecodeStringAlternate(2, 333513040, 'Ë'), ReturnValueCommand.DecodeTableEntry(1079449471, 17, 4, 8L), null, 6, 20, -1, -1, false, false, false, true, true, false, false, null, null, null);
            columns[7] = new ColumnInfo(8, ResponseParser.DecodeStringAlternate(0, 333513042, 'É'), ResponseParser.DecodeStringAlternate(4, 333513046, '\u0086'), ResponseParser.DecodeStringAlternate(2, 333513040, '?'), ResponseParser.DecodeStringAlternate(3, 333513041, 'Z'), ECertMgr.Ⴍ(0, 4, 675276150), null, 16, 1, -1, -1, false, false, false, true, true, false, false, null, null, null);
            columns[8] = new ColumnInfo(9, ResponseParser.DecodeStringAlternate(4, 333513046, 'Û'), ResponseParser.DecodeStringAlternate(7, 333513045, '1'), ResponseParser.DecodeStringAlternate(1, 333513043, '\u0098'), ResponseParser.DecodeStringAlternate(6, 333513044, '"'), ConnectionOption.DecodeString(10, 1116035860, 2), null, 16, 4000, -1, -1, false, false, false, true, true, false, false, null, null, null);
            columns[9] = new ColumnInfo(10, ResponseParser.DecodeStringAlternate(6, 333513044, 'é'), ResponseParser.DecodeStringAlternate(4, 333513046, 'g'), ResponseParser.DecodeStringAlternate(6, 333513044, '\u0086'), ResponseParser.DecodeStringAlternate(0, 333513042, 'u'), MIMEPart.Ⴃ(null, 4, 'i', 278965455), null, 11, 11, 10, 0, false, false, false, true, true, false, false, null, null, null);
            columns[10] = new ColumnInfo(11, ResponseParser.DecodeStringAlternate(3, 333513041, '{'), ResponseParser.DecodeStringAlternate(4, 333513046, '$'), ResponseParser.DecodeStringAlternate(0, 333513042, 'Z'), ResponseParser.DecodeStringAlternate(0, 333513042, '¡'), MIMEPart.Ⴃ(null, 4, '\u009D', 278972578), null, 16, 4000, -1, -1, false, false, false, true, true, false, false, null, null, null);
            Columns = columns;
        }
    }
}
