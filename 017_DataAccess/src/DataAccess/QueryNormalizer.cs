namespace DataAccess
{
	using System;
	using System.Collections.Generic;
	using EvdeFen.Sql;
	using MelmeTro.core;

	internal sealed class QueryNormalizer : MelmeTro.core.QryNormalizePipeLine
	{
		public QueryNormalizer(MelmeTro.core.QryNormalizePipeLine next, IList<Exception> exceptions) : base(next, exceptions)
		{
		}

		/// <summary>
		/// Unions are not rewritten themselves. Each side is normalized by recursion, and only a
		/// plain select is changed in place.
		/// </summary>
		public sealed override void Normalize(EvdeFen.Sql.SqlStatement statement, EvdeFen.Sql.IDataMetadata metadata)
		{
			if (statement is EvdeFen.Sql.SqlQueryStatement)
			{
				if (statement is EvdeFen.Sql.SqlSelectUnionStatement)
				{
					Normalize(((EvdeFen.Sql.SqlSelectUnionStatement)statement).GetLeft(), metadata);
					Normalize(((EvdeFen.Sql.SqlSelectUnionStatement)statement).GetRight(), metadata);
				}
				else
				{
					EvdeFen.Sql.SqlSelectStatement select = (EvdeFen.Sql.SqlSelectStatement)statement;
					// The visitor runs first, so the grouped-aggregate check and the column
					// folding below see the visited tree.
					select.Accept(new NormalizingQueryVisitor(this, exceptions, metadata));

					// A grouped aggregate removes the table, tables, limit, offset, having,
					// grouping and ordering clauses. The early return then skips column folding
					// for this select.
					if (SqlQueryAnalyzer.HasGroupedAggregate(select))
					{
						select.SetTable(null);
						select.SetTables(new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlTable>());
						select.SetLimitExpr(null);
						select.SetOffsetExpr(null);
						select.SetHavingClause(null);
						select.SetGroupByClause(new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlExpression>(), false);
						select.SetOrderBy(new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlOrderSpec>());
						return;
					}

					EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> columns = select.GetColumns();
					for (int i = 0; i < columns.Size(); i++)
					{
						EvdeFen.Sql.SqlExpression expr = columns.Get(i);
						// Only formula columns are candidates for folding. Plain columns and
						// constants are left as they are.
						if (expr is EvdeFen.Sql.SqlColumn && expr is EvdeFen.Sql.SqlFormulaColumn)
						{
							EvdeFen.Sql.SqlFormulaColumn formula = (EvdeFen.Sql.SqlFormulaColumn)(EvdeFen.Sql.SqlColumn)expr;
							object colName = formula.GetColumnName();

							bool foldable = false;

							// A match on this name makes the column foldable without inspecting
							// its arguments.
							if (MelmeTro.core.Utilities.EqualIgnoreCase(MelmeTro.Formatters.toitalic.Ⴃ(991558007, '"', 5), MelmeTro.core.Utilities.ToUpper(colName as string)))
							{
								foldable = true;
							}
							else if (MelmeTro.core.Utilities.EqualIgnoreCase(nsoftware.IPWorks.ECertMgr.Ⴍ(14, 3, 675251158), MelmeTro.core.Utilities.ToUpper(colName as string))
								|| MelmeTro.core.Utilities.EqualIgnoreCase(ReturnValueCommand.DecodeTableEntry(1079446677, 24, 1, 11L), MelmeTro.core.Utilities.ToUpper(colName as string)))
							{
								// For these two names, a nested call to a third name over a
								// literal turns the whole column into a fixed numeric constant
								// under the same alias. Any other argument leaves the column
								// foldable by the general rule below.
								object param = formula.GetParameters().Get(0);
								if (param is EvdeFen.Sql.SqlFormulaColumn)
								{
									EvdeFen.Sql.SqlFormulaColumn inner = (EvdeFen.Sql.SqlFormulaColumn)param;
									if (MelmeTro.core.Utilities.EqualIgnoreCase(nsoftware.IPWorks.ECertMgr.Ⴍ(2, 5, 675254612), inner.GetColumnName())
										&& inner.GetParameters().Get(0) is EvdeFen.Sql.SqlValueExpression)
									{
										EvdeFen.Sql.SqlValue value = new EvdeFen.Sql.SqlValue(EvdeFen.Sql.SqlValueType.NUMBER, ResponseParser.DecodeStringFromTable(6, 851953111, 'I'));
										columns.Set(i, new EvdeFen.Sql.SqlConstantColumn(formula.GetAlias(), new EvdeFen.Sql.SqlValueExpression(value)));
										continue;
									}
								}

								foldable = true;
							}

							// A column whose name matched nothing above and is not a known
							// aggregation keeps its formula.
							if (!foldable && !EvdeFen.Sql.SqlUtilities.IsKnownAggragation(colName as string))
							{
								continue;
							}

							// Folding happens only when the first argument is a literal. Keeping
							// the alias leaves the result column name unchanged.
							if (formula.GetParameters().Get(0) is EvdeFen.Sql.SqlValueExpression)
							{
								EvdeFen.Sql.SqlValueExpression param0 = (EvdeFen.Sql.SqlValueExpression)formula.GetParameters().Get(0);
								columns.Set(i, new EvdeFen.Sql.SqlConstantColumn(formula.GetAlias(), param0));
							}
						}
					}
				}
			}
		}

		static QueryNormalizer()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
