using EvdeFen.Sql;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
	/// <summary>
	/// A SELECT answered without a source: the DUAL table with its one DUMMY column and its one row
	/// (015's DualTableQuery under 017's names; OnPrepare is its ApplyDefaults, ExecuteQuery its
	/// ExecuteCore, GetSchemas its CreateColumnMap).
	/// </summary>
	internal class DualQueryStatement : EvdeFenStatement
	{
		/// <summary>
		/// The DUAL table's one column, built once (under SyncRoot) and shared.
		/// </summary>
		private static ColumnInfo[] dualColumns;

		protected internal static object SyncRoot = new object();

		private FormulaResolverImpl formulaResolver;

		protected internal override void OnPrepare()
		{
			base.OnPrepare();
			_table = GetTable();
			_preparedSchemas = GetSchemas("", "", _table.GetName(), null);
			formulaResolver = new FormulaResolverImpl(_dataConnection);
			formulaResolver.Prepare(_query, _preparedSchemas);

			if (!Utilities.IsNullOrEmpty(_table.GetName()) && _query.GetSelect() != null)
			{
				UpdateQuery(AsteriskResolver.ExpandAsterisk(_query, this));
			}

			MetadataSchemaMgr mgr = new MetadataSchemaMgr(_dataConnection, formulaResolver, _table.GetCatalog(), _table.GetSchema(), _table.GetName(), _preparedSchemas);
			_query.GetSelect().Accept(mgr);
		}

		protected internal override IResultSet ExecuteQuery()
		{
			SqlQueryStatement select = _query.GetSelect();
			_dataConnection.TestConnection();
			JavaArrayList<MIRORELItem> rows = new JavaArrayList<MIRORELItem>();
			MIRORELItem row = MelmeTroUtil.GetEmptyItem();
			row.SetAttr("DUMMY", "X");
			rows.Add(row);
			return new QueryResultSet(rows, select, _dataConnection, this);
		}

		protected internal virtual JavaHashtable<string, ColumnCollection> GetSchemas(string catalogName, string schemaName, string tableName, JavaArrayList<SqlJoin> joins)
		{
			JavaHashtable<string, ColumnCollection> schemas = new JavaHashtable<string, ColumnCollection>();
			if (Utilities.EqualIgnoreCase(tableName, "DUAL"))
			{
				schemas.Put(tableName.ToLower(), CreateDualColumns(catalogName, schemaName, tableName.ToLower()));
			}
			return schemas;
		}

		/// <summary>
		/// Creates the schema of the DUAL table and keeps it in a synchronized static array.
		/// </summary>
		private ColumnCollection CreateDualColumns(string catalogName, string schemaName, string tableName)
		{
			lock (SyncRoot)
			{
				if (dualColumns == null)
				{
					dualColumns = new ColumnInfo[] { MetadataUtil.GetColumnDescriptor(tableName, catalogName, schemaName, "DUMMY", "255", 0, "string", false, true, null, "", "", "", false, null, false) };
				}
			}
			return new ColumnCollection(dualColumns);
		}
	}
}
