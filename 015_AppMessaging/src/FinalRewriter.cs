using EvdeFen.Sql;

namespace App.Messaging {
    /// <summary>
    /// The last transformation in the push-down chain.
    /// </summary>
    internal sealed class FinalRewriter : GroupRewriter {
        /// <summary>
        /// Initializes a new instance of the final transformation object.
        /// </summary>
        public FinalRewriter(QueryCapabilityAnalyzer sc) : base(sc) { }
    }
}
