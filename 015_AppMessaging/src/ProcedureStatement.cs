/*
 * Base for statements that call a stored procedure. GetTargetTable works out the procedure's table
 * parts, and Prepare fetches and caches the procedure's parameter metadata. ApplyDefaults uses
 * that metadata to turn positional parameter names into real names, optionally checks procedure
 * and parameter names, then binds the values into Query. ExecuteCore runs either PreparedQuery or
 * a new SQLQuery built from Query.
 */
namespace App.Messaging {
    using EvdeFen.Sql;

    internal class ProcedureStatement : StatementBase {
        /// <summary>
        /// Procedures named here, compared ignoring case, get execution mode 0.
        /// </summary>
        private static string[] ExcludedProcedures = new string[] {
            "SYS_INSTALLTRIALLICENSE"
        };

        protected internal ParameterInfoList CachedParameters;
        protected internal ParameterInfoList CachedArguments;

        /// <summary>
        /// Hides the base Prepare. Metadata is fetched on the first call only, and later calls
        /// return the same list. Any lookup failure is rethrown as a MirorelException.
        /// </summary>
        public new ParameterInfoList Prepare() {
            if (this.CachedParameters == null) {
                EvdeFen.Sql.SqlTable table = this.GetTargetTable();

                try {
                    string catalog = table.GetCatalog();
                    string schema = table.GetSchema();
                    string name = table.GetName();

                    CachedParameters = Connection.FindProcedureParameters(catalog, schema, name);
                } catch (System.Exception ex) {
                    throw new MirorelException("StoredProcedureStatement", MailException.GetMessage(ex));
                }
            }

            return CachedParameters;
        }

        public override int GetExecutionMode() {
            EvdeFen.Sql.SqlTable table = this.GetTargetTable();

            if (table != null) {
                foreach (string excluded in ExcludedProcedures) {
                    if (StringUtil.EqualsIgnoreCase(excluded, table.GetName())) {
                        return 0;
                    }
                }
            }

            return base.GetExecutionMode();
        }

        protected internal override IResultSet ExecuteCore() {
            EvdeFen.Sql.IDataAccess access = Connection.GetDataAccess();

            if (this.PreparedQuery != null) {
                return access.ExecuteQuery(PreparedQuery, base.Parameters, base.GetBehavior());
            }

            EvdeFen.Sql.SQLQuery query = new EvdeFen.Sql.SQLQuery(Query, base.GetCommandType(), (string)null, (string)null);

            return access.ExecuteQuery(query, base.Parameters, base.GetBehavior());
        }

        protected internal override void OnPrepare() {
            // A read-only data source rejects procedure calls unless the connection's transport
            // flag is set.
            if (Connection.GetBoolProperty("readonly", false) && !Connection.GetTransportFlag()) {
                throw ErrorFactory2.Create("ExecuteException", "The read-only data source supports only SELECT queries.");
            }
        }

        protected internal override void ApplyDefaults() {
            SqlTable table = this.GetTargetTable();

            bool validate = this.Connection.GetBoolProperty("ValidateStoredProcedureParameters", false);

            if (validate) {
                ProcedureInfoList procedures = null;

                try {
                    // Lookup errors are swallowed, so a failed lookup is reported below as a
                    // missing procedure.
                    procedures = this.Connection.FindProceduresDetailed(table.GetCatalog(), table.GetSchema(), table.GetName(), true);
                } catch (System.Exception) {
                }

                if (procedures == null || procedures.Count() == 0)
                    throw ErrorFactory2.Create("ExecuteException", "The procedure '{0}' does not exist.", table.GetName());
            }

            ParameterInfoList parameterInfos = null;

            int position;

            if (this.Parameters != null) {
                foreach (EvdeFen.Sql.QueryParameter parameter in this.Parameters) {
                    string name = parameter.GetName();

                    if (name != null && name.Length > 0) {
                        // Only the local name loses the "@"; the parameter object keeps its name
                        // unless it is renamed below.
                        if (name.StartsWith("@")) {
                            name = StringHelper.Substring(name, 1);
                        }

                        position = -1;

                        if (name.Length > 0) {
                            char first = name[0];

                            // A name starting with 1 to 9 is a 1-based position. Example: "@2"
                            // parses to 2 and takes the metadata name at index 1. A name like "2x"
                            // fails to parse, keeps position -1 and stays unchanged, and a
                            // position past the end is also left unchanged.
                            if (first >= '1' && first <= '9') {
                                try {
                                    position = int.Parse(name);
                                } catch (System.Exception) {
                                }

                                if (parameterInfos == null) {
                                    parameterInfos = this.Prepare();
                                }

                                if (position != -1 && position - 1 < parameterInfos.Count()) {
                                    name = parameterInfos.GetParameterNameAt(position - 1);

                                    parameter.SetName(name);
                                }
                            }
                        }

                        if (validate) {
                            if (parameterInfos == null) {
                                parameterInfos = this.Prepare();
                            }

                            if (parameterInfos.FindParameterIndex(name) == -1) {
                                // A name with '#' also passes if the part before the first '#' is
                                // known. Example: "amount#2" passes when "amount" exists.
                                int hashIndex = name.IndexOf('#');
                                if (hashIndex == -1 || parameterInfos.FindParameterIndex(StringHelper.Substring(name, 0, hashIndex)) == -1) {
                                    throw ErrorFactory2.Create("ExecuteException", "The parameter '{0}' does not exist.", name);
                                }
                            }
                        }
                    } else {
                        // A null or empty name always fails, whether or not validation is on.
                        throw ErrorFactory2.Create("ExecuteException", "Parameter name is empty.", name);
                    }
                }
            }

            // Binding uses the configured source datetime format, which defaults to
            // SqlValue.DEFAULTDATETIMEFORMAT.
            string dateFormat = DataAccessRegistry.AppConfig.GetConfigAsString(DbOptions.SourceDatetimeStringFormat, SqlValue.DEFAULTDATETIMEFORMAT);

            ProviderHelper.BindStatementParameters(Query, Parameters, dateFormat);
        }

        protected internal virtual SqlTable GetTargetTable() {
            // For a callable query, the table comes from the parsed statement.
            if (Query.GetCallable() != null) {
                return Query.GetStatement().GetTable();
            }

            string[] parts = null;

            try {
                parts = ExpressionParser.ParseTableName(new EvdeFen.Sql.SqlTokenizer(Query.GetOriginal()));
            } catch (System.Exception) {
                // If the text cannot be parsed as a table name, the whole original text becomes
                // the table name.
                return new EvdeFen.Sql.SqlTable(Query.GetOriginal());
            }

            return new EvdeFen.Sql.SqlTable(parts[0], parts[1], parts[2]);
        }

        public ProcedureStatement() {
        }
    }
}
