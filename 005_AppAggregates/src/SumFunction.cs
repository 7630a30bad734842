/*
 * Four aggregate functions (SUM, AVG, MIN, MAX) pass their name and distinct flag to the
 * AggregateFunction base, and each Evaluate looks only at the first argument. SUM, MIN and MAX
 * hand that value back unchanged, or null when args is null or empty.
 */
namespace App.Aggregates {
    internal sealed class SumFunction : AggregateFunction {
        public SumFunction(bool distinct) : base("SUM", -99, distinct) { }
        public override object Evaluate(object[] args) {
            return (args != null && args.Length > 0) ? args[0] : null;
        }
    }

    internal sealed class AverageFunction : AggregateFunction {
        public AverageFunction(bool distinct) : base("AVG", -99, distinct) { }
        public override object Evaluate(object[] args) {
            // On null or empty args the fallback is a boxed int 0, not a double, so callers can
            // receive either type.
            return (args != null && args.Length > 0) ? Cp.S.n(args[0], 0.0) : (object)0;
        }
    }

    internal sealed class MinFunction : AggregateFunction {
        public MinFunction(bool distinct) : base("MIN", -99, distinct) { }
        public override object Evaluate(object[] args) {
            return (args != null && args.Length > 0) ? args[0] : null;
        }
    }

    internal sealed class MaxFunction : AggregateFunction {
        public MaxFunction(bool distinct) : base("MAX", -99, distinct) { }
        public override object Evaluate(object[] args) {
            return (args != null && args.Length > 0) ? args[0] : null;
        }
    }
}
