/*
 * Checks the table references in a query's join chain and the table qualifiers on its columns.
 * Visit(SqlTable) expands nested tables, then walks the chain one join at a time, checking each
 * join condition against the tables gathered so far. Visit(SqlColumn) and Visit(SqlConditionNode)
 * reject a column qualifier that matches no table passed to the constructor. Any failure during
 * collection or condition checks is rethrown as a MIRORELException carrying the inner message.
 */
using System;
using EvdeFen.Sql;

namespace DataAccess {
	internal sealed partial class JoinTableVisitor : ISqlQueryVisitor {

		private OperationResolver.TableCollectionHolder tableHolder = new OperationResolver.TableCollectionHolder();

		/// <summary>
		/// Runs the resolver registration once, before the type is first used.
		/// </summary>
		static JoinTableVisitor() {
			QueryNormalizer2.RegisterResourceResolver();
		}

		public JoinTableVisitor(SqlCollection<SqlTable> knownTables) {
			this.tableHolder.Tables = knownTables;
		}

		public void Visit(SqlTable table) {

			SqlCollection<SqlTable> tables = new SqlCollection<SqlTable>();

			TableCollectingVisitor collector = new TableCollectingVisitor(tables, new NonJoinTableMatch());

			JoinConditionVisitor.ExpandNestedTables(table);

			try {
				table.Accept(collector);
			} catch (Exception ex) {
				throw new MelmeTro.MIRORELException(MelmeTro.Formatters.toitalic.Ⴃ(991533890, 'C', 2), MelmeTro.core.Utilities.GetExceptionMessage(ex));
			}

			// The joined side is collected into its own list, so the condition visitor sees
			// earlier tables apart from new ones, and the two lists merge only after the check.
			// For A JOIN B JOIN C, B's condition sees {A} and {B}, then C's sees {A,B} and {C}.
			while (table.HasJoin()) {

				ISqlCloneable join = table.GetJoin();
				SqlCollection<SqlTable> joinedTables = new SqlCollection<SqlTable>();
				TableCollectingVisitor joinCollector = new TableCollectingVisitor(joinedTables, new NonJoinTableMatch());

				JoinConditionVisitor.ExpandNestedTables(((SqlJoin) join).GetTable());

				try {
					((SqlJoin) join).GetTable().Accept(joinCollector);
				} catch (Exception ex) {
					throw new MelmeTro.MIRORELException(MelmeTro.Formatters.toitalic.Ⴃ(991533890, 'Q', 2), MelmeTro.core.Utilities.GetExceptionMessage(ex));
				}

				if (((SqlJoin) join).GetCondition() != null) {
					ISqlQueryVisitor conditionVisitor = new JoinConditionVisitor(tables, joinedTables);
					try {
						((SqlJoin) join).GetCondition().Accept(conditionVisitor);
					} catch (Exception ex) {
						throw new MelmeTro.MIRORELException(MelmeTro.Formatters.toitalic.Ⴃ(991533892, 'F', 4), MelmeTro.core.Utilities.GetExceptionMessage(ex));
					}
				}

				// Moving to the joined table lets the next HasJoin test follow the chain; without
				// it the same join would repeat.
				table = ((SqlJoin) join).GetTable();

				tables.AddAll(joinedTables);
			}
		}

		public void Visit(SqlStatement statement) {
		}

		public void Visit(SqlColumn column) {
			// A column with no table qualifier passes unchecked.
			if (null != column.GetTable()) {
				if (!ContainsAlias(column.GetTable().GetAlias(), tableHolder.Tables)) {
					string loc1 = MelmeTro.Formatters.toitalic.Ⴃ(991533896, 'û', 8);
					string loc2 = StringResolver.DecodeString(14L, null, 994180596, 3);
					object[] loc3 = new object[] { column.GetTable().GetAlias() };
					throw ErrorMessages.CreateException(loc1, loc2, loc3);
				}
			}
		}

		public void Visit(SqlConditionNode node) {
			// Only criteria are checked, and only those sides that are plain columns.
			if (node is SqlCriteria) {
				SqlCriteria criteria = (SqlCriteria) node;

				if (criteria.GetLeft() is SqlColumn) {
					Visit((SqlColumn) criteria.GetLeft());
				}

				if (criteria.GetRight() is SqlColumn) {
					Visit((SqlColumn) criteria.GetRight());
				}
			}
		}

		/// <summary>
		/// Compares case-insensitively against each table's alias, then its name, and stops at the
		/// first match; an empty collection gives false.
		/// </summary>
		public static bool ContainsAlias(string alias, SqlCollection<SqlTable> tables) {
			bool found = false;

			using (SqlCollectionEnum<SqlTable> enumerator = tables.GetEnumerator()) {
				while (enumerator.MoveNext()) {
					SqlTable table = enumerator.Current;

					if (MelmeTro.core.Utilities.EqualIgnoreCaseInvariant(alias, table.GetAlias())) {
						found = true;
						break;
					} else if (MelmeTro.core.Utilities.EqualIgnoreCaseInvariant(alias, table.GetName())) {
						found = true;
						break;
					}
				}
			}

			return found;
		}

	}
}
