/*
 * Pairs two columns when their tables pair by name and alias, and one column's name equals the
 * other's alias, with case ignored.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
	sealed class ColumnAliasMatcher : IColumnComparer
	{
		// 両方のカラムのテーブル名とエイリアスが対応しなければ判定不可能なのでfalse を返します。
		public bool Equals(SqlColumn column1, SqlColumn column2)
		{
			TableNameAliasMatcher cc = new TableNameAliasMatcher();
			// Columns with no table on either side get past this check, because the table matcher
			// accepts null.
			if (!cc.Equals(column1.GetTable(), column2.GetTable()))
			{
				return false;
			}

			// 判定式に使うのは GetColumnName と別名の照らし合わせのみとする。
			bool table1ViewColEqTable2SubqueryColumn = StringUtil.EqualsIgnoreCase(column1.GetColumnName(), column2.GetAlias());
			bool table1SubqueryColEqTable2ViewCol = StringUtil.EqualsIgnoreCase(column2.GetColumnName(), column1.GetAlias());

			return table1ViewColEqTable2SubqueryColumn || table1SubqueryColEqTable2ViewCol;
		}
	}
}
