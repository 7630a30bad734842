/*
 * Decides, from an evaluation result's report of unsupported operations, which query clauses must
 * be handled locally and which can be pushed to the data source. Analyze stores the per-rank map
 * and adds a Where sentinel when limit optimization is requested. It files each unsupported
 * element under a rank through GetOperationRank and FindReference, re-ranks select-list and HAVING
 * elements, and then lowers minimumRank to the smallest rank present. GetSupportLevel compares a
 * rank with minimumRank, and the CanPush methods, QueryPushdownPlanner and
 * QueryRewriter.CreateRewriter all read that outcome, so Analyze must run first. Execute tries a
 * CountHavingRewriter and then, for an analyzed result, a rewriter chosen by minimumRank.
 */
namespace App.Messaging {
    using System;
    
    
    internal partial class QueryCapabilityAnalyzer
    {
        
        /// <summary>
        /// Starts at Full and is only ever lowered by UpdateMinimumRank, so it ends as Full or the
        /// smallest key of J, whichever compares lower.
        /// </summary>
        private EvdeFen.Sql.OperationRank minimumRank;
        
        private EvdeFen.Sql.SqlStatement statement;
        
        private EvdeFen.Sql.ResultInfo resultInfo;

        /// <summary>
        /// The unsupported elements per operation rank.
        /// </summary>
        private KeyValueMap<EvdeFen.Sql.OperationRank, ItemList<object>> J;
        
        /// <summary>
        /// True exactly when the evaluation result supplied its own unsupported-operation map; it
        /// gates rank reclassification, the first branch of CanPushLimit and the second rewriter in
        /// Execute.
        /// </summary>
        private bool analyzed;
        
        public QueryCapabilityAnalyzer(EvdeFen.Sql.SqlStatement statement)
        {
            minimumRank = EvdeFen.Sql.OperationRank.Full;
            J = new KeyValueMap<EvdeFen.Sql.OperationRank, ItemList<object>>();
            // resultInfo starts as None, and analyzed starts false, so CanPushLimit answers false
            // until Analyze runs.
            resultInfo = EvdeFen.Sql.ResultInfo.None;
            this.statement = statement;
        }
        
        internal void Analyze(EvdeFen.Sql.IQueryEvaluationResult sqlResult, bool requestLimitOptimization)
        {
            J = sqlResult.GetUnsupportedOperations();
            ItemList<object> unsupportedClauseElements = sqlResult.GetUnsupportedElements();
            resultInfo = sqlResult.GetResultInfo();
            // When the result returned no map, a fresh empty one replaces the null so that later
            // lookups and UpdateMinimumRank still work.
            analyzed = (J != null);
            if (!analyzed) {
                J = new KeyValueMap<EvdeFen.Sql.OperationRank, ItemList<object>>();
                // With no result info, or with a partial result that lists no unsupported
                // elements, a Where entry is forced below. Any other result gets an empty Offset
                // entry, which makes Offset a candidate for minimumRank without listing any
                // element.
                if (((resultInfo == EvdeFen.Sql.ResultInfo.None) 
                            || ((resultInfo == EvdeFen.Sql.ResultInfo.Partial) 
                            && (unsupportedClauseElements == null)))) {
                    requestLimitOptimization = true;
                }
                else {
                    J.Put(EvdeFen.Sql.OperationRank.Offset, new ItemList<object>());
                }
            }
            // The forced Where entry holds only the sentinel, which GetOperationRank maps back to
            // Where; an existing Where list is never replaced.
            if ((requestLimitOptimization 
                        && (this.J.ContainsKey(EvdeFen.Sql.OperationRank.Where) == false))) {
                ItemList<object> complexWhere = new ItemList<object>();
                complexWhere.Add(WhereSentinel.WhereMarker);
                J.Put(EvdeFen.Sql.OperationRank.Where, complexWhere);
            }
            // Each element is ranked against the statement and appended to that rank's list; a
            // null list adds nothing.
            AddUnsupportedElements(unsupportedClauseElements);
            // Elements the result filed under SelectListItem or Having are ranked again here, and
            // those that GetOperationRank places lower are also filed under that lower rank.
            if (analyzed) {
                ReclassifyRank(EvdeFen.Sql.OperationRank.SelectListItem);
                ReclassifyRank(EvdeFen.Sql.OperationRank.Having);
            }
            // Must come last, because it reads only the keys of J and every key has to be in place
            // by then.
            UpdateMinimumRank();
        }
        
        private void AddUnsupportedElements(ItemList<object> unsupportedClauseElements)
        {
            if ((unsupportedClauseElements == null)) {
                return;
            }
            using (ItemEnumerator2<object> iterator15 = unsupportedClauseElements.Iterate()) {
                while (iterator15.MoveNext()) {
                    object current = iterator15.s;
                    EvdeFen.Sql.OperationRank rank = this.GetOperationRank(current);
                    this.AddElement(current, rank);
                }
            }
        }
        
        protected void AddElement(object op, EvdeFen.Sql.OperationRank operationRank)
        {
            // GetRankElements returns null for a missing key, so the first element of a rank
            // creates and registers its list; a repeated element is appended again, not merged.
            ItemList<object> opList = this.GetRankElements(operationRank);
            if ((opList == null)) {
                opList = new ItemList<object>();
                J.Put(operationRank, opList);
            }
            opList.Add(op);
        }
        
        private void UpdateMinimumRank()
        {
            // highestRank keeps whichever key compares lowest, starting from Full; minimumRank is
            // then lowered to it but never raised, so repeated calls can only move it down.
            EvdeFen.Sql.OperationRank highestRank = EvdeFen.Sql.OperationRank.Full;
            foreach (EvdeFen.Sql.OperationRank rank in J.GetKeyCollection()) {
                if ((highestRank.CompareTo(rank) > 0)) {
                    highestRank = rank;
                }
            }
            if ((this.minimumRank.CompareTo(highestRank) > 0)) {
                this.minimumRank = highestRank;
            }
        }
        
        private EvdeFen.Sql.OperationRank GetOperationRank(object operation)
        {
            // The order of checks sets precedence: an element found in the WHERE criteria ranks as
            // Where even if it also appears in HAVING, the select list or ORDER BY. The sentinel
            // is compared by reference.
            if ((operation == WhereSentinel.WhereMarker)) {
                return EvdeFen.Sql.OperationRank.Where;
            }
            if ((QueryCapabilityAnalyzer.FindReference(this.statement.GetCriteria(), operation) != QueryCapabilityAnalyzer.MatchKind.None)) {
                return EvdeFen.Sql.OperationRank.Where;
            }
            if ((this.statement is EvdeFen.Sql.SqlSelectStatement)) {
                // A direct hit in HAVING ranks as Having, while a hit inside the arguments of a
                // formula column whose name IsAggregateFunction accepts comes back Indirect and
                // ranks as Grouping.
                QueryCapabilityAnalyzer.MatchKind result = QueryCapabilityAnalyzer.FindReference(((EvdeFen.Sql.SqlSelectStatement)(this.statement)).GetHavingClause(), operation);
                switch (result) {
                    case QueryCapabilityAnalyzer.MatchKind.None:
                        break;
                    case QueryCapabilityAnalyzer.MatchKind.Direct:
                        return EvdeFen.Sql.OperationRank.Having;
                    case QueryCapabilityAnalyzer.MatchKind.Indirect:
                        return EvdeFen.Sql.OperationRank.Grouping;
                }
            }
            // SqlSubQueryExpression, SqlConditionExists and SqlConditionInSelect elements rank as
            // SubSelect by type alone, before any join or select-list search.
            if (((operation is EvdeFen.Sql.SqlSubQueryExpression) 
                        || ((operation is EvdeFen.Sql.SqlConditionExists) 
                        || (operation is EvdeFen.Sql.SqlConditionInSelect)))) {
                return EvdeFen.Sql.OperationRank.SubSelect;
            }
            else if ((operation is EvdeFen.Sql.SqlJoin)) {
                return EvdeFen.Sql.OperationRank.Join;
            }
            // Walks the join chain from the statement's table: each join's table supplies the next
            // join, and a reference in any join condition ranks as Join.
            EvdeFen.Sql.SqlTable table = this.statement.GetTable();
            EvdeFen.Sql.SqlJoin join = table.GetJoin();
            while ((join != null)) {
                table = join.GetTable();
                if ((QueryCapabilityAnalyzer.FindReference(join.GetCondition(), operation) != QueryCapabilityAnalyzer.MatchKind.None)) {
                    return EvdeFen.Sql.OperationRank.Join;
                }
                join = table.GetJoin();
            }
            // Tested before the general SqlExpression branch, so an operation expression that gets
            // this far never reaches the select-list search.
            if ((operation is EvdeFen.Sql.SqlOperationExpression)) {
                // Operator does not affect the result set when moved upwards (STRING=strVal, 10+5 etc.)
                return EvdeFen.Sql.OperationRank.None;
            }
            else if ((operation is EvdeFen.Sql.SqlExpression)) {
                // The first select column with a match decides: Direct gives SelectListItem, and
                // Indirect, a match under an aggregate, gives Grouping.
                foreach (EvdeFen.Sql.SqlColumn column in this.statement.GetColumns()) {
                    QueryCapabilityAnalyzer.MatchKind result = QueryCapabilityAnalyzer.FindReference(column, operation);
                    switch (result) {
                        case QueryCapabilityAnalyzer.MatchKind.None:
                            break;
                        case QueryCapabilityAnalyzer.MatchKind.Direct:
                            return EvdeFen.Sql.OperationRank.SelectListItem;
                        case QueryCapabilityAnalyzer.MatchKind.Indirect:
                            return EvdeFen.Sql.OperationRank.Grouping;
                    }
                }
            }
            if ((operation is EvdeFen.Sql.SqlOrderSpec)) {
                return EvdeFen.Sql.OperationRank.OrderBy;
            }
            if ((this.statement is EvdeFen.Sql.SqlSelectStatement)) {
                // LIMIT and OFFSET expressions are matched by reference, not by value.
                if ((((EvdeFen.Sql.SqlSelectStatement)(this.statement)).GetLimitExpr() == operation)) {
                    return EvdeFen.Sql.OperationRank.Limit;
                }
                if ((((EvdeFen.Sql.SqlSelectStatement)(this.statement)).GetOffsetExpr() == operation)) {
                    return EvdeFen.Sql.OperationRank.Offset;
                }
                // In ORDER BY a direct match ranks as OrderBy and a match under an aggregate as
                // Grouping; with no match there, any reference in a GROUP BY expression also ranks
                // as Grouping.
                QueryCapabilityAnalyzer.MatchKind result = this.FindInOrderBy(((EvdeFen.Sql.SqlSelectStatement)(this.statement)).GetOrderBy(), operation);
                switch (result) {
                    case QueryCapabilityAnalyzer.MatchKind.Direct:
                        return EvdeFen.Sql.OperationRank.OrderBy;
                    case QueryCapabilityAnalyzer.MatchKind.None:
                        EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlExpression> grouping = ((EvdeFen.Sql.SqlSelectStatement)(this.statement)).GetGroupBy();
                        if ((grouping != null)) {
                            foreach (EvdeFen.Sql.SqlExpression expr in grouping) {
                                if ((QueryCapabilityAnalyzer.FindReference(expr, operation) != QueryCapabilityAnalyzer.MatchKind.None)) {
                                    return EvdeFen.Sql.OperationRank.Grouping;
                                }
                            }
                        }
                        break;
                    case QueryCapabilityAnalyzer.MatchKind.Indirect:
                        return EvdeFen.Sql.OperationRank.Grouping;
                }
            }
            // Union statements get the same LIMIT, OFFSET and ORDER BY checks, without a GROUP BY
            // search.
            if ((this.statement is EvdeFen.Sql.SqlSelectUnionStatement)) {
                if ((((EvdeFen.Sql.SqlSelectUnionStatement)(this.statement)).GetLimitExpr() == operation)) {
                    return EvdeFen.Sql.OperationRank.Limit;
                }
                if ((((EvdeFen.Sql.SqlSelectUnionStatement)(this.statement)).GetOffsetExpr() == operation)) {
                    return EvdeFen.Sql.OperationRank.Offset;
                }
                EvdeFen.Sql.SqlSelectUnionStatement union = ((EvdeFen.Sql.SqlSelectUnionStatement)(this.statement));
                QueryCapabilityAnalyzer.MatchKind result = this.FindInOrderBy(union.GetOrderBy(), operation);
                switch (result) {
                    case QueryCapabilityAnalyzer.MatchKind.None:
                        break;
                    case QueryCapabilityAnalyzer.MatchKind.Direct:
                        return EvdeFen.Sql.OperationRank.OrderBy;
                    case QueryCapabilityAnalyzer.MatchKind.Indirect:
                        return EvdeFen.Sql.OperationRank.Grouping;
                }
            }
            // Elements that none of the rules above place get rank None.
            return EvdeFen.Sql.OperationRank.None;
        }
        
        private void ReclassifyRank(EvdeFen.Sql.OperationRank operationRank)
        {
            // Elements whose recomputed rank compares lower are added under that rank as well;
            // they also stay in this list, so one element can appear under two ranks.
            ItemList<object> opList = this.J.Get(operationRank);
            if ((opList == null)) {
                return;
            }
            using (ItemEnumerator2<object> iterator19 = opList.Iterate()) {
                while (iterator19.MoveNext()) {
                    object op = iterator19.s;
                    EvdeFen.Sql.OperationRank opRank = this.GetOperationRank(op);
                    if ((operationRank.CompareTo(opRank) > 0)) {
                        this.AddElement(op, opRank);
                    }
                }
            }
        }
        
        private QueryCapabilityAnalyzer.MatchKind FindInOrderBy(EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlOrderSpec> orderByClause, object element)
        {
            // The first ORDER BY item that contains the element decides the kind; a null clause
            // gives None.
            if ((orderByClause != null)) {
                foreach (EvdeFen.Sql.SqlOrderSpec orderByExpr in orderByClause) {
                    QueryCapabilityAnalyzer.MatchKind result = QueryCapabilityAnalyzer.FindReference(orderByExpr.GetExpr(), element);
                    if ((result != QueryCapabilityAnalyzer.MatchKind.None)) {
                        return result;
                    }
                }
            }
            return QueryCapabilityAnalyzer.MatchKind.None;
        }
        
        private QueryContext ResolveSubtree(AggregateQueryRewriter subtree, EvdeFen.Sql.IDataConnection conn, EvdeFen.Sql.IDataAccess tableAccess)
        {
            return subtree.Create(conn, tableAccess);
        }
        
        private void ReleaseResult(QueryContext result)
        {
        }
        
        /// <summary>
        /// Only the rank equal to minimumRank can be Partial. That rank is Partial when its list
        /// has elements and it is neither Limit nor Offset, and Supported when its list is missing
        /// or empty. Ranks that compare lower than minimumRank are Unsupported, and higher ones are
        /// Supported. For example, with minimumRank Where and one element under Where, Where is
        /// Partial, so CanPushWhere returns true.
        /// </summary>
        private QueryCapabilityAnalyzer.SupportLevel GetSupportLevel(EvdeFen.Sql.OperationRank operationRank)
        {
            if ((this.minimumRank.CompareTo(operationRank) == 0)) {
                ItemList<object> unsuppOps = this.GetRankElements(operationRank);
                if ((unsuppOps == null)) {
                    return QueryCapabilityAnalyzer.SupportLevel.Supported;
                }
                if (((unsuppOps.Size() > 0) 
                            && ((operationRank != EvdeFen.Sql.OperationRank.Limit) 
                            && (operationRank != EvdeFen.Sql.OperationRank.Offset)))) {
                    return QueryCapabilityAnalyzer.SupportLevel.Partial;
                }
                return QueryCapabilityAnalyzer.SupportLevel.Supported;
            }
            if ((this.minimumRank.CompareTo(operationRank) > 0)) {
                return QueryCapabilityAnalyzer.SupportLevel.Unsupported;
            }
            return QueryCapabilityAnalyzer.SupportLevel.Supported;
        }
        
        public static QueryCapabilityAnalyzer.MatchKind FindReference(EvdeFen.Sql.SqlExpression condition, object matchValue)
        {
            if ((condition == null)) {
                return QueryCapabilityAnalyzer.MatchKind.None;
            }
            // Elements match by reference only. A match on the node itself is Indirect when that
            // node is a formula column whose name IsAggregateFunction accepts, and Direct
            // otherwise.
            if ((matchValue == condition)) {
                if (((condition is EvdeFen.Sql.SqlFormulaColumn) 
                            && QueryResolver.IsAggregateFunction(((EvdeFen.Sql.SqlFormulaColumn)(condition)).GetColumnName()))) {
                    return QueryCapabilityAnalyzer.MatchKind.Indirect;
                }
                return QueryCapabilityAnalyzer.MatchKind.Direct;
            }
            // Conditions and criteria are searched on the left first, and the right side is
            // searched only when the left finds nothing.
            if ((condition is EvdeFen.Sql.SqlCondition)) {
                EvdeFen.Sql.SqlCondition cond = ((EvdeFen.Sql.SqlCondition)(condition));
                QueryCapabilityAnalyzer.MatchKind result = QueryCapabilityAnalyzer.FindReference(cond.GetLeft(), matchValue);
                if ((result != QueryCapabilityAnalyzer.MatchKind.None)) {
                    return result;
                }
                return QueryCapabilityAnalyzer.FindReference(cond.GetRight(), matchValue);
            }
            else if ((condition is EvdeFen.Sql.SqlCriteria)) {
                EvdeFen.Sql.SqlCriteria cond = ((EvdeFen.Sql.SqlCriteria)(condition));
                QueryCapabilityAnalyzer.MatchKind result = QueryCapabilityAnalyzer.FindReference(cond.GetLeft(), matchValue);
                if ((result != QueryCapabilityAnalyzer.MatchKind.None)) {
                    return result;
                }
                return QueryCapabilityAnalyzer.FindReference(cond.GetRight(), matchValue);
            }
            else if ((condition is EvdeFen.Sql.SqlConditionNot)) {
                return QueryCapabilityAnalyzer.FindReference(((EvdeFen.Sql.SqlConditionNot)(condition)).GetCondition(), matchValue);
            }
            else if ((condition is EvdeFen.Sql.SqlFormulaColumn)) {
                EvdeFen.Sql.SqlFormulaColumn col = ((EvdeFen.Sql.SqlFormulaColumn)(condition));
                // A match in any parameter becomes Indirect when this formula column is an
                // aggregate, so a match anywhere under an aggregate call is never reported as
                // Direct.
                bool aggregation = QueryResolver.IsAggregateFunction(col.GetColumnName());
                EvdeFen.Sql.SqlExpression[] exprParams = col.GetParameters().ToArray();
                int exprParamsLength = exprParams.Length;
                for (int paraCnt = 0; (paraCnt < exprParamsLength); paraCnt++) {
                    QueryCapabilityAnalyzer.MatchKind result = QueryCapabilityAnalyzer.FindReference(exprParams[paraCnt], matchValue);
                    if ((result != QueryCapabilityAnalyzer.MatchKind.None)) {
                        return (aggregation ? QueryCapabilityAnalyzer.MatchKind.Indirect : result);
                    }
                }
            }
            else if ((condition is EvdeFen.Sql.SqlOperationExpression)) {
                EvdeFen.Sql.SqlOperationExpression opExpr = ((EvdeFen.Sql.SqlOperationExpression)(condition));
                QueryCapabilityAnalyzer.MatchKind result = QueryCapabilityAnalyzer.FindReference(opExpr.GetLeft(), matchValue);
                if ((result != QueryCapabilityAnalyzer.MatchKind.None)) {
                    return result;
                }
                else {
                    result = QueryCapabilityAnalyzer.FindReference(opExpr.GetRight(), matchValue);
                }
                if ((result != QueryCapabilityAnalyzer.MatchKind.None)) {
                    return result;
                }
            }
            // Node types not handled above are not searched into.
            return QueryCapabilityAnalyzer.MatchKind.None;
        }
        
        public bool IsAnalyzed()
        {
            return analyzed;
        }
        
        public bool CanPushLimit(int offset)
        {
            // For an analyzed result this is true exactly when GetSupportLevel reports Limit as
            // Unsupported. Otherwise it needs no Limit elements, a partial result and no positive
            // offset, so offset 0 passes and offset 5 does not.
            if (analyzed) {
                return (this.GetSupportLevel(EvdeFen.Sql.OperationRank.Limit) == QueryCapabilityAnalyzer.SupportLevel.Unsupported);
            }
            else {
                ItemList<object> limitOps = this.GetRankElements(EvdeFen.Sql.OperationRank.Limit);
                return ((((limitOps == null) 
                            || (limitOps.Size() == 0)) 
                            && (resultInfo == EvdeFen.Sql.ResultInfo.Partial)) 
                            && (offset <= 0));
            }
        }
        
        public bool CanPushOffset()
        {
            // True only when Offset's level is Unsupported; BuildSqlSuffix also uses this answer
            // to decide whether LIMIT must be widened by the offset.
            return (this.GetSupportLevel(EvdeFen.Sql.OperationRank.Offset) == QueryCapabilityAnalyzer.SupportLevel.Unsupported);
        }
        
        public bool CanPushOrderBy()
        {
            // Any level other than Supported, Partial included, answers true here, unlike the
            // Limit and Offset checks.
            return (this.GetSupportLevel(EvdeFen.Sql.OperationRank.OrderBy) != QueryCapabilityAnalyzer.SupportLevel.Supported);
        }
        
        public bool CanPushWhere()
        {
            return (this.GetSupportLevel(EvdeFen.Sql.OperationRank.Where) != QueryCapabilityAnalyzer.SupportLevel.Supported);
        }
        
        public ItemList<object> GetRankElements(EvdeFen.Sql.OperationRank operationRank)
        {
            // Returns null rather than an empty list for a rank with no entry; AddElement relies
            // on that to create the list.
            if ((this.J.ContainsKey(operationRank) == false)) {
                return null;
            }
            return this.J.Get(operationRank);
        }
        
        public EvdeFen.Sql.ResultInfo GetResultInfo()
        {
            return resultInfo;
        }
        
        public EvdeFen.Sql.SqlStatement GetStatement()
        {
            return statement;
        }
        
        public EvdeFen.Sql.OperationRank GetMinimumRank()
        {
            return minimumRank;
        }
        
        public EvdeFen.Sql.IResultSet Execute(EvdeFen.Sql.SqlQueryStatement statement, EvdeFen.Sql.QueryParameterCollection contextParams, int fetchLimit, EvdeFen.Sql.IDataAccess tableAccess, EvdeFen.Sql.IDataConnection conn)
        {
            QueryContext result = null;
            try {
                // The statement passed in, not the one given to the constructor, feeds the
                // function resolver and both rewriters.
                EvdeFen.Sql.IFunctionResolver funcResolver = conn.GetFunctionResolver(statement);
                // A CountHavingRewriter is tried first for every statement, and a non-null context
                // from it is executed at once.
                AggregateQueryRewriter subtree = new CountHavingRewriter(statement, funcResolver);
                result = this.ResolveSubtree(subtree, conn, tableAccess);
                if ((result != null)) {
                    return result.ExecuteSelect(null, contextParams, fetchLimit, null);
                }
                // Only an analyzed result gets the second attempt, which wraps the rewriter chosen
                // by minimumRank in a PrecomputedQueryRewriter.
                if (!analyzed) {
                    return null;
                }
                subtree = new PrecomputedQueryRewriter(QueryRewriter.CreateRewriter(this), statement, funcResolver);
                result = this.ResolveSubtree(subtree, conn, tableAccess);
                if ((result != null)) {
                    return result.ExecuteSelect(null, contextParams, fetchLimit, null);
                }
            }
            finally {
                // Receives whichever context was created last, which is null when neither rewriter
                // produced one.
                this.ReleaseResult(result);
            }
            return null;
        }
        
        /// <summary>
        /// GetSupportLevel returns one of these; CanPushOrderBy and CanPushWhere treat anything but
        /// Supported as true, while CanPushLimit and CanPushOffset accept only Unsupported.
        /// </summary>
        public enum SupportLevel
        {
            
            Supported = 0,
            
            Partial = 1,
            
            Unsupported = 2,
        }
        
        /// Indicates the location of a specific expression in a given element.
        public enum MatchKind
        {
            
            /// Expression value is not contained in element.
            None = 0,
            
            /// Expression value is part of the element's direct structure.
            Direct = 1,
            
            /// Expression value is part of a lower element.
            Indirect = 2,
        }
    }
}
