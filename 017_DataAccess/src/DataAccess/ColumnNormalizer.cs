/*
 * Normalizes query statements as one stage in a QryNormalizePipeLine chain, getting the next stage
 * and a shared exception list through its constructor. Statements that are not query statements
 * pass through untouched. A union is split, and each side is normalized on its own. A select
 * statement is walked by a NormalizingQueryVisitor built from this stage, the error list and the
 * metadata. After that walk, any duplicate column aliases are renamed.
 */
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace DataAccess
{
	internal sealed class ColumnNormalizer : MelmeTro.core.QryNormalizePipeLine
	{
		public ColumnNormalizer(MelmeTro.core.QryNormalizePipeLine next, IList<Exception> errors) : base(next, errors)
		{
		}

		public override void Normalize(EvdeFen.Sql.SqlStatement statement, EvdeFen.Sql.IDataMetadata metadata)
		{
			if (!(statement is EvdeFen.Sql.SqlQueryStatement))
			{
				return;
			}
			// A union is normalized by recursing into its left and right sides, so the union node
			// itself is never given to the visitor and alias renaming happens separately for each
			// side.
			if (statement is EvdeFen.Sql.SqlSelectUnionStatement)
			{
				EvdeFen.Sql.SqlSelectUnionStatement union = (EvdeFen.Sql.SqlSelectUnionStatement)statement;
				Normalize(union.GetLeft(), metadata);
				Normalize(union.GetRight(), metadata);
				return;
			}
			NormalizingQueryVisitor visitor = new NormalizingQueryVisitor(this, exceptions, metadata);
			statement.Accept(visitor);

            // Give duplicate column aliases unique names
            EvdeFen.Sql.SqlSelectStatement selectStatement = (EvdeFen.Sql.SqlSelectStatement)statement;
			EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> colectionOfSqlColums = selectStatement.GetColumns();
			int last = colectionOfSqlColums.Size() - 1;
			// Columns are scanned from last to first. With aliases X, X, the later one counts one
			// duplicate and is renamed first. When the earlier one is checked, it is compared
			// against that new alias, so it keeps X as long as the new name no longer matches.
			for (int i = last; i >= 0; i--)
			{
                SqlColumn column = colectionOfSqlColums.Get(i);
                if (column is SqlWildcardColumn)
                {
                    continue;
                }
				if (column is EvdeFen.Sql.SqlGeneralColumn || column is EvdeFen.Sql.SqlFormulaColumn)
				{
					string alias = column.GetAlias();
					int duplicates = 0;
					// Unaliased columns are never renamed, and they are also skipped as comparison
					// partners.
					if (alias != null)
					{
						for (int j = 0; j < colectionOfSqlColums.Size(); j++)
						{
							SqlColumn other = colectionOfSqlColums.Get(j);
							if (j != i && other.GetAlias() != null && SmpSessionTable.KeysEqual<string, string>(alias, other.GetAlias(), 'Ò', '¼'))
							{
								duplicates++;
							}
						}
						if (duplicates > 0)
						{
							// The new alias is built from the original alias and the duplicate
							// count. A new column carrying the same table, name and value
							// expression (or parameters and over clause) is created and written
							// back at the same index.
							string text = MelmeTro.core.SQLBrokerSettingsBuilder.Concat2<object, object>(alias, duplicates, '\b', 90) as string;
							if (column is SqlGeneralColumn)
							{
								column = new SqlGeneralColumn(column.GetTable(), column.GetColumnName(), text, column.GetValueExpr());
							}
							if (column is SqlFormulaColumn)
							{
                                column = new SqlFormulaColumn(column.GetColumnName(),
                                    text,
                                    (column as SqlFormulaColumn).GetParameters(), (column as SqlFormulaColumn).GetOverClause());
                            }
							colectionOfSqlColums.Set(i, column);
						}
					}
				}
            }
            // The edited collection is written back to the statement once all columns have been
            // checked.
            selectStatement.SetColumns(colectionOfSqlColums);
        }

		/// <summary>
		/// Runs once before the type is first used, so the resource resolver is registered before
		/// any normalization happens.
		/// </summary>
		static ColumnNormalizer()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal static System.Text.RegularExpressions.Match MatchRegex<T0, T1>(T0 regex, T1 input, int key1, int key2) where T0 : System.Text.RegularExpressions.Regex where T1 : class
		{
			return regex.Match((string)(object)input);
		}
	}
}
