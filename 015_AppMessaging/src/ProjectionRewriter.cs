/*
 * Adds nothing over FilterRewriter; OrderRewriter derives from it.
 */
using EvdeFen.Sql;

namespace App.Messaging {
    internal class ProjectionRewriter : FilterRewriter {
        public ProjectionRewriter(QueryCapabilityAnalyzer sc) : base(sc) { }
    }
}
