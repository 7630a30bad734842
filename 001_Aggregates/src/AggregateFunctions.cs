using System;
using App.Messaging;

namespace Aggregates {
    internal sealed class SumFunction : AggregateFunction {
        /// <summary>
        /// Passes the name "SUM" and the distinct flag to the base constructor, together with the
        /// same -99 that all four functions here pass.
        /// </summary>
        public SumFunction(bool distinct) : base("SUM", -99, distinct) { }

        public override Object Evaluate(Object[] arguments) {
            // Returns the first argument unchanged, or null when the array is null or empty;
            // nothing is added up in this method.
            return arguments == null || !(arguments.Length > 0) ? (Object)null : arguments[0];
        }
    }

    internal sealed class AvgFunction : AggregateFunction {
        public AvgFunction(bool distinct) : base("AVG", -99, distinct) { }

        public override Object Evaluate(Object[] arguments) {
            return arguments == null || !(arguments.Length > 0) ? (Object)0 : SqlFunctionBase.Converter.ToDouble(arguments[0], 0d);
        }
    }

    internal sealed class MinFunction : AggregateFunction {
        public MinFunction(bool distinct) : base("MIN", -99, distinct) { }

        public override Object Evaluate(Object[] arguments) {
            // Like SUM and MAX, this returns the first argument as given.
            return arguments == null || !(arguments.Length > 0) ? (Object)null : arguments[0];
        }
    }

    internal sealed class MaxFunction : AggregateFunction {
        public MaxFunction(bool distinct) : base("MAX", -99, distinct) { }

        public override Object Evaluate(Object[] arguments) {
            return arguments == null || !(arguments.Length > 0) ? (Object)null : arguments[0];
        }
    }
}
