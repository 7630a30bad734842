/*
 * Keeps the HAVING column mapping inherited from HavingClauseRewriter, but overrides
 * BuildStatement so no rewritten statement is built.
 */
using EvdeFen.Sql;

namespace App.Messaging {
    internal class HavingPassthroughRewriter : HavingClauseRewriter {
        public HavingPassthroughRewriter(QueryCapabilityAnalyzer sc) : base(sc) { }

        protected override SqlQueryStatement BuildStatement(QueryCapabilityAnalyzer sc) {
            return null;
        }
    }
}
