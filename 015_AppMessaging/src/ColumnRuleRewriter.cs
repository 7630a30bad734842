/*
 * Applies a list of column rules to each column that the base SqlModifier visits. Rules are
 * registered first through AddRenameRule and AddAliasRule. For every column, Visit works out a
 * clause kind and resolves the column's table through the statement, then keeps each rule whose
 * Matches accepts that table and column. It applies the kept rules' Rewrite in order, each one
 * taking the previous result, before handing the column to base.Visit.
 */
using EvdeFen.Sql;
using System;

namespace App.Messaging {

	internal sealed partial class ColumnRuleRewriter : SqlModifier {
		/// <summary>
		/// Rules are held in the order they were added, and that order is the order in which
		/// Rewrite runs.
		/// </summary>
		private ItemList<ColumnRule> rules;
		public ColumnRuleRewriter() {
            this.rules = new ItemList<ColumnRule>();
        }

        public void AddRenameRule(string catalog, string schema, string table, string column, string newName) {
            ColumnRuleRewriter.RenameColumnRule rule = new ColumnRuleRewriter.RenameColumnRule(catalog, schema, table, column, newName);
            this.rules.Add(rule);
        }
        public void AddAliasRule(string catalog, string schema, string table, string column) {
            ColumnRuleRewriter.AliasColumnRule rule = new ColumnRuleRewriter.AliasColumnRule(catalog, schema, table, column);
            this.rules.Add(rule);
        }

        /// <summary>
        /// The rules are chosen from the column as it arrives, before any Rewrite runs, so a rename
        /// does not change which of the later rules apply. If an alias rule was added before a
        /// rename of price to cost, price becomes price aliased price, then cost aliased price. In
        /// the reverse order it becomes cost, then cost aliased cost.
        /// </summary>
        protected override SqlColumn Visit(SqlColumn column) {
            int num = this.GetClauseKind(column);
            ColumnRule[] array = this.GetMatchingRules(num, column);
			foreach (ColumnRule rule in array) {
                column = rule.Rewrite(column);
            }
            return base.Visit(column);
        }

        private ColumnRule[] GetMatchingRules(int kind, SqlColumn column) {
            ItemList<ColumnRule> matches = new ItemList<ColumnRule>();
            int num = this.rules.Size();
            // An unqualified column passes null to GetResolvedTable, and whatever that returns
            // decides which branch below runs.
            SqlTable resolvedTable = base._statement.GetResolvedTable((column.GetTable() == null) ? null : column.GetTable().GetName());
            for(int i = 0; i < num; i++) {
                ColumnRule rule = this.rules.Get(i);
                // With no resolved table the rule sees null catalog, schema and table, so only the
                // column name is offered for matching.
                bool flag = resolvedTable == null;
                if(flag) {
                    bool flag2 = rule.Matches(kind, null, null, null, column.GetColumnName());
                    if(flag2) {
                        matches.Add(rule);
                    }
                } else {
                    bool flag3 = rule.Matches(kind, resolvedTable.GetCatalog(), resolvedTable.GetSchema(), resolvedTable.GetName(), column.GetColumnName());
                    if(flag3) {
                        matches.Add(rule);
                    }
                }
            }
            return matches.ToArray(typeof(ColumnRule));
        }

        private int GetClauseKind(SqlColumn column) {
            int result = 0;
            // Membership in the select list is checked first and wins over _clause, giving kind 1.
            // The other kinds are 3 for criteria, 4 for GROUP BY, 5 for HAVING and 6 for ORDER BY.
            // Any other clause gives 0.
            bool flag = base._statement.GetColumns().IndexOf(column) > -1;
            if(flag) {
                result = 1;
            } else {
                bool flag2 = base._clause == SqlModifier.CLAUSE_TYPE.CRITERIA;
                if(flag2) {
                    result = 3;
                } else {
                    bool flag3 = base._clause == SqlModifier.CLAUSE_TYPE.ORDERBY;
                    if(flag3) {
                        result = 6;
                    } else {
                        bool flag4 = base._clause == SqlModifier.CLAUSE_TYPE.HAVING;
                        if(flag4) {
                            result = 5;
                        } else {
                            bool flag5 = base._clause == SqlModifier.CLAUSE_TYPE.GROUPBY;
                            if(flag5) {
                                result = 4;
                            }
                        }
                    }
                }
            }
            return result;
        }
    }
}
