/*
 * Rewrites a formula column whose name appears in a fixed mapping table into a new formula column
 * that carries the mapped formula text. It also defines the base for chained query transformers.
 * IsMappable accepts only SqlFormulaColumn instances whose name matches a table entry. MapColumn
 * casts without checking, so it should only receive columns that passed IsMappable.
 * QueryTransformerBase links each transformer to an optional parent, so a logger or target name
 * set on any link reaches every link above it.
 */
using EvdeFen.Sql;
using MelmeTro.core;
namespace DataAccess
{
	internal sealed class FormulaColumnRewriter2 : IColumnExpressionMapper
	{
		/// <summary>
		/// Each row lists candidate column names followed by one replacement formula; both loops
		/// stop one short of the row end, so with three entries per row the first two are compared
		/// to the column name and the third is what gets emitted.
		/// </summary>
		private static readonly string[][] FormulaMappings = new string[2][]
		{
			new string[3]
			{
				ReturnValueCommand.DecodeTableEntry(1079432982, 19, 7, 14L),
				ResponseParser.DecodeStringAlternate(0, 333553744, '\r'),
				MIMEPart.Ⴃ(null, 4, '\u008B', 278974700)
			},
			new string[3]
			{
				ConnectionOption.DecodeString(6, 1116065626, 2),
				ResponseParser.DecodeStringFromTable(5, 851934426, 'Ì'),
				ConnectionOption.DecodeString(9, 1116030097, 4)
			}
		};

		public SqlExpression MapColumn(SqlColumn column)
		{
			// Unchecked cast: a column that is not a SqlFormulaColumn throws InvalidCastException
			// here, which a prior IsMappable check rules out.
			SqlFormulaColumn formulaColumn = (SqlFormulaColumn)column;
			string text = null;
			for (int i = 0; i < FormulaMappings.Length; i++)
			{
				string[] array = FormulaMappings[i];
				for (int j = 0; j < array.Length - 1; j++)
				{
					if (SmpSessionTable.KeysEqual<string, string>(array[j], column.GetColumnName(), 'ǚ', 'ƴ'))
					{
						text = array[array.Length - 1];
						// This break only leaves the inner loop; the null check below ends the
						// outer loop, so the first matching row in table order wins.
						break;
					}
				}
				if (text != null)
				{
					break;
				}
			}
			if (text == null)
			{
				// No row matched, so the column is returned unchanged.
				return column as SqlExpression;
			}
			// The new column gets the existing alias when there is one, otherwise the old column
			// name in the same argument position, and keeps the original parameters.
			if (formulaColumn.HasAlias())
			{
				return new SqlFormulaColumn(text, formulaColumn.GetAlias(), formulaColumn.GetParameters());
			}
			return new SqlFormulaColumn(text, formulaColumn.GetColumnName(), formulaColumn.GetParameters());
		}

		public bool IsMappable(SqlColumn column)
		{
			if (!(column is SqlFormulaColumn))
			{
				return false;
			}
			for (int i = 0; i < FormulaMappings.Length; i++)
			{
				string[] array = FormulaMappings[i];
				for (int j = 0; j < array.Length - 1; j++)
				{
					if (SmpSessionTable.KeysEqual<string, string>(array[j], column.GetColumnName(), '\t', 'g'))
					{
						return true;
					}
				}
			}
			return false;
		}
	}
	internal abstract class QueryTransformerBase
	{
		/// <summary>
		/// Next transformer in the chain, or null at its end; subclasses hand their result to it
		/// after doing their own work.
		/// </summary>
		protected readonly QueryTransformerBase parentTransformer;

		protected IDaemonLogger daemonLogger;

		protected string targetName;

		public abstract SqlParser Transform(SqlParser parser);

		protected QueryTransformerBase(QueryTransformerBase parent)
		{
			parentTransformer = parent;
		}

		/// <summary>
		/// Walks a union tree depth first, left side before right, and calls VisitSelect for each
		/// plain select it reaches; other statement kinds are ignored.
		/// </summary>
		protected void VisitStatement(SqlQueryStatement statement)
		{
			if (statement is SqlSelectUnionStatement)
			{
				VisitStatement(((SqlSelectUnionStatement)statement).GetLeft());
				VisitStatement(((SqlSelectUnionStatement)statement).GetRight());
			}
			else if (statement is SqlSelectStatement)
			{
				VisitSelect((SqlSelectStatement)statement);
			}
		}

		/// <summary>
		/// Hook for subclasses; does nothing by default.
		/// </summary>
		protected virtual void VisitSelect(SqlSelectStatement statement)
		{
		}

		public void SetLogger(IDaemonLogger logger)
		{
			daemonLogger = logger;
			// Forwards up the parent chain so one call configures every transformer in it.
			if (parentTransformer != null)
			{
				parentTransformer.SetLogger(logger);
			}
		}

		public void SetTargetName(string name)
		{
			targetName = name;
			if (parentTransformer != null)
			{
				parentTransformer.SetTargetName(name);
			}
		}
	}
}
