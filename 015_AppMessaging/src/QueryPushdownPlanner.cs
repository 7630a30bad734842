/*
 * Plans which parts of a query can be pushed down to the per-table source, consulting the
 * QueryCapabilityAnalyzer for every choice. PlanPushdown runs once and walks correlated criteria
 * to record per-table join mappings, which GetPushdownJoins later resolves. BuildSqlSuffix resets
 * and refills the per-table condition and parameter maps. It then emits a WHERE over all tables,
 * an ORDER BY for the first table, and LIMIT and OFFSET text. GetTableParameters and IsAlwaysFalse
 * read what that call left, so it must come first. When a criterion cannot be reduced, limit and
 * offset drop to -1 and no LIMIT or OFFSET is written.
 */
namespace App.Messaging {
    using System;
    
    
    internal class QueryPushdownPlanner
    {
        
        /// <summary>
        /// Collects per-table join mappings during PlanPushdown and is cleared as soon as one
        /// criterion cannot be broken into join conditions.
        /// </summary>
        private IJoinPushdown joinPushdown;
        
        /// <summary>
        /// Makes PlanPushdown run once per planner; later calls return immediately.
        /// </summary>
        private bool analyzed;
        
        /// <summary>
        /// Cleared and refilled by each BuildSqlSuffix call; IsAlwaysFalse reads what that call
        /// stored.
        /// </summary>
        private KeyValueMap<EvdeFen.Sql.SqlTable, ConditionResult> conditionMap;
        
        /// <summary>
        /// Keyed by upper-cased table alias and filled as a side effect of IsBoundToTable when it
        /// meets a parameter column; GetTableParameters upper-cases the same way to find an entry.
        /// </summary>
        private KeyValueMap<string, EvdeFen.Sql.QueryParameterCollection> tableParameters;
        
        /// <summary>
        /// A negative value means no LIMIT is written. CollectConditions sets both limit and offset
        /// to -1 when the criteria cannot be reduced, and nothing sets them back, so later
        /// BuildSqlSuffix calls write neither.
        /// </summary>
        private int limit;
        
        private int offset;
        
        private QueryCapabilityAnalyzer analyzer;
        
        public QueryPushdownPlanner(int limit, int offset, QueryCapabilityAnalyzer context)
        {
            joinPushdown = new CorrelationMap();
            conditionMap = new KeyValueMap<EvdeFen.Sql.SqlTable, ConditionResult>();
            tableParameters = new KeyValueMap<string, EvdeFen.Sql.QueryParameterCollection>();
            this.limit = limit;
            this.offset = offset;
            analyzer = context;
        }
        
        private bool IsEquality(EvdeFen.Sql.ComparisonType type)
        {
            return type.Equals(EvdeFen.Sql.ComparisonType.EQUAL);
        }
        
        private bool IsConjunction(EvdeFen.Sql.SqlLogicalOperator type)
        {
            return type.Equals(EvdeFen.Sql.SqlLogicalOperator.And);
        }
        
        private void CollectConditions(ItemList<ExpressionNode> wherecriteria, ItemList<EvdeFen.Sql.SqlTable> tables, KeyValueMap<EvdeFen.Sql.SqlTable, ConditionResult> condMap, KeyValueMap<EvdeFen.Sql.SqlTable, string> orderByMap)
        {
            EvdeFen.Sql.SqlBuilder builder = EvdeFen.Sql.SqlBuilder.CreateBuilder();
            // reduced starts true only for a partial result over exactly one table; any criterion
            // below can clear it, and nothing sets it back to true.
            bool partialResult = ((analyzer != null) 
                        && (analyzer.GetResultInfo() == EvdeFen.Sql.ResultInfo.Partial));
            bool singleTable = (tables.Size() == 1);
            bool reduced = (partialResult & singleTable);
            for (int cnt = 0; (cnt < wherecriteria.Size()); cnt++) {
                ExpressionNode current = wherecriteria.Get(cnt);
                // Windowed, aggregate, grouped and distinct criteria are not pushed and rule out
                // the row limit.
                if ((current.IsWindowed() || (current.IsAggregate() || (current.IsGrouped() || current.IsDistinct())))) {
                    reduced = false;
                }
                else {
                    // An ordered criterion becomes an ORDER BY only in the single-table partial
                    // case. On success it leaves the criteria list, and cnt steps back so that the
                    // element moving into its slot is not skipped.
                    if (((singleTable & partialResult) 
                                && current.IsOrdered())) {
                        using (ItemEnumerator2<EvdeFen.Sql.SqlTable> iterator2 = tables.Iterate()) {
                            if (iterator2.MoveNext()) {
                                EvdeFen.Sql.SqlTable table2 = iterator2.s;
                                string orderBy = this.BuildOrderBy(current, table2, builder);
                                if ((orderBy != null)) {
                                    orderByMap.Put(table2, orderBy);
                                    wherecriteria.RemoveAt(cnt--);
                                }
                                else {
                                    reduced = false;
                                }
                            }
                        }
                    }
                    else if (current.IsCorrelated()) {
                        using (ItemEnumerator2<EvdeFen.Sql.SqlTable> iterator2 = tables.Iterate()) {
                            while (iterator2.MoveNext()) {
                                EvdeFen.Sql.SqlTable table = iterator2.s;
                                if (!analyzer.CanPushWhere()) {
                                    reduced = false;
                                }
                                else {
                                    ConditionResult cond = BuildCondition(current, table);
                                    if ((cond != null)) {
                                        if (cond.IsUnknown()) {
                                            condMap.Put(table, cond);
                                        }
                                        else if ((cond.IsFalse() && cond.IsExactMatch())) {
                                            condMap.Put(table, cond);
                                            // Keep condition in where clause (for informational purposes).
                                        }
                                        else {
                                            reduced = false;
                                        }
                                    }
                                    else {
                                        reduced = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (!reduced) {
                // Condition has been broken down. Trigger fetch-all.
                this.limit = -1;
                this.offset = -1;
            }
        }
        
        private string BuildOrderBy(ExpressionNode current, EvdeFen.Sql.SqlTable table, EvdeFen.Sql.SqlBuilder builder)
        {
            // Returns null, so no ORDER BY is pushed, when the analyzer forbids it, when the node
            // is not an OrderGroupClause bound to this table, when it references an unsupported
            // ORDER BY element, or when it has no sort specs.
            if (!analyzer.CanPushOrderBy()) {
                return null;
            }
            if (((current is OrderGroupClause) 
                        && this.IsBoundToTable(current, table, this.GetUnsupportedElements(EvdeFen.Sql.OperationRank.OrderBy)))) {
                System.Text.StringBuilder orderBy = new System.Text.StringBuilder();
                EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlOrderSpec> orderByClause = ((OrderGroupClause)(current)).GetOrderSpecs();
                if (((orderByClause == null) 
                            || (orderByClause.Size() == 0))) {
                    return null;
                }
                // The text starts with a space so it can follow the WHERE part directly; for specs
                // x ascending and y descending it reads ' ORDER BY x, y DESC', with each
                // expression as the SqlBuilder renders it.
                orderBy.Append(" ORDER BY ");
                bool addedBefore = false;
                foreach (EvdeFen.Sql.SqlOrderSpec spec in orderByClause) {
                    if (addedBefore) {
                        orderBy.Append(", ");
                    }
                    orderBy.Append(builder.BuildExpr(spec.GetExpr()));
                    if (spec.GetOrder().Equals(EvdeFen.Sql.SortOrder.Desc)) {
                        orderBy.Append(" DESC");
                    }
                    addedBefore = true;
                }
                return orderBy.ToString();
            }
            return null;
        }
        
        private ConditionResult BuildCondition(ExpressionNode current, EvdeFen.Sql.SqlTable table)
        {
            // The criteria node writes its own predicate; the flag tells it whether the node is
            // bound to this table without touching an unsupported WHERE element.
            if ((current is CriteriaCondition)) {
                bool ipOnHold = this.IsBoundToTable(current, table, this.GetUnsupportedElements(EvdeFen.Sql.OperationRank.Where));
                return ((CriteriaCondition)(current)).BuildPredicate(analyzer, ipOnHold, table);
            }
            else if ((current is LogicalCondition)) {
                LogicalCondition crit = ((LogicalCondition)(current));
                ExpressionNode left = crit.GetLeft();
                ConditionResult condLeft = this.BuildCondition(left, table);
                if ((condLeft == null)) {
                    return null;
                }
                ExpressionNode right = crit.GetRight();
                ConditionResult condRight = this.BuildCondition(right, table);
                if ((condRight == null)) {
                    return null;
                }
                return condLeft.Combine(condRight, crit.LogicOperator());
            }
            else if ((current is NotCondition)) {
                NotCondition cond = ((NotCondition)(current));
                ConditionResult condLeft = this.BuildCondition(cond.GetChildren().Get(0), table);
                if ((condLeft == null)) {
                    return null;
                }
                return condLeft.Negate();
            }
            return null;
        }
        
        private ItemList<object> GetUnsupportedElements(EvdeFen.Sql.OperationRank operationRank)
        {
            return analyzer.GetRankElements(operationRank);
        }
        
        private bool IsBoundToTable(ExpressionNode current, EvdeFen.Sql.SqlTable table, ItemList<object> operationsOrdered)
        {
            // False as soon as the node references any of the given unsupported elements, before
            // any child is looked at.
            if (((IColumnMeta)current).ReferencesExpression(operationsOrdered)) {
                return false;
            }
            ItemList<ExpressionBase> parameters = current.GetChildren();
            // Once GetChildren returns a list, even an empty one, the answer comes from the
            // children alone and is true when there are none; the parameter and column checks
            // below run only when it returns null.
            if ((parameters != null)) {
                using (ItemEnumerator2<ExpressionBase> iterator1 = parameters.Iterate()) {
                    while (iterator1.MoveNext()) {
                        ExpressionBase parameter = iterator1.s;
                        if (!this.IsBoundToTable(parameter, table, operationsOrdered)) {
                            return false;
                        }
                    }
                }
                return true;
            }
            else if (((current is ColumnNode) 
                        && ((ColumnNode)(current)).IsParameter())) {
                EvdeFen.Sql.SqlValueExpression v = ((EvdeFen.Sql.SqlValueExpression)(((ColumnNode)(current)).GetValueExpression()));
                EvdeFen.Sql.QueryParameter param = new EvdeFen.Sql.QueryParameter(v.GetParameterName(), v.GetParameterDataType(), v.GetParameterValue());
                string tableAlias = table.GetAlias().ToUpper();
                EvdeFen.Sql.QueryParameterCollection contextParams;
                if (tableParameters.ContainsKey(tableAlias)) {
                    contextParams = tableParameters.Get(tableAlias);
                }
                else {
                    contextParams = new EvdeFen.Sql.QueryParameterCollection();
                    tableParameters.Put(tableAlias, contextParams);
                }
                contextParams.Add(param);
            }
            // A leaf with no expression is bound only when it is a column of this table, with
            // aliases compared ignoring case; a leaf with an expression is always bound.
            if (!current.HasExpression()) {
                return ((current is ColumnNode) 
                            && IdentifierComparison.EqualsIgnoreCase(((ColumnNode)(current)).GetTable().GetAlias(), table.GetAlias()));
            }
            return true;
        }
        
        private bool CollectJoinConditions(ExpressionNode condition, ItemList<EvdeFen.Sql.SqlTable> tables, bool independent)
        {
            if ((condition is CriteriaCondition)) {
                // independent becomes true, and stays true for everything below, once an enclosing
                // condition is not an AND or this criterion is an IN-select or not an equality.
                independent = (independent 
                            || (((CriteriaCondition)(condition)).IsInSelect() || (this.IsEquality(((CriteriaCondition)(condition)).GetOperator()) == false)));
                ItemList<EvdeFen.Sql.SqlTable> filledTables = new ItemList<EvdeFen.Sql.SqlTable>();
                // Tables are visited in list order, and each joins filledTables only after its
                // turn, so a table can draw join values only from tables listed before it.
                using (ItemEnumerator2<EvdeFen.Sql.SqlTable> iterator3 = tables.Iterate()) {
                    while (iterator3.MoveNext()) {
                        EvdeFen.Sql.SqlTable table = iterator3.s;
                        this.AddJoinCondition(((CriteriaCondition)(condition)), table, filledTables, independent);
                        filledTables.Add(table);
                    }
                }
                return true;
            }
            else if ((condition is LogicalCondition)) {
                independent = (independent || (this.IsConjunction(((LogicalCondition)(condition)).LogicOperator()) == false));
                using (ItemEnumerator2<ExpressionBase> iterator4 = condition.GetChildren().Iterate()) {
                    while (iterator4.MoveNext()) {
                        ExpressionNode innerCond = iterator4.s;
                        if (!this.CollectJoinConditions(innerCond, tables, independent)) {
                            return false;
                        }
                    }
                }
                return true;
            }
            // Any other node kind makes PlanPushdown give up join pushdown for the whole query.
            return false;
        }
        
        private void AddJoinCondition(CriteriaCondition criteria, EvdeFen.Sql.SqlTable table, ItemList<EvdeFen.Sql.SqlTable> filledTables, bool subOnHold)
        {
            FlaggedList optionalConditions = new FlaggedList((subOnHold == false));
            ColumnNode primaryCondition = null;
            using (ItemEnumerator2<ExpressionBase> iterator5 = criteria.GetChildren().Iterate()) {
                while (iterator5.MoveNext()) {
                    ExpressionBase part = iterator5.s;
                    // A column of the current table, with alias compared ignoring case, becomes
                    // the primary side, and if several qualify the last one wins. Every other
                    // child must depend only on tables already filled, or the criterion is dropped
                    // for this table. Example with tables [A, B] and A.x = B.y, both plain columns
                    // reporting no expression: for A, B.y is not yet available, so nothing is
                    // recorded; for B, A.x is available, so B.y is mapped with A.x.
                    if (((part is ColumnNode) 
                                && IdentifierComparison.EqualsIgnoreCase(((ColumnExpressionBase)(part)).GetTable().GetAlias(), table.GetAlias()))) {
                        primaryCondition = ((ColumnNode)(part));
                        continue;
                    }
                    if ((this.AreTablesAvailable(part, filledTables) == false)) {
                        // Cannot do much with this criteria, aborting.
                        return;
                    }
                    optionalConditions.Add(part);
                }
            }
            // Nothing is mapped when no child belongs to this table.
            if ((primaryCondition == null)) {
                return;
            }
            this.joinPushdown.AddMapping(table, primaryCondition, optionalConditions, criteria.IsGrouped());
        }
        
        private bool AreTablesAvailable(ExpressionNode condition, ItemList<EvdeFen.Sql.SqlTable> tables)
        {
            ItemList<ExpressionBase> parameters = condition.GetChildren();
            // A leaf with an expression counts as available. A column leaf is available when its
            // table's alias, ignoring case, matches one of the given tables, so with an empty list
            // no column is. Any other leaf is not available.
            if (((parameters == null) 
                        || (parameters.Size() == 0))) {
                bool available;
                if (condition.HasExpression()) {
                    available = true;
                }
                else if ((condition is ColumnExpressionBase)) {
                    EvdeFen.Sql.SqlTable rootTable = ((ColumnExpressionBase)(condition)).GetTable();
                    available = false;
                    using (ItemEnumerator2<EvdeFen.Sql.SqlTable> iterator6 = tables.Iterate()) {
                        while (iterator6.MoveNext()) {
                            EvdeFen.Sql.SqlTable table = iterator6.s;
                            if (IdentifierComparison.EqualsIgnoreCase(rootTable.GetAlias(), table.GetAlias())) {
                                available = true;
                                break;
                            }
                        }
                    }
                }
                else {
                    available = false;
                }
                return available;
            }
            else {
                // A node with children is available only when every child is.
                using (ItemEnumerator2<ExpressionBase> iterator7 = parameters.Iterate()) {
                    while (iterator7.MoveNext()) {
                        ExpressionNode parameter = iterator7.s;
                        if ((this.AreTablesAvailable(parameter, tables) == false)) {
                            // Cannot simplify, abort.
                            return false;
                        }
                    }
                }
            }
            return true;
        }
        
        public void PlanPushdown(ItemList<ExpressionNode> criteria, ItemList<EvdeFen.Sql.SqlTable> tables)
        {
            if (this.analyzed) {
                return;
            }
            using (ItemEnumerator2<ExpressionNode> iterator8 = criteria.Iterate()) {
                while (iterator8.MoveNext()) {
                    ExpressionNode condition = iterator8.s;
                    // Only correlated criteria that are not aggregate, ordered or distinct are
                    // examined, and CollectJoinConditions runs only after those checks pass.
                    if ((!condition.IsAggregate() 
                                && !condition.IsOrdered() 
                                && condition.IsCorrelated() 
                                && !condition.IsDistinct() 
                                && !this.CollectJoinConditions(condition, tables, false))) {
                        // Phase-1 detects any stand-alone where condition that cannot be written as a single condition. We need
                        // to brake this analysis.
                        this.joinPushdown.Clear();
                        break;
                    }
                }
            }
            // Set even after an early break, so a cleared mapping is not rebuilt by a later call.
            this.analyzed = true;
        }
        
        public GroupedColumns<ColumnNode, FlaggedList> GetPushdownJoins(ItemList<ExpressionNode> criteria, EvdeFen.Sql.SqlTable table, int limit)
        {
            // Meaningful only after PlanPushdown; the limit is passed on to the mapping unchanged.
            return this.joinPushdown.ResolveMap(table, limit);
        }
        
        public string BuildSqlSuffix(ItemList<ExpressionNode> criteria, ItemList<EvdeFen.Sql.SqlTable> tables)
        {
            KeyValueMap<EvdeFen.Sql.SqlTable, string> orderByMap = new KeyValueMap<EvdeFen.Sql.SqlTable, string>();
            // Both maps are reset first, so GetTableParameters and IsAlwaysFalse reflect only this
            // call afterwards.
            this.conditionMap.Clear();
            this.tableParameters.Clear();
            this.CollectConditions(criteria, tables, this.conditionMap, orderByMap);
            System.Text.StringBuilder subAndWhere = new System.Text.StringBuilder();
            using (ItemEnumerator2<EvdeFen.Sql.SqlTable> iterator9 = tables.Iterate()) {
                while (iterator9.MoveNext()) {
                    EvdeFen.Sql.SqlTable table = iterator9.s;
                    ConditionResult cond = (this.conditionMap.ContainsKey(table) ? this.conditionMap.Get(table) : null);
                    // Conditions are joined in table order: the first non-empty one gets 'WHERE '
                    // and later ones ' AND '. SQL 'a=1' for A and 'b=2' for B gives 'WHERE a=1 AND
                    // b=2', and tables without SQL add nothing.
                    string condString = (((cond != null) 
                                && (cond.GetSql() != null)) ? cond.GetSql() : "");
                    if ((condString.Length > 0)) {
                        subAndWhere.Append(((subAndWhere.Length == 0) ? "WHERE " : " AND "));
                    }
                    subAndWhere.Append(condString);
                }
            }
            // Only the first table's ORDER BY is used, and it is appended after the WHERE text.
            EvdeFen.Sql.SqlTable primaryTable = tables.Get(0);
            string orderBy = (orderByMap.ContainsKey(primaryTable) ? orderByMap.Get(primaryTable) : "");
            if ((orderBy.Length > 0)) {
                subAndWhere.Append(orderBy);
            }
            // The offset is passed along because, without an analysis of its own, the analyzer
            // lets any positive offset block LIMIT.
            bool canPushLimit = analyzer.CanPushLimit(offset);
            bool canPushOffset = analyzer.CanPushOffset();
            if (((limit >= 0) 
                        & canPushLimit)) {
                int rowLimit = limit;
                // When the offset is not pushed, LIMIT is widened to cover the skipped rows as
                // well: limit 10 with offset 5 gives ' LIMIT 15'. A pushable offset leaves ' LIMIT
                // 10' and adds ' OFFSET 5'.
                if (((offset >= 0) 
                            && (canPushOffset == false))) {
                    rowLimit = (rowLimit + offset);
                }
                subAndWhere.Append(" LIMIT ").Append(rowLimit.ToString());
            }
            if (((offset > 0) 
                        & canPushOffset)) {
                subAndWhere.Append(" OFFSET ").Append(offset.ToString());
            }
            return subAndWhere.ToString();
        }
        
        public EvdeFen.Sql.QueryParameterCollection GetTableParameters(EvdeFen.Sql.SqlTable primaryTable)
        {
            // Upper-cased to match the keys IsBoundToTable wrote; returns null when no parameter
            // was recorded for the table.
            string tableAlias = primaryTable.GetAlias().ToUpper();
            if (tableParameters.ContainsKey(tableAlias)) {
                return tableParameters.Get(tableAlias);
            }
            else {
                return null;
            }
        }
        
        public bool IsAlwaysFalse(EvdeFen.Sql.SqlTable primaryTable)
        {
            // Looks only at the condition stored by the last BuildSqlSuffix and is true only when
            // that condition reports false.
            ConditionResult cond = (this.conditionMap.ContainsKey(primaryTable) ? this.conditionMap.Get(primaryTable) : null);
            return ((cond != null) 
                        && cond.IsFalse());
        }
    }
}
