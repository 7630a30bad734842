/*
 * Decides how much of a parsed SQL SELECT the connected data source can run itself, and reports
 * Complete, Partial or None through one shared QueryEvaluationResult. SetConnection stores the
 * connection, loads capability flags from cached connection properties and reads a criteria mode
 * from application config. CanExecute then locks the instance, and Evaluate resets the per-call
 * state before EvaluateQuery walks the statement clause by clause. Each clause check (columns,
 * tables, joins, WHERE, GROUP BY, DISTINCT, HAVING, ORDER BY, LIMIT, OFFSET) consults the flags
 * through a CanHandle method and downgrades the shared result when it fails. SetConnection must
 * run before CanExecute, because until then the flags stay false and the formula checks skip the
 * function resolver.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
internal partial class QueryEvaluator : IQueryEvaluation
{
    /// <summary>
    /// Only LoadCapabilities fills the capability flags below, and the CanHandle methods read them.
    /// Until SetConnection runs they keep their default false, so every optional feature counts as
    /// unsupported.
    /// </summary>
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
    /// Compared case-insensitively with the three mode constants. Any value other than Partial or
    /// NoFormula behaves like Full in EvaluateQuery and EvaluateExpression.
    /// </summary>
    protected string criteriaMode;
    protected IDataConnection connection;
    /// <summary>
    /// Evaluate sets this at the start of each call. The formula checks read its parser statement
    /// to get the function resolver, so they need a query in place.
    /// </summary>
    protected SQLQuery query;
    /// <summary>
    /// One result object per CanExecute call. The recursive EvaluateQuery calls for both halves of
    /// a UNION share it, so their downgrades all land on the same object.
    /// </summary>
    private QueryEvaluationResult result;
    /// <summary>
    /// Evaluate resets this to null and AddUnsupportedElement fills it lazily. It is attached to
    /// the result only when the result reads Partial.
    /// </summary>
    protected ItemList<object> unsupportedElements;
    public static string FullCriteria = "Full";
    public static string PartialCriteria = "Partial";
    public static string NoFormulaCriteria = "NoFormula";

    /// <summary>
    /// Locking on the instance serialises calls. Evaluate overwrites query, result and
    /// unsupportedElements, and the checks read them mid-walk, so two threads on one instance would
    /// otherwise mix their state.
    /// </summary>
    public virtual IQueryEvaluationResult CanExecute(SQLQuery sqlQuery)
    {
        lock (this)
        {
            return Evaluate(sqlQuery);
        }
    }

    public virtual void SetConnection(IDataConnection newConnection)
    {
        connection = newConnection;
        // Capabilities are re-read on every call, so switching connections replaces all flags and
        // the criteria mode rather than merging them.
        LoadCapabilities();
    }

    public IDataConnection GetConnection()
    {
        return connection;
    }

    /// <summary>
    /// Runs every clause check in turn and never stops early; each failing check calls
    /// SetResultInfo on the shared result. For a UNION the method first recurses into both sides,
    /// then checks the statement's own columns, tables and clauses.
    /// </summary>
    protected internal virtual IQueryEvaluationResult EvaluateQuery(SqlQueryStatement statement)
    {
        SqlCollection<SqlJoin> joins;
        // UNION and SELECT INTO are set to None up front. The UNION branch then evaluates each
        // side against the same result object.
        if (statement is SqlSelectUnionStatement)
        {
            result.SetResultInfo(ResultInfo.None);
            SqlSelectUnionStatement union = (SqlSelectUnionStatement)statement;
            EvaluateQuery(union.GetLeft());
            EvaluateQuery(union.GetRight());
        }
        else if (statement is SqlSelectIntoStatement)
        {
            result.SetResultInfo(ResultInfo.None);
        }
        foreach (SqlColumn column in statement.GetColumns())
        {
            if (!CanHandleColumn(column))
            {
                result.SetResultInfo(ResultInfo.Partial);
            }
        }
        if (statement is SqlSelectStatement)
        {
            // Any FROM table that is a nested query or a table-valued function counts against
            // pushdown, as decided by CanHandleTable.
            foreach (SqlTable table in ((SqlSelectStatement)statement).GetTables())
            {
                if (!this.CanHandleTable(table))
                {
                    result.SetResultInfo(ResultInfo.Partial);
                }
            }
        }
        else if (!this.CanHandleTable(statement.GetTable()))
        {
            result.SetResultInfo(ResultInfo.Partial);
        }
        joins = statement.GetJoins();
        if (joins != null)
        {
            // Stops at the first join type the source lacks, since one failure already sets
            // Partial; later joins are not inspected.
            foreach (SqlJoin join in joins)
            {
                if (!CanHandleJoin(join))
                {
                    result.SetResultInfo(ResultInfo.Partial);
                    break;
                }
            }
        }
        if (statement is SqlSelectStatement)
        {
            // A FROM list with several tables is an implicit comma join. For example, FROM a, b on
            // a source with only innerjoins yields Partial even though no SqlJoin exists.
            SqlCollection<SqlTable> tables = ((SqlSelectStatement)statement).GetTables();
            if (tables != null && tables.Size() > 1 && !supportsCommaJoins)
            {
                result.SetResultInfo(ResultInfo.Partial);
            }
        }
        if (statement.GetCriteria() != null)
        {
            // In Partial mode any WHERE clause downgrades to Partial before it is inspected, and
            // EvaluateExpression's answer is ignored. In the other modes the clause downgrades
            // only when EvaluateExpression returns false.
            if (StringUtil.EqualsIgnoreCase(QueryEvaluator.PartialCriteria, this.criteriaMode))
            {
                result.SetResultInfo(ResultInfo.Partial);
                EvaluateExpression(statement.GetCriteria());
            }
            else if (!EvaluateExpression(statement.GetCriteria()))
            {
                result.SetResultInfo(ResultInfo.Partial);
            }
        }
        if (statement.GetGroupBy() != null)
        {
            foreach (SqlExpression groupBy in statement.GetGroupBy())
            {
                if (!CanHandleGroupBy(groupBy))
                {
                    result.SetResultInfo(ResultInfo.Partial);
                }
            }
        }
        // DISTINCT has no capability of its own: the rows are made distinct locally, as GROUP BY.
        if (statement.IsDistinct() && !supportsGroupBy)
        {
            result.SetResultInfo(ResultInfo.Partial);
        }
        // CanHandleHaving returns true for a null clause, so statements without HAVING pass this
        // test.
        if (statement is SqlSelectStatement && !this.CanHandleHaving(((SqlSelectStatement)statement).GetHavingClause()))
        {
            result.SetResultInfo(ResultInfo.Partial);
        }
        if (statement.GetOrderBy() != null)
        {
            foreach (SqlOrderSpec order in statement.GetOrderBy())
            {
                if (!CanHandleOrder(order))
                {
                    result.SetResultInfo(ResultInfo.Partial);
                }
            }
        }
        // Both the LIMIT and OFFSET guards skip their check when the clause is absent.
        if (statement.GetLimitExpr() != null && !this.CanHandleLimit(statement.GetLimitExpr()))
        {
            result.SetResultInfo(ResultInfo.Partial);
        }
        if (statement.GetOffsetExpr() != null && !CanHandleOffset(statement.GetOffsetExpr()))
        {
            result.SetResultInfo(ResultInfo.Partial);
        }
        // The unsupported list is attached only for Partial, so a None or Complete result carries
        // no list from this call.
        if (result.GetResultInfo() == ResultInfo.Partial)
        {
            result.SetUnsupportedElements(unsupportedElements);
        }
        return result;
    }

    /// <summary>
    /// Maps each join type to its flag; an unrecognised join type is treated as unsupported.
    /// </summary>
    protected internal virtual bool CanHandleJoin(SqlJoin join)
    {
        switch (join.GetJoinType())
        {
            case JoinType.LEFT: return this.supportsLeftJoins;
            case JoinType.RIGHT: return supportsRightJoins;
            case JoinType.FULL: return this.supportsFullJoins;
            case JoinType.INNER: return supportsInnerJoins;
            case JoinType.CROSS: return supportsCrossJoins;
            case JoinType.NATURAL: return supportsNaturalJoins;
            case JoinType.COMMA: return supportsCommaJoins;
            default: return false;
        }
    }

    /// <summary>
    /// First matches aggregate names case-insensitively against their flags. Then, when a
    /// connection and resolver exist, the name must resolve to a registered function that is not an
    /// AggregateFunctionNames, and nested formula parameters are checked recursively. For example,
    /// SUM(x) with supportsSum true still fails if the resolver returns null or throws.
    /// </summary>
    protected internal virtual bool CanHandleColumn(SqlColumn column)
    {
        if (column is SqlFormulaColumn)
        {
            string name = column.GetColumnName();
            column.GetTableName();
            if (!supportsCount)
            {
                // COUNT_BIG shares the count flag. COUNT_DISTINCT below has its own flag, and the
                // aggs capability does not grant it.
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
            if (!this.supportsCountDistinct && StringUtil.EqualsIgnoreCase("COUNT_DISTINCT", name)) return false;
            if (!supportsStdev && StringUtil.EqualsIgnoreCase("STDEV", name)) return false;
            if (!supportsStdevp && StringUtil.EqualsIgnoreCase("STDEVP", name)) return false;
            if (!supportsVar && StringUtil.EqualsIgnoreCase("VAR", name)) return false;
            if (!supportsVarp && StringUtil.EqualsIgnoreCase("VARP", name)) return false;
            if (connection != null)
            {
                IFunctionResolver resolver = connection.GetFunctionResolver(query.GetQuery().GetStatement());
                if (resolver != null)
                {
                    IFunction function;
                    // A resolver exception is treated like an unknown function: the column becomes
                    // unsupported instead of the whole evaluation failing.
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
            // Only formula parameters recurse; plain columns and literals among the parameters are
            // accepted without checks.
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
        // A constant select-list item returns false like any unrecognised column type, so SELECT 1
        // makes the statement Partial.
        if (column is SqlConstantColumn)
        {
            return false;
        }
        return false;
    }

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
    /// Walks a condition tree and returns false when any part must be evaluated locally. Both sides
    /// of a SqlCondition are always visited, with no short-circuit, before the results are
    /// combined, and NOT simply forwards its operand. Node types not listed fall through to true.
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
            // IN (SELECT ...) is rejected when the subquery itself reads from a nested query
            // table, whatever the subqueries flag says.
            if (((SqlConditionInSelect)expression).GetRightQuery().GetTable().IsNestedQueryTable())
            {
                return false;
            }
            return supportsSubqueries;
        }
        // Leaf comparisons are inspected only in NoFormula mode. For example, WHERE a = UPPER(b)
        // passes in Full mode, but in NoFormula mode it depends on UPPER resolving to a registered
        // non-aggregate function.
        if (expression is SqlCriteria && StringUtil.EqualsIgnoreCase(QueryEvaluator.NoFormulaCriteria, this.criteriaMode))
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
    /// An operand is supported if it is a column or literal, a registered non-aggregate function
    /// whose nested functions pass this check too, or a subquery when subqueries are enabled.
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
    /// Without the having flag any HAVING clause fails. With it, the clause goes through the same
    /// expression rules as WHERE, including the criteria mode.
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
        return this.supportsOrderBy;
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
    /// An evaluatable offset whose integer reading is negative counts as handled regardless of
    /// supportsOffset. For example, an offset of -1 returns true with the flag off, while an offset
    /// of 5 falls through to the flag. Non-evaluatable offsets and conversion exceptions also fall
    /// through to the flag.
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
    /// Only a ConnectionBase can report capabilities; a null or other connection makes every flag
    /// false.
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
    /// Creates the list on first use, since Evaluate resets it to null for each call.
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
    /// Creates the shared result as Complete if no evaluation has created one yet, then sets the
    /// requested level on it.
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

    private IQueryEvaluationResult Evaluate(SQLQuery sqlQuery)
    {
        query = sqlQuery;
        result = new QueryEvaluationResult(ResultInfo.Complete);
        unsupportedElements = null;
        // Only command type 1 is inspected; other command types, and parsed statements without a
        // SELECT, are reported Complete. A missing parsed statement yields None. These early
        // returns build a fresh result instead of using the shared one.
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
        // The aggs capability grants every aggregate flag except countdistinct, which must be
        // cached separately.
        bool aggregates = IsCapabilitySupported("aggs");
        supportsCount = aggregates || IsCapabilitySupported("count");
        supportsAvg = aggregates || IsCapabilitySupported("avg");
        supportsMax = aggregates || IsCapabilitySupported("max");
        supportsMin = aggregates || IsCapabilitySupported("min");
        supportsSum = aggregates || IsCapabilitySupported("sum");
        this.supportsCountDistinct = IsCapabilitySupported("countdistinct");
        supportsStdev = aggregates || IsCapabilitySupported("stdev");
        supportsStdevp = aggregates || IsCapabilitySupported("stdevp");
        supportsVar = aggregates || IsCapabilitySupported("var");
        supportsVarp = aggregates || IsCapabilitySupported("varp");
        // The joins capability grants all join types; outerjoins grants left and right joins but
        // not full joins.
        bool allJoins = IsCapabilitySupported("joins");
        bool outerJoins = IsCapabilitySupported("outerjoins");
        this.supportsLeftJoins = allJoins || outerJoins || IsCapabilitySupported("leftjoins");
        supportsRightJoins = allJoins || outerJoins || IsCapabilitySupported("rightjoins");
        this.supportsFullJoins = allJoins || IsCapabilitySupported("fulljoins");
        supportsInnerJoins = allJoins || IsCapabilitySupported("innerjoins");
        supportsCrossJoins = allJoins || IsCapabilitySupported("crossjoins");
        supportsNaturalJoins = allJoins || IsCapabilitySupported("natualjoins");
        supportsCommaJoins = allJoins || IsCapabilitySupported("commajoins");
        supportsSubqueries = IsCapabilitySupported("subqueries");
        supportsHaving = IsCapabilitySupported("having");
        this.supportsOrderBy = IsCapabilitySupported("orderby");
        supportsGroupBy = IsCapabilitySupported("groupby");
        supportsLimit = IsCapabilitySupported("limit");
        supportsOffset = IsCapabilitySupported("offset");
        // PartialCriteria is passed as the fallback value for the criteria option.
        this.criteriaMode = DataAccessRegistry.AppConfig.GetConfigAsString(DbOptions.SQLCapabilityCriteria, PartialCriteria);
    }

    /// <summary>
    /// Builds a new instance of the argument's runtime type through its parameterless constructor,
    /// so subclasses get their own type back. A null argument gives null, and this call copies no
    /// state from the argument.
    /// </summary>
    public static IQueryEvaluation CreateNew(IQueryEvaluation evaluation)
    {
        if (evaluation == null)
        {
            return null;
        }
        return (IQueryEvaluation)Activator.CreateInstance(evaluation.GetType());
    }
}
}
