/*
 * Runs INSERT statements along one of three paths, chosen while the statement is prepared.
 * OnPrepare resolves parameters and normalizes the query. When the insert has no SELECT source, it
 * then stores a mode in BatchState. ExecuteQuery uses that mode to run the statement unchanged, to
 * stage all VALUES rows in the connection's bulk rows store and run one generated statement, or to
 * run one parameterized statement per row. OnExecuted then turns whatever result came back into an
 * UpdateResultSet, and may also record the returned rows in the connection's last results. Column
 * metadata is fetched once and kept in ColumnMetadata.
 */
using System;
using System.Collections;
using System.Globalization;
using EvdeFen.Sql;
using MelmeTro.core;
using MelmeTro;
using MelmeTro.core.j2cs;

namespace DataAccess
{
	internal class BulkInsertStatement : EvdeFenStatement
	{
		/// <summary>
		/// Execution mode read by ExecuteQuery: 0 runs the query as given, 1 stages rows in bulk,
		/// and any other value inserts row by row. Only OnPrepare changes it, and only for inserts
		/// without a SELECT source.
		/// </summary>
		protected internal int BatchState;

		/// <summary>
		/// Filled by LoadColumnInfo on its first call and never cleared here, so later calls reuse
		/// the same array.
		/// </summary>
		protected internal ColumnInfo[] ColumnMetadata;

		/// <summary>
		/// Runs once, before the type is first used, so the registration is in place before any
		/// instance executes.
		/// </summary>
		static BulkInsertStatement()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public BulkInsertStatement()
		{
			BatchState = 0;
		}

		/// <summary>
		/// For an INSERT ... SELECT with _dropMemoryTable set, the SELECT's table is removed from
		/// the bulk rows store before base cleanup runs.
		/// </summary>
		public override void Close()
		{
			if (HasInsertSource() && _dropMemoryTable)
			{
				object bulkRowsManager = _dataConnection.GetBulkRowsTable();

				SqlTable table = GetInsertTable();
				// The existence check means a table that was never created, or was already
				// dropped, is not dropped again.
				if (table != null && (bulkRowsManager as App.Messaging.BulkRowsTable).TableExists(table))
				{
					((App.Messaging.BulkRowsTable)bulkRowsManager).DropTable(table);
				}
			}
			base.Close();
		}

		/// <summary>
		/// Example: an insert with three VALUES rows on a connection with batch support was given
		/// mode 1 and goes to ExecuteBulkInsert. Without batch support it was given mode 2 and goes
		/// row by row. With a single row it was given mode 0.
		/// </summary>
		protected internal override IResultSet ExecuteQuery()
		{
			object result = null;

			switch (BatchState)
			{
				case 0:
					{
						result = RunPreparedQuery();
						break;
					}
				case 1:
					{
						result = ExecuteBulkInsert();
						break;
					}
				default:
					{
						result = ExecuteRowByRowInsert();
						break;
					}
			}

			return result as IResultSet;
		}

		/// <summary>
		/// Uses _preparedQuery when it is set. Otherwise it refreshes _table and wraps _query in a
		/// new SQLQuery that carries the current batch id.
		/// </summary>
		protected internal IResultSet RunPreparedQuery()
		{
			object result;
			object dataAccess;
			object resultSet = null;

			// When this connection property is on and passthrough is off, the statement is
			// rejected before anything is sent.
			if (_dataConnection.GetConnectionPropertyAsBoolean(TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.DistinctOperator), 2, 1094175353), false) && !_dataConnection.GetQueryPassthrough())
			{
				throw MelmeTro.core.CoreProviderExceptions.Exception(nsoftware.IPWorks.ECertMgr.Ⴍ(15, 8, 675257368), MIMEPart.Ⴃ(null, 6, 'w', 278974658), new object[0]);
			}
			dataAccess = GetExecutingDataContextChain();
			if (_preparedQuery != null)
			{
				result = ((IDataAccess)dataAccess).ExecuteQuery(_preparedQuery, _commandParameters, _behavior);
			}
			else
			{
				_table = GetTable();
				result = ((IDataAccess)dataAccess).ExecuteQuery(new SQLQuery(_query, _commandType, null, GetBatchId()), _commandParameters, _behavior);
			}
			// Cache invalidation runs only after the query has executed. If this block throws, the
			// opened result set is closed first (close errors are ignored) and then the original
			// exception is rethrown.
			try
			{
				ClearQueryCache();
				resultSet = result as IResultSet;
			}
			catch (Exception)
			{
				if ((result as IResultSet) != null)
				{
					try
					{
						((IResultSet)result).Close();
					}
					catch (Exception)
					{
					}
				}
				throw;
			}

			return resultSet as IResultSet;
		}

		/// <summary>
		/// For an INSERT ... SELECT, the connection's results table is reset before base execution
		/// starts.
		/// </summary>
		protected internal override void OnExecuting()
		{
			if (HasInsertSource())
			{
				PrepareLastResults(GetNewBatchOption(ResponseParser.DecodeStringFromTable(8, 851967161, '\u007F')));
			}
			base.OnExecuting();
		}

		/// <summary>
		/// With passthrough on, none of this runs, so the query stays unnormalized and BatchState
		/// keeps its current value. Parameters are resolved before normalization, and _table is
		/// reloaded only when NormalizeQuery reports a change.
		/// </summary>
		protected internal override void OnPrepare()
		{
			if (!_dataConnection.GetQueryPassthrough())
			{
				ResolveParametersValue();
				if (NormalizeQuery())
				{
					_table = GetTable();
				}

				if (!HasInsertSource())
				{
					BatchState = GetInsertRowMode(CreateMetadata(), _query.GetStatement());
				}
			}
		}

		/// <summary>
		/// Base checks run first. Next, when the accessibility constraint applies, an insert is
		/// refused if the connection's INSERT constraint check fails. Finally, without passthrough,
		/// an INSERT ... SELECT is refused unless SupportsBatchOperations is true.
		/// </summary>
		protected internal override void OnVerifyQueryCanExecute()
		{
			base.OnVerifyQueryCanExecute();

			if (_enableAccessibilityConstraint)
			{
				if (!_dataConnection.CheckConstraint(ConstraintTypes.INSERT) && _query.GetInsert() != null)
				{
					throw MelmeTro.core.CoreProviderExceptions.Exception(StringResolver.DecodeString(3L, null, 994179174, 4), nsoftware.IPWorks.ECertMgr.Ⴍ(1, 0, 675257422), new object[] { nsoftware.IPWorks.ECertMgr.Ⴍ(10, 1, 675254059) });
				}
			}
			if (!_dataConnection.GetQueryPassthrough())
			{
				if (HasInsertSource() && !SupportsBatchOperations())
				{
					throw MelmeTro.core.CoreProviderExceptions.Exception(ResponseParser.DecodeStringAlternate(5, 333513047, 'ß'), MelmeTro.core.CoreProviderExceptions.LocalizedMessage(ConnectionOption.DecodeString(10, 1116030407, 4), new object[0]), new object[0]);
				}
			}
		}

		/// <summary>
		/// Under the new result-set policy only the row count is kept. Otherwise the returned rows
		/// are read as well and stored in last results under _table and the invoke type taken from
		/// context data. In both branches the incoming result set is closed.
		/// </summary>
		protected internal override IResultSet OnExecuted(IResultSet resultSet)
		{
			resultSet = base.OnExecuted(resultSet);

			// A one-element array lets ReadUpdateResults hand back the count alongside its
			// returned list.
			int[] rowsAffected = new int[1];
			if (MelmeTro.core.ProviderOptions.Configurations.GetConfigAsBoolean(EvdeFen.Sql.DbOptions.UseNewResultSetPolicy, false))
			{
				try
				{
					rowsAffected[0] = resultSet.GetRowsAffected();
				}
				finally
				{
					resultSet.Close();
				}

				return new UpdateResultSet(rowsAffected[0]);
			}
			else
			{
				object lastResults = _dataConnection.GetLastResults();
				object contextData = GetContextData(ResponseParser.DecodeStringFromTable(5, 851941429, 'Ê'));
				// Missing context data leaves the invoke type null.
				string invokeType = null == contextData ? null : contextData.ToString();
				JavaArrayList<MIRORELItem> items;
				try
				{
					items = ReadUpdateResults(resultSet, rowsAffected);
				}
				finally
				{
					// Errors from Close are swallowed, so they cannot replace an exception thrown
					// while reading rows.
					try
					{
						resultSet.Close();
					}
					catch (Exception)
					{
					}
				}

				(lastResults as LastResults).SetUpdateResult(_table, invokeType, items, rowsAffected[0]);
				return new UpdateResultSet(items, rowsAffected[0]);
			}
		}

		/// <summary>
		/// The value coercer runs before base normalization. When it changes the query, UpdateQuery
		/// applies the change first, so base normalization works on the coerced values.
		/// </summary>
		public override bool NormalizeQuery()
		{
			bool flag = false;

			if (!_dataConnection.GetQueryPassthrough() && new App.Messaging.ColumnValueCoercer(_dataConnection).Modify(_query))
			{
				UpdateQuery(_query);
			}
			flag = base.NormalizeQuery();

			return flag;
		}

		/// <summary>
		/// True only for an INSERT whose rows come from a SELECT. A null query or a non-insert
		/// statement gives false.
		/// </summary>
		protected internal virtual bool HasInsertSource()
		{
			if (_query == null || _query.GetInsert() == null || _query.GetInsert().GetSelect() == null)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns the table read by the insert's SELECT. It returns null when there is no such
		/// SELECT or when that table is not a SqlTable.
		/// </summary>
		protected internal virtual SqlTable GetInsertTable()
		{
			if (_query == null || _query.GetInsert() == null || _query.GetInsert().GetSelect() == null)
			{
				return null;
			}
			ISqlCloneable sqlCloneable = (_query.GetInsert().GetSelect() as SqlQueryStatement).GetTable();

			return (sqlCloneable as SqlTable);
		}

		/// <summary>
		/// Both conditions must hold: the connection lists the capability for this statement, and
		/// the BatchOperationMode option does not equal the compared value, ignoring case.
		/// </summary>
		protected internal virtual bool SupportsBatchOperations()
		{
			return Utilities.Contains(_dataConnection.GetBatchCapabilities(_query.GetStatement()), TDS.Core.TDS_Token.DecodeCachedString(typeof(CustomerRecord), 2, 1094176019)) && !Utilities.EqualIgnoreCase(TDS.Core.TDS_Token.DecodeCachedString(typeof(TaggedRange), 3, 1094176024), _dataConnection.GetDbOptionAsString(EvdeFen.Sql.DbOptions.BatchOperationMode));
		}

		/// <summary>
		/// Concatenates the text of one statement from fixed pieces: the target table, the column
		/// list, the column list again, and the temp table that BuildTempTable derives from _table.
		/// </summary>
		protected internal virtual string BuildCreateTempTableSql(SqlCollection<SqlColumn> columns, ColumnInfo[] columnInfos)
		{
			SqlBuilder sqlBuilder = EvdeFen.Sql.SqlBuilder.CreateBuilder();
			// The column list is built once and appended twice.
			IEquatable<string> equatable = sqlBuilder.BuildColumns(columns);
			ByteBuffer byteBuffer = new ByteBuffer();
			byteBuffer.Append(StringResolver.DecodeString(15L, null, 994148638, 0)).Append(sqlBuilder.BuildTable(_table)).Append(ResponseParser.DecodeStringAlternate(8, 333521156, '\'')).Append(equatable as string).Append(ConnectionOption.DecodeString(14, 1116027224, 7)).Append(MIMEPart.Ⴃ(null, 2, 'Ô', 278970139)).Append(equatable as string).Append(QueryPreparationStatement.ConcatenateValues<string, string>(ReturnValueCommand.DecodeTableEntry(1079457250, 11, 6, 0L), sqlBuilder.BuildTable(EvdeFen.Sql.SqlUtilities.BuildTempTable(_table)), 170, 188));

			return byteBuffer.ToString();
		}

		/// <summary>
		/// Any statement that is not an insert gives 0. More than one VALUES row gives 1 when batch
		/// operations are supported and 2 when they are not. Zero or one row gives 0. Example: two
		/// rows without batch support returns 2.
		/// </summary>
		protected internal virtual int GetInsertRowMode(IDataMetadata metadata, SqlStatement statement)
		{
			if (!(statement is SqlInsertStatement))
			{
				return 0;
			}
			SqlInsertStatement insertStatement = (SqlInsertStatement)statement;
			object values = insertStatement.GetValues();
			bool flag = (values as SqlCollection<SqlCollection<SqlExpression>>).Size() > 1;
			if (flag && SupportsBatchOperations())
			{
				return 1;
			}
			if (flag)
			{
				return 2;
			}
			return 0;
		}

		/// <summary>
		/// On the first call, metadata is looked up by the catalog, schema and name of _table.
		/// After that the cached array is returned.
		/// </summary>
		protected internal ColumnInfo[] LoadColumnInfo(IDataMetadata metadata)
		{
			if (ColumnMetadata == null)
			{
				ColumnMetadata = metadata.GetTableMetadata(_table.GetCatalog(), _table.GetSchema(), _table.GetName());
			}
			return ColumnMetadata as ColumnInfo[];
		}

		/// <summary>
		/// The statement is rebuilt to text, parsed again and normalized against the connection,
		/// and the reparsed copy is what executes. It carries the statement's command type and
		/// behavior and no batch id.
		/// </summary>
		protected internal IResultSet ExecuteParsedQuery(SqlParser parser, QueryParameterCollection parameters)
		{
			object dataAccess;

			SqlParser.Normalize(parser = EvdeFen.Sql.SqlParser.Parse(EvdeFen.Sql.SqlBuilder.CreateBuilder().Build(parser.GetStatement())), _dataConnection);
			dataAccess = GetExecutingDataContextChain();
			object result = ((IDataAccess)dataAccess).ExecuteQuery(new SQLQuery(parser, GetCommandType(), null, null), parameters, GetBehavior());

			return result as IResultSet;
		}

		/// <summary>
		/// An existing results table always has its rows cleared, whatever the flag. A missing one
		/// is created only when clearTable is false. Example: clearTable true and no table means
		/// nothing happens.
		/// </summary>
		protected internal void PrepareLastResults(bool clearTable)
		{
			object bulkRowsManager = _dataConnection.GetBulkRowsTable();
			if ((bulkRowsManager as App.Messaging.BulkRowsTable).TableExists(App.Messaging.BulkRowsTable.ResultInfoTableName))
			{
				(bulkRowsManager as App.Messaging.BulkRowsTable).ClearRows(App.Messaging.BulkRowsTable.ResultInfoTableName);
			}
			else if (!clearTable)
			{
				((App.Messaging.BulkRowsTable)bulkRowsManager).CreateResultsTable();
			}
		}

		/// <summary>
		/// Copies every VALUES row, converted to strings, into a bulk table named after _table,
		/// then runs one generated statement built by BuildCreateTempTableSql. The finally block
		/// drops that table and closes the store on success and on failure alike.
		/// </summary>
		private IResultSet ExecuteBulkInsert()
		{
			object insert = _query.GetInsert();
			object table = _table;
			object columns = (insert as SqlInsertStatement).GetColumns();
			object bulkRowsManager = _dataConnection.GetBulkRowsTable();
			object clientTypeConverter = _dataConnection.GetClientTypeConverter();
			try
			{
				(bulkRowsManager as App.Messaging.BulkRowsTable).CreateTable(table as SqlTable, MatchColumns((insert as SqlInsertStatement).GetColumns(), LoadColumnInfo(CreateMetadata())));
				// Maps each column's transformed name to its position in the insert column list,
				// for example first column to 0 and second to 1. Every staged row shares this map
				// to find values by name.
				Hashtable hashtable = new MelmeTro.core.j2cs.JavaHashtable();
				int columnIndex = 0;

				object enumerator = (columns as SqlCollection<SqlColumn>).GetEnumerator();
				try
				{
					while ((enumerator as SqlCollectionEnum<SqlColumn>).MoveNext())
					{
						SqlColumn sqlColumn = (enumerator as SqlCollectionEnum<SqlColumn>).Current;
						(hashtable as JavaHashtable).Put(StringConverter2.ToLowerOrFullPath<string>(sqlColumn.GetColumnName(), '̝', '̇'), columnIndex++);
					}
				}
				finally
				{
					if (enumerator as SqlCollectionEnum<SqlColumn> != null)
					{
						((IDisposable)(SqlCollectionEnum<SqlColumn>)enumerator).Dispose();
					}
				}

				SqlCollection<SqlCollection<SqlExpression>> values = (insert as SqlInsertStatement).GetValues();
				for (int i = 0; i < values.Size(); i++)
				{
					// Expressions keep their VALUES order, so value i2 lines up with position i2
					// in the key map.
					SqlExpression[] array = values.Get(i).ToArray();
					JavaVector item = new JavaVector();
					for (int i2 = 0; i2 < array.Length; i2++)
					{
						// Every value expression, literal or not, is evaluated and copied into the
						// staged row at its own position.
						object converted = ((CoreTypeConverter)clientTypeConverter).ConvertToString(array[i2].Evaluate().GetOriginalValue());
						ValueResultSet.AddToList<object, System.Collections.ArrayList>(item, converted as string, 462, 511);
					}
					// Each row switches to vector storage and uses the shared key index before its
					// values are set.
					object row = MelmeTro.core.MelmeTroUtil.GetEmptyItem();
					(row as MelmeTro.MIRORELItem).UseVectorItem(true);
					((MelmeTro.MIRORELItem)row).SetKeyIndex((MelmeTro.core.j2cs.JavaHashtable)hashtable);
					(row as MelmeTro.MIRORELItem).SetValues((item as JavaVector));
					(bulkRowsManager as App.Messaging.BulkRowsTable).InsertRow(table as SqlTable, (MelmeTro.MIRORELItem)row);
				}
				IEquatable<string> equatable = BuildCreateTempTableSql(columns as SqlCollection<SqlColumn>, null);
				// The results table is reset just before the generated statement runs.
				PrepareLastResults(GetNewBatchOption(ResponseParser.DecodeStringFromTable(7, 851967158, 'Ú')));
				return ExecuteParsedQuery(SqlParser.Parse((string)equatable), null);
			}
			finally
			{
				// Runs after ExecuteParsedQuery returns as well, so the staged table no longer
				// exists once this method ends.
				if (bulkRowsManager as App.Messaging.BulkRowsTable != null)
				{
					(bulkRowsManager as App.Messaging.BulkRowsTable).DropTable(table as SqlTable);
					(bulkRowsManager as App.Messaging.BulkRowsTable).Close();
				}
			}
		}

		/// <summary>
		/// Builds one parameterized INSERT text from the table name, the column list and one
		/// placeholder per column. It runs that text once per VALUES row and adds up the rows
		/// affected. Example: three rows each affecting 1 give UpdateResultSet(3).
		/// </summary>
		private IResultSet ExecuteRowByRowInsert()
		{
			object insert = _query.GetInsert();
			object columns = (insert as SqlInsertStatement).GetColumns();
			object columnInfos = MatchColumns(columns as SqlCollection<SqlColumn>, LoadColumnInfo(CreateMetadata()));
			object values = (insert as SqlInsertStatement).GetValues();
			MelmeTro.core.j2cs.ByteBuffer byteBuffer = new MelmeTro.core.j2cs.ByteBuffer();
			SqlBuilder sqlBuilder = EvdeFen.Sql.SqlBuilder.CreateBuilder();
			(byteBuffer as MelmeTro.core.j2cs.ByteBuffer).Append(StringResolver.DecodeString(15L, null, 994148630, 8)).Append(_table.GetFullName()).Append(ResponseParser.DecodeStringAlternate(1, 333521165, 'q')).Append(sqlBuilder.BuildColumns(columns as EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>))
				.Append(DaemonDataSourceFactory.ResolveName('B', 6, 1485128040, typeof(SqlCondition)));
			int columnIndex = 0;
			while (columnIndex < (columns as SqlCollection<SqlColumn>).Size())
			{
				// A separator goes before every placeholder except the first, so two columns give
				// two placeholders with one separator between them.
				if (columnIndex != 0)
				{
					(byteBuffer as MelmeTro.core.j2cs.ByteBuffer).Append(ResponseParser.DecodeStringAlternate(8, 333517654, '`'));
				}
				(byteBuffer as MelmeTro.core.j2cs.ByteBuffer).Append(QueryPreparationStatement.ConcatenateValues<string, string>(nsoftware.IPWorks.ECertMgr.Ⴍ(3, 5, 675265715), (columns as SqlCollection<SqlColumn>).Get(columnIndex).GetColumnName(), 837, 851));
				columnIndex++;
			}
			(byteBuffer as MelmeTro.core.j2cs.ByteBuffer).Append(ConnectionOption.DecodeString(6, 1116023039, 5));
			int rowsAffected = 0;
			for (int i = 0; i < (values as SqlCollection<SqlCollection<SqlExpression>>).Size(); i++)
			{
				object rowValues = (values as SqlCollection<SqlCollection<SqlExpression>>).Get(i).ToArray();
				object parameters = new QueryParameterCollection();
				// Parameter j takes its name from column j and its type from columnInfos[j]. This
				// relies on MatchColumns returning entries in insert column order.
				for (int j = 0; j < (rowValues as SqlExpression[]).Length; j++)
				{
					object value = (((rowValues as SqlExpression[])[j]).Evaluate().GetOriginalValue());
					((QueryParameterCollection)parameters).Add(new QueryParameter((columns as SqlCollection<SqlColumn>).Get(j).GetColumnName(), ((ColumnInfo[])columnInfos)[j].GetDataType(), value));
				}
				object result = null;
				// Each row's result set is closed even when reading its count throws. An exception
				// stops the loop, and rows already executed stay inserted.
				try
				{
					result = ExecuteParsedQuery(EvdeFen.Sql.SqlParser.Parse(((MelmeTro.core.j2cs.ByteBuffer)byteBuffer).ToString()), (QueryParameterCollection)parameters);
					rowsAffected += ((IResultSet)result).GetRowsAffected();
				}
				finally
				{
					if (result as IResultSet != null)
					{
						((IResultSet)result).Close();
					}
				}
			}

			object updateResultSet = new UpdateResultSet(rowsAffected);
			return updateResultSet as IResultSet;
		}

		/// <summary>
		/// Walks the insert columns in order and, for each one, appends every metadata entry whose
		/// name matches ignoring case. A column with no match adds nothing and a name listed twice
		/// adds two entries. Example: columns (Id, Name) against metadata [name, id, age] give [id,
		/// name].
		/// </summary>
		private ColumnInfo[] MatchColumns(SqlCollection<SqlColumn> columns, ColumnInfo[] columnInfos)
		{
			object collection = new MelmeTro.core.ColumnCollection();
			object enumerator = (columns as SqlCollection<SqlColumn>).GetEnumerator();
			try
			{
				while ((enumerator as SqlCollectionEnum<SqlColumn>).MoveNext())
				{
					object column = (enumerator as SqlCollectionEnum<SqlColumn>).Current;
					object candidates = columnInfos;
					int index = 0;
					while (index < (candidates as ColumnInfo[]).Length)
					{
						object candidate = ((candidates as ColumnInfo[])[index]);

						if (Utilities.EqualIgnoreCase(((SqlColumn)(object)column).GetColumnName(), ((EvdeFen.Sql.ColumnInfo)candidate).GetColumnName()))
						{
							((object)collection as MelmeTro.core.ColumnCollection).Add(candidate as EvdeFen.Sql.ColumnInfo);
						}
						index++;
					}
				}
			}
			finally
			{
				if (enumerator as SqlCollectionEnum<SqlColumn> != null)
				{
					((IDisposable)(SqlCollectionEnum<SqlColumn>)enumerator).Dispose();
				}
			}
			object matched = ((object)collection as MelmeTro.core.ColumnCollection).ToArray();

			return (ColumnInfo[])matched;
		}

		/// <summary>
		/// count starts at -1, meaning not found. A row with the checked attribute sets it from one
		/// of that row's attributes, defaulting to 1, and the last such row wins. If no row sets
		/// it, the list size is used, or GetRowsAffected when there were no rows.
		/// </summary>
		private JavaArrayList<MIRORELItem> ReadUpdateResults(IResultSet resultSet, int[] rowsAffected)
		{
			int count = -1;
			JavaArrayList<MIRORELItem> javaArrayList = null;
			JavaArrayList<MIRORELItem> rows = CollectResultRows(resultSet);
			if (rows != null)
			{
				object enumerator = rows.GetEnumerator();
				try
				{
					while ((enumerator as JavaArrayListEnum<MIRORELItem>).MoveNext())
					{
						object item = (enumerator as JavaArrayListEnum<MIRORELItem>).Current;
						// The list is created lazily, so an empty row collection leaves it null,
						// which sends the count to the GetRowsAffected fallback.
						if (javaArrayList == null)
						{
							javaArrayList = new JavaArrayList<MIRORELItem>();
						}
						if ((item as MIRORELItem).GetAttr(ResponseParser.DecodeStringAlternate(1, 333529962, 'A')) != null)
						{
							count = Utilities.GetValueAsInt(((MIRORELItem)item).GetAttr(MIMEPart.Ⴃ(null, 4, 'È', 278973194)), 1);
						}
						javaArrayList.Add(item as MIRORELItem);
					}
				}
				finally
				{
					if (enumerator as JavaArrayListEnum<MIRORELItem> != null)
					{
						((IDisposable)(JavaArrayListEnum<MIRORELItem>)enumerator).Dispose();
					}
				}
			}
			if (count == -1)
			{
				count = (javaArrayList == null) ? resultSet.GetRowsAffected() : javaArrayList.Size();
			}
			rowsAffected[0] = count;

			return javaArrayList;
		}

		/// <summary>
		/// Query and update result sets hand over the rows they already hold. Any other result set
		/// is read from its current position, storing each column as text (null stays null) under a
		/// valid attribute name.
		/// </summary>
		private JavaArrayList<MIRORELItem> CollectResultRows(IResultSet resultSet)
		{
			if (resultSet as QueryResultSet != null)
			{
				return (JavaArrayList<MIRORELItem>)(object)((QueryResultSet)(object)resultSet).GetRows();
			}
			if (resultSet as UpdateResultSet != null)
			{
				return (JavaArrayList<MIRORELItem>)(object)((UpdateResultSet)(object)resultSet).GetRows();
			}
			JavaArrayList<MIRORELItem> rows = new JavaArrayList<MIRORELItem>();
			// The current row is read before Next is called, so the result set must already be
			// positioned on a row.
			do
			{
				object row = MelmeTro.core.MelmeTroUtil.GetEmptyItem();
				ColumnInfo[] metadata = resultSet.GetMetadata();
				for (int i = 0; i < metadata.Length; i++)
				{
					ColumnInfo column = metadata[i];
					object value = resultSet.GetValue(column.GetOrdinal());
					string text = null;
					if (value != null)
					{
						text = value.ToString();
					}
					(row as MIRORELItem).SetAttr(Utilities.GetValidAttrName((object)column.GetColumnName() as string), text);
				}
				rows.Add(row as MIRORELItem);
			}
			while (resultSet.Next());

			return rows;
		}

		/// <summary>
		/// Removes cached entries for the lowercased table name when the cache is an
		/// ExpiringQueryCache. A failure is logged at level 1 instead of thrown, so an insert that
		/// has already run is not reported as failed.
		/// </summary>
		private void ClearQueryCache()
		{
			try
			{
				object cacheManager = _dataConnection.GetPropertySynchronizer().GetQueryCache(false);
				if (cacheManager as App.Messaging.ExpiringQueryCache != null)
				{
					(cacheManager as App.Messaging.ExpiringQueryCache).Invalidate(MelmeTro.core.Utilities.ToLower(_table.GetName()));
				}
			}
			catch (Exception ex)
			{
				_dataConnection.Log(MelmeTro.core.CoreLogMessages.LocalizedMessage(ResponseParser.DecodeStringFromTable(3, 851961722, '\u0081'), MelmeTro.core.Utilities.GetExceptionMessage(ex)), 1);
			}
		}

		/// <summary>
		/// Calls double.TryParse on text cast to string. A null text makes it return false with
		/// result 0. A non-string argument makes the cast throw.
		/// </summary>
		internal static bool TryParseDouble<T0, T1>(T0 text, NumberStyles styles, T1 provider, ref double result, int key1, int key2) where T0 : class where T1 : IFormatProvider
		{
			return double.TryParse((string)(object)text, styles, provider, out result);
		}

		/// <summary>
		/// Plain decimal subtraction, which throws OverflowException when the result is out of
		/// range.
		/// </summary>
		internal static decimal SubtractDecimals(decimal minuend, decimal subtrahend, short key1, short key2)
		{
			return minuend - subtrahend;
		}

		/// <summary>
		/// Holds a byte payload and its owning DecoderBase. The class has no behavior of its own.
		/// </summary>
		internal sealed class CachedState
		{
			internal byte[] Payload;

			internal DecoderBase Owner;

			internal CachedState()
			{
			}
		}
	}
}
