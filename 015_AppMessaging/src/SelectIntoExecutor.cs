using System;
using EvdeFen.Sql;

namespace App.Messaging
{
    /// <summary>
    /// Exports the query result set to an external data source.
    /// </summary>
    internal sealed class SelectIntoExecutor : SelectExecutor
    {
        /// <summary>
        /// A table to be exported.
        /// </summary>
        private SqlTable targetTable;

        /// <summary>
        /// A database name that exports to.
        /// </summary>
        private string targetDatabase;

        /// <summary>
        /// A data source that exports to.
        /// </summary>
        private string targetServerType;

        /// <summary>
        /// A database name that exports to in the external data source.
        /// </summary>
        private string targetConnectionString;

        /// <summary>
        /// Performs predefined processing before updating.
        /// </summary>
        protected internal override void ApplyDefaults()
        {
            SqlSelectIntoStatement selectInto = base.Query.GetSelectInto();
            this.targetTable = selectInto.GetSelectIntoTable();
            this.targetDatabase = selectInto.GetSelectIntoDatabase();
            string text = this.targetDatabase;
            SqlTable sqlTable = this.targetTable;
            // The export target is taken from the first non-empty value among the database,
            // catalog, schema and table name.
            if (StringUtil.IsNullOrEmpty(text))
            {
                text = sqlTable.GetCatalog();
            }
            if (StringUtil.IsNullOrEmpty(text))
            {
                text = sqlTable.GetSchema();
            }
            if (StringUtil.IsNullOrEmpty(text))
            {
                text = sqlTable.GetName();
            }
            // Only a value containing "://" sets an export target; without one this runs as a
            // plain select.
            string[] array = this.ParseDatabaseUrl(text);
            if (array != null && array.Length == 2)
            {
                this.targetServerType = array[0];
                this.targetConnectionString = array[1];
            }
            // For export, the select part is rebuilt as standalone SQL in the configured dialect,
            // or in Sqlite when none is set, and replaces the query.
            if (!StringUtil.IsNullOrEmpty(this.targetServerType))
            {
                object configAsObject = DataAccessRegistry.AppConfig.GetConfigAsObject(DbOptions.Dialect);
                if (configAsObject == null)
                {
                    base.Query = SqlParser.Parse(SqlBuilder.CreateBuilder("Sqlite").Build(selectInto.GetSelectStatement()));
                }
                else
                {
                    if (configAsObject is Dialect)
                    {
                        base.Query = SqlParser.Parse(SqlBuilder.CreateBuilder((Dialect)configAsObject).Build(selectInto.GetSelectStatement()), (Dialect)configAsObject);
                    }
                    else
                    {
                        base.Query = SqlParser.Parse(SqlBuilder.CreateBuilder((string)configAsObject).Build(selectInto.GetSelectStatement()));
                    }
                }
            }
            base.ApplyDefaults();
        }

        /// <summary>
        /// Performs the actual query execution.
        /// </summary>
        /// <returns>
        /// The results of the query.
        /// </returns>
        protected internal override IResultSet ExecuteCore()
        {
            IResultSet resultSet = base.ExecuteCore();
            // Without an export target, the select result is returned unchanged.
            if (StringUtil.IsNullOrEmpty(this.targetServerType))
            {
                return resultSet;
            }
            IDataAccess dataAccess = null;
            try
            {
                dataAccess = SelectIntoExecutor.CreateExportDataAccess(this.targetServerType, this.targetConnectionString);
                dataAccess.Connect();
                ColumnInfo[] metadata = resultSet.GetMetadata();
                // The target table is created first from the result's column metadata, and the
                // insert is prepared once and run per row.
                SqlParser sqlParser = SqlParser.Parse(SelectIntoExecutor.BuildCreateTableSql(this.targetTable, metadata));
                dataAccess.ExecuteQuery(new SQLQuery(sqlParser, 1, (string)null, (string)null), null, 0).Close();
                SQLQuery query = new SQLQuery(SqlParser.Parse(SelectIntoExecutor.BuildInsertSql(this.targetTable, metadata)), 1, (string)null, (string)null);
                dataAccess.PrepareQuery(query);
                QueryParameterCollection queryParameterCollection = SelectIntoExecutor.CreateParameters(metadata);
                int num = 0;
                while (resultSet.Next())
                {
                    // Parameters follow metadata order, so parameter i is filled with result
                    // column i.
                    for (int i = 0; i < queryParameterCollection.Size(); i++)
                    {
                        queryParameterCollection.Get(i).SetValue(resultSet.GetValue(i));
                    }
                    IResultSet resultSet2 = dataAccess.ExecuteQuery(query, queryParameterCollection, 0);
                    // The affected counts are summed across all row inserts. For example, 3 rows
                    // each reporting 1 give a result of 3.
                    num += resultSet2.GetRowsAffected();
                    resultSet2.Close();
                }
                return new AffectedRowsResultSet(num);
            }
            finally
            {
                // The source result is closed and the export connection released whether the export succeeds or throws.
                try
                {
                    resultSet.Close();
                }
                finally
                {
                    if (dataAccess != null)
                    {
                        dataAccess.Disconnect();
                    }
                }
            }
        }

        /// <summary>
        /// Converts to SQL based on the passed metadata.
        /// </summary>
        /// <param name="e">A table to be exported.</param>
        /// <param name="k">Metadata of the result set.</param>
        /// <returns>
        /// A SQL statement.
        /// </returns>
        private static string BuildCreateTableSql(SqlTable e, ColumnInfo[] k)
        {
            SqlBuilder sqlBuilder = SqlBuilder.CreateBuilder();
            sqlBuilder.SetCreateStatement(new SqlCreateTableStatement((Dialect)null));
            sqlBuilder.SetTable(e);
            SqlCollection<SqlColumnDefinition> sqlCollection = new SqlCollection<SqlColumnDefinition>();
            for (int i = 0; i < k.Length; i++)
            {
                ColumnInfo columnInfo = k[i];
                SqlColumnDefinition sqlColumnDefinition = new SqlColumnDefinition();
                sqlColumnDefinition.ColumnName = columnInfo.GetColumnAlias();
                // Size and scale are passed as text, for example 10 becomes "10".
                sqlColumnDefinition.ColumnSize = columnInfo.GetColumnSize() + "";
                sqlColumnDefinition.Scale = columnInfo.GetScale() + "";
                sqlColumnDefinition.DataType = SelectIntoExecutor.ToColumnTypeName(columnInfo.GetDataType());
                sqlColumnDefinition.IsKey = columnInfo.GetIsKey();
                sqlCollection.Add(sqlColumnDefinition);
            }
            sqlBuilder.SetCreateColumns(sqlCollection);
            return sqlBuilder.Build();
        }

        /// <summary>
        /// Converts column type.
        /// </summary>
        /// <param name="e">Value of a SqlDataType.</param>
        /// <returns>
        /// Column type.
        /// </returns>
        private static string ToColumnTypeName(int e)
        {
            switch (e)
            {
                case 1:
                    return "BINARY";
                case 3:
                    return "BIT";
                case 5:
                    return "DATE";
                case 6:
                    return "TIMESTAMP";
                case 7:
                    return "DECIMAL";
                case 8:
                    return "DOUBLE";
                case 10:
                    return "SMALLINT";
                case 11:
                    return "INT";
                case 12:
                    return "BIGINT";
                case 15:
                    return "FLOAT";
                case 16:
                    return "VARCHAR";
                case 17:
                    return "TIME";
            }
            // Any type not listed is created as VARCHAR.
            return "VARCHAR";
        }

        /// <summary>
        /// Converts to SQL based on the passed metadata.
        /// </summary>
        /// <param name="e">A table to be exported.</param>
        /// <param name="k">Metadata of the result set.</param>
        /// <returns>
        /// A SQL statement.
        /// </returns>
        private static string BuildInsertSql(SqlTable e, ColumnInfo[] k)
        {
            SqlBuilder sqlBuilder = SqlBuilder.CreateBuilder();
            sqlBuilder.SetStatement(new SqlInsertStatement((Dialect)null));
            sqlBuilder.SetTable(e);
            SqlCollection<SqlColumn> sqlCollection = new SqlCollection<SqlColumn>();
            for (int i = 0; i < k.Length; i++)
            {
                ColumnInfo columnInfo = k[i];
                // One "?" placeholder per column, in metadata order, matching CreateParameters.
                sqlCollection.Add(new SqlGeneralColumn(columnInfo.GetColumnAlias(), new SqlValueExpression("?")));
            }
            sqlBuilder.SetColumns(sqlCollection);
            sqlBuilder.SetValues(sqlCollection);
            return sqlBuilder.Build();
        }

        /// <summary>
        /// Convert to SqlParameter based on the passed metadata.
        /// </summary>
        /// <param name="e">Metadata of the result set.</param>
        /// <returns>
        /// A SqlParameter.
        /// </returns>
        private static QueryParameterCollection CreateParameters(ColumnInfo[] e)
        {
            QueryParameterCollection queryParameterCollection = new QueryParameterCollection();
            for (int i = 0; i < e.Length; i++)
            {
                ColumnInfo columnInfo = e[i];
                queryParameterCollection.Add(new QueryParameter(columnInfo.GetColumnAlias(), columnInfo.GetDataType(), null));
            }
            return queryParameterCollection;
        }

        /// <summary>
        /// Creates an instance of the data connection to export. 
        /// </summary>
        /// <param name="e">The server type.</param>
        /// <param name="k">The connection string.</param>
        /// <returns>
        /// The data connection.
        /// </returns>
        private static IDataAccess CreateExportDataAccess(string e, string k)
        {
            PooledConnection pjs = new PooledConnection("Data Export Provider");
            // The whole connection string is also kept under "_connection" besides its parsed
            // pairs.
            pjs.SetConnectionProperty("_connection", k);
            ConnectionStringParser pvm = new ConnectionStringParser(k);
            for (; ; )
            {
                // Stops at the end of the pairs or at the first pair that fails to parse; the
                // pairs read so far are kept.
                try
                {
                    ConnectionStringPair k2 = pvm.ReadNextPair();
                    if (k2 == null)
                    {
                        break;
                    }
                    pjs.SetConnectionProperty(k2.RawKey, k2.Value);
                    continue;
                }
                catch (Exception)
                {
                }
                break;
            }
            IDataAccess result;
            // Only the "csv" server type is accepted; any other type is rejected.
            if (StringHelper.EqualsIgnoreCase(e, "csv"))
            {
                result = new QueryLogAccess((IDataConnection)pjs, (IDataAccess)null);
            }
            else
            {
                throw new MirorelException("", ErrorFactory2.Format("Invalid database URL: '{0}'", new object[] { e }));
            }
            return result;
        }

        /// <summary>
        /// Parses a database URL for a data source and account.
        /// </summary>
        /// <param name="e">Database URL.</param>
        private string[] ParseDatabaseUrl(string e)
        {
            if (e != null)
            {
                int num = e.ToLower().IndexOf("://");
                if (num > -1)
                {
                    string key = StringHelper.Substring(e, 0, num);
                    string value = StringHelper.Substring(e, num + 3, e.Length);
                    return new string[]
                    {
                key,
                value
                    };
                }
            }
            return null;
        }
    }
}
