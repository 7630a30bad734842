using EvdeFen.Sql;

namespace App.Messaging
{
	/// <summary>
	/// Gives the columns of a query over a system table the metadata of the fields they name:
	/// the type code (held in the field's Length, see SchemaSupport) and size, and the field's
	/// formula, which is then computed from the row instead of read. A formula or constant the
	/// select list writes itself (CASE, CAST, 'text') is computed from the row the same way.
	/// </summary>
	internal sealed class ColumnMapper : ISqlQueryVisitor
	{
		private readonly FormulaColumnInfo[] fields;
		private readonly ConnectionBase connection;
		private SqlStatement statement;
		private FormulaFactory formulaFactory;

		public ColumnMapper(ConnectionBase connection, FormulaColumnInfo[] fields)
		{
			this.connection = connection;
			this.fields = fields;
		}

		public void Visit(SqlTable table)
		{
		}

		public void Visit(SqlStatement stmt)
		{
			this.statement = stmt;
			this.formulaFactory = new FormulaFactory(connection);
			this.formulaFactory.Initialize(stmt, null);
		}

		public void Visit(SqlColumn column)
		{
			FormulaColumnInfo field = FindField(column.GetAlias());
			if (field == null)
			{
				field = FindField(column.GetColumnName());
			}
			if (field == null)
			{
				return;
			}
			int ordinal = statement != null ? statement.GetColumns().IndexOf(column) : -1;
			SqlColumnMeta meta = new SqlColumnMeta(new MetaInfo(ordinal, "", "", "", "", field.Name, field.Name, field.Length, 0, field.DataType, 0, 0, false, false, false, true, true, false, false, null, null, null));
			IFormula formula = field.Formula;
			if (formula == null && formulaFactory != null && column.GetAlias() != null)
			{
				formula = formulaFactory.CreateFormula(column.GetAlias());
				meta.SqlConstant = formulaFactory.CreateValue(column.GetAlias());
				meta.EvaluateConstant = meta.SqlConstant != null;
			}
			if (formula != null)
			{
				meta.Formula = formula;
				meta.EvaluateFormula = true;
			}
			column.SetMetadata(meta);
		}

		public void Visit(SqlConditionNode criteria)
		{
		}

		private FormulaColumnInfo FindField(string name)
		{
			if (name == null)
			{
				return null;
			}
			foreach (FormulaColumnInfo field in fields)
			{
				if (StringUtil.EqualsIgnoreCase(field.Name, name))
				{
					return field;
				}
			}
			return null;
		}
	}
}
