/*
 * Builds executable condition trees from parsed SQL condition nodes and gathers table aliases used
 * across a correlated subquery. CollectTables walks an operator tree and records each plug
 * operand's source table under its lower-cased alias. BuildCondition maps two-sided conditions,
 * criteria, NOT and EXISTS nodes to executor objects and fills their operands through
 * ParseCondition. For EXISTS, CollectPushedPlugs compiles the subquery as its own SelectStatement
 * and returns the plugs it pushes for outer tables that it does not redeclare.
 */
using EvdeFen.Sql;
using EvdeFen.Functions;
using MelmeTro.core.j2cs;
using System;
using MelmeTro.core;

namespace execmodel
{
    public partial class SelectStatement : Statement<IDataConnection>
    {
        /// <summary>
        /// Children are visited before the operator itself, and each child must be an IOperator or
        /// the cast throws; a later table with the same lower-cased alias overwrites the earlier
        /// entry.
        /// </summary>
        private void CollectTables(IOperator op, JavaHashtable<string, SqlTable> curAliases)
        {
            ISqlCloneable table;
            if (op.Children() != null)
            {
                foreach (IOperand child in op.Children())
                {
                    CollectTables((IOperator)child, curAliases);
                }
            }

            // The assignment to table only runs when op is a plug operand, because &&
            // short-circuits.
            if (op is IPlugOperand && (table = ((IPlugOperand)op).SourceTable()) is SqlTable)
            {
                string alias = ((SqlTable)table).GetAlias();
                // Aliases equal to the constant reference, in any case, are never recorded.
                if (alias != null && !Converter.GetEqualsIgnoreCase(alias, SourceColumn.ConstantReference))
                {
                    curAliases.Put(alias.ToLower(), (SqlTable)table);
                }
            }
        }

        /// <summary>
        /// alias reaches only the EXISTS executor, and join is forwarded only to the operand of a
        /// NOT; operands of conditions and criteria are parsed with a null join.
        /// </summary>
        private IOperand BuildCondition(SqlConditionNode node, string alias, IOperator parent, SqlJoin join, bool simple, JavaArrayList<SqlTable> aliasTables)
        {
            ConditionalExecutor conditional;
            CriteriaExecutor criteria;
            NotExecutor not;
            if (node is SqlCondition)
            {
                conditional = new ConditionalExecutor((SqlCondition)node, parent, join, simple);
                conditional.SetLeft(ParseCondition(((SqlCondition)node).GetLeft(), null, conditional, null, simple, aliasTables));
                conditional.SetRight(ParseCondition(((SqlCondition)node).GetRight(), null, conditional, null, simple, aliasTables));
                return conditional;
            }
            else
            {
                SqlExpression left;
                SqlExpression right;
                IValue sLeft;
                IValue sRight;
                if (node is SqlCriteria)
                {
                    criteria = new CriteriaExecutor((SqlCriteria)node, parent, join, simple);
                    left = (SqlExpression)((SqlCriteria)node).GetLeft();
                    right = (SqlExpression)((SqlCriteria)node).GetRight();
                    // A one-sided criteria gets a constant for the missing side: true on the left
                    // or false on the right. When both sides are null, both stay null.
                    if (left == null && right != null)
                    {
                        left = new SqlValueExpression(SqlValueType.BOOLEAN, true);
                    }
                    else if (right == null && left != null)
                    {
                        right = new SqlValueExpression(SqlValueType.BOOLEAN, false);
                    }

                    sLeft = (IValue)ParseCondition(left, null, criteria, null, simple, aliasTables);
                    sRight = (IValue)ParseCondition(right, null, criteria, null, simple, aliasTables);
                    criteria.SetLeft((IOperand)sLeft);
                    criteria.SetRight((IOperand)sRight);
                    return criteria;
                }
                if (node is SqlConditionNot)
                {
                    not = new NotExecutor((SqlConditionNot)node, parent, join, simple);
                    not.ReplaceChild(null, ParseCondition(((SqlConditionNot)node).GetCondition(), null, not, join, simple, aliasTables));
                    return not;
                }
                // The subquery's pushed plugs are collected before the executor is built, so the
                // executor receives them together with the wrapped subquery.
                if (node is SqlConditionExists)
                {
                    SqlQueryStatement subQuery = ((SqlConditionExists)node).GetSubQuery() as SqlQueryStatement;
                    JavaArrayList<IPlugOperand> statements = CollectPushedPlugs(subQuery, aliasTables);
                    SqlSubQueryExpression subQueryExpr = new SqlSubQueryExpression(subQuery);
                    ExistsExecutor exists;

                    exists = new ExistsExecutor(statements, subQueryExpr, alias, parent, simple, queryContext.SplitFlag, Context());
                    return exists;
                }
                // Any other node type ends the build with an exception.
                throw new Exception(Language.UnexpectedSqlElement__ + node);
            }
        }

        private JavaArrayList<IPlugOperand> CollectPushedPlugs(SqlQueryStatement query, JavaArrayList<SqlTable> aliasTables)
        {
            // The nested statement is only compiled for its sources, so that its compilation
            // result can report the plugs pushed for each outer alias.
            SelectStatement sub = new SelectStatement(Context(), queryContext.SplitFlag, query, null, queryContext.DenyTables);
            CompilationResult sCompilation = new CompilationResult();
            sub.CompileSources(sCompilation);
            sCompilation.AssignQueryContext(queryContext.DenyTables, null);

            JavaHashtable<string, SqlTable> curAliases = new JavaHashtable<string, SqlTable>();
            ISqlElement table = query.GetTable();
            // Follows the join chain from the subquery's first table and stops when there is no
            // join or the next element is not a table.
            while (table is SqlTable)
            {
                string alias = ((SqlTable)table).GetAlias();
                if (!Utilities.IsNullOrEmpty__(alias))
                {
                    curAliases.Put(alias.ToLower(), (SqlTable)table);
                }

                SqlJoin join = (SqlJoin)((SqlTable)table).GetJoin();
                table = join == null ? null : join.GetTable();
            }

            JavaArrayList<IPlugOperand> ret = new JavaArrayList<IPlugOperand>();
            // An outer table is skipped when the subquery declares the same alias, ignoring case,
            // for a table of the same name. For example, outer "T" on Orders is skipped if the
            // subquery has "t" on Orders, but its plugs are collected if "t" names Items.
            foreach (SqlTable curAlias in aliasTables)
            {
                string tableAlias = curAlias.GetAlias();
                if (!Utilities.IsNullOrEmpty__(tableAlias))
                {
                    tableAlias = tableAlias.ToLower();
                }
                if (curAliases.ContainsKey(tableAlias) && Utilities.EqualsIgnoreCase__(curAlias.GetName(), curAliases.Get(tableAlias).GetName()))
                {
                    continue;
                }

                // The lookup uses the alias in its original case, not the lower-cased key.
                foreach (IPlugOperand elem in sCompilation.GetPushedSelectPlugs(curAlias.GetAlias()))
                {
                    ret.Add(elem);
                }
            }

            return ret;
        }
    }
}
