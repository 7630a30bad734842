/*
 * Three-valued logic values: the shared instances True, False and Unknown, where Unknown holds a
 * null raw value. Static Or, And and Equal combine them.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
    internal class TriState : ScalarValue
    {
        /// <summary>
        /// True dominates, so True OR Unknown gives True, while False OR Unknown gives Unknown.
        /// </summary>
        public static TriState Or(IValue f1, IValue f2)
        {
            if (f1.Equals(TrueValue) || f2.Equals(TrueValue))
            {
                return TrueValue;
            }
            if (f1.Equals(FalseValue) && f2.Equals(FalseValue))
            {
                return FalseValue;
            }
            return UnknownValue;
        }

        /// <summary>
        /// False dominates, so False AND Unknown gives False, while True AND Unknown gives Unknown.
        /// </summary>
        public static TriState And(IValue f1, IValue f2)
        {
            if (f1.Equals(TrueValue) && f2.Equals(TrueValue))
            {
                return TrueValue;
            }
            if (f1.Equals(FalseValue) || f2.Equals(FalseValue))
            {
                return FalseValue;
            }
            return UnknownValue;
        }

        /// <summary>
        /// Unknown on either side wins before the values are compared.
        /// </summary>
        public static TriState Equal(IValue f1, IValue f2)
        {
            if (f1.Equals(UnknownValue) || f2.Equals(UnknownValue))
            {
                return UnknownValue;
            }
            if (!f1.Equals(f2))
            {
                return FalseValue;
            }
            return TrueValue;
        }

        public static TriState TrueValue = new TriState(true);
        public static TriState FalseValue = new TriState(false);
        /// <summary>
        /// This value has both a null raw value and a null label, so ToString falls back to
        /// NullValue's label.
        /// </summary>
        public static TriState UnknownValue = new TriState();

        private TriState() : base(null, null) { }

        private TriState(bool x) : base(x, (x ? "true" : "false")) { }

        public override string ToString()
        {
            var x = GetRawValue();
            if (x != null)
            {
                return base.ToString();
            }
            return NullValue.ToString();
        }

        public override IValue Copy()
        {
            var x = GetRawValue();
            if (x != null)
            {
                return new TriState((bool)x);
            }
            return new TriState();
        }

        public override int GetHashCode()
        {
            var x = GetRawValue();
            if (x == null)
            {
                // Null, true and false hash to three distinct constants.
                return -2147483647;
            }
            return ((bool)x) ? 2147483647 : 0;
        }
    }
}
