/*
 * Wraps a ResultInfo supplied at construction as an IQueryEvaluationResult. GetResultInfo returns
 * that same object, while the executable query, unsupported elements and unsupported operations
 * are always reported as null, so callers must handle null from those three.
 */
namespace App.Messaging {
    using System.Diagnostics.CodeAnalysis;
    using EvdeFen.Sql;

    [SuppressMessage("ReSharper", "PartialTypeWithSinglePart")]
    sealed class QueryEvaluationResult : IQueryEvaluationResult
    {
        private readonly ResultInfo resultInfo;

        public QueryEvaluationResult(ResultInfo result)
        {
            this.resultInfo = result;
        }

        public ResultInfo GetResultInfo()
        {
            return this.resultInfo;
        }

        public SQLQuery GetExecutableQuery()
        {
            return null;
        }

        public ItemList<object> GetUnsupportedElements()
        {
            return null;
        }

        public KeyValueMap<OperationRank, ItemList<object>> GetUnsupportedOperations()
        {
            return null;
        }
    }
}
