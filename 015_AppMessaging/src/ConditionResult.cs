/*
 * Pairs a SQL predicate fragment with a three-valued outcome, where a null value means unknown. It
 * also carries a flag telling whether the fragment matches the criteria exactly.
 * QueryPushdownPlanner builds one of these per table from a WHERE condition. It joins them with
 * Combine, which folds known truth values and wraps the SQL in parentheses, and flips them with
 * Negate, which changes the instance in place.
 */
namespace App.Messaging {
    using System;
    
    
    internal class ConditionResult
    {
        
        private string sql;
        
        private bool? value;
        
        /// <summary>
        /// Reported by IsExactMatch; a combined result keeps it only when both inputs have it.
        /// </summary>
        private bool verifyCriteria;
        
        public ConditionResult(bool verifyCriteria, string conditionString, bool? value)
        {
            this.verifyCriteria = verifyCriteria;
            // A condition string judged empty becomes the tautology 1=1, so text joined in Combine
            // or wrapped in Negate stays well-formed.
            if (IdentifierComparison.IsNullOrEmptyName(conditionString)) {
                this.sql = "1=1";
            }
            else {
                this.sql = conditionString;
            }
            this.value = value;
        }
        
        public string GetSql()
        {
            return sql;
        }
        
        public bool IsExactMatch()
        {
            return verifyCriteria;
        }
        
        public bool IsUnknown()
        {
            return (value == null);
        }
        
        public bool IsFalse()
        {
            return ((value != null) 
                        && value.Equals(false));
        }
        
        public bool IsTrue()
        {
            return ((value != null) 
                        && value.Equals(true));
        }
        
        /// <summary>
        /// AND treats a true side as neutral and OR treats a false side as neutral; any relation
        /// other than And takes the OR path. If the neutral side meets an unknown one, the unknown
        /// instance itself is returned, carrying only its own SQL. Example: true AND false gives
        /// value false with SQL (a AND b); two unknowns under AND reach no branch and stay unknown.
        /// </summary>
        public ConditionResult Combine(ConditionResult condition, EvdeFen.Sql.SqlLogicalOperator relation)
        {
            Nullable<bool> resultExpr = default(Nullable<bool>);
            if ((relation == EvdeFen.Sql.SqlLogicalOperator.And)) {
                if (IsTrue()) {
                    if (condition.IsUnknown()) {
                        return condition;
                    }
                    resultExpr = condition.value;
                }
                else if (condition.IsTrue()) {
                    if (IsUnknown()) {
                        return this;
                    }
                    resultExpr = value;
                }
                else if ((IsFalse() || condition.IsFalse())) {
                    resultExpr = false;
                }
            }
            else if (IsFalse()) {
                if (condition.IsUnknown()) {
                    return condition;
                }
                resultExpr = condition.value;
            }
            else if (condition.IsFalse()) {
                if (IsUnknown()) {
                    return this;
                }
                resultExpr = value;
            }
            else if ((IsTrue() || condition.IsTrue())) {
                resultExpr = true;
            }
            bool depends = (verifyCriteria && condition.verifyCriteria);
            string expr = ((relation == EvdeFen.Sql.SqlLogicalOperator.Or) ? "OR" : "AND");
            return new ConditionResult(depends, ("(" + sql + " " + expr + " " + condition.sql + ")"), resultExpr);
        }
        
        /// <summary>
        /// Changes this instance and returns it: the SQL is wrapped in NOT, a known value flips and
        /// an unknown value stays unknown.
        /// </summary>
        public ConditionResult Negate()
        {
            string conditions = ((sql == null) ? null : ("NOT (" + (sql + ")")));
            this.sql = conditions;
            if (IsTrue()) {
                this.value = false;
            }
            else if (IsFalse()) {
                this.value = true;
            }
            return this;
        }
    }
}
