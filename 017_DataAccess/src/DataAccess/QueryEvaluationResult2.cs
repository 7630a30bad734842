/*
 * Holds the outcome of evaluating a query: a result status that starts as Partial and can be
 * overwritten, and a list of unsupported elements. The executable query, unsupported operations
 * and execution tips are always returned as null.
 */
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using DataAccess;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using EvdeFen.Sql;

namespace DataAccess {
    internal sealed class QueryEvaluationResult2 : IQueryEvaluationResult {
        private ResultInfo resultInfo;
        /// <summary>
        /// Created with the object and never reassigned; GetUnsupportedElements returns this field.
        /// </summary>
        private JavaArrayList<object> unsupportedElements = new JavaArrayList<object>();

        /// <summary>
        /// Runs once before the type is first used, so the resolver is registered before any
        /// instance exists.
        /// </summary>
        static QueryEvaluationResult2() {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public QueryEvaluationResult2() {
            resultInfo = ResultInfo.Partial;
        }

        public ResultInfo GetResultInfo() {
            return resultInfo;
        }

        public void SetResultInfo(ResultInfo a) {
            resultInfo = a;
        }

        public SQLQuery GetExecutableQuery() {
            return null;
        }

        public App.Messaging.ItemList<object> GetUnsupportedElements() {
            return unsupportedElements;
        }

        public App.Messaging.KeyValueMap<OperationRank, App.Messaging.ItemList<object>> GetUnsupportedOperations() {
            return null;
        }

        public JavaHashtable<object, object> GetExecutionTips() {
            return null;
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct TipCache {
            internal ItemList Tips; 
        }
    }
}
