/*
 * Rewrites RIGHT joins in a query's FROM clause into equivalent LEFT joins as one stage of a
 * normalizing pipeline. Normalize walks union branches, visits each select with a
 * NormalizingQueryVisitor, and then handles each FROM entry that holds a RIGHT join. That entry is
 * first flattened into a left-nested join tree by FlattenJoins, then rewritten by
 * ConvertRightJoins, which swaps the two sides of each RIGHT join. The rewritten entries are
 * written back into the select's table list.
 */
using System;
using System.Collections.Generic;
using MelmeTro.core;
using EvdeFen.Sql;

namespace DataAccess
{

	internal sealed class JoinQueryNormalizer : QryNormalizePipeLine
	{

		public JoinQueryNormalizer(QryNormalizePipeLine next, IList<Exception> exceptions)
			: base(next, exceptions)
		{ }

		/// <summary>
		/// Any statement that is not a query is left unchanged. Union statements only recurse, so
		/// every branch of a nested union gets normalized.
		/// </summary>
		public override void Normalize(SqlStatement q, IDataMetadata databaseSchema)
		{
			if (q is SqlQueryStatement)
			{
				if (q is SqlSelectUnionStatement)
				{
					SqlSelectUnionStatement unionStatement = (SqlSelectUnionStatement)q;
					Normalize(unionStatement.GetLeft(), databaseSchema);
					Normalize(unionStatement.GetRight(), databaseSchema);
				}
				else
				{
					SqlSelectStatement select = (SqlSelectStatement)q;
					// The visitor runs before this select's own FROM entries are rewritten.
					select.Accept(new NormalizingQueryVisitor(this, exceptions, databaseSchema));
					SqlCollection<SqlTable> tables = select.GetTables();
					bool anyJoins = false;
					for (int i = 0; i < tables.Size(); i++)
					{
						object table = tables.Get(i);
						// Entries without a RIGHT join anywhere in their join chain or nested
						// joins are kept as they are.
						if (HasRightJoin(table as SqlTable))
						{
							anyJoins = true;
							SqlTable dataSource = FlattenJoins(table as SqlTable);
							SqlTable columns = ConvertRightJoins(dataSource);
							tables.Set(i, columns);
						}
					}
			
					// The table list is only stored back when at least one entry was replaced.
					if (anyJoins)
					  select.SetTables(tables);
				}
			}
		}

		/// <summary>
		/// Turns a right-leaning join chain into a left-nested tree. Example: A J1 B J2 C becomes
		/// A' J1 B', which is then wrapped as a nested table and joined with J2 to C', giving ((A
		/// J1 B) J2 C). Every copied table has its own join removed.
		/// </summary>
		private static SqlTable FlattenJoins(SqlTable targetTable)
		{
			if (targetTable == null || targetTable.GetJoin() == null)
		      return targetTable;

			ISqlCloneable dataSource;
			// The starting side drops the table's join. A nested join is used directly, and a
			// subquery keeps only its query and alias.
			if (targetTable.IsNestedJoinTable())
				dataSource = targetTable.GetNestedJoin();
			else if (targetTable.IsNestedQueryTable())
			    dataSource = new SqlTable(targetTable.GetQuery(), targetTable.GetAlias());
			else
			    dataSource = new SqlTable(targetTable.GetCatalog(), targetTable.GetSchema(), 
                    targetTable.GetName(), targetTable.GetAlias(), (SqlJoin)null,
                    targetTable.GetNestedJoin(), targetTable.GetQuery(),
                    targetTable.GetTableValueFunction(), targetTable.GetCrossApply());

			SqlJoin sqlJoin = targetTable.GetJoin();
			do
			{
				SqlTable pseudoColumnTable = sqlJoin.GetTable();
				SqlTable newDataSource = new SqlTable(pseudoColumnTable.GetCatalog(), 
                    pseudoColumnTable.GetSchema(),
                    pseudoColumnTable.GetName(), pseudoColumnTable.GetAlias(),
   				    (SqlJoin)null,
   				    pseudoColumnTable.GetNestedJoin(),
				    pseudoColumnTable.GetQuery(),
   				    pseudoColumnTable.GetTableValueFunction(),
                    pseudoColumnTable.GetCrossApply()
                    );

				// Once the accumulated side already carries a join, it is wrapped as a nested join
				// table so that the next join applies to the whole group.
				if ((dataSource as SqlTable).HasJoin())
				{
					dataSource = new SqlTable((string)null, dataSource as SqlTable);
				}

				dataSource = QueryRewriter.AppendJoin(dataSource as SqlTable, 
				    newDataSource, 
				    sqlJoin.GetJoinType(),
				    sqlJoin.HasOuter(),
				    sqlJoin.IsEach(),
				    sqlJoin.GetCondition()
                    );

				// The next join is taken from the original joined table, not from its join-free
				// copy.
				sqlJoin = pseudoColumnTable.GetJoin();
			}
			while (sqlJoin != null);

			return dataSource as SqlTable;
		}

		/// <summary>
		/// Searches the nested join and then the whole join chain, stopping at the first RIGHT join
		/// it finds.
		/// </summary>
		private static bool HasRightJoin(SqlTable fromTable)
		{
			bool result = false;
			if (fromTable != null)
			{
				if (fromTable.IsNestedJoinTable())
				{
					result = HasRightJoin(fromTable.GetNestedJoin());
				}

				if (!result && fromTable.HasJoin())
				{
					object joinTable = fromTable.GetJoin();
					if ((joinTable as SqlJoin).GetJoinType() == JoinType.RIGHT)
					{
						result = true;
					}
					else
					{
						result = HasRightJoin((joinTable as SqlJoin).GetTable());
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Rewrites T RIGHT JOIN X ON c as X LEFT JOIN T ON c, keeping the condition and flags. The
		/// input is expected in the flattened shape, so only the top-level join is swapped here,
		/// while nested groups are handled by recursion.
		/// </summary>
		private static SqlTable ConvertRightJoins(SqlTable fromTable)
		{
			if (fromTable == null)
				return fromTable;

			if (!fromTable.HasJoin() && !fromTable.IsNestedJoinTable())
				return fromTable;

			if (fromTable.IsNestedJoinTable())
			{
				SqlTable nestedJoin = fromTable.GetNestedJoin();
				SqlTable convertedJoin = ConvertRightJoins(nestedJoin);
				// A new table is built only when the nested part actually changed, so unchanged
				// nested joins keep their original instance.
				if (!ReferenceEquals(nestedJoin, convertedJoin))
				{
					fromTable = new SqlTable(
							fromTable.GetCatalog(), 
							fromTable.GetSchema(),
							fromTable.GetName(), 
							fromTable.GetAlias(),
							fromTable.GetJoin(), 
							convertedJoin, 
							fromTable.GetQuery(), 
							fromTable.GetTableValueFunction(),
							fromTable.GetCrossApply()
					        );
				}
			}

			if (fromTable.GetJoin() == null)
				return fromTable;

			object join = fromTable.GetJoin();
			if ((join as SqlJoin).GetJoinType() != JoinType.RIGHT)
				return fromTable;

			// The right side becomes the new outer table. If it is a nested join group, that group
			// is converted first.
			object pseudoColumnTable = (join as SqlJoin).GetTable();
			if ((pseudoColumnTable as SqlTable).IsNestedJoinTable())
			{
				pseudoColumnTable = ConvertRightJoins(pseudoColumnTable as SqlTable);
			}

			object dataSource = pseudoColumnTable as SqlTable;

			// The old left side is rebuilt without its join so it can become the right side of the
			// LEFT join, keeping its form as a nested join, subquery, table-valued function or
			// plain table.
			if (fromTable.IsNestedJoinTable())
			{
				pseudoColumnTable = new SqlTable((string)null, fromTable.GetNestedJoin());
			}
			else if (fromTable.IsNestedQueryTable())
			{
				pseudoColumnTable = new SqlTable(fromTable.GetQuery(), fromTable.GetName(), fromTable.GetAlias());
			}
			else if (fromTable.IsFunctionValueTable())
			{
			    pseudoColumnTable = new SqlTable(
						   fromTable.GetTableValueFunction()
						   );
			}
			else
            {
                pseudoColumnTable = new SqlTable(
	                   fromTable.GetCatalog(), 
					   fromTable.GetSchema(), 
					   fromTable.GetName(), 
					   fromTable.GetAlias(),
					   (SqlJoin)null,
					   fromTable.GetNestedJoin(), 
					   fromTable.GetQuery(), 
				       fromTable.GetTableValueFunction(),
					   fromTable.GetCrossApply()
			        );
            }

            // The result copies the former right-side table but attaches the new LEFT join, which
            // replaces any join that table had.
            join = new SqlJoin(JoinType.LEFT, pseudoColumnTable as SqlTable, (join as SqlJoin).GetCondition(), (join as SqlJoin).IsEach(), (join as SqlJoin).HasOuter());
            fromTable = new SqlTable(
					(dataSource as SqlTable).GetCatalog(), 
					(dataSource as SqlTable).GetSchema(), 
					(dataSource as SqlTable).GetName(), 
					((SqlTable)dataSource).GetAlias(),
			        (join as SqlJoin), 
					(dataSource as SqlTable).GetNestedJoin(), 
					(dataSource as SqlTable).GetQuery(), 
					(dataSource as SqlTable).GetTableValueFunction(),
					((SqlTable)dataSource).GetCrossApply()
			        );

			return fromTable;
		}
	}
}
