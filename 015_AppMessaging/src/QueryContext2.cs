using EvdeFen.Sql;

namespace App.Messaging
{
	/// <summary>
	/// What the query engine reads and sets on the plan of one query while resolving and running
	/// it (QueryPlan): roots and chains, distinct, limit and offset (kept as table and column
	/// count), tables per join level, pushdown planning, parameters and bound values.
	/// </summary>
	internal interface QueryContext2
	{
		void SetDistinct(bool distinct);

		void SetSources(GroupedColumns<string, ClauseNodes> sources, bool splitOrdered);

		void BindColumns(bool insert, bool noCrossTables, ItemList<SqlTable> list, KeyValueMap<string, ItemList<ColumnInfo>> tables, ColumnInfo[] source, int destPfx);

		void Initialize(IParameterContext context, SqlValueCache cache);

		IParameterContext GetMetaSource();

		ItemList<ExpressionNode> GetRoots();

		int GetStandaloneCount();

		void SetColumnCount(int count);

		void SetTableCount(int count);

		ItemList<ExpressionNode> GetLeftChain();

		ItemList<ExpressionNode> GetRightChain();

		ItemList<SqlTable> GetTables(int level);

		void SetTables(int level, ItemList<SqlTable> tables);

		void Prepare(int limit, int offset);

		bool HasTable(SqlTable table);

		SqlValueCache GetValueCache();

		QueryParameterCollection GetParameters(SqlTable table);

		GroupedColumns<ColumnNode, FlaggedList> GetRows(SqlTable table, int offset);

		SqlParser BuildSelect(bool distinct, SqlTable table, bool nested, IDataConnection connection);

		ItemList<ColumnNode> GetDistinctColumns(string alias);
	}
}
