/*
 * Reads a row's TableType text and returns BASE TABLE when it equals TABLE, ignoring case, and the
 * text unchanged otherwise. It supplies no SQL column or function of its own.
 */
namespace App.Messaging
{
    using EvdeFen.Sql;

    /// <summary>
    /// Maps the TABLE table type to BASE TABLE.
    /// </summary>
    internal sealed class TableTypeFormula : IFormula
    {
        public object Evaluate(object e) {
            string text = (string)SchemaSupport.GetNamedValue(e, "TableType", 16);
            return StringUtil.EqualsIgnoreCase(text, "TABLE") ? "BASE TABLE" : text;
        }

        public SqlFormulaColumn GetColumn() {
            return null;
        }

        public IFunction GetFunction() {
            return null;
        }
    }
}
