using EvdeFen.Sql;

namespace App.Messaging
{
	/// <summary>
	/// This class represents a formula column and writes it out as SQL.
	/// </summary>
	internal class FormulaColumnExpression : SqlColumnExpression, ColumnNode, ExpressionBase, ExpressionNode, IColumnMeta, IValue
	{
		public FormulaColumnExpression(SqlFormulaColumn qd, ExpressionNode amw, SqlTable amx)
			: base(qd, amw, amx)
		{
		}
		protected FormulaColumnExpression(FormulaColumnExpression en)
			: base(en)
		{
		}

		protected override ColumnExpressionBase CloneShallow()
		{
			return new FormulaColumnExpression(this);
		}


		/// <summary>
		/// This method builds the SQL text of the formula column and appends it to the specified builder.
		/// </summary>
		public override TextBuilder AppendSql(TextBuilder ee)
		{
			// The formula is rendered by the shared SQL builder as a one-column list rather than
			// by hand, so its SQL text matches what the builder emits for any other column list.
			SqlBuilder ieb = SqlBuilder.CreateBuilder();
			SqlCollection<SqlColumn> iyu = new SqlCollection<SqlColumn>();
			iyu.Add((SqlColumn)(SqlFormulaColumn)GetSourceExpression());
			return ee.Append(ieb.BuildColumns(iyu));
		}


		/// <summary>
		/// A formula is treated as a single leaf node, so its parameters are not walked as child
		/// expressions.
		/// </summary>
		public override bool IsLeaf()
		{
			return true;
		}
	}
}
