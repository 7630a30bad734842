using EvdeFen.Sql;
using System.Collections.Generic;

namespace App.Messaging {

    /// <summary>
    /// A set of values, which may be completed from an underlying provider query, and
    /// allows for fast matching of operands to expression parameter values.
    /// </summary>
    internal sealed class ValueSet : GroupedColumns<IValue, object>, IValue {
        /// <summary>
        /// Values are kept as keys of the base map, and this single shared object fills every
        /// entry's slot.
        /// </summary>
        private static object marker = new object();
        private bool compareAsStrings;

        /// <summary>
        /// Constructs a new value set, using a <see cref="ValueComparer"/>.
        /// </summary>
        public ValueSet(bool compareAsStrings) : base(new ValueComparer()) { 
            this.compareAsStrings = compareAsStrings;
        }
         
        public void AddValue(IValue value) {
            // Duplicates are skipped. In string mode a formatted copy is both looked up and
            // stored.
            value = ToKey(value);
            if(!ContainsKey(value)) {
                this[value] = marker;
            }
        }

        public bool ContainsValue(IValue value) {
            return ContainsKey(ToKey(value));
        }

        /// <summary>
        /// The key a value is stored and looked up under: in string mode a formatted copy of a
        /// non-null value, otherwise the value itself.
        /// </summary>
        private IValue ToKey(IValue value) {
            if(compareAsStrings && !value.IsNull()) {
                return new RankedValue(ParameterContext.GetSettings(false).FormatValue(value.GetRawValue()));
            }
            return value;
        }

        public object GetRawValue() {
            return null;
        }

        public void Replace(object value) { }

        public void CacheConverted(object value) { }

        /// <summary>
        /// An empty set counts as null.
        /// </summary>
        public bool IsNull() {
            return Count == 0;
        }

        public int CompareValues(IValue other) {
            return 0;
        }

        public int GetTypeCode() {
            return DataValue.DataType2.NullKind.GetOrdinal();
        }

        public int GetFormatCode() {
            return -99;
        }

        public sealed class ValueComparer : IComparer<IValue> {

            /// <summary>
            /// Nulls sort first. Comparisons against null return the extreme values int.MaxValue or
            /// -int.MaxValue instead of 1 or -1.
            /// </summary>
            public int Compare(IValue left, IValue right) {
                if(!left.IsNull()) {
                    return right.IsNull() ? int.MaxValue : left.CompareValues(right);
                } else {
                    return right.IsNull() ? 0 : -int.MaxValue;
                }
            }
        }
    }
}
