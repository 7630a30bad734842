/*
 * Narrows FormulaWindowFunction by passing 3 and a different name to its constructor, keeping the
 * parent's preparation and frame logic unchanged. It also carries two static helpers that act only
 * when the XOR of their two extra arguments equals a fixed value.
 */
namespace DataAccess {
    internal sealed class SpecializedWindowFunction : FormulaWindowFunction {
        public SpecializedWindowFunction(EvdeFen.Sql.SqlFormulaColumn column, execmodel.IOperator parent) : base(column, parent, 3, MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'q', 278984333))
        {
        }
        protected override EvdeFen.Sql.ColumnInfo OnPreparePredicateFunc(execmodel.ICompilationResult compilation) {
            object b;
            b = base.OnPreparePredicateFunc(compilation);
            return (EvdeFen.Sql.ColumnInfo)b;
        }
        static SpecializedWindowFunction() {
            QueryNormalizer2.RegisterResourceResolver();
        }
        /// <summary>
        /// Returns null unless first XOR second equals 6 (for example 'a' and 'g'); otherwise it
        /// reads the whole file, and a non-string path fails the cast with InvalidCastException.
        /// </summary>
        internal static byte[] LoadFileBytes<T0>(T0 path, char first, char second) where T0 : class {
            if (((second ^ first) - 6) != 0) {
                return null;
            }
            return System.IO.File.ReadAllBytes((string)(object)path);
        }
        /// <summary>
        /// Returns false unless first XOR second equals 84; otherwise it reports whether value is
        /// negative infinity.
        /// </summary>
        internal static bool CheckNegativeInfinity(double value, short first, int second) {
            if (((second ^ first) - 84) != 0) {
                return false;
            }
            return double.IsNegativeInfinity(value);
        }
    }
}
