/*
 * Adds nothing over ProjectionRewriter; DistinctRewriter derives from it.
 */
using EvdeFen.Sql;

namespace App.Messaging {
    internal class OrderRewriter : ProjectionRewriter {
        public OrderRewriter(QueryCapabilityAnalyzer sc) : base(sc) { }
    }
}
