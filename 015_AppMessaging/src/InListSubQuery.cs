using System;
using EvdeFen.Sql;

namespace App.Messaging {

    /// <summary>
    /// An <code>Expression</code> class wrapping a query, which corresponds to
    /// a list of objects that must not contain more than one column.
    /// </summary>
    internal class InListSubQuery : SubQueryExpressionBase {
        internal InListSubQuery(SqlSubQueryExpression subQuery, string alias, ExpressionNode parent, bool correlated, QueryContext context, IDataConnection connection) 
                : base(subQuery, alias, parent, correlated, context, connection, true) { }

        protected override ColumnExpressionBase CreateNode(SqlSubQueryExpression subQuery, string alias, ExpressionNode parent, bool correlated, QueryContext context, IDataConnection connection) {
            return new InListSubQuery(subQuery, alias, parent, correlated, context, connection);
        }

        /// <summary>
        /// Only a single-column result can form a value list.
        /// </summary>
        protected override bool HasResultRow(IResultSet results) {
            return results.GetColumnCount() == 1;
        }

        protected override IValue ReadResult(IResultSet results) {
            // Preferring string over mixing type results
            int dataType = results.GetMetadata()[0].GetDataType();
            // String results are compared as text; nulls are never added.
            ValueSet set = new ValueSet(dataType == 16);
            while(results.Next()) {
                object value = results.GetValue(0);
                if(value != null) {
                    set.AddValue(new RankedValue(value, dataType));
                }
            }
            return set;
        }

        /// <summary>
        /// Returns null when there are no values. Each value is quoted as text with inner quotes
        /// doubled, for example O'Neil becomes 'O''Neil'.
        /// </summary>
        public string BuildInList() {
            ValueSet set = (ValueSet) Execute();
            if(set.Count == 0) {
                return null;
            }

            TextBuilder inValue = new TextBuilder();
            inValue.Append("IN (");
            bool needseparator = false;
            foreach(IValue o in set.Keys) {
                if(o.IsNull()) {
                    continue;
                }
                if(needseparator) {
                    inValue.Append(", ");
                }
                // Force all elements in the IN to be strings. This should return in
                // errors if they are not convertible to the comparison type.
                string text = ParameterContext.GetSettings(false).FormatValue(o.GetRawValue());
                inValue.Append("'").Append(text == null ? null : text.Replace("'", "''")).Append("'");
                needseparator = true;
            }

            if(!needseparator) {
                return null;
            }

            inValue.Append(")");
            return inValue.ToString();
        }
    }
}
