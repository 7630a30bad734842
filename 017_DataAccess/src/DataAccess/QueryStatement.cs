/*
 * Runs parsed SQL statements against an in-memory table cache that is reached through the
 * connection's property synchronizer. Prepare checks the query and the connection, then OnPrepare
 * points the parsed query at the resolved table name. For inserts, OnPrepare also fills
 * insertState with the destination memory table and an optional converter for each insert column.
 * ExecuteQuery dispatches on the statement kind: inserts go to InsertRow, create, delete and drop
 * go straight to the memory context, and anything else runs there as a query. InsertRow and
 * FormatColumnValue read insertState, so OnPrepare must run before an insert executes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EvdeFen.Sql;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
	internal sealed class QueryStatement : MelmeTro.core.EvdeFenStatement
	{
		/// <summary>
		/// Holds the destination table and one converter slot per insert column index. OnPrepare
		/// writes it, and InsertRow and FormatColumnValue read it by the same column positions.
		/// </summary>
		private MelmeTro.Formatters.startswith.MemoryInsertState insertState = new MelmeTro.Formatters.startswith.MemoryInsertState();
		
		/// <summary>
		/// Prepare returns no result set. It only validates, rewrites the query and stores it as a
		/// text-command SQLQuery in _preparedQuery.
		/// </summary>
		public override EvdeFen.Sql.IResultSet Prepare()
		{
        	OnVerifyQueryCanExecute();
			OnVerifyConnectionPresentAndOpen();
			
			OnPrepare();
			
			this._preparedQuery = new EvdeFen.Sql.SQLQuery(this._query, (int)CommandType.Text);
			
			return null as EvdeFen.Sql.IResultSet;
		}
		
		protected internal override void OnPrepare()
		{
			// With no parsed statement or no table name, nothing is rewritten and insertState
			// keeps whatever it held before.
			if (this._query.GetStatement() == null)
			{
				return;
			}

			string tableName = this._query.GetStatement().GetTableName() as string;

			if (tableName == null)
			{
				return;
			}
			
			tableName = (string)MetadataUtil.ToRealTableName(tableName);
			// The resolved name replaces the old one, and the catalog and schema of the previous
			// _table are kept.
			this._table = new SqlTable(_table.GetCatalog(), _table.GetSchema(), tableName);
			
			// The name is compared ignoring case. Only for this table is the results table created
			// first, and only if the existence check fails.
			if (Utilities.EqualIgnoreCase("system_tables", tableName))
			{
				App.Messaging.BulkRowsTable bulkRowsManager = this._dataConnection.GetBulkRowsTable();

				if (!bulkRowsManager.TableExists(MelmeTro.Formatters.toitalic.Ⴃ(991557866, 'õ', 7)))
				{
					bulkRowsManager.CreateResultsTable();
				}
			}

			// The new table is set on a clone, and the clone then becomes _query.
			SqlParser clonedQuery = (SqlParser)this._query.Clone();
			clonedQuery.GetStatement().SetTable(this._table);
			this._query = clonedQuery;

			if (this._query.GetInsert() == null)
			{
				return;
			}
			
			ItemCollectionBase<ColumnInfo> columnInfoCollection = this.GetColumnInfoCollection();
			SqlCollection<SqlColumn> columns = this._query.GetInsert().GetColumns();
			int length = columns.Size();
			
			// Slots stay null unless every check below passes. A null slot makes FormatColumnValue
			// fall back to the value's default string form.
			this.insertState.Converters = new ColumnConverter[length];

			this.insertState.Table = this._dataConnection.GetPropertySynchronizer().GetMemoryCache().GetTable(this._table, true);
			
			for (int i = 0; i < length; i++)
			{
				SqlColumn valueExpr = columns.Get(i);
				
				// Each insert column is added to the memory table when it is missing, so InsertRow
				// can later resolve its key index.
				this.insertState.Table.AddColumnIfNotExist(valueExpr);
				
				// Converters are built only for literal string values; parameter columns and
				// non-string literals are skipped.
				if (valueExpr.IsValueParameter() || !(valueExpr.EvaluateValue().GetOriginalValue() is String))
				{
					continue;
				}

				// GetColumnInfoCollection yields null on failure, and null fails this type test,
				// so missing metadata skips the column.
				if (!(columnInfoCollection is ColumnCollection))
				{
					continue;
				}

				if (!((ColumnCollection)columnInfoCollection).Exists(valueExpr.GetColumnName()))
				{
					continue;
				}
				
				ColumnInfo columnInfo = (ColumnInfo) ((ColumnCollection) columnInfoCollection).GetColumnInfo(valueExpr.GetColumnName());
				
				int dataType = columnInfo.GetDataType();
		        // Only these data type codes get a converter, built from the column's scale and
		        // the connection's server and client type converters.
		        if (7 == dataType || 
		        8 == dataType || 
		        15 == dataType || 
		        6 == dataType ||
		        5 == dataType )
		        {
					int scale = columnInfo.GetScale();
					this.insertState.Converters[i] = new ColumnConverter(this._dataConnection.GetServerTypeConverter(), this._dataConnection.GetClientTypeConverter(), dataType, scale);
		        }
			}
		}

		protected internal override EvdeFen.Sql.IResultSet ExecuteQuery()
		{
			ITableProvider myMemoryDbContext = this._dataConnection.GetPropertySynchronizer().GetMemoryCache();
			EvdeFen.Sql.ISqlElement statement = this._query.GetStatement();
			EvdeFen.Sql.IResultSet resultSet;

			if (statement is EvdeFen.Sql.SqlInsertStatement)
			{
				// The insert uses the table chosen in OnPrepare, not one looked up at execution
				// time.
				resultSet = this.InsertRow((EvdeFen.Sql.SqlInsertStatement)statement, this.insertState.Table);
			}
			else if (statement is EvdeFen.Sql.SqlCreateTableStatement)
			{
				((MemoryDbContext) myMemoryDbContext).CreateTable((EvdeFen.Sql.SqlCreateTableStatement)statement);
				// Create, delete and drop all report an update count of 0.
				resultSet = new UpdateResultSet(0);
			}
			else if (statement is EvdeFen.Sql.SqlDeleteStatement)
			{
				((MemoryDbContext) myMemoryDbContext).ClearTable((EvdeFen.Sql.SqlDeleteStatement)statement);
				resultSet = new UpdateResultSet(0);
			}
			else if (statement is EvdeFen.Sql.SqlDropStatement)
			{
				((MemoryDbContext) myMemoryDbContext).DropTable((SqlDropStatement)statement);
				resultSet = new UpdateResultSet(0);
			}
			else
			{
				resultSet = ((MemoryDbContext) myMemoryDbContext).ExecuteQuery(new EvdeFen.Sql.SQLQuery(this._query, this._commandType, null, null), this._commandParameters, this._behavior);
			}

			return resultSet as EvdeFen.Sql.IResultSet;
		}

		private EvdeFen.Sql.IResultSet InsertRow(SqlInsertStatement sqlInsertStatement, MemoryTable destinationTable)
		{
			// Without a prepared table, the method writes nothing and still reports one affected
			// row.
			if (this.insertState.Table == null)
			{
				return new UpdateResultSet(1);
			}

			SqlCollection<SqlColumn> columns = sqlInsertStatement.GetColumns();
			// j counts the parameters used so far. With columns (a literal, b ?, c ?), b takes
			// parameter 0 and c takes parameter 1.
			int j = 0;
			// The row is sized to the table's column count and filled by key index, so columns
			// absent from the INSERT stay unset.
			JavaVector row = new JavaVector(destinationTable.GetColumnCount());
			row.SetSize(destinationTable.GetColumnCount());

			for (int i = 0; i < columns.Size(); i++)
			{
				int rowIndex = destinationTable.GetKeyIndex((columns.Get(i)).GetColumnName());
				IComparable strValue = null;

				if (columns.Get(i).IsValueParameter())
				{
					// This throws when the statement has more parameter columns than there are
					// supplied parameters.
					if (j >= _commandParameters.Size())
					{
						throw new MelmeTro.MIRORELException(nsoftware.IPWorks.ECertMgr.Ⴍ(8, 8, 675257701), CoreProviderExceptions.LocalizedMessage(ResponseParser.DecodeStringFromTable(7, 851960689, '$'), new object[] { ((EvdeFen.Sql.SqlValueExpression) columns.Get(i).GetValueExpr()).GetParameterName() }));
					}

					QueryParameter parameter = _commandParameters.Get(j++);

					if (parameter == null)
					{
						throw new MelmeTro.MIRORELException(nsoftware.IPWorks.ECertMgr.Ⴍ(5, 7, 675257706), CoreProviderExceptions.LocalizedMessage(ResponseParser.DecodeStringFromTable(5, 851960691, '\u0092'), new object[] { ((EvdeFen.Sql.SqlValueExpression) columns.Get(i).GetValueExpr()).GetParameterName() }));
					}

					// The parameter becomes a string using the configured source datetime format,
					// or SqlValue.DEFAULTDATETIMEFORMAT when none is set.
					strValue = SqlValue.GetValueAsString(parameter.GetOriginalValue(), null, ProviderOptions.Configurations.GetConfigAsString(EvdeFen.Sql.DbOptions.SourceDatetimeStringFormat, SqlValue.DEFAULTDATETIMEFORMAT), CursorKey.PickCulture(586, 593));
				}
				else
				{
					strValue = this.FormatColumnValue(columns.Get(i), i);

					// When this batch option is on, a literal SQL NULL is stored as
					// CRSBEngine.NULL_VALUE instead of null.
					if (this.GetNewBatchOption(StringResolver.DecodeString(11L, null, 994173048, 7)) && strValue == null)
					{
						strValue = CRSBEngine.NULL_VALUE;
					}
				}

				row.Set(rowIndex, (string)strValue);
			}

			// Each call adds exactly one row and reports one affected row.
			destinationTable.Add(row);

			return new UpdateResultSet(1);
		}

		#region Other Methods
		/// <summary>
		/// Errors while reading the column metadata are logged at SIGNIFICANTINFO and give null. A
		/// result that is not a ColumnCollection also gives null.
		/// </summary>
		private ColumnCollection GetColumnInfoCollection()
		{
			object result = null;
			try
			{
				result = this._dataConnection.GetColumnCollection(_table.GetCatalog(),
				_table.GetSchema(),
				_table.GetName(), true);
			}
			catch (Exception e)
			{
				this._dataConnection.Log(Utilities.GetExceptionMessage(e), MelmeTro.core.TraceLevelInternal.SIGNIFICANTINFO);
			}
			return result as ColumnCollection;
		}
		#endregion
		/// <summary>
		/// index must be the column's position from OnPrepare so that the matching converter slot
		/// is used. A SQL NULL gives null, a string with a converter gives the converter's output,
		/// and anything else gives its default string form.
		/// </summary>
		private string FormatColumnValue(SqlColumn columnExpr, int index)
		{
			IEnumerable<Char> strValue;
			SqlValue sqlValue = columnExpr.EvaluateValue();
			object value = sqlValue.GetOriginalValue();
			
			bool isValueNull = (sqlValue.GetValueType() == SqlValueType.NULL);

			if (isValueNull)
			{
				strValue = null;
			}
			else if (value is string && insertState.Converters[index] != null)
			{
				strValue = insertState.Converters[index].ConvertValue((string) value);
			}
			else
			{
				strValue = sqlValue.GetValueAsString(null);
			}

			return strValue as string;
		}
	}
}
