using System;
using EvdeFen.Sql;
using System.Text.RegularExpressions;
using CData = EvdeFen;

namespace App.Messaging
{
    /// <summary>
    /// Binary parameter for comparisons.
    /// </summary>
    internal class CriteriaCondition : MetaColumnBase, ExpressionNode, IColumnMeta
    {
        // extended attributes
        private EvdeFen.Sql.SqlCriteria criteria;
        private CriteriaCondition.ComparisonEvaluator evaluator;
        private string joinAlias;
        private bool inJoin;
        private static char escapeChar = '\\';  /* default escape character for builtin LIKE */
        private static Regex regexSpecialChars = new Regex(@"[\{\}\(\)\[\]\.\+\*\?\^\$\|]");

        /// <summary>
        /// The evaluator is picked once from the operator. IN (subselect) uses InSelectEvaluator,
        /// op ANY/ALL (subselect) the operator's evaluator over each value. CONTAINS is evaluated
        /// as equality, and any unlisted operator always yields unknown.
        /// </summary>
        public CriteriaCondition(SqlCriteria c, ExpressionNode p, EvdeFen.Sql.SqlJoin jl, bool il) : base(c.GetOperatorAsString(), p)
        {
            criteria = c;
            Accept(c);
            EvdeFen.Sql.SqlTable t = (jl == null) ? null : jl.GetTable();
            joinAlias = (t == null) ? null : t.GetAlias();
            inJoin = il;
            if (IsInSelect() && criteria.GetOperator().Equals(EvdeFen.Sql.ComparisonType.IN))
            {
                evaluator = new InSelectEvaluator();
            }
            else
            {
                ComparisonType ct = criteria.GetOperator();
                if (ct.Equals(EvdeFen.Sql.ComparisonType.EQUAL) || ct.Equals(EvdeFen.Sql.ComparisonType.CONTAINS))
                {
                    evaluator = new EqualEvaluator();
                }
                else if (ct.Equals(EvdeFen.Sql.ComparisonType.BIGGER))
                {
                    evaluator = new GreaterThanEvaluator();
                }
                else if (ct.Equals(EvdeFen.Sql.ComparisonType.BIGGER_EQUAL))
                {
                    evaluator = new GreaterOrEqualEvaluator();
                }
                else if (ct.Equals(EvdeFen.Sql.ComparisonType.SMALLER))
                {
                    evaluator = new LessThanEvaluator();
                }
                else if (ct.Equals(EvdeFen.Sql.ComparisonType.SMALLER_EQUAL))
                {
                    evaluator = new LessOrEqualEvaluator();
                }
                else if (ct.Equals(EvdeFen.Sql.ComparisonType.NOT_EQUAL))
                {
                    evaluator = new NotEqualEvaluator();
                }
                else if (ct.Equals(EvdeFen.Sql.ComparisonType.IS))
                {
                    evaluator = new IsEvaluator();
                }
                else if (ct.Equals(EvdeFen.Sql.ComparisonType.IS_NOT))
                {
                    evaluator = new IsNotEvaluator();
                }
                else if (ct.Equals(EvdeFen.Sql.ComparisonType.LIKE))
                {
                    evaluator = new LikeEvaluator();
                }
                else if (ct.Equals(EvdeFen.Sql.ComparisonType.IN))
                {
                    evaluator = new InEvaluator();
                }
                else if (ct.Equals(EvdeFen.Sql.ComparisonType.NOT_IN))
                {
                    evaluator = new NotInEvaluator();
                }
                else
                {
                    evaluator = new UnknownEvaluator();
                }
                if (IsInSelect())
                {
                    evaluator = new QuantifiedEvaluator(evaluator, ((EvdeFen.Sql.SqlConditionInSelect)criteria).IsAll());
                }
            }
        }

        /// <summary>
        /// Gets criteria operator type.
        /// </summary>
        public EvdeFen.Sql.ComparisonType GetOperator()
        {
            return criteria.GetOperator();
        }

        /// <summary>
        /// True if this condition compares against a subselect.
        /// </summary>
        public bool IsInSelect()
        {
            return criteria is EvdeFen.Sql.SqlConditionInSelect;
        }

        /// <summary>
        /// Resolves the operands, prepares the evaluator and marks the condition
        /// as true when an operand is a pseudo column and the condition is neither
        /// grouped nor distinct.
        /// </summary>
        public override void Resolve(QueryContext2 p)
        {
            base.Resolve(p);
            // The evaluator is prepared after base.Resolve, so LIKE can read the pattern operand
            // as it stands after resolution.
            evaluator.Prepare(p.GetMetaSource(), GetLeft(), this.GetRight());
            // A condition on a pseudo column cannot be tested in memory. It is forced to true
            // unless it is grouped or distinct.
            if (GetLeft().IsPseudoColumn() || this.GetRight().IsPseudoColumn())
            {
                if (!(this.IsGrouped() || this.IsDistinct()))
                {
                    SetValue(TriState.TrueValue);
                }
            }
        }

        /// <summary>
        /// Comparison conditions always report true.
        /// </summary>
        public override bool IsCorrelated()
        {
            return true;
        }

        /// <summary>
        /// True if the base flag is set or the condition belongs to a join.
        /// </summary>
        public override bool IsDistinct()
        {
            return base.IsDistinct() || inJoin;
        }

        /// <summary>
        /// True if the condition references a join table or the base flag is set.
        /// </summary>
        public override bool IsGrouped()
        {
            return (joinAlias != null) || base.IsGrouped();
        }

        /// <summary>
        /// Gets table this condition of join references.
        /// </summary>
        public override string GetTableAlias()
        {
            return joinAlias;
        }

        /// <summary>
        /// Builds the SQL predicate for this condition, replacing an IN subselect
        /// on the given table with its list of values where possible.
        /// </summary>
        internal ConditionResult BuildPredicate(QueryCapabilityAnalyzer p, bool u, EvdeFen.Sql.SqlTable v)
        {
            // d starts as true when u is false and as null otherwise.
            bool? d = (!u) ? true : (null as bool?);
            if (evaluator is InSelectEvaluator)
            {
                var l = GetLeft();
                var r = GetRight();
                if (l is ColumnNode && r is InListSubQuery && IdentifierComparison.EqualsIgnoreCase(((ColumnNode)l).GetTable().GetAlias(), v.GetAlias()))
                {
                    // When u is set and the analyzer has run, the condition is set to true. In
                    // every case the criteria is built as is at the end.
                    if (u && p.IsAnalyzed())
                    {
                        SetValue(TriState.TrueValue); // gonna cause scan, but ok
                    }
                    else if (!ReferencesExpression(p.GetRankElements(EvdeFen.Sql.OperationRank.Where)))
                    {
                        u = true;
                        d = null;
                        string memo = ((InListSubQuery)r).BuildInList();
                        // An empty subselect list becomes "IN (NULL)" with d set to false.
                        if (memo == null)
                        {
                            d = false;
                            memo = "IN (NULL)";
                        }
                        TextBuilder cond = new TextBuilder();
                        var builder = EvdeFen.Sql.SqlBuilder.CreateBuilder();
                        cond.Append(builder.BuildExpr(criteria.GetLeft()));
                        cond.Append(" ").Append(memo);
                        return new ConditionResult(u, cond.ToString(), d);
                    }
                }
            }
            return new ConditionResult(u, EvdeFen.Sql.SqlBuilder.CreateBuilder().BuildCriteria(criteria), d);
        }

        protected override IValue Combine(IValue left, IValue right)
        {
            return evaluator.Evaluate(left, right);
        }

        protected override IValue CombineResolved(IValue left, IValue right)
        {
            return Combine(left, right);
        }

        private abstract class ComparisonEvaluator
        {
            /// <summary>
            /// Calculates actual expression value in memory.
            /// </summary>
            protected abstract TriState Compare(IValue p0, IValue p1);

            /// <summary>
            /// Returns true if the comparison is not to be performed, which by default
            /// is the case when either operand is NULL.
            /// </summary>
            protected virtual bool ShouldSkip(IValue left, IValue right)
            {
                // A NULL operand gives unknown instead of calling Compare.
                return left.IsNull() || right.IsNull();
            }

            /// <summary>
            /// Performs evaluation on two given expressions.
            /// </summary>
            public ScalarValue Evaluate(IValue left, IValue right)
            {
                if (ShouldSkip(left, right))
                {
                    return TriState.UnknownValue;
                }
                return Compare(left, right);
            }

            /// <summary>
            /// Prepares the evaluator for the given operands.
            /// </summary>
            public void Prepare(IParameterContext p, ExpressionBase u, ExpressionBase v)
            {
                Configure(p, u, v);
            }

            /// <summary>
            /// By itself it is noop; but can be overriden to use other params.
            /// </summary>
            public virtual void Configure(IParameterContext p, ExpressionBase u, ExpressionBase v) { }
        }

        private sealed class GreaterThanEvaluator : CriteriaCondition.ComparisonEvaluator
        {
            protected override TriState Compare(IValue left, IValue right)
            {
                if (left.CompareValues(right) <= 0)
                {
                    return TriState.FalseValue;
                }
                else
                {
                    return TriState.TrueValue;
                }
            }
        }
        private sealed class GreaterOrEqualEvaluator : CriteriaCondition.ComparisonEvaluator
        {
            protected override TriState Compare(IValue left, IValue right)
            {
                if (left.CompareValues(right) < 0)
                {
                    return TriState.FalseValue;
                }
                else
                {
                    return TriState.TrueValue;
                }
            }
        }
        private class EqualEvaluator : CriteriaCondition.ComparisonEvaluator
        {
            protected override TriState Compare(IValue left, IValue right)
            {
                if (left.CompareValues(right) != 0)
                {
                    return TriState.FalseValue;
                }
                else
                {
                    return TriState.TrueValue;
                }
            }
        }
        private class NotEqualEvaluator : CriteriaCondition.ComparisonEvaluator
        {
            protected override TriState Compare(IValue left, IValue right)
            {
                if (left.CompareValues(right) != 0)
                {
                    return TriState.TrueValue;
                }
                else
                {
                    return TriState.FalseValue;
                }
            }
        }
        private sealed class LessThanEvaluator : CriteriaCondition.ComparisonEvaluator
        {
            protected override TriState Compare(IValue left, IValue right)
            {
                if (left.CompareValues(right) >= 0)
                {
                    return TriState.FalseValue;
                }
                else
                {
                    return TriState.TrueValue;
                }
            }
        }
        private sealed class LessOrEqualEvaluator : CriteriaCondition.ComparisonEvaluator
        {
            protected override TriState Compare(IValue left, IValue right)
            {
                if (left.CompareValues(right) > 0)
                {
                    return TriState.FalseValue;
                }
                else
                {
                    return TriState.TrueValue;
                }
            }
        }
        /// <summary>
        /// IS and IS NOT compare NULLs directly, so NULL IS NULL is true.
        /// </summary>
        private sealed class IsEvaluator : CriteriaCondition.EqualEvaluator
        {
            protected override bool ShouldSkip(IValue left, IValue right)
            {
                //IS always works with NULL param
                return false;
            }
        }
        private sealed class IsNotEvaluator : CriteriaCondition.NotEqualEvaluator
        {
            protected override bool ShouldSkip(IValue left, IValue right)
            {
                //IS NOT always works with NULL param
                return false;
            }
        }
        private sealed class LikeEvaluator : CriteriaCondition.ComparisonEvaluator
        {
            /// <summary>
            /// Regex built from the LIKE pattern.
            /// </summary>
            private Regex regex;

            private string EscapeRegex(string s)
            {
                return regexSpecialChars.Replace(s, @"\$0");  // $0 is the whole match
            }

            private string ToRegexPattern(string l)
            {
                // Regex metacharacters are escaped first. % and _ are not in that set, so they can
                // still be mapped afterwards, outside brackets. For example, "a_b%" becomes "^a.b.*$".
                l = EscapeRegex(l);
                l = Regex.Replace(l, @"\\\[.*?\\\]|%|_", m => m.Value == "%" ? ".*" : m.Value == "_" ? "." : m.Value);

                // Escaping turned [ ] ^ into \[ \] \^. These lines undo that, so brackets act as
                // character classes. For example, "[ab]%" becomes "^[ab].*$".
                l = l.Replace(escapeChar + "[", "[");
                l = l.Replace(escapeChar + "]", "]");
                l = l.Replace(escapeChar + "^", "^");
               
                return "^" + l + "$";
            }
            public override void Configure(IParameterContext p, ExpressionBase u, ExpressionBase v)
            {
                // A missing or NULL pattern throws while resolving, before any row is evaluated.
                if (!v.HasExpression() || v.IsNull())
                {
                    throw new Exception("Absent LIKE pattern");
                }
                string pattern = v.GetRawValue().ToString();
                string pat0 = ToRegexPattern(pattern);
                // The match ignores case and lets . match newlines. The pattern is anchored, so
                // the whole value must match.
                regex = new Regex(pat0, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            }

            /// <summary>
            /// Only a NULL left operand skips the LIKE comparison.
            /// </summary>
            protected override bool ShouldSkip(IValue left, IValue right)
            {
                return left.IsNull();
            }

            protected override TriState Compare(IValue left, IValue right)
            {
                if (!regex.IsMatch(left.GetRawValue().ToString()))
                {
                    return TriState.FalseValue;
                }
                else
                {
                    return TriState.TrueValue;
                }
            }
        }
        private sealed class NonNullEvaluator : CriteriaCondition.ComparisonEvaluator
        {
            protected override bool ShouldSkip(IValue left, IValue right)
            {
                return false;
            }

            protected override TriState Compare(IValue left, IValue right)
            {
                if (!left.IsNull())
                {
                    return TriState.TrueValue;
                }
                else
                {
                    return TriState.FalseValue;
                }
            }
        }
        private class InEvaluator : CriteriaCondition.ComparisonEvaluator
        {
            protected override bool ShouldSkip(IValue left, IValue right)
            {
                return left.IsNull();
            }

            protected virtual bool ContainsValue(IValue left, IValue right)
            {
                // Only a CompositeNode list can contain the value. Any other right operand gives
                // false.
                if (!(right is CompositeNode))
                {
                    return false;
                }
                using (var en = ((CompositeNode)right).Iterate())
                {
                    while (en.MoveNext())
                    {
                        if (en.s.CompareValues(left) == 0)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }

            protected override TriState Compare(IValue left, IValue right)
            {
                // A NULL left operand reaches here only from a subselect, and gives false.
                if (!left.IsNull() && ContainsValue(left, right))
                {
                    return TriState.TrueValue;
                }
                else
                {
                    return TriState.FalseValue;
                }
            }
        }
        private sealed class InSelectEvaluator : CriteriaCondition.InEvaluator
        {
            /// <summary>
            /// Only a NULL subselect result yields unknown. A NULL left operand still reaches
            /// Compare.
            /// </summary>
            protected override bool ShouldSkip(IValue left, IValue right)
            {
                /* exists tables are known only at runtime,
                 * so we use inner algorithm to determine result */
                return right.IsNull();
            }

            protected override bool ContainsValue(IValue left, IValue right)
            {
                // The right operand must be a ValueSet, or the cast throws.
                return ((ValueSet)right).ContainsValue(left);
            }
        }
        private sealed class NotInEvaluator : CriteriaCondition.InEvaluator
        {
            protected override TriState Compare(IValue left, IValue right)
            {
                if (!left.IsNull() && !ContainsValue(left, right))
                {
                    return TriState.TrueValue;
                }
                else
                {
                    return TriState.FalseValue;
                }
            }
        }
        /// <summary>
        /// op ALL (subselect) holds when op holds for every value, op ANY (subselect) when it holds
        /// for one: an empty subselect gives true for ALL and false for ANY.
        /// </summary>
        private sealed class QuantifiedEvaluator : CriteriaCondition.ComparisonEvaluator
        {
            private CriteriaCondition.ComparisonEvaluator comparison;
            private bool all;

            public QuantifiedEvaluator(CriteriaCondition.ComparisonEvaluator comparison, bool all)
            {
                this.comparison = comparison;
                this.all = all;
            }

            protected override bool ShouldSkip(IValue left, IValue right)
            {
                return false;
            }

            protected override TriState Compare(IValue left, IValue right)
            {
                TriState result = all ? TriState.TrueValue : TriState.FalseValue;
                foreach (IValue value in ((ValueSet)right).Keys)
                {
                    IValue one = comparison.Evaluate(left, value);
                    result = all ? TriState.And(result, one) : TriState.Or(result, one);
                }
                return result;
            }
        }
        private sealed class UnknownEvaluator : CriteriaCondition.ComparisonEvaluator
        {
            /// <summary>
            /// Always evaluates to unknown.
            /// </summary>
            protected override TriState Compare(IValue left, IValue right)
            {
                return TriState.UnknownValue;
            }
        }
    }
}
