/*
 * Defines four sealed aggregate functions, named SUM, AVG, MIN and MAX, each of which passes its
 * name, -99 and the caller's flag to the AggregateFunction base constructor. Each Evaluate reads
 * only the first element of the values array and falls back to a default when the array is null or
 * empty.
 */
using Aggregates;
using System;
using System.Windows.Forms;

namespace Aggregates
{
    internal sealed class SumFunction : AggregateFunction
    {
        public SumFunction(bool flag)
            : base("SUM", -99, flag) { }


        /// <summary>
        /// Returns values[0] unchanged, or null for a null or empty array.
        /// </summary>
        public override object Evaluate(object[] values)
        {
            if (values != null && values.Length > 0)
                return values[0];
            return null;
        }
    }
    internal sealed class AverageFunction : AggregateFunction
    {
        public AverageFunction(bool flag)
            : base("AVG", -99, flag) { }
        public override object Evaluate(object[] values)
        {
            // The first value goes through Numbers.Converter.g with 0.0 as its second argument.
            if (values != null && values.Length > 0)
                return Numbers.Converter.g(values[0], 0.0);
            return 0;
        }
    }
    internal sealed class MinFunction : AggregateFunction
    {
        public MinFunction(bool flag)
            : base("MIN", -99, flag) { }
        public override object Evaluate(object[] values)
        {
            if (values != null && values.Length > 0)
                return values[0];
            return null;
        }
    }
    internal sealed class MaxFunction : AggregateFunction
    {
        public MaxFunction(bool flag)
            : base("MAX", -99, flag) { }
        public override object Evaluate(object[] values)
        {
            // Same rule as SUM and MIN: the first element, or null for a null or empty array.
            if (values != null && values.Length > 0)
                return values[0];
            return null;
        }
    }
}
