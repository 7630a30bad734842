/*
 * Answers metadata queries. Normal runs, and schema-only runs on providers that allow them, pass
 * the query to the executing data context. Other schema-only requests on a named table fetch the
 * table's column info and build a select of its key columns. That select is resolved and walked by
 * a metadata visitor, then wrapped in a result set with no rows.
 */
using EvdeFen.Sql;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
	internal sealed class MetadataQueryStatement : QueryStatementBase
	{
		protected internal override void OnPrepare()
		{
			ResolveParametersValue();
		}

		protected internal override EvdeFen.Sql.IResultSet ExecuteQuery()
		{
			object metadatas_schemaMgr = null;
			// Only a schema-only request goes past this point, and only when
			// SupportSchemaOnlyQuery is off; the setting defaults to false.
			if (!CCmdBehavior.IsSchemaOnly(_behavior) || ProviderOptions.Configurations.GetConfigAsBoolean(EvdeFen.Sql.DbOptions.SupportSchemaOnlyQuery, false))
			{
				return CreateResultSet();
			}
			object sqlQuery = _query;
			object sqlTable = GetTable();
			// Column info is looked up by table name, so without a table or name the query runs
			// normally.
			if (ReferenceEquals(sqlTable, null) || ReferenceEquals(((EvdeFen.Sql.SqlTable)sqlTable).GetName(), null))
			{
				return CreateResultSet();
			}
			ProviderOptions2 options1 = new ProviderOptions2();
			options1.EnableLogging = false;
			options1.UseDefaults = false;
			options1.EnableTracing = false;
			options1.DisableFallback = false;
			ColumnInfo[] columns = (ColumnInfo[])_dataConnection.GetColumnInfo(((EvdeFen.Sql.SqlTable)sqlTable).GetCatalog(), ((EvdeFen.Sql.SqlTable)sqlTable).GetSchema(), ((EvdeFen.Sql.SqlTable)sqlTable).GetName(), options1);
			EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> columns1 = new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>();
			// Only key columns are kept; for example, a table with three columns, one of them a
			// key, gives a one-column select.
			for (int i = 0; i < columns.Length; ++i)
			{
				if (columns[i].GetIsKey())
				{
					columns1.Add(new EvdeFen.Sql.SqlGeneralColumn(columns[i].GetColumnName()));
				}
			}
			// With no key column, sqlQuery stays the original query and the result set is built on
			// its statement without the resolver and visitor pass.
			if ((columns1).Size() > 0)
			{
				EvdeFen.Sql.SqlSelectStatement statement = new EvdeFen.Sql.SqlSelectStatement((EvdeFen.Sql.Dialect)null);
				statement.SetColumns(columns1);
				statement.SetTable(_table);
				sqlQuery = new EvdeFen.Sql.SqlParser(statement);
				JavaHashtable<string, ColumnCollection> tableNameToColumnMap = new JavaHashtable<string, ColumnCollection>();
				// The map hands the fetched columns to both the resolver and the visitor, keyed by
				// table name.
				tableNameToColumnMap.Put(((EvdeFen.Sql.SqlTable)sqlTable).GetName(), new ColumnCollection(columns));
				IFormulaResolver resolver = new FormulaResolverImpl(_dataConnection);
				((FormulaResolverImpl)resolver).SetSourceResolvesFunctions(null);
				((FormulaResolverImpl)resolver).Prepare((EvdeFen.Sql.SqlParser)sqlQuery, tableNameToColumnMap);
				EvdeFen.Sql.ISqlQueryVisitor visitor = new MetadataSchemaMgr(_dataConnection, resolver, ((EvdeFen.Sql.SqlTable)sqlTable).GetCatalog(), ((EvdeFen.Sql.SqlTable)sqlTable).GetSchema(), ((EvdeFen.Sql.SqlTable)sqlTable).GetName(), tableNameToColumnMap);
				((EvdeFen.Sql.SqlParser)sqlQuery).GetStatement().Accept((MetadataSchemaMgr)visitor);
			}
			// The empty row list gives a result that describes columns but has no rows.
			metadatas_schemaMgr = new QueryResultSet(new JavaArrayList<MelmeTro.MIRORELItem>(), ((EvdeFen.Sql.SqlParser)sqlQuery).GetStatement(), _dataConnection, this);
			return (EvdeFen.Sql.IResultSet)metadatas_schemaMgr;
		}

		public override void Normalize(EvdeFen.Sql.SqlParser a_sql)
		{
		}

		protected internal override EvdeFen.Sql.IResultSet CreateResultSet()
		{
			object executingDataContext = GetExecutingDataContextChain();
			EvdeFen.Sql.IResultSet resultSet = ((EvdeFen.Sql.IDataAccess)executingDataContext).ExecuteQuery(new EvdeFen.Sql.SQLQuery(_query, GetCommandType(), null, null), _commandParameters, GetBehavior()) as EvdeFen.Sql.IResultSet;
			return resultSet;
		}

		/// <summary>
		/// The argument must be a StringBuilder; a larger length pads it with null characters, and
		/// a smaller one truncates it.
		/// </summary>
		internal static void SetLength<T0>(T0 builder, int length, int key1, char key2) where T0 : class
		{
			((System.Text.StringBuilder)(object)builder).Length = length;
		}
	}
}
