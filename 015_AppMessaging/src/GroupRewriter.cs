/*
 * Adds nothing over DistinctRewriter; FinalRewriter derives from it.
 */
using EvdeFen.Sql;

namespace App.Messaging {
    internal class GroupRewriter : DistinctRewriter {
        public GroupRewriter(QueryCapabilityAnalyzer sc) : base(sc) { }
    }
}
