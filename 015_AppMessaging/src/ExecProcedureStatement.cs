/*
 * Turns the arguments of an EXEC call into a fresh parameter collection, then runs the base
 * defaults over it. Each column yields one parameter. Its name is the column name without a
 * leading "@", or its 1-based position when unnamed. Its value comes either from a supplied query
 * parameter the column refers to, or from evaluating the column's expression.
 */
namespace App.Messaging {

    using EvdeFen.Sql;

    internal sealed class ExecProcedureStatement : ProcedureStatement {
        protected internal override SqlTable GetTargetTable() {
            return Query.GetExec().GetTable();
        }

        protected internal override void ApplyDefaults() {
            ApplyDateFormat();

            QueryParameterCollection parameters = new QueryParameterCollection();

            int position = 0;
            foreach (SqlColumn column in Query.GetExec().GetColumns()) {
                position++;
                // A positional argument has no name; it is named by its position, which the base
                // ApplyDefaults maps to the procedure's parameter at that position.
                string name = column.GetColumnName() ?? position.ToString();
                // A named argument such as "@id" becomes "id".
                if (name.StartsWith("@")) {
                    name = StringHelper.Substring(name, 1);
                }

                object value;
                if (column.IsValueParameter()) {
                    string parameterName = ((SqlGeneralColumn)column).GetValueParameterName();

                    EvdeFen.Sql.QueryParameter bound = ProviderHelper.FindParameterByName(Parameters, parameterName);

                    // A column that refers to a query parameter the caller did not supply cannot
                    // be resolved, so the call fails instead of passing null.
                    if (bound == null) {
                        throw ErrorFactory2.Create("CommandException", "Unable to bind the parameter: {0}.", name);
                    }

                    value = bound.GetOriginalValue();
                } else {
                    SqlValue evaluated = column.GetValueExpr() == null ? null : column.GetValueExpr().Evaluate();

                    // A missing expression and an expression that evaluates to SQL NULL both
                    // become a null value.
                    value = evaluated == null || evaluated.GetValueType() == SqlValueType.NULL ? null : evaluated.GetOriginalValue();
                }

                QueryParameter parameter = new QueryParameter(name, value);

                parameter.SetPreferredDateFormats(DataAccessRegistry.AppConfig.GetConfigAsStringArray(DbOptions.PreferredDateFormats, new string[0]));

                parameters.Add(parameter);
            }

            // The lookup inside the loop still reads the old collection, so it is replaced only
            // after every column has been converted.
            this.Parameters = parameters;
            base.ApplyDefaults();
        }
    }
}
