/*
 * Builds the stored-procedure parameter list from the columns of the query's exec clause.
 * OnPrepare calls ResolveParametersValue before the base preparation. PrepareParameters walks the
 * named columns: value-parameter columns copy data type, direction and value from a matching entry
 * already in _commandParameters, found by column name or through TryResolveValueParameter, while
 * other columns evaluate their value expression. The new collection replaces _commandParameters
 * only at the end, so every lookup during the loop still sees the previous set.
 */
using System;
using EvdeFen.Sql;
using MelmeTro.core;

namespace DataAccess {
    internal sealed class QueryParameterBinder : StoredProcedureStatement {
        protected internal override SqlTable GetProcedureTable() {
            return (SqlTable)_query.GetExec().GetTable();
        }

        protected internal override void OnPrepare() {
            ResolveParametersValue();
            base.OnPrepare();
        }

        /// Resolve all parameters with whether a user provided a value or not.
        protected internal override void PrepareParameters() {
            var column = default(SqlColumn);
            object columnName, parameterName, value;
            string[] names;
            QueryParameter parameter;
            QueryParameterCollection parameters = new QueryParameterCollection();
            var procedureParameters = default(object);

            procedureParameters = null;
            var iter = _query.GetExec().GetColumns().GetEnumerator();

            try {
                while (iter.MoveNext()) {
                    column = iter.Current;

                    columnName = column.GetColumnName();
                    if (MelmeTro.core.Utilities.IsNullOrEmpty(columnName as string)) {
                        continue;
                    }

                    // Procedure parameters are fetched at the first named column and fetched again
                    // only while the held value is not an SpParameterCollection.
                    if (!(procedureParameters is SpParameterCollection)) {
                        procedureParameters = GetProcedureParameters();
                    }

                    parameter = default(QueryParameter);

                    if (column.IsValueParameter()) {
                        names = new string[1];

                        // Fails with se007, naming the column, when neither lookup yields a name
                        // or the yielded name is empty.
                        if (!(TryGetColumnParameter(column, names) || TryResolveValueParameter(column, (SpParameterCollection)procedureParameters, names)) || MelmeTro.core.Utilities.IsNullOrEmpty(names[0])) {
                            throw MelmeTro.core.CoreProviderExceptions.Exception("se007", "se007", new object[] { (string)columnName });
                        }

                        // Both lookups succeed only when the name matches a QueryParameter in
                        // _commandParameters, so this search finds one.
                        var originalParameter = (QueryParameter)ADOUtil.FindParamByName(_commandParameters, names[0]);

                        parameter = new QueryParameter(names[0], originalParameter.GetDataType(), originalParameter.GetDirection(),
                                               originalParameter.GetOriginalValue());
                    } else {
                        SqlValue val = default(SqlValue);

                        var valueExpr = column.GetValueExpr();
                        if (valueExpr != null) {
                            val = valueExpr.Evaluate();
                        }

                        value = null;
                        // A missing value expression and an SQL NULL both leave the parameter
                        // value null.
                        if (val != null && val.GetValueType() != SqlValueType.NULL) {
                            value = val.GetOriginalValue();
                        }

                        parameterName = (string)columnName;
                        // Substring(0, 1) cannot fail here because empty names were skipped
                        // earlier; a leading flag character is stripped from the name.
                        if (parameterName != null && (parameterName as string).Substring(0, 1) == Constants.QUERY_REPLACE_VALUE_PARAM_FLAG) {
                            parameterName = MelmeTro.core.j2cs.Converter.GetSubstring(parameterName as string, 1);
                        }

                        parameter = new QueryParameter((string)parameterName, value);
                    }
                    // Date formats come from configuration, with an empty array when none are set.
                    parameter.SetPreferredDateFormats(ProviderOptions.Configurations.GetConfigAsStringArray(DbOptions.PreferredDateFormats, new string[0]));
                    parameters.Add((QueryParameter)parameter);
                }
            } finally {
                if (iter != null) {
                    ((IDisposable)iter).Dispose();
                }
            }

            _commandParameters = parameters;
        }

        /// <summary>
        /// On success writes the name, with any leading column flag removed, into names[0] and
        /// returns true.
        /// </summary>
        private bool TryGetColumnParameter(SqlColumn column, string[] names) {
            object name;

            name = column.GetColumnName();
            if (!MelmeTro.core.Utilities.IsNullOrEmpty(name as string)) {
                if ((name as string).StartsWith(Constants.COLUMN_VALUE_PARAM_FLAG)) {
                    name = MelmeTro.core.j2cs.Converter.GetSubstring((string)name, 1);
                }
                var found = ADOUtil.FindParamByName(_commandParameters, (string)name);
                if (found is QueryParameter) {
                    names[0] = (string)name;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// When the name has no direct match, a name starting with a digit 1 to 9 is read as a
        /// 1-based position among the procedure parameters, and the name at that position must
        /// itself match in _commandParameters.
        /// </summary>
        private bool TryResolveValueParameter(SqlColumn column, SpParameterCollection procedureParameters, string[] names) {
            bool resolved = true;
            string name = (string)(object)((SqlGeneralColumn)column).GetValueParameterName();
            if (name.StartsWith(Constants.QUERY_REPLACE_VALUE_PARAM_FLAG)) {
                name = MelmeTro.core.j2cs.Converter.GetSubstring(name, 1);
            }

            if (ADOUtil.FindParamByName(_commandParameters, name) as QueryParameter == null) {
                if (name.Length > 0 && name[0] >= '1' && name[0] <= '9') {
                    int index = -1;
                    try {
                        // A parse failure such as "2a" leaves index at -1, which marks the name
                        // unresolved.
                        index = int.Parse(name);
                    } catch (Exception) {
                    }

                    // With two procedure parameters, "3" gives 3 - 1 >= 2 and is unresolved, while
                    // "2" maps to the name at position 1.
                    if (index == -1 || index - 1 >= procedureParameters.GetCount()) {
                        resolved = false;
                    } else {
                        name = procedureParameters.GetParameterName(index - 1);
                    }
                }

                if (resolved && ADOUtil.FindParamByName(_commandParameters, name) as QueryParameter == null) {
                    resolved = false;
                }
            }

            // names[0] is written only on success, so a failed lookup leaves it untouched.
            if (resolved) {
                names[0] = name;
            }
            return resolved;
        }
    }

}
