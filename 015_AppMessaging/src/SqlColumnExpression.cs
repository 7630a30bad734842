/*
 * Column node for plain table columns, also used as the base for formula columns. It can be built
 * from a parsed column, taking its pseudo-column flag from metadata, or copied from another column
 * node along with that node's result slot, ordinal and flag. It writes itself as bracketed SQL.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
	/// <summary>
	/// This class provides methods to calculate the result of columns where a function is not applied.
	/// </summary>
	internal class SqlColumnExpression : ColumnExpressionBase

	{
		public SqlColumnExpression(SqlColumn qd, ExpressionNode amw, SqlTable amx)
			: this(qd, qd.GetValueExpr(), qd.GetColumnName(), amx, qd.GetAlias(), (string)null, amw)
		{
			SqlColumnMeta sn = qd.GetMetadata();
			if (sn != null)
			{
				ColumnInfo info = sn.GetInfo();
				if (info != null)
				{
					SetPseudoColumn(IdentifierComparison.EqualsIgnoreCase(info.GetExtraInfo("ISPSEUDOCOLUMN"), "true"));
				}
			}
		}

		protected SqlColumnExpression(ColumnNode uc)
			: this(uc.GetSourceExpression(), uc.GetValueExpression(), uc.GetColumnName(), uc.GetTable(), uc.GetColumnAlias(), ((ExpressionNode)uc).GetTableAlias(), uc.GetParent())
		{
			SetResultIndex(uc.GetResultIndex());
			SetOrdinal(uc.GetOrdinal());
			SetPseudoColumn(((ExpressionBase)uc).IsPseudoColumn());
		}

		protected SqlColumnExpression(SqlExpression column, SqlExpression sm, string name, SqlTable xs, string ar, string id, ExpressionNode expression)
			: base(column, sm, name, xs, ar, id, expression)
		{
		}

		public override void CopyStateFrom(ColumnNode ef)
		{
			if (((ExpressionNode)ef).IsCorrelated())
			{
				return;
			}
			// Equal sort orders are reported as an ambiguous column; otherwise this column takes
			// the other column's sort order, name and table. A correlated source is skipped
			// entirely.
			if (GetSortOrder() == ef.GetSortOrder())
			{
				QueryResolver.ThrowAmbiguousColumn(GetColumnName(), GetTable());
			}
			SetSortOrder(ef.GetSortOrder());
			SetColumnName(ef.GetColumnName());
			SetTable(ef.GetTable());
		}

		protected override ColumnExpressionBase CloneShallow()
		{
			return new SqlColumnExpression(this);
		}

		public override string ToString()
		{
			return "<" + GetColumnName() + ":" + GetTable() + ":" + GetTableAlias() + ">";
		}

		/// <summary>
		/// Without a table alias only the column is written, such as [name]; with alias t the
		/// result is [t].[name].
		/// </summary>
		public override TextBuilder AppendSql(TextBuilder ee)
		{
			if (!IdentifierComparison.IsNullOrEmptyName(GetTableAlias()))
			{
				ee = AppendBracketedName(ee, GetTableAlias()).Append(".");
			}
			return AppendBracketedName(ee, GetColumnName());
		}

		public static TextBuilder AppendBracketedName(TextBuilder eg, string sd)
		{
			sd = IdentifierFormatter.Escape(sd, "[", "]");
			eg.Append("[").Append(sd).Append("]");
			return eg;
		}
	}
}
