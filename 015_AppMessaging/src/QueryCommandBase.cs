/*
 * Provides the shared flow for query commands that run against a connection taken from a request
 * context. Execute binds the context's connection, parsed query and parameters to fields, lets a
 * subclass prepare, creates any referenced table that does not yet exist, runs the query and hands
 * the result set to the subclass's ProcessResults. Subclasses use FillRows to push each result row
 * into the context, or ReportRowsAffected to push an affected-row count. Failures from data access
 * and result processing are rethrown as MirorelException, and result sets are always closed.
 */
using System;
using System.Data;
using EvdeFen.Sql;

namespace App.Messaging
{
    /// <summary>
    /// Subclasses must implement ProcessResults and may override Prepare. Other methods use the
    /// fields below only after Initialize has set them.
    /// </summary>
    internal abstract class QueryCommandBase : CachedQuery
    {
        /// <summary>
        /// Initialize sets all six fields, and each call to Execute sets them again, so one
        /// instance holds the state of only its latest call.
        /// </summary>
        protected internal RequestContext3 Context;
        protected internal ConnectionBase Connection;
        protected internal SqlParser Query;
        protected internal QueryParameterCollection Parameters;
        protected internal IDataAccess DataAccess;
        protected internal SchemaCacheConnection SchemaReader;

        /// <summary>
        /// Always returns null.
        /// </summary>
        public String GetDescription()
        {
            return null;
        }

        /// <summary>
        /// The order matters. Initialize must set the fields before Prepare and EnsureTables read
        /// them, and missing tables must exist before the query runs. These three steps run outside
        /// the try below, so their errors are not rewrapped here; Initialize and readSchemaNodes
        /// wrap their own data access failures.
        /// </summary>
        public void Execute(RequestContext3 context)
        {
            Initialize(context);
            
            Prepare();

            EnsureTables();

            // Starts as null so the finally block can tell whether a result set was actually
            // obtained before it tries to close it.
            IResultSet resultSet = null;

            try
            {
                SQLQuery sqlQuery = new SQLQuery(Query, 1);
                resultSet = DataAccess.ExecuteQuery(sqlQuery, Parameters, 0);

                ProcessResults(resultSet);
            }
            catch (Exception ex)
            {
                // Any failure, including from ProcessResults, is rewrapped as MirorelException.
                throw new MirorelException("Core", StringUtil.GetErrorMessage(ex));
            }
            finally
            {
                // A failure on close is swallowed, so it cannot replace the exception already in
                // flight or fail a query that succeeded.
                if (resultSet != null)
                {
                    try
                    {
                        resultSet.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Gets the open result set, which Execute closes once this returns. Any exception thrown
        /// here is rewrapped as MirorelException.
        /// </summary>
        protected internal abstract void ProcessResults(IResultSet resultSet);

        /// <summary>
        /// Does nothing by default. Subclasses override it to do extra setup after the fields are
        /// bound and before tables are checked.
        /// </summary>
        protected internal virtual void Prepare()
        {
        }

        // link common method parameters to local variables.
        protected internal void Initialize(RequestContext3 context)
        {
            // Each cast throws InvalidCastException if the context holds a value of another type
            // under that key. A missing connection surfaces only at GetDataAccessFor below, where
            // the NullReferenceException is caught and wrapped.
            Context = context;
            Connection = (ConnectionBase)context.GetContextAttribute("connection");
            Query = (SqlParser)context.GetContextAttribute("query");
            Parameters = (QueryParameterCollection)context.GetContextAttribute("parameters");
            SchemaReader = new SchemaCacheConnection(Connection, null);
            try
            {
                DataAccess = Connection.GetDataAccessFor(false);
            }
            catch (Exception e)
            {
                throw new MirorelException("Core", StringUtil.GetErrorMessage(e));
            }
        }

        protected internal void EnsureTables()
        {
			SqlStatement stmt;
			
			// A SELECT statement may read several tables, so each of them is checked. Any other
			// statement is treated as naming one target table.
			stmt = Query.GetStatement();

			if (stmt is SqlSelectStatement)
			{
				foreach (SqlTable sqlTable in ((SqlSelectStatement)stmt).GetTables())
				{
					readSchemaNodes(sqlTable);
				}
			}
			else
			{
                readSchemaNodes(stmt.GetTable());
			}
        }

        /// <summary>
        /// Builds one lowercased alias-to-index map for the columns, then reuses the context's
        /// single work item for every row. Each row gets a new value list that is attached to the
        /// work item and pushed. With no rows, nothing is pushed; with a null result set or null
        /// metadata, the method returns without touching the context.
        /// </summary>
        protected internal void FillRows(IResultSet resultSet)
        {
            if (resultSet == null)
            {
                return;
            }

            ColumnInfo[] columnInfo = resultSet.GetMetadata();
            if (columnInfo == null)
            {
                return;
            }

            PropertyMap columnIndexes = new PropertyMap();
            DataRow2 row;
            ObjectList3 values;

            for (int i = 0; i < columnInfo.Length; i++)
            {
                String columnAlias = columnInfo[i].GetColumnAlias().ToLower();
                columnIndexes.Put(columnAlias, i);
            }

            row = Context.GetWorkItem();
            row.SetItemCaseSensitive(true);

            while (resultSet.Next())
            {
                values = new ObjectList3(columnInfo.Length);
                values.SetSize(columnInfo.Length);
                row.SetHashtable(columnIndexes);

                for (int i = 0; i < columnInfo.Length; i++)
                {
                    // Each value is cast to String, so a non-string value throws
                    // InvalidCastException.
                    String value = (String)resultSet.GetValue(i, 16);
                    values.Set(i, value);
                }

                row.SetArrayList(values);
                Context.PushResults();
            }
        }

        protected internal void ReportRowsAffected(IResultSet resultSet)
        {
            if (resultSet == null)
            {
                return;
            }

            // The count is stored as a string. For example, 3 affected rows become "3" under
            // @affectedrows, followed by a single push.
            int rowsAffected = resultSet.GetRowsAffected();
            Context.SetField("@affectedrows", "" + rowsAffected);
            Context.PushResults();
        }
        
        /// <summary>
        /// Only acts when the table is missing. It reads the table's column metadata through
        /// SchemaReader, using the connection's catalog and schema names, then builds and runs a
        /// CREATE TABLE statement from that metadata. Errors are wrapped, and the result set is
        /// closed the same way as in Execute.
        /// </summary>
        private void readSchemaNodes(SqlTable sqlTable)
        {
            if (TableHelper.TableExists(DataAccess, sqlTable) == false)
            {
                IResultSet resultSet = null;

                try
                {
                    ColumnInfo[] columnInfo = SchemaReader.GetColumns(Connection.GetCatalogName(), Connection.GetSchemaName(), sqlTable.GetName());

                    SqlParser sqlParser = SqlParser.Parse(createSchemaDDL(sqlTable, columnInfo));
                    SQLQuery SQLQuery = new SQLQuery(sqlParser, 1);

                    resultSet = DataAccess.ExecuteQuery(SQLQuery, null, 0);
                }
				catch (Exception e)
				{
					throw new MirorelException("Core", StringUtil.GetErrorMessage(e));
				}
                finally
                {
                    if (resultSet != null)
                    {
                        try
                        {
                            resultSet.Close();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts each ColumnInfo into a column definition, in the same order. Size and scale are
        /// turned into strings by concatenation, so a size of 50 becomes "50". A null array throws
        /// NullReferenceException at the loop.
        /// </summary>
        private static String createSchemaDDL(SqlTable sqlTable, EvdeFen.Sql.ColumnInfo[] columnInfo)
        {
            SqlBuilder sqlQueryParser = SqlBuilder.CreateBuilder();
            SqlCreateTableStatement createTableStmt = new SqlCreateTableStatement((Dialect)null);

            sqlQueryParser.SetCreateStatement(createTableStmt);
            sqlQueryParser.SetTable(sqlTable);

            SqlCollection<SqlColumnDefinition> createdColumns = new SqlCollection<SqlColumnDefinition>();

            // parse the column infos
            for (int i = 0; i < columnInfo.Length; i++)
            {
                EvdeFen.Sql.ColumnInfo ci = columnInfo[i];
                SqlColumnDefinition columnDef = new SqlColumnDefinition();
                columnDef.ColumnName = ci.GetColumnName();
                columnDef.ColumnSize = "" + ci.GetColumnSize();
                columnDef.Scale = "" + ci.GetScale();
                columnDef.DataType = SqlUtilities.GetSqlType(ci.GetDataType());
                columnDef.IsKey = ci.GetIsKey();
                columnDef.IsNullable = ci.GetIsNullable();
                createdColumns.Add(columnDef);
            }
            
            sqlQueryParser.SetCreateColumns(createdColumns);

            return sqlQueryParser.Build();
        }
    }
}
