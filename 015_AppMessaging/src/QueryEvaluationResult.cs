/*
 * Carries the outcome of one query evaluation: a ResultInfo level, plus the unsupported elements
 * and the unsupported operations grouped by OperationRank that an evaluator attaches.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
internal sealed partial class QueryEvaluationResult : IQueryEvaluationResult
{
    private ResultInfo resultInfo;
    private ItemList<object> unsupportedElements;
    private KeyValueMap<OperationRank, ItemList<object>> unsupportedOperations;
    public QueryEvaluationResult(ResultInfo initial)
    {
        resultInfo = initial;
    }
    /// <summary>
    /// Only lowers the level: Complete can become Partial or None, and Partial can become None.
    /// None is never replaced, and Complete never overwrites Partial. For example, a result at
    /// Partial stays Partial after SetResultInfo(Complete).
    /// </summary>
    public void SetResultInfo(ResultInfo value)
    {
        if (value == ResultInfo.Partial)
        {
            if (resultInfo == ResultInfo.None)
            {
                return;
            }
        }
        else if (value == ResultInfo.Complete)
        {
            if (resultInfo == ResultInfo.None || resultInfo == ResultInfo.Partial)
            {
                return;
            }
        }
        resultInfo = value;
    }
    public void SetUnsupportedElements(ItemList<object> elements)
    {
        unsupportedElements = elements;
    }
    public void SetUnsupportedOperations(KeyValueMap<OperationRank, ItemList<object>> operations)
    {
        unsupportedOperations = operations;
    }
    public ResultInfo GetResultInfo()
    {
        return resultInfo;
    }
    public SQLQuery GetExecutableQuery()
    {
        return null;
    }
    public ItemList<object> GetUnsupportedElements()
    {
        return unsupportedElements;
    }
    public KeyValueMap<OperationRank, ItemList<object>> GetUnsupportedOperations()
    {
        return unsupportedOperations;
    }
}
}
