namespace Aggregates
{
    internal sealed class ContentFilter : vc {
        private bool matchedExpression;

        private bool matchedSource;
        /// <summary>
        /// Stays true only while neither Resolve override has set a flag; the flags are never
        /// reset, so one instance records every expression and source it has visited.
        /// </summary>
        public bool IsUnfiltered() => !matchedExpression && !matchedSource;

        protected override epD Resolve(epD expression) {
            if (expression != null && !expression.VC() && !expression.VL()) {
                var name = expression.L();
                // A match returns the expression without calling the base, so its children are not
                // visited further.
                if (epa.L(name) || epa.C(name)) {
                    matchedExpression = true;
                    return expression;
                }
            }
            return base.Resolve(expression);
        }
        protected override FQ Resolve(FQ source) {
            // Only Fg sources are checked by name; any other source type goes straight to the base
            // visit.
            if (source is Fg fg) {
                var name = fg.M();
                if (epa.O(name)) {
                    matchedSource = true;
                    return source;
                }
            }
            return base.Resolve(source);
        }
    }
}
