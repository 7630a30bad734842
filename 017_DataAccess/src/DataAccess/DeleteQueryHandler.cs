/*
 * Specializes SqlQueryExecutor for DELETE queries. It throws when the connection rejects the
 * delete constraint, and reports the DELETE's sub-select table as the insert source. It returns
 * row mode 0 for a criteria-free delete when the configuration allows it, and enables batching
 * from connection capabilities and options. It also builds two kinds of SQL text: a DELETE driven
 * by a select over a derived key table, and a prefixed statement naming the target table.
 */
using EvdeFen.Sql;
using nsoftware.IPWorks;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess { 
	internal sealed class DeleteQueryHandler : SqlQueryExecutor
	{
		/// <summary>
		/// Runs once per type, before the first instance or static member is used, so the resolver
		/// is registered before any handler runs.
		/// </summary>
		static DeleteQueryHandler()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public DeleteQueryHandler()
		{
		}

		protected internal override void OnVerifyQueryCanExecute()
		{
			base.OnVerifyQueryCanExecute();
			// The constraint check is skipped entirely unless the accessibility flag is set. Even
			// then it throws only when the connection fails the DELETE constraint and the query
			// really holds a delete.
			if (_enableAccessibilityConstraint)
			{
				if (!_dataConnection.CheckConstraint(ConstraintTypes.DELETE) && _query.GetDelete() != null)
				{
					throw CoreProviderExceptions.Exception(ConnectionOption.DecodeString(8, 1116034686, 8), ECertMgr.Ⴍ(0, 7, 675257417), new object[] { ResponseParser.DecodeStringFromTable(5, 851953396, 'á') });
				}
			}
		}

		protected internal override SqlTable GetInsertTable()
		{
			// Each link is checked in turn, so a query without a DELETE, or a DELETE without a
			// sub-select, yields null.
			if (_query != null && _query.GetDelete() != null && _query.GetDelete().GetSelect() != null)
			{
				return (_query.GetDelete().GetSelect() as SqlQueryStatement).GetTable();
			}
			return null;
		}

		protected internal override bool HasInsertSource()
		{
			// Uses the same conditions as GetInsertTable, so this is true exactly when that method
			// reaches its table lookup.
			if (_query != null && _query.GetDelete() != null && _query.GetDelete().GetSelect() != null)
			{
				return true;
			}
			return false;
		}

		protected internal override int GetInsertRowMode(IDataMetadata dataMetadata, SqlStatement statement)
		{
			// With no criteria the statement targets every row. Row mode 0 is chosen only if
			// SupportDeleteAll is enabled, and that option defaults to false. Otherwise the base
			// executor decides.
			if (_query.GetStatement().GetCriteria() == null && ProviderOptions.Configurations.GetConfigAsBoolean(DbOptions.SupportDeleteAll, false))
			{
				return 0;
			}
			return base.GetInsertRowMode(dataMetadata, statement);
		}

		protected internal override bool SupportsBatchOperations()
		{
			// Batching needs both conditions: the capability list must contain the decoded entry,
			// and BatchOperationMode must differ from a second decoded value, compared
			// case-insensitively.
			if (Utilities.Contains(_dataConnection.GetBatchCapabilities(_query.GetStatement()), ConnectionOption.DecodeString(13, 1116032122, 8)) && !Utilities.EqualIgnoreCase(TDS.Core.TDS_Token.DecodeCachedString(typeof(MessageBuilder3), 4, 1094176031), _dataConnection.GetDbOptionAsString(DbOptions.BatchOperationMode)))
			{
				return true;
			}
			return false;
		}

		protected internal override string BuildCreateTempTableSql(SqlCollection<SqlColumn> selList, ColumnInfo[] keyColInfos)
		{
			// The select list holds only the key column names, taken from keyColInfos in order.
			SqlCollection<SqlColumn> sqlCollection = new SqlCollection<SqlColumn>();
			ColumnInfo[] array = keyColInfos;
			for (int i = 0; i < array.Length; i++)
			{
				ColumnInfo columnInfo = array[i];
				sqlCollection.Add(new SqlGeneralColumn(columnInfo.GetColumnName()));
			}
			SqlSelectStatement sqlSelectStatement = new SqlSelectStatement();
			// The key table keeps the target's catalog and schema, and its name is the target name
			// joined with a cached suffix.
			sqlSelectStatement.SetTable(new SqlTable(_table.GetCatalog(), _table.GetSchema(), QueryPreparationStatement.ConcatenateValues<string, string>(_table.GetName(), TDS.Core.TDS_Token.DecodeCachedString(typeof(BTreeCore.CursorState), 8, 1094180578), 540, 522)));
			sqlSelectStatement.SetColumns(sqlCollection);
			SqlDeleteStatement sqlDeleteStatement = new SqlDeleteStatement();
			sqlDeleteStatement.SetTable(_table);
			// The key select becomes the DELETE's sub-select, and SqlBuilder renders the combined
			// statement as text.
			sqlDeleteStatement.SetSelect(sqlSelectStatement);
			SqlBuilder sqlBuilder = SqlBuilder.CreateBuilder();
			sqlBuilder.SetStatement(sqlDeleteStatement);
			return sqlBuilder.Build();
		}

		protected internal override string BuildUpdateSqlText(SqlCollection<SqlColumn> keyCols)
		{
			SqlBuilder sqlBuilder = SqlBuilder.CreateBuilder();
			string tableText = sqlBuilder.BuildTable(_table);
			ByteBuffer byteBuffer = new ByteBuffer();
			// The result of ECertMgr.Ⴍ is appended first, then the rendered table text. The buffer
			// is converted and cast to string.
			byteBuffer.Append(ECertMgr.Ⴍ(5, 0, 675257825)).Append(tableText);
			return (string)ValueConverter.GetValueOr<object>(byteBuffer, 874, '\u035D');
		}
	}

}
