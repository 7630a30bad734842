using EvdeFen.Sql;

namespace App.Messaging
{
	/// <summary>
	/// Used when gathering tables so that only nested-query tables, including those reached through
	/// joins, are picked up. The copy keeps just the query and the alias.
	/// </summary>
	sealed class NestedQueryTableMatch : ITableMatch
	{
		/// <summary>
		/// マッチしたテーブルを与えて新規のテーブル オブジェクトを返します。
		/// </summary>
		/// <param name="table"></param>
		/// <returns></returns>
		public SqlTable Create(SqlTable table, TablePartType type)
		{
			return new SqlTable(table.GetQuery(), table.GetAlias());
		}

		/// <summary>
		/// 与えられたテーブルのマッチする種類を返します。
		/// </summary>
		/// <param name="table"></param>
		/// <param name="type"></param>
		/// <returns></returns>
		public bool Accept(SqlTable table, TablePartType type)
		{
			return type == TablePartType.NestedQuery || (type == TablePartType.JoinPart && table.IsNestedQueryTable());
		}

		/// <summary>
		/// SqlTable の展開は対象外です
		/// </summary>
		/// <param name="table"></param>
		/// <param name="type"></param>
		/// <returns></returns>
		public bool Unwind(SqlTable table, TablePartType type)
		{
			// Returning false means no matched table is expanded further.
			return false;
		}
	}
}
