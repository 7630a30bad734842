/*
 * Turns Entity Framework command-tree predicates into SqlExpression trees by visiting each
 * DbExpression node and building the matching criteria, condition, formula or subquery object from
 * its translated children. Before any column is visited, the caller supplies a table dictionary
 * through SetTables, which every property conversion uses, and a NounParams map that collects
 * wildcard patterns for parameters. Comparisons of an IndexOf call against 0 or 1 become ILIKE
 * tests; other comparisons, And/Or/Not, IS NULL, LIKE, EDM functions, CASE, CAST, NOT EXISTS and
 * subqueries map directly. Every other node kind throws through
 * ExpressionHelper.ThrowNotSupported. SimpleSqlExpressionVisitor reuses all of this but turns
 * every comparison into an equality.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Dynamic;
using EvdeFen.Sql;

namespace DataAccess.SqlGeneration
{
    /// <summary>
    /// Each Visit override returns the SqlExpression for its node after visiting children with
    /// Accept(this), so a whole predicate is translated by one call on its root.
    /// </summary>
    internal class PredicateTranslator : DbExpressionVisitor<SqlExpression>
    {
        /// <summary>
        /// Receives a pattern for each parameter that an IndexOf comparison turns into an ILIKE
        /// test, keyed by parameter name, such as "{0}%" or "%{0}%".
        /// </summary>
        private PatternMap<string, string> NounParams;
        private DbProviderManifest manifest;
        /// <summary>
        /// Handed to the subquery builder in Visit(DbProjectExpression); no other member reads it.
        /// </summary>
        private string _Prefix;
        private bool _CallFromExists = false;

        /// <summary>
        /// Stays null until SetTables is called; every column conversion passes it to
        /// ExpressionHelper, so it must be set before visiting any predicate that names a column.
        /// </summary>
        protected Dictionary<string, SqlTable> Tables;

        /// <summary>
        /// Chains to the three-argument constructor with false for the flag.
        /// </summary>
        public PredicateTranslator(DbProviderManifest manifest, ref PatternMap<string, string> dNounParams)
            : this(manifest, false, ref dNounParams)
        {
        }
        /// <summary>
        /// Chains to the four-argument constructor with a null prefix.
        /// </summary>
        public PredicateTranslator(DbProviderManifest manifest, bool pCallFromExists, ref PatternMap<string, string> dNounParams)
            : this(manifest, false, ref dNounParams, null)
        {
        }
        public PredicateTranslator(DbProviderManifest manifest, bool pCallFromExists, ref PatternMap<string, string> dNounParams, string Prefix)
        {
            _CallFromExists = pCallFromExists;

            NounParams = dNounParams;
            this.manifest = manifest;
            _Prefix = Prefix;
        }

        /// <summary>
        /// Must be called before a predicate with columns is visited; the dictionary itself is
        /// kept, not copied, so later changes by the caller are seen.
        /// </summary>
        public void SetTables(Dictionary<string, SqlTable> tTpl)
        {
            Tables = tTpl;
        }

        #region Helper Methods

        /// <summary>
        /// Succeeds only for Byte, SByte, Int16 and Int32 constants; any other primitive kind, or a
        /// result type with no primitive kind, returns false and leaves nType at -1.
        /// </summary>
        internal static bool TryGetIntegerConstant(DbConstantExpression constant, out int nType)
        {
            bool bRetVal = false;
            nType = -1;
            PrimitiveTypeKind typeKind;
            if (!MetadataHelper.TryGetPrimitiveTypeKind(constant.ResultType, out typeKind))
            {
                return false;
            }

            switch (typeKind)
            {
                case PrimitiveTypeKind.Byte:
                case PrimitiveTypeKind.SByte:
                case PrimitiveTypeKind.Int16:
                case PrimitiveTypeKind.Int32:
                    bRetVal = true;
                    nType = (int)constant.Value;
                    break;
            }
            return bRetVal;
        }

        #endregion

        #region Expression Visitors
        /// <summary>
        /// Recognises IndexOf(text, column) compared with a small integer and rewrites it as column
        /// ILIKE pattern; any comparison that does not match falls through to a plain translation
        /// of both sides.
        /// </summary>
        public override SqlExpression Visit(DbComparisonExpression expression)
        {
            SqlExpression operand1 = null;
            ComparisonType comparisonType = ComparisonType.EQUAL;
            SqlExpression operand2 = null;

            bool bIndexOf = false;
            int nType = -1;

            // The rewrite applies only with the function on the left and a constant on the right;
            // "5 = IndexOf(...)" takes the plain path.
            if (expression.Left is DbFunctionExpression && expression.Right is DbConstantExpression)
            {
                var constant = (DbConstantExpression)expression.Right;
                var funcExp = (DbFunctionExpression)expression.Left;

                // The function name is compared lower-cased, so "IndexOf" and "INDEXOF" both
                // match.
                if (
                        funcExp.Function.Name.ToLower().Equals("indexof")
                    )
                {

                    if (TryGetIntegerConstant(constant, out nType))
                    {
                        // Equal to 1 is treated as a prefix match: IndexOf('ab', col) = 1 becomes
                        // col ILIKE 'ab%'.
                        if (nType == 1
                            && expression.ExpressionKind == DbExpressionKind.Equals
                            )
                        {
                            // The searched-for text must be the first argument and the column the
                            // second; with the order swapped no branch matches and the plain path
                            // runs.
                            if (funcExp.Arguments[0] is DbConstantExpression && funcExp.Arguments[1] is DbPropertyExpression)
                            {
                                // A constant is put straight into the pattern with a trailing
                                // wildcard, so "ab" gives "ab%".
                                operand2 = new SqlValueExpression(
                                    new SqlValue(SqlValueType.TABLE_COLUMN,
                                        Convert.ToString(((DbConstantExpression)funcExp.Arguments[0]).Value) + "%"));
                                operand1 = funcExp.Arguments[1].Accept(this);
                                comparisonType = ComparisonType.ILIKE;
                                bIndexOf = true;
                            }
                            else if (funcExp.Arguments[0] is DbParameterReferenceExpression &&
                                     funcExp.Arguments[1] is DbPropertyExpression)
                            {
                                var paramExp = (DbParameterReferenceExpression)funcExp.Arguments[0];

                                // A parameter's value is not known here, so the SQL keeps the
                                // @name reference and the wildcard is recorded separately below.
                                operand2 = new SqlValueExpression("@" + paramExp.ParameterName);
                                operand1 = funcExp.Arguments[1].Accept(this);
                                comparisonType = ComparisonType.ILIKE;
                                bIndexOf = true;

                                // The "{0}%" entry keyed by the parameter name is the only place
                                // the prefix wildcard for this parameter is kept.
                                NounParams.Add(paramExp.ParameterName, "{0}%");
                            }
                        }
                        else if (
                            nType == 0
                            && expression.ExpressionKind == DbExpressionKind.GreaterThan)
                        {
                            if (
                                    funcExp.Arguments.Count > 0
                                    && funcExp.Arguments[0] is DbConstantExpression && funcExp.Arguments[1] is DbPropertyExpression
                                )
                            {
                                // Wildcards on both sides, so the constant "ab" becomes "%ab%".
                                operand2 = new SqlValueExpression(
                                    new SqlValue(SqlValueType.TABLE_COLUMN,
                                        "%" + Convert.ToString(((DbConstantExpression)funcExp.Arguments[0]).Value) + "%"));
                                operand1 = funcExp.Arguments[1].Accept(this);
                                comparisonType = ComparisonType.ILIKE;
                                bIndexOf = true;
                            }
                            else if (funcExp.Arguments[0] is DbParameterReferenceExpression &&
                                     funcExp.Arguments[1] is DbPropertyExpression)
                            {
                                var paramExp = (DbParameterReferenceExpression)funcExp.Arguments[0];

                                operand2 = new SqlValueExpression("@" + paramExp.ParameterName);
                                operand1 = funcExp.Arguments[1].Accept(this);
                                comparisonType = ComparisonType.ILIKE;
                                bIndexOf = true;

                                // Same as the prefix case, but the recorded pattern wraps the
                                // value in wildcards on both sides.
                                NounParams.Add(paramExp.ParameterName, "%{0}%");
                            }

                        }

                    }
                }
            }

            // Covers every comparison that is not one of the four IndexOf shapes above, including
            // IndexOf compared with other numbers, which is then translated as an ordinary
            // function call.
            if (!bIndexOf)
            {
                operand1 = expression.Left.Accept(this);
                operand2 = expression.Right.Accept(this);
                // Throws NotSupportedException for any comparison kind outside the six mapped
                // below.
                comparisonType = GetSQLComparisonType(expression.ExpressionKind);
            }

            // Both branches meet here, so the result is always a single SqlCriteria of left
            // operand, operator and right operand.
            return new SqlCriteria(operand1, comparisonType, operand2);
        }

        public override SqlExpression Visit(DbPropertyExpression expression)
        {
            // Column lookup depends on Tables having been set through SetTables.
            return ExpressionHelper.ConvertDbPropertyExpression(expression, null, Tables);
        }

        public override SqlExpression Visit(DbConstantExpression expression)
        {
            return ExpressionHelper.ConvertDbConstantExpression(expression);
        }

        public override SqlExpression Visit(DbParameterReferenceExpression expression)
        {
            // Parameters are emitted by name with an @ prefix; the value is not read here.
            return new SqlValueExpression("@" + expression.ParameterName);
        }

        public override SqlExpression Visit(DbLikeExpression expression)
        {
            // LIKE is always emitted as the case-insensitive ILIKE comparison.
            return new SqlCriteria(expression.Argument.Accept(this), ComparisonType.ILIKE,
                expression.Pattern.Accept(this));
        }

        public override SqlExpression Visit(DbAndExpression expression)
        {
            return new SqlCondition(expression.Left.Accept(this),
                SqlLogicalOperator.And,
                expression.Right.Accept(this));
        }

        public override SqlExpression Visit(DbOrExpression expression)
        {
            return new SqlCondition(expression.Left.Accept(this),
                SqlLogicalOperator.Or,
                expression.Right.Accept(this));
        }

        /// <summary>
        /// Maps only the six relational kinds: Equals, NotEquals, GreaterThan, GreaterThanOrEquals,
        /// LessThan and LessThanOrEquals.
        /// </summary>
        private ComparisonType GetSQLComparisonType(DbExpressionKind edmType)
        {
            switch (edmType)
            {
                case DbExpressionKind.Equals:
                    {
                        return ComparisonType.EQUAL;
                    }
                case DbExpressionKind.GreaterThan:
                    {
                        return ComparisonType.BIGGER;
                    }
                case DbExpressionKind.GreaterThanOrEquals:
                    {
                        return ComparisonType.BIGGER_EQUAL;
                    }
                case DbExpressionKind.LessThan:
                    {
                        return ComparisonType.SMALLER;
                    }
                case DbExpressionKind.LessThanOrEquals:
                    {
                        return ComparisonType.SMALLER_EQUAL;
                    }
                case DbExpressionKind.NotEquals:
                    {
                        return ComparisonType.NOT_EQUAL;
                    }
                default:
                    {
                        throw new NotSupportedException(MessageFormatter.Format("Operator {0} is not supported.", new object[] { edmType }));
                    }
            }
        }

        public override SqlExpression Visit(DbIsNullExpression expression)
        {
            // The right operand is the library's null value, so "x IS NULL" is built as a criteria
            // with the IS operator.
            return new SqlCriteria(expression.Argument.Accept(this), ComparisonType.IS, new SqlValueExpression(SqlValue.GetNullValueInstance()));
        }

        public override SqlExpression Visit(DbNotExpression expression)
        {
            return new SqlConditionNot(expression.Argument.Accept(this));
        }

        /// <summary>
        /// Only functions in the EDM namespace, compared case-insensitively, are translated; their
        /// name becomes the formula name, for example "ToUpper" with one column argument.
        /// </summary>
        public override SqlExpression Visit(DbFunctionExpression expression)
        {
            if (expression.Function.NamespaceName.Equals("EDM", StringComparison.InvariantCultureIgnoreCase))
            {
                var edmFunction = expression.Function.Name;

                var formulaColumns = new SqlCollection<SqlExpression>();

                foreach (var expr in expression.Arguments)
                {
                    // Arguments may be only columns or constants; anything else, such as a nested
                    // function call, throws before a formula is built.
                    if (expr is DbPropertyExpression)
                    {
                        var dbPropertyExpression = expr as DbPropertyExpression;
                        formulaColumns.Add(ExpressionHelper.ConvertDbPropertyExpression(dbPropertyExpression, null, Tables));
                    }
                    else if (expr is DbConstantExpression)
                    {
                        var dbConstantExpression = expr as DbConstantExpression;
                        // Constants here go through ConvertDbConstantArgument, not the
                        // ConvertDbConstantExpression used when a constant is visited directly.
                        formulaColumns.Add(ExpressionHelper.ConvertDbConstantArgument(dbConstantExpression));
                    }
                    else
                    {
                        ExpressionHelper.ThrowNotSupported(expression);
                        return null;
                    }
                }
                return new SqlFormulaColumn(edmFunction, formulaColumns);
            }
            ExpressionHelper.ThrowNotSupported(expression);
            return null;
        }

        /// <summary>
        /// Builds the nested query as a whole SQL statement through SqlQueryVisitor, then parses
        /// the first statement back into a select object so it can sit inside the outer predicate.
        /// </summary>
        public override SqlExpression Visit(DbProjectExpression expression)
        {
            var proj = (DbProjectExpression) expression;

            // The subquery is built by a separate visitor that shares the same parameter map and
            // prefix, so its parameters and formats end up in the outer query's map, and that knows
            // the outer query's tables, so a correlated column names its table.
            SqlQueryVisitor mybldr = new SqlQueryVisitor(manifest, ref NounParams);
            mybldr.SetTables(Tables);

            var stmt = mybldr.BuildSql(proj, _Prefix);
            // Only stmt[0] is used; any further statements the builder returns are ignored.
            SqlParser parser = SqlParser.Parse(stmt[0]);

            SqlExpression formulaColumn = new SqlSubQueryExpression(parser.GetSelect());
            return formulaColumn;
        }
        #endregion

        #region Not Supported Methods

        /// <summary>
        /// Each override from here on throws through ExpressionHelper.ThrowNotSupported; the
        /// trailing return null exists only to satisfy the compiler.
        /// </summary>
        public override SqlExpression Visit(DbScanExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbNewInstanceExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbFilterExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbSortExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbApplyExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbArithmeticExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
            return null;
        }

        /// <summary>
        /// Lays the arguments out as a placeholder, then one When/Then pair per branch, then Else:
        /// two branches give null, w1, t1, w2, t2, else, six entries.
        /// </summary>
        public override SqlExpression Visit(DbCaseExpression expression)
        {
            var formulaColumns = new SqlCollection<SqlExpression>();

            for (int i = 0; i < expression.When.Count; i++)
            {
                // The placeholder is added only on the first branch, so a CASE with no When
                // entries has the Else alone.
                if (i == 0)
                {
                    formulaColumns.Add(null); //This is to get around the SqlCaseExpression expecting a placeholder SqlColumnExpression as the start of the expression list
                }

                formulaColumns.Add((expression.When[i]).Accept(this));
                formulaColumns.Add((expression.Then[i]).Accept(this));
            }

            // Else is always visited, so a CASE whose Else is an unsupported node throws.
            formulaColumns.Add(expression.Else.Accept(this));
            SqlExpression sqlCase = new SqlFormulaColumn("CASE", formulaColumns);
            return sqlCase;
        }

        public override SqlExpression Visit(DbCastExpression expression)
        {
            var formulaColumns = new SqlCollection<SqlExpression>();

            formulaColumns.Add(((DbUnaryExpression) expression).Argument.Accept(this));
            // The target type is the store type the provider manifest reports for the result type,
            // taken by name and wrapped as a TABLE_COLUMN value.
            formulaColumns.Add(new SqlValueExpression(new SqlValue(SqlValueType.TABLE_COLUMN,  
                manifest.GetStoreType(expression.ResultType).EdmType.Name)));

            SqlExpression sqlCast = new SqlFormulaColumn("CAST", formulaColumns);
            return sqlCast;
        }

        public override SqlExpression Visit(DbCrossJoinExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbDerefExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbDistinctExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbElementExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbEntityRefExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbExceptExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbGroupByExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbIntersectExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
            return null;
        }

        /// <summary>
        /// The argument, usually a projection, is visited first; Visit(DbProjectExpression) turns
        /// it into a subquery, which is then wrapped as NOT EXISTS.
        /// </summary>
        public override SqlExpression Visit(DbIsEmptyExpression expression)
        {
            var formulaColumns = new SqlCollection<SqlExpression>();

            formulaColumns.Add(((DbUnaryExpression)expression).Argument.Accept(this));
            SqlExpression notExists = new SqlFormulaColumn("NOT EXISTS", formulaColumns);
            return notExists;
        }

        public override SqlExpression Visit(DbIsOfExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbJoinExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbLimitExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbNullExpression expression)
        {
            // Only a null typed as the EDM Boolean primitive is translated; a null of any other
            // type throws below.
            if (expression.ExpressionKind == DbExpressionKind.Null && (object)expression.ResultType.EdmType == (object)PrimitiveType.GetEdmPrimitiveType(PrimitiveTypeKind.Boolean).GetEdmPrimitiveType()) //HACK! (A boolean field compared to a null value results in FALSE. Can cause big performance issues.)
            {
                return new SqlValueExpression(SqlValueType.BOOLEAN, "false");
            }
            ExpressionHelper.ThrowNotSupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbOfTypeExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbQuantifierExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbRefExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbRefKeyExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbRelationshipNavigationExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbSkipExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbTreatExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbUnionAllExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbVariableReferenceExpression expression)
        {
            ExpressionHelper.ThrowNotSupported(expression);
            return null;
        }

        #endregion
    }

    /// <summary>
    /// Uses every translation of the base class except comparisons, which always become equality
    /// tests.
    /// </summary>
    internal sealed class SimpleSqlExpressionVisitor : PredicateTranslator
    {
        public SimpleSqlExpressionVisitor(DbProviderManifest manifest, ref PatternMap<string, string> dNounParams)
            : base(manifest, ref dNounParams){}

        /// <summary>
        /// The expression kind is never read, so a &lt; b, a &gt; b and a &lt;&gt; b all produce a
        /// = b; the IndexOf rewrite of the base class is also skipped.
        /// </summary>
        public override SqlExpression Visit(DbComparisonExpression expression)
        {
            SqlExpression operand1 = expression.Left.Accept(this);
            SqlExpression operand2 = expression.Right.Accept(this);
            ComparisonType comparisonType = ComparisonType.EQUAL;

            return new SqlCriteria(operand1, comparisonType, operand2);
        }

        /// <summary>
        /// Same conversion as the base class, again depending on Tables being set first.
        /// </summary>
        public override SqlExpression Visit(DbPropertyExpression expression)
        {
            return ExpressionHelper.ConvertDbPropertyExpression(expression, null, Tables);
        }
    }
}
