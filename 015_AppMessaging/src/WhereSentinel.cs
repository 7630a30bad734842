/*
 * Decides how much of a parsed SQL SELECT the connected data source can run itself, and records
 * which operations blocked it, grouped by OperationRank. SetConnection casts the connection to
 * ConnectionBase and loads capability flags and the criteria mode. CanExecute locks the instance,
 * and Evaluate resets the query, the shared result, the element list and the operations map before
 * EvaluateQuery walks each clause. Failures in tables, joins, UNION and SELECT INTO set None,
 * failures in columns, WHERE, GROUP BY, HAVING, ORDER BY, LIMIT and OFFSET set Partial, and
 * AddUnsupportedOperation logs each one. Both collections are attached to the result when it reads
 * Partial or None.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
internal partial class WhereSentinel : IQueryEvaluation
{
    protected bool supportsCount;
    protected bool supportsAvg;
    protected bool supportsMax;
    protected bool supportsMin;
    protected bool supportsSum;
    protected bool supportsCountDistinct;
    protected bool supportsStdev;
    protected bool supportsStdevp;
    protected bool supportsVar;
    protected bool supportsVarp;
    protected bool supportsLeftJoins;
    protected bool supportsRightJoins;
    protected bool supportsFullJoins;
    protected bool supportsInnerJoins;
    protected bool supportsCrossJoins;
    protected bool supportsNaturalJoins;
    protected bool supportsCommaJoins;
    protected bool supportsSubqueries;
    protected bool supportsHaving;
    protected bool supportsOrderBy;
    protected bool supportsGroupBy;
    protected bool supportsLimit;
    protected bool supportsOffset;
    /// <summary>
    /// Compared case-insensitively with the three mode constants; values other than Partial or
    /// NoFormula behave like Full.
    /// </summary>
    protected string criteriaMode;
    protected IDataConnection connection;
    protected SQLQuery query;
    /// <summary>
    /// The recursive EvaluateQuery calls for the two sides of a UNION share this result, so their
    /// downgrades meet on one object.
    /// </summary>
    private QueryEvaluationResult result;
    protected ItemList<object> unsupportedElements;
    /// <summary>
    /// Maps each failed OperationRank to the elements that caused it. A rank can be present with an
    /// empty list when the failure had no single element, as for UNION or a WHERE clause rejected
    /// by EvaluateExpression.
    /// </summary>
    protected KeyValueMap<OperationRank, ItemList<object>> unsupportedOperations;
    public static string FullCriteria = "Full";
    public static string PartialCriteria = "Partial";
    public static string NoFormulaCriteria = "NoFormula";
    /// <summary>
    /// An object with no data, stored under the Where rank when Partial criteria mode rejects WHERE
    /// as a whole. That entry and the flat element list then hold a non-null marker instead of
    /// nothing.
    /// </summary>
    public static object WhereMarker = new object();

    public IQueryEvaluationResult CanExecute(SQLQuery sqlQuery)
    {
        // Locking on the instance keeps concurrent calls from interleaving the per-call fields
        // that Evaluate resets and EvaluateQuery reads.
        lock (this)
        {
            return Evaluate(sqlQuery);
        }
    }

    public void SetConnection(IDataConnection newConnection)
    {
        // The cast accepts null or a ConnectionBase; any other connection type throws here, before
        // capabilities are loaded.
        connection = (ConnectionBase)newConnection;
        LoadCapabilities();
    }

    public IDataConnection GetConnection()
    {
        return connection;
    }

    /// <summary>
    /// Runs every check without stopping early and records each failure under its rank. Structural
    /// problems (UNION, SELECT INTO, unsupported tables and joins) call SetResultInfo with None,
    /// while clause problems call it with Partial. For a UNION, both sides are first evaluated into
    /// the same result and maps, then the Union rank is added with no element.
    /// </summary>
    protected internal virtual IQueryEvaluationResult EvaluateQuery(SqlQueryStatement statement)
    {
        SqlCollection<SqlJoin> joins;
        if (statement is SqlSelectUnionStatement)
        {
            result.SetResultInfo(ResultInfo.None);
            SqlSelectUnionStatement union = (SqlSelectUnionStatement)statement;
            EvaluateQuery(union.GetLeft());
            EvaluateQuery(union.GetRight());
            AddUnsupportedOperation(null, OperationRank.Union);
        }
        else if (statement is SqlSelectIntoStatement)
        {
            result.SetResultInfo(ResultInfo.None);
            // SELECT INTO is logged under the None rank with no element, so only the rank key
            // appears.
            AddUnsupportedOperation(null, OperationRank.None);
        }
        foreach (SqlColumn column in statement.GetColumns())
        {
            if (!CanHandleColumn(column))
            {
                result.SetResultInfo(ResultInfo.Partial);
                AddUnsupportedOperation(column, OperationRank.SelectListItem);
            }
        }
        if (statement is SqlSelectStatement)
        {
            foreach (SqlTable table in ((SqlSelectStatement)statement).GetTables())
            {
                // Unlike a column failure, a nested-query or table-function table sets None and is
                // logged under SubSelect.
                if (!CanHandleTable(table))
                {
                    result.SetResultInfo(ResultInfo.None);
                    AddUnsupportedOperation(table, OperationRank.SubSelect);
                }
            }
        }
        else if (!CanHandleTable(statement.GetTable()))
        {
            result.SetResultInfo(ResultInfo.None);
            AddUnsupportedOperation(statement.GetTable(), OperationRank.SubSelect);
        }
        joins = statement.GetJoins();
        if (joins != null)
        {
            // Every unsupported join is logged, not just the first, so the Join list can hold
            // several entries.
            foreach (SqlJoin join in joins)
            {
                if (!CanHandleJoin(join))
                {
                    result.SetResultInfo(ResultInfo.None);
                    AddUnsupportedOperation(join, OperationRank.Join);
                }
            }
        }
        if (statement is SqlSelectStatement)
        {
            SqlCollection<SqlTable> tables = ((SqlSelectStatement)statement).GetTables();
            // Several FROM tables without the commajoins capability are logged as one Join element
            // holding the whole table collection. For example, FROM a, b, c adds one entry, not
            // three.
            if (tables != null && tables.Size() > 1 && !supportsCommaJoins)
            {
                result.SetResultInfo(ResultInfo.None);
                AddUnsupportedOperation(tables, OperationRank.Join);
            }
        }
        if (statement.GetCriteria() != null)
        {
            // In Partial mode the WHERE clause is downgraded and logged with WhereMarker before
            // inspection, and the EvaluateExpression answer is discarded. In other modes only a
            // false answer downgrades it, and the Where rank is added with an empty list.
            if (StringUtil.EqualsIgnoreCase(WhereSentinel.PartialCriteria, criteriaMode))
            {
                result.SetResultInfo(ResultInfo.Partial);
                AddUnsupportedOperation(WhereSentinel.WhereMarker, OperationRank.Where);
                EvaluateExpression(statement.GetCriteria());
            }
            else if (!EvaluateExpression(statement.GetCriteria()))
            {
                result.SetResultInfo(ResultInfo.Partial);
                AddUnsupportedOperation(null, OperationRank.Where);
            }
        }
        if (statement.GetGroupBy() != null)
        {
            foreach (SqlExpression groupBy in statement.GetGroupBy())
            {
                if (!CanHandleGroupBy(groupBy))
                {
                    result.SetResultInfo(ResultInfo.Partial);
                    AddUnsupportedOperation(groupBy, OperationRank.Grouping);
                }
            }
        }
        // A failed HAVING is logged under its rank without the clause itself as an element.
        if (statement is SqlSelectStatement && ((SqlSelectStatement)statement).GetHavingClause() != null && !CanHandleHaving(((SqlSelectStatement)statement).GetHavingClause()))
        {
            result.SetResultInfo(ResultInfo.Partial);
            AddUnsupportedOperation(null, OperationRank.Having);
        }
        if (statement.GetOrderBy() != null)
        {
            foreach (SqlOrderSpec order in statement.GetOrderBy())
            {
                if (!CanHandleOrder(order))
                {
                    result.SetResultInfo(ResultInfo.Partial);
                    AddUnsupportedOperation(order, OperationRank.OrderBy);
                }
            }
        }
        if (statement.GetLimitExpr() != null && !CanHandleLimit(statement.GetLimitExpr()))
        {
            result.SetResultInfo(ResultInfo.Partial);
            AddUnsupportedOperation(statement.GetLimitExpr(), OperationRank.Limit);
        }
        if (statement.GetOffsetExpr() != null && !CanHandleOffset(statement.GetOffsetExpr()))
        {
            result.SetResultInfo(ResultInfo.Partial);
            AddUnsupportedOperation(statement.GetOffsetExpr(), OperationRank.Offset);
        }
        // Both collections are attached for Partial and None, so a Complete result carries
        // neither.
        if (result.GetResultInfo() == ResultInfo.Partial || result.GetResultInfo() == ResultInfo.None)
        {
            result.SetUnsupportedElements(unsupportedElements);
            result.SetUnsupportedOperations(unsupportedOperations);
        }
        return result;
    }

    /// <summary>
    /// Unknown join types map to false, which EvaluateQuery turns into a None result.
    /// </summary>
    protected internal virtual bool CanHandleJoin(SqlJoin join)
    {
        switch (join.GetJoinType())
        {
            case JoinType.LEFT: return supportsLeftJoins;
            case JoinType.RIGHT: return supportsRightJoins;
            case JoinType.FULL: return supportsFullJoins;
            case JoinType.INNER: return supportsInnerJoins;
            case JoinType.CROSS: return supportsCrossJoins;
            case JoinType.NATURAL: return supportsNaturalJoins;
            case JoinType.COMMA: return supportsCommaJoins;
            default: return false;
        }
    }

    /// <summary>
    /// Rejects an aggregate by case-insensitive name when its flag is off. Then, when a connection
    /// and resolver exist, the name must resolve to a registered function that is not an
    /// AggregateFunctionNames, and nested formula parameters are checked recursively. Subquery
    /// columns follow the subqueries flag, general columns pass, and constants or any other type
    /// fail.
    /// </summary>
    protected internal virtual bool CanHandleColumn(SqlColumn column)
    {
        if (column is SqlFormulaColumn)
        {
            string name = column.GetColumnName();
            column.GetTableName();
            if (!supportsCount)
            {
                if (StringUtil.EqualsIgnoreCase("COUNT", name)
                    || StringUtil.EqualsIgnoreCase("COUNT_BIG", name))
                {
                    return false;
                }
            }
            if (!supportsAvg && StringUtil.EqualsIgnoreCase("AVG", name)) return false;
            if (!supportsMax && StringUtil.EqualsIgnoreCase("MAX", name)) return false;
            if (!supportsMin && StringUtil.EqualsIgnoreCase("MIN", name)) return false;
            if (!supportsSum && StringUtil.EqualsIgnoreCase("SUM", name)) return false;
            if (!supportsCountDistinct && StringUtil.EqualsIgnoreCase("COUNT_DISTINCT", name)) return false;
            if (!supportsStdev && StringUtil.EqualsIgnoreCase("STDEV", name)) return false;
            if (!supportsStdevp && StringUtil.EqualsIgnoreCase("STDEVP", name)) return false;
            if (!supportsVar && StringUtil.EqualsIgnoreCase("VAR", name)) return false;
            if (!supportsVarp && StringUtil.EqualsIgnoreCase("VARP", name)) return false;
            if (connection != null)
            {
                // The resolver comes from the current query's parsed statement, so Evaluate must
                // have set query before this runs.
                IFunctionResolver resolver = connection.GetFunctionResolver(query.GetQuery().GetStatement());
                if (resolver != null)
                {
                    IFunction function;
                    // A resolver exception counts as an unknown function, so the column fails
                    // instead of the evaluation aborting.
                    try
                    {
                        function = resolver.GetRegisteredFunction(column.GetColumnName(), 2);
                    }
                    catch (Exception)
                    {
                        function = null;
                    }
                    if (function == null || function is AggregateFunctionNames)
                    {
                        return false;
                    }
                }
            }
            foreach (SqlExpression parameter in ((SqlFormulaColumn)column).GetParameters())
            {
                if (parameter is SqlFormulaColumn && !CanHandleColumn((SqlColumn)parameter))
                {
                    return false;
                }
            }
            return true;
        }
        if (column is SqlSubQueryColumn)
        {
            return supportsSubqueries;
        }
        if (column is SqlGeneralColumn)
        {
            return true;
        }
        if (column is SqlConstantColumn)
        {
            return false;
        }
        return false;
    }

    /// <summary>
    /// Nested-query tables and table-valued function tables are rejected; every other table passes.
    /// </summary>
    protected internal virtual bool CanHandleTable(SqlTable table)
    {
        if (table.IsNestedQueryTable())
        {
            return false;
        }
        if (table.IsFunctionValueTable())
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns false when any part of the tree needs local evaluation, but visits both sides of a
    /// SqlCondition before combining them. EXISTS follows the subqueries flag, and IN (SELECT ...)
    /// also fails when its subquery reads a nested query table. Unrecognised nodes return true.
    /// </summary>
    protected internal virtual bool EvaluateExpression(SqlExpression expression)
    {
        if (expression is SqlCondition)
        {
            SqlCondition condition = (SqlCondition)expression;
            bool leftSupported = EvaluateExpression(condition.GetLeft());
            bool rightSupported = EvaluateExpression(condition.GetRight());
            if (leftSupported && rightSupported)
            {
                return true;
            }
            return false;
        }
        if (expression is SqlConditionNot)
        {
            return EvaluateExpression(((SqlConditionNot)expression).GetCondition());
        }
        if (expression is SqlConditionExists)
        {
            return supportsSubqueries;
        }
        if (expression is SqlConditionInSelect)
        {
            if (((SqlConditionInSelect)expression).GetRightQuery().GetTable().IsNestedQueryTable())
            {
                return false;
            }
            return supportsSubqueries;
        }
        // Leaf comparisons are inspected only in NoFormula mode. For example, WHERE price >
        // ROUND(cost) passes in Full mode, but in NoFormula mode it needs ROUND to resolve as a
        // registered non-aggregate function.
        if (expression is SqlCriteria && StringUtil.EqualsIgnoreCase(NoFormulaCriteria, criteriaMode))
        {
            SqlCriteria criteria = (SqlCriteria)expression;
            bool leftSupported = CanHandleCriteriaOperand(criteria.GetLeft());
            bool rightSupported = CanHandleCriteriaOperand(criteria.GetRight());
            if (leftSupported && rightSupported)
            {
                return true;
            }
            return false;
        }
        return true;
    }

    /// <summary>
    /// Applies the same resolver rule as CanHandleColumn but without the aggregate name flags.
    /// Subquery operands follow the subqueries flag, and any other non-formula operand passes.
    /// </summary>
    protected internal virtual bool CanHandleCriteriaOperand(SqlExpression expression)
    {
        if (expression is SqlFormulaColumn)
        {
            SqlFormulaColumn formula = (SqlFormulaColumn)expression;
            if (connection != null)
            {
                IFunctionResolver resolver = connection.GetFunctionResolver(query.GetQuery().GetStatement());
                if (resolver != null)
                {
                    IFunction function = null;
                    try
                    {
                        function = resolver.GetRegisteredFunction(formula.GetColumnName(), 2);
                    }
                    catch (Exception)
                    {
                        function = null;
                    }
                    if (function == null || function is AggregateFunctionNames)
                    {
                        return false;
                    }
                }
            }
            foreach (SqlExpression parameter in formula.GetParameters())
            {
                if (parameter is SqlFormulaColumn && !CanHandleCriteriaOperand(parameter))
                {
                    return false;
                }
            }
            return true;
        }
        if (expression is SqlSubQueryExpression)
        {
            return supportsSubqueries;
        }
        return true;
    }

    /// <summary>
    /// A missing clause passes. An existing one needs the having flag and then the same expression
    /// rules as WHERE.
    /// </summary>
    protected internal virtual bool CanHandleHaving(SqlConditionNode having)
    {
        if (having != null)
        {
            if (!supportsHaving)
            {
                return false;
            }
            return EvaluateExpression(having);
        }
        return true;
    }

    protected internal virtual bool CanHandleOrder(SqlOrderSpec order)
    {
        return supportsOrderBy;
    }

    protected internal virtual bool CanHandleGroupBy(SqlExpression groupBy)
    {
        return supportsGroupBy;
    }

    protected internal virtual bool CanHandleLimit(SqlExpression limit)
    {
        return supportsLimit;
    }

    /// <summary>
    /// A negative integer offset is accepted even when the offset capability is absent. For
    /// example, -1 returns true with the flag off, while 10 returns the flag. Non-evaluatable
    /// offsets and conversion exceptions fall back to the flag.
    /// </summary>
    protected internal virtual bool CanHandleOffset(SqlExpression offset)
    {
        if (offset != null && offset.IsEvaluatable())
        {
            SqlValue value = offset.Evaluate();
            try
            {
                if (value.GetValueAsInt(-1) < 0)
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }
        }
        return supportsOffset;
    }

    /// <summary>
    /// Only ConnectionBase reports cached capability properties; a null connection gives false for
    /// every capability.
    /// </summary>
    protected internal virtual bool IsCapabilitySupported(string capability)
    {
        return connection is ConnectionBase && ((ConnectionBase)connection).IsCachedProperty(capability);
    }

    protected internal virtual string[] GetSupportedOperators()
    {
        return ProviderConfig.GetSupportedOperators();
    }

    /// <summary>
    /// Creates the list for a rank on first use, so the rank is recorded even when element is null.
    /// Non-null elements go into both the rank list and the flat element list. For example, two
    /// failed ORDER BY items give OrderBy with both items and both in unsupportedElements, while a
    /// UNION gives an empty Union list and nothing in the flat list. This relies on
    /// unsupportedOperations being non-null, which the constructor and Evaluate ensure.
    /// </summary>
    protected internal void AddUnsupportedOperation(object element, OperationRank rank)
    {
        ItemList<object> elements;
        if (!unsupportedOperations.ContainsKey(rank))
        {
            elements = new ItemList<object>();
            unsupportedOperations.Put(rank, elements);
        }
        else
        {
            elements = unsupportedOperations.Get(rank);
        }
        if (element != null)
        {
            elements.Add(element);
            this.AddUnsupportedElement(element);
        }
    }

    /// <summary>
    /// The flat list is created on first use because Evaluate resets it to null.
    /// </summary>
    protected internal void AddUnsupportedElement(object element)
    {
        if (unsupportedElements == null)
        {
            unsupportedElements = new ItemList<object>();
        }
        unsupportedElements.Add(element);
    }

    /// <summary>
    /// Creates the shared result as Complete when none exists yet, then sets the given level on it.
    /// </summary>
    protected internal IQueryEvaluationResult ApplyResult(ResultInfo resultInfo)
    {
        if (result == null)
        {
            result = new QueryEvaluationResult(ResultInfo.Complete);
        }
        result.SetResultInfo(resultInfo);
        return result;
    }

    /// <summary>
    /// All per-call state is reset before the walk. Only command type 1 is inspected: a missing
    /// parsed statement gives a fresh None result, and other command types or statements without a
    /// SELECT give a fresh Complete result with no operations attached.
    /// </summary>
    private IQueryEvaluationResult Evaluate(SQLQuery sqlQuery)
    {
        query = sqlQuery;
        result = new QueryEvaluationResult(ResultInfo.Complete);
        unsupportedElements = null;
        unsupportedOperations = new KeyValueMap<OperationRank, ItemList<object>>();
        if (sqlQuery.GetCommandType() == 1)
        {
            SqlParser parser = sqlQuery.GetQuery();
            if (parser.GetStatement() == null)
            {
                return new QueryEvaluationResult(ResultInfo.None);
            }
            if (parser.GetSelect() != null)
            {
                return EvaluateQuery(parser.GetSelect());
            }
        }
        return new QueryEvaluationResult(ResultInfo.Complete);
    }

    private void LoadCapabilities()
    {
        // The aggs capability turns on every aggregate flag except countdistinct.
        bool aggregates = IsCapabilitySupported("aggs");
        supportsCount = aggregates || IsCapabilitySupported("count");
        supportsAvg = aggregates || IsCapabilitySupported("avg");
        supportsMax = aggregates || IsCapabilitySupported("max");
        supportsMin = aggregates || IsCapabilitySupported("min");
        supportsSum = aggregates || IsCapabilitySupported("sum");
        supportsCountDistinct = IsCapabilitySupported("countdistinct");
        supportsStdev = aggregates || IsCapabilitySupported("stdev");
        supportsStdevp = aggregates || IsCapabilitySupported("stdevp");
        supportsVar = aggregates || IsCapabilitySupported("var");
        supportsVarp = aggregates || IsCapabilitySupported("varp");
        // The joins capability enables every join type; outerjoins enables left and right joins
        // but not full joins.
        bool allJoins = IsCapabilitySupported("joins");
        bool outerJoins = IsCapabilitySupported("outerjoins");
        supportsLeftJoins = allJoins || outerJoins || IsCapabilitySupported("leftjoins");
        supportsRightJoins = allJoins || outerJoins || IsCapabilitySupported("rightjoins");
        supportsFullJoins = allJoins || IsCapabilitySupported("fulljoins");
        supportsInnerJoins = allJoins || IsCapabilitySupported("innerjoins");
        supportsCrossJoins = allJoins || IsCapabilitySupported("crossjoins");
        supportsNaturalJoins = allJoins || IsCapabilitySupported("natualjoins");
        supportsCommaJoins = allJoins || IsCapabilitySupported("commajoins");
        supportsSubqueries = IsCapabilitySupported("subqueries");
        supportsHaving = IsCapabilitySupported("having");
        supportsOrderBy = IsCapabilitySupported("orderby");
        supportsGroupBy = IsCapabilitySupported("groupby");
        supportsLimit = IsCapabilitySupported("limit");
        supportsOffset = IsCapabilitySupported("offset");
        // PartialCriteria is passed as the fallback value for the criteria option.
        criteriaMode = DataAccessRegistry.AppConfig.GetConfigAsString(DbOptions.SQLCapabilityCriteria, PartialCriteria);
    }

    /// <summary>
    /// Returns a new object of the argument's runtime type via its parameterless constructor, or
    /// null for a null argument. This call copies nothing from the argument.
    /// </summary>
    public static IQueryEvaluation CreateNew(IQueryEvaluation evaluation)
    {
        if (evaluation == null)
        {
            return null;
        }
        return (IQueryEvaluation)Activator.CreateInstance(evaluation.GetType());
    }

    public WhereSentinel()
    {
        // The operations map is created here and recreated by Evaluate, so entries do not
        // persist across calls on the same instance.
        unsupportedOperations = new KeyValueMap<OperationRank, ItemList<object>>();
    }
}
}
