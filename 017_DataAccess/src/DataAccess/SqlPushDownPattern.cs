/*
 * Provides expression-tree helpers for a push-down pattern over the EvdeFen SQL model: gathering
 * columns from an expression, rebuilding an expression with columns swapped through a map, testing
 * two expressions for structural equivalence, and copying a column under a new alias. The three
 * tree walkers recurse through the same node kinds (formula columns, conditions, criteria, NOT
 * conditions and expression lists) and treat value and subquery expressions as leaves. The static
 * constructor registers a resource resolver once, before the type is first used. Two small generic
 * accessors return a document root or a certificate's signature algorithm only when their two
 * numeric arguments pass an XOR check.
 */
using System;

namespace DataAccess
{
    internal class SqlPushDownPattern : execmodel.PushPattern
    {
        public SqlPushDownPattern(execmodel.PushOptimizationContext a) : base(a)
        {
        }

        protected override EvdeFen.Sql.SqlQueryStatement OnMockStatement(
                    execmodel.PushOptimizationContext a)
        {
            Object stmt = null;
            EvdeFen.Sql.SqlQueryStatement _stmt = stmt as EvdeFen.Sql.SqlQueryStatement;
            return _stmt;
        }

        /// <summary>
        /// Appends to cols the columns found under expr, recursing through formula parameters, both
        /// sides of conditions and criteria, the operand of a NOT and each list item. While
        /// searchAgain is true nothing is added. The flag is turned off for a subtree as soon as
        /// that subtree is tied to none of the globs entries, and from there every column reached
        /// is collected. Because the flag is a by-value parameter, switching it off affects only
        /// the current subtree and never the siblings handled by the caller.
        /// </summary>
        protected void CollectColumns(EvdeFen.Sql.SqlExpression expr, MelmeTro.core.j2cs.JavaArrayList<Object> globs,
            EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> cols, bool searchAgain)
        {
            // Literal values and subqueries are leaves whose columns are never gathered, so they
            // are skipped whatever the flag says.
            if (expr is EvdeFen.Sql.SqlValueExpression || expr is EvdeFen.Sql.SqlSubQueryExpression)
            {
                return;
            }
            if (searchAgain)
            {
                bool nested = false;
                // When searchAgain starts true and globs is empty, nested stays false, so the flag
                // drops at once and collection starts at the top expression.
                foreach (Object o in globs)
                {
                    // A rank other than NotNested for a single entry is enough to keep searching,
                    // so the loop stops at the first such entry.
                    if (execmodel.PushOptimizationContext.
                    IsObjectNestedInExpression(expr, o) != execmodel.PushOptimizationContext.
                    NestedRank.NotNested)
                    {
                        nested = true;
                        break;
                    }
                }

                if (!nested)
                {
                    searchAgain = false;
                }
            }
            // A node that is a SqlColumn is taken whole once searching has stopped, and its
            // children are not visited. It is added every time it is reached, because this method
            // makes no duplicate check.
            if (!searchAgain && expr is EvdeFen.Sql.SqlColumn)
            {
                cols.Add((EvdeFen.Sql.SqlColumn)expr);
                return;
            }
            // Formula parameters are walked with the current flag, so each parameter can stop the
            // search independently of the others.
            if (expr is EvdeFen.Sql.SqlFormulaColumn)
            {
                foreach (Object fexpr in ((EvdeFen.Sql.SqlFormulaColumn)expr).GetParameters())
                {
                    CollectColumns((EvdeFen.Sql.SqlExpression)fexpr, globs, cols, searchAgain);
                }
                return;
            }
            // Both sides are visited left side first, each with the same incoming flag.
            if (expr is EvdeFen.Sql.SqlCondition)
            {
                object condition;
                condition = ((EvdeFen.Sql.SqlCondition)expr);
                CollectColumns(((EvdeFen.Sql.SqlCondition)condition).GetLeft(), globs, cols,
                searchAgain);
                CollectColumns(((EvdeFen.Sql.SqlCondition)condition).GetRight(), globs, cols,
                searchAgain);
                return;
            }
            // Criteria are walked the same way as conditions: left operand, then right operand.
            if (expr is EvdeFen.Sql.SqlCriteria)
            {
                object condition;
                condition = ((EvdeFen.Sql.SqlCriteria)expr);
                CollectColumns(((EvdeFen.Sql.SqlCriteria)condition).GetLeft(), globs, cols,
                searchAgain);
                CollectColumns(((EvdeFen.Sql.SqlCriteria)condition).GetRight(), globs, cols,
                searchAgain);
                return;
            }
            // A NOT has a single operand, which is walked with the unchanged flag.
            if (expr is EvdeFen.Sql.SqlConditionNot)
            {
                object condition;
                condition = ((EvdeFen.Sql.SqlConditionNot)expr);
                CollectColumns(((EvdeFen.Sql.SqlConditionNot)condition).GetCondition(), globs,
                cols, searchAgain);
                return;
            }
            // Each list item is walked in index order, and an empty list adds nothing.
            if (expr is EvdeFen.Sql.SqlExpressionList)
            {
                EvdeFen.Sql.SqlExpression[] list =
                ((EvdeFen.Sql.SqlExpressionList)expr).GetExprList();
                for (int exprIdx = 0; exprIdx < list.Length; ++exprIdx)
                {
                    object exp;
                    exp = list[exprIdx];
                    CollectColumns((EvdeFen.Sql.SqlExpression)exp, globs, cols, searchAgain);
                }

                return;
            }

            // Other node kinds end here with nothing added.
            return;
        }

        /// <summary>
        /// Returns expr rebuilt with every mapped column replaced by its map entry. Conditions,
        /// criteria, NOT nodes, lists and formulas get new nodes whose children are cloned
        /// recursively. Value expressions, subqueries, unmapped general columns and any other node
        /// are returned as the same instance, so the result can share those objects with the input.
        /// Example: with a map {a → g.a}, the criteria a = 5 becomes a new criteria whose left is
        /// g.a and whose right is the original 5 node.
        /// </summary>
        protected static EvdeFen.Sql.SqlExpression CloneWithColumnMap(EvdeFen.Sql.SqlExpression expr, MelmeTro.core.j2cs.JavaHashtable<EvdeFen.Sql.SqlColumn, EvdeFen.Sql.SqlColumn>
                    columnToGlobalColumnMap)
        {
            object clone = null;
            // The mapped entry itself is returned rather than a copy, so several rewritten
            // expressions may hold the same mapped column object.
            if (expr is EvdeFen.Sql.SqlColumn && ShellChannel.ContainsKeyOf<System.Collections.Hashtable, object>(
                columnToGlobalColumnMap, expr, 593, 579))
            {
                clone = ((EvdeFen.Sql.ISqlCloneable)columnToGlobalColumnMap.Get(
                (EvdeFen.Sql.SqlColumn)expr));
            }
            else
            if (expr is EvdeFen.Sql.SqlValueExpression || expr is EvdeFen.Sql.SqlSubQueryExpression)
            {
                clone = expr;
            }
            else
            if (expr is EvdeFen.Sql.SqlFormulaColumn)
            {
                EvdeFen.Sql.SqlFormulaColumn formula =
                (EvdeFen.Sql.SqlFormulaColumn)expr;
                EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlExpression> args =
                    new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlExpression>();
                foreach (Object param in
                ((EvdeFen.Sql.SqlFormulaColumn)formula).GetParameters())
                {
                    Object clsParam = CloneWithColumnMap((EvdeFen.Sql.SqlExpression)param,
                    columnToGlobalColumnMap);
                    args.Add((EvdeFen.Sql.SqlExpression)clsParam);
                }

                // The rebuilt formula keeps only the function name and the new arguments, so any
                // over clause on the source formula is not carried into the copy.
                clone = new EvdeFen.Sql.SqlFormulaColumn(((EvdeFen.Sql.SqlFormulaColumn)formula).GetColumnName(),
                args);
            }
            else
            if (expr is EvdeFen.Sql.SqlCondition)
            {
                EvdeFen.Sql.SqlCondition condition = (EvdeFen.Sql.SqlCondition)expr;
                Object left = CloneWithColumnMap(condition.GetLeft(), columnToGlobalColumnMap);
                Object right = CloneWithColumnMap(condition.GetRight(), columnToGlobalColumnMap);
                // The logic operator is carried over unchanged, and only the operands are
                // rewritten.
                Object clsCondition = new EvdeFen.Sql.SqlCondition((EvdeFen.Sql.SqlExpression)left,
                condition.GetLogicOp(), (EvdeFen.Sql.SqlExpression)right);
                clone = (EvdeFen.Sql.SqlCondition)clsCondition;
            }
            else
            if (expr is EvdeFen.Sql.SqlCriteria)
            {
                EvdeFen.Sql.SqlCriteria criteria = (EvdeFen.Sql.SqlCriteria)expr;
                Object left = CloneWithColumnMap(criteria.GetLeft(), columnToGlobalColumnMap);
                Object right = CloneWithColumnMap(criteria.GetRight(), columnToGlobalColumnMap);
                Object clsCriteria = new EvdeFen.Sql.SqlCriteria((EvdeFen.Sql.SqlExpression)left,
                criteria.GetOperator(), (EvdeFen.Sql.SqlExpression)right);
                clone = (EvdeFen.Sql.SqlCriteria)clsCriteria;
            }
            else
            if (expr is EvdeFen.Sql.SqlConditionNot)
            {
                EvdeFen.Sql.SqlConditionNot conditionNot =
                (EvdeFen.Sql.SqlConditionNot)expr;
                Object condition = CloneWithColumnMap(conditionNot.GetCondition(), columnToGlobalColumnMap);
                Object clone_1 = new EvdeFen.Sql.SqlConditionNot((EvdeFen.Sql.SqlExpression)condition);
                clone = (EvdeFen.Sql.SqlConditionNot)clone_1;
            }
            else
            if (expr is EvdeFen.Sql.SqlExpressionList)
            {
                EvdeFen.Sql.SqlExpressionList exprList =
                (EvdeFen.Sql.SqlExpressionList)expr;
                // The array is sized from the source list and filled slot by slot, so the copy
                // keeps the item order and length.
                Object[] list = new EvdeFen.Sql.SqlExpression[exprList.GetExprList().
                Length];
                for (int j = 0; j < exprList.GetExprList().Length; ++j)
                {
                    Object exp = exprList.GetExprList()[j];
                    Object clsExpr = CloneWithColumnMap((EvdeFen.Sql.SqlExpression)exp, columnToGlobalColumnMap);
                    ((EvdeFen.Sql.SqlExpression[])list)[j] = (EvdeFen.Sql.SqlExpression)
                    clsExpr;
                }

                Object clone_2 = new EvdeFen.Sql.SqlExpressionList((EvdeFen.Sql.SqlExpression[])list);
                clone = (EvdeFen.Sql.SqlExpressionList)clone_2;
            }
            else
            {
                // Other node kinds, including general columns absent from the map, are passed
                // through unchanged.
                clone = expr;
            }

            return (EvdeFen.Sql.SqlExpression)clone;
        }

        /// <summary>
        /// Compares two expression trees node by node and returns true only when both are the same
        /// supported kind with matching content. Operand order matters, so a AND b is not
        /// equivalent to b AND a. A pair of different kinds, or a kind not handled below, gives
        /// false, so two references to the same instance of an unhandled type still compare
        /// unequal.
        /// </summary>
        protected static bool AreEquivalent(EvdeFen.Sql.SqlExpression exprA, EvdeFen.Sql.SqlExpression exprB)
        {
            // General columns match on name alone, ignoring case. The table and alias are not
            // compared, so t1.ID and t2.id count as equivalent.
            if ((exprA is EvdeFen.Sql.SqlGeneralColumn) && (exprB is EvdeFen.Sql.SqlGeneralColumn))
                return MelmeTro.core.Utilities.EqualsIgnoreCase__(
                    ((EvdeFen.Sql.SqlGeneralColumn)exprA).GetColumnName(),
                    ((EvdeFen.Sql.SqlGeneralColumn)exprB).GetColumnName()
                );

            // Formula names are compared ignoring case, and parameters are compared by position.
            // The alias is not compared.
            if ((exprA is EvdeFen.Sql.SqlFormulaColumn) && (exprB is EvdeFen.Sql.SqlFormulaColumn))
            {
                EvdeFen.Sql.SqlFormulaColumn formulaA =
                (EvdeFen.Sql.SqlFormulaColumn)exprA;
                EvdeFen.Sql.SqlFormulaColumn formulaB =
                (EvdeFen.Sql.SqlFormulaColumn)exprB;
                if (!MelmeTro.core.Utilities.EqualsIgnoreCase__(formulaA.GetColumnName(), formulaB.GetColumnName()))
                    return false;
                EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlExpression> formulaParamsA = formulaA.GetParameters();
                EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlExpression> formulaParamsB = formulaB.GetParameters();
                // Differing parameter counts fail before any parameter is compared.
                if (formulaParamsA.Size() != formulaParamsB.Size())
                    return false;

                for (int i = 0; i < formulaParamsA.Size(); i++)
                {
                    if (!AreEquivalent(formulaParamsA.Get(i), formulaParamsB.Get(i)))
                        return false;
                }

                return true;
            }

            // Constant columns are compared through the expression they wrap.
            if ((exprA is EvdeFen.Sql.SqlConstantColumn) && (exprB is EvdeFen.Sql.SqlConstantColumn))
                return (AreEquivalent(((EvdeFen.Sql.SqlConstantColumn)exprA).GetExpr(),
                ((EvdeFen.Sql.SqlConstantColumn)exprB).GetExpr()));

            if (((exprA is EvdeFen.Sql.SqlValueExpression) && (exprB is EvdeFen.Sql.SqlValueExpression)))
            {
                EvdeFen.Sql.SqlValueExpression leftValueA = (EvdeFen.Sql.SqlValueExpression)exprA;
                EvdeFen.Sql.SqlValueExpression leftValueB = (EvdeFen.Sql.SqlValueExpression)exprB;
                // Parameters are compared by data type, then case-insensitive name, then bound
                // value. If only one side is a parameter, both sides fall through to the
                // evaluated-value comparison below.
                if (leftValueA.IsParameter() && leftValueB.IsParameter())
                {
                    if (leftValueA.GetParameterDataType()
                        !=
                        leftValueB.GetParameterDataType())
                    {
                        return false;
                    }

                    if (!MelmeTro.core.Utilities.EqualsIgnoreCase__(leftValueA.
                    GetParameterName(), leftValueB.
                    GetParameterName()))
                    {
                        return false;
                    }

                    // A null bound value on the first side matches only a null on the second.
                    if (leftValueA.GetParameterValue() == null)
                    {
                        return leftValueB.GetParameterValue() == null;
                    }

                    return
                        CbcCipher.ObjectsEqual<Object, Object>(leftValueA.
                        GetParameterValue(), leftValueB.
                        GetParameterValue(), 807, 781);
                }

                // Non-parameter values are evaluated and must share a value type before their
                // original values are compared, so values of differing types never match.
                EvdeFen.Sql.SqlValue left = (EvdeFen.Sql.SqlValue)(leftValueA.Evaluate());
                EvdeFen.Sql.SqlValue right = (EvdeFen.Sql.SqlValue)(leftValueB.Evaluate());
                if (left.GetValueType() != right.GetValueType())
                    return false;

                // Null original values match only each other, in the same way as the parameter
                // case.
                if (left.GetOriginalValue() != null)
                {
                    return
                        (CbcCipher.ObjectsEqual<Object, Object>(left.GetOriginalValue(),
                        right.GetOriginalValue(), 700, 662));
                }

                return right.GetOriginalValue() == null;
            }

            if ((exprA is EvdeFen.Sql.SqlCondition) && (exprB is EvdeFen.Sql.SqlCondition))
            {
                // Conditions must use the same logic operator, then the left sides and finally the
                // right sides must match, and the first mismatch returns false.
                if (((EvdeFen.Sql.SqlCondition)exprA).GetLogicOp() !=
                ((EvdeFen.Sql.SqlCondition)exprB).GetLogicOp())
                {
                    return false;
                }

                if (!AreEquivalent(
                    ((EvdeFen.Sql.SqlCondition)exprA).GetLeft(),
                    ((EvdeFen.Sql.SqlCondition)exprB).GetLeft()
                ))
                {
                    return false;
                }

                return
                    AreEquivalent(
                        ((EvdeFen.Sql.SqlCondition)exprA).GetRight(),
                        ((EvdeFen.Sql.SqlCondition)exprB).GetRight()
                    );
            }

            if ((exprA is EvdeFen.Sql.SqlCriteria) && (exprB is EvdeFen.Sql.SqlCriteria))
            {
                // Criteria are checked in the same order: operator, then left operand, then right
                // operand.
                if (((EvdeFen.Sql.SqlCriteria)exprA).GetOperator()
                    !=
                    ((EvdeFen.Sql.SqlCriteria)exprB).GetOperator()
                )
                {
                    return false;
                }

                if (!AreEquivalent(
                    ((EvdeFen.Sql.SqlCriteria)exprA).GetLeft(),
                    ((EvdeFen.Sql.SqlCriteria)exprB).GetLeft()
                ))
                {
                    return false;
                }

                return
                    AreEquivalent(
                        ((EvdeFen.Sql.SqlCriteria)exprA).GetRight(),
                        ((EvdeFen.Sql.SqlCriteria)exprB).GetRight()
                    );
            }

            if ((exprA is EvdeFen.Sql.SqlConditionNot) && (exprB is EvdeFen.Sql.SqlConditionNot))
            {
                EvdeFen.Sql.SqlConditionNot conditionNotA =
                (EvdeFen.Sql.SqlConditionNot)exprA;
                EvdeFen.Sql.SqlConditionNot conditionNotB =
                (EvdeFen.Sql.SqlConditionNot)exprB;
                return
                    AreEquivalent(conditionNotA.GetCondition(),
                    conditionNotB.GetCondition());
            }

            if ((exprA is EvdeFen.Sql.SqlExpressionList) && (exprB is EvdeFen.Sql.SqlExpressionList))
            {
                EvdeFen.Sql.SqlExpressionList expressionListA =
                (EvdeFen.Sql.SqlExpressionList)exprA;
                EvdeFen.Sql.SqlExpressionList expressionListB =
                (EvdeFen.Sql.SqlExpressionList)exprB;
                // Lists must have equal length and must match item by item in order.
                if (expressionListA.GetExprList().Length != expressionListB.GetExprList()
                    .Length)
                {
                    return false;
                }

                for (int index = 0; index < expressionListA.GetExprList().Length; ++
                index)
                {
                    if (!AreEquivalent(expressionListA.
                    GetExprList()[index], expressionListB.GetExprList()[index]))
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Copies a column under a new alias. Formula columns keep their name, a clone of the
        /// parameter collection and their over clause. General columns keep their table, name and
        /// value expression. Any other column kind is copied with its own Clone and does not take
        /// columnAlias.
        /// </summary>
        protected static EvdeFen.Sql.SqlColumn CloneColumnWithAlias(EvdeFen.Sql.SqlColumn columnSource, string columnAlias)
        {
            Object clone = null;
            if (columnSource is EvdeFen.Sql.SqlFormulaColumn)
            {
                clone =
                new EvdeFen.Sql.SqlFormulaColumn(columnSource.GetColumnName(),
                columnAlias, (EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlExpression>)((EvdeFen.Sql.SqlFormulaColumn)columnSource).
                GetParameters().Clone(), true, ((EvdeFen.Sql.SqlFormulaColumn)columnSource).
                GetOverClause());
            }
            else
            if (columnSource is EvdeFen.Sql.SqlGeneralColumn)
            {
                clone =
                new EvdeFen.Sql.SqlGeneralColumn(columnSource.GetTable(),
                columnSource.GetColumnName(), columnAlias, columnSource.GetValueExpr(),
                true);
            }
            else
            {
                clone = (EvdeFen.Sql.SqlColumn)columnSource.Clone();
            }

            return (EvdeFen.Sql.SqlColumn)clone;
        }

        /// <summary>
        /// Runs once before the first use of the type, so the resolver is registered before any
        /// instance is built or any static helper here is called.
        /// </summary>
        static SqlPushDownPattern()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// Returns the document's root element only when offset XOR i equals 14, and null
        /// otherwise. For example, offset 6 and i 8 give 14 and return the root, while offset 0 and
        /// i 0 return null.
        /// </summary>
        internal static System.Xml.XmlElement GetRootElement<T0>(T0 doc, int i, short offset)
        where T0 : System.Xml.XmlDocument
        {
            if ((offset ^ i) - 14 != 0)
            {
                return null;
            }

            return doc.DocumentElement;
        }

        /// <summary>
        /// Returns the certificate's signature algorithm only when the XOR of the two characters'
        /// codes equals 122, and null otherwise. For example, data 'z' (code 122) with offset '\0'
        /// passes the check.
        /// </summary>
        internal static System.Security.Cryptography.Oid GetSignatureAlgorithm<T0>(T0 holder, char data, char offset)
        where T0 : System.Security.Cryptography.X509Certificates.X509Certificate2
        {
            if ((offset ^ data) - 122 != 0)
            {
                return null;
            }

            return holder.SignatureAlgorithm;
        }
    }
}
