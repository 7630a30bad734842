/*
 * Turns a row's numeric Direction value into the IN, OUT or INOUT text used for PARAMETER_MODE,
 * and supplies no SQL column or function of its own.
 */
namespace App.Messaging
{
    using EvdeFen.Sql;

    /// <summary>
    /// Maps a procedure parameter direction to its parameter mode text.
    /// </summary>
    internal sealed class DirectionFormula : IFormula
    {
        public object Evaluate(object e) {
            // Asks GetNamedValue for Direction as code 16 text and parses it with -1 as the
            // fallback; -1 and any code above 5 take the default IN.
            switch (StringUtil.ParseInt((string)SchemaSupport.GetNamedValue(e, "Direction", 16), -1)) {
                case 0:
                    return "INOUT";
                case 1:
                    return "IN";
                case 2:
                    return "INOUT";
                case 3:
                    return "OUT";
                case 4:
                    return "OUT";
                case 5:
                    return "OUT";
                default:
                    return "IN";
            }
        }

        public SqlFormulaColumn GetColumn() {
            return null;
        }

        public IFunction GetFunction() {
            return null;
        }
    }
}
