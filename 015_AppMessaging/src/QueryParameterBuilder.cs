/*
 * Turns a parsed SQL statement and its bound parameters into a PropertyMap of column-to-value
 * options. Build picks a path by statement kind. ProcessStatement walks the statement's columns
 * and its WHERE criteria. AddColumnValue converts each value with the connection's schema and
 * query formatters, then AddOption stores it, possibly under a generated mapped key.
 * Stored-procedure calls skip the parser path and pair parameters by position with the procedure's
 * parameter metadata. Beside the builder sit a metadata visitor for parsed columns, a license
 * download operation, a resolver from operation names to command types, a holder for the last
 * query's state, and a timestamped file logger.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

using EvdeFen.Sql;
using StatementType = EvdeFen.Sql.StatementType;

namespace App.Messaging
{
    //
    // Builds the request options from a SQL query and its parameters
    //
    internal class QueryParameterBuilder
    {
        /// <summary>
        /// Connection that supplies column details, procedure parameters, formatters and boolean
        /// properties for every lookup in this builder.
        /// </summary>
        private ConnectionBase _conn;
        /// <summary>
        /// Parser of the current Build call. AddColumnValue and GetTableColumns read its statement,
        /// so it must be set before either runs.
        /// </summary>
        private SqlParser _q;
        /// <summary>
        /// Counter for generated "mappedname" keys. Build resets it to 1 and AddOption increments
        /// it once per stored option when mapped input is on.
        /// </summary>
        private int	  _mappedIndex;
        
        /// <summary>
        /// Lazily filled cache of resolved table columns for the current statement. Null means not
        /// loaded yet, and Build sets it back to null so one statement's metadata never leaks into
        /// the next.
        /// </summary>
        private KeyValueMap<String, ColumnInfoCollection> _tableColumns = null;
        /// <summary>
        /// Option map being filled. Build replaces it on every call, and the procedure path swaps
        /// in the map built by BuildProcedureParameters.
        /// </summary>
        private PropertyMap _options = new PropertyMap();
        public QueryParameterBuilder(ConnectionBase _conn)
        {
            this._conn = _conn;
        }
        /// <summary>
        /// Returns a fresh option map for one statement. All per-call fields are reset first, so
        /// the same builder can be reused for sequential calls but not for concurrent ones.
        /// </summary>
        public PropertyMap Build(SQLQuery sq, QueryParameterCollection parms)
        {
            this._q = sq.GetQuery();
            this._mappedIndex = 1;
            this._options = new PropertyMap();
            this._tableColumns = null;

            // Operation code handed to ProcessStatement: 2 update, 1 insert or upsert, 3 delete, 4
            // get-deleted. It stays 0 for any other kind, such as a select, which skips column
            // values but still reads criteria.
            int i = 0;
            // The parser path is taken only when neither the command type nor the parser marks the
            // text as a stored procedure. Either one marking it sends it to
            // BuildProcedureParameters.
            if (sq.GetCommandType() != (int)CommandType.StoredProcedure && !_q.IsStoredProcedure())
            {
                if (_q.GetStatementType() == StatementType.UNKNOWN)
                {
                    // An unrecognized statement survives only when the provider sees a
                    // stored-procedure call and ParseSql, which defaults to true, is turned off.
                    // Every other case throws.
                    if (!ProviderHelper.IsStoredProcedureCall(_conn, sq) || DataAccessRegistry.OptionBuilder.GetConfigAsBoolean(DbOptions.ParseSql, true))
                    {
                        throw ErrorFactory2.Create("ConnectionException", "Invalid statement for the command type specified.");
                    }
                }

                if (_q.GetStatementType() == StatementType.UPDATE)
                {
                    i = 2;
                }
                else if (_q.GetStatementType() == StatementType.INSERT ||
                    _q.GetStatementType() == StatementType.UPSERT)
                {
                    i = 1;
                }
                else if (_q.GetStatementType() == StatementType.DELETE)
                {
                    i = 3;
                }
                else if (_q.GetStatementType() == StatementType.GETDELETED)
                {
                    i = 4;
                }

                // A statement that got past the check above can still have no parsed statement
                // object. In that case the map stays empty.
                if (_q.GetStatement() != null)
                    ProcessStatement(this._options, _q.GetStatement(), parms, i);
            }
            else
            {
                // The procedure path returns its own new map rather than filling the one created
                // above.
                this._options = BuildProcedureParameters(parms);
            }

            return this._options;
        }

        /// <summary>
        /// Fills a_options from the statement's column list, only when operationType is non-zero,
        /// and then from its criteria. INSERT, UPDATE or DELETE statements that carry a nested
        /// SELECT return at once and contribute nothing.
        /// </summary>
        private void ProcessStatement(PropertyMap a_options, SqlStatement ss, QueryParameterCollection parms, int operationType)
        {
            bool addSelectToQuery = (ss is SqlInsertStatement && ((SqlInsertStatement)ss).GetSelect() != null);
            bool updateSelectExists = (ss is SqlUpdateStatement && ((SqlUpdateStatement)ss).GetSelect() != null);
            bool deleteSelectExists = (ss is SqlDeleteStatement && ((SqlDeleteStatement)ss).GetSelect() != null);
            if (addSelectToQuery || updateSelectExists || deleteSelectExists)
            {
                return;
            }

            // A select (operation 0) or a statement without a column list skips straight to the
            // criteria.
            if (ss.GetColumns() != null && operationType != 0)
            {
                ColumnInfoCollection oExtensions = null;

                foreach (SqlColumn column in ss.GetColumns())
                {
                    // If updating...
                    if (operationType == 2)
                    {
                        // Verify that the column allows the operation type,
                        // unless flexible schema is turned on.
                        if (
                            !DataAccessRegistry.OptionBuilder.GetConfigAsBoolean(DbOptions.FlexibleSchema, false)
                        )
                        {
                            // Detailed column info for the target table is fetched once per
                            // statement. This happens only when the first updated column is
                            // reached with flexible schema off, and the result is reused for the
                            // remaining columns.
                            if (oExtensions == null)
                            {
                                SqlTable aTarget = ss.GetTable();
                                oExtensions = _conn.FindColumnsDetailed(aTarget.GetCatalog(), aTarget.GetSchema(), aTarget.GetName(), false, true);
                            }
                            // Throws before any option is added if an updated column is unknown to
                            // the table, or is read-only while the connection does not allow that.
                            CheckColumnUpdatable(_conn, column, oExtensions);
                        }
                    }

                    // Only general columns produce options. A null value expression makes
                    // AddColumnValue use the column's own assigned value. addParameter true lets
                    // repeated keys collect into a list.
                    if (column is SqlGeneralColumn)
                    {
                        // Start setting the property value 
                        AddColumnValue(a_options, (SqlGeneralColumn)column, null, parms, true);
                    }
                }
            }

            // Check for criteria?
            if (ss.GetCriteria() != null)
            {
                // Loose evaluation gathers every column comparison in the tree, through NOT and
                // any logical operator. Strict evaluation keeps only equalities joined by AND.
                if (_conn.GetBoolProperty("EnableLooseCriteriaEvaluation", false))
                {
                    // The criteria object is cast to SqlExpression here, while the strict path
                    // takes it as returned.
                    clearCrit(a_options, (SqlExpression)ss.GetCriteria(), parms);
                }
                else
                {
                    GetStrictCriterion(a_options, ss.GetCriteria(), parms);
                }
            }
        }

        /// <summary>
        /// Recursively walks NOT, and both sides of every condition, whatever its operator. Each
        /// comparison with a general column on its left contributes its right-hand expression as
        /// that column's value. Comparisons with a non-column left side, such as 5 = col, are
        /// ignored. addParameter is false, so repeated keys are not gathered into lists.
        /// </summary>
        private void clearCrit(PropertyMap ht, SqlExpression exp, QueryParameterCollection parms)
        {
            if (exp is SqlConditionNot)
            {
                clearCrit(ht, ((SqlConditionNot)exp).GetCondition(), parms);
                return;
            }
            if (exp is SqlCriteria)
            {
                if (((SqlCriteria)exp).GetLeft() is SqlGeneralColumn)
                {
                    AddColumnValue(ht, (SqlGeneralColumn)((SqlCriteria)exp).GetLeft(), ((SqlCriteria)exp).GetRight(), parms, false);
                }
            }
            else if (exp is SqlCondition)
            {
                clearCrit(ht, ((SqlCondition)exp).GetLeft(), parms);
                clearCrit(ht, ((SqlCondition)exp).GetRight(), parms);
            }
        }


        /// <summary>
        /// Returns false as soon as any condition node uses an operator other than AND.
        /// Non-equality comparisons and unrecognised nodes return true but add nothing. For
        /// example, "a = 1 AND b &gt; 2" adds only a, while "a = 1 OR b = 2" leaves an empty map.
        /// </summary>
        private bool GetStrictCriterion(PropertyMap ht, SqlExpression exp, QueryParameterCollection parms)
        {
            if (exp is SqlCriteria)
            {
                SqlCriteria crit = (SqlCriteria)exp;
                if (crit.GetOperator() == ComparisonType.EQUAL)
                {
                    if (((SqlCriteria)exp).GetLeft() is SqlGeneralColumn)
                    {
                        AddColumnValue(ht, (SqlGeneralColumn)((SqlCriteria)exp).GetLeft(), ((SqlCriteria)exp).GetRight(), parms, false);
                    }
                }

                return true;
            }
            else if (exp is SqlCondition)
            {
                SqlCondition cond = (SqlCondition)exp;
                if (cond.GetLogicOp() != SqlLogicalOperator.And)
                {
                    // Clears the whole shared map, including values added earlier from the
                    // statement's column list, so one non-AND condition anywhere discards
                    // everything.
                    ht.Clear();
                    return false;
                }

                // The left side is evaluated first, and a false result stops the walk before the
                // right side is visited.
                if (!GetStrictCriterion(ht, cond.GetLeft(), parms))
                    return false;

                if (!GetStrictCriterion(ht, cond.GetRight(), parms))
                    return false;

                return true;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Resolves the option key, which is the column name or its internal name, and the column's
        /// type info. It then formats the value by expression kind: a bound parameter, a list of
        /// values, or a single literal. valueExpr is null for SET and VALUES columns, whose value
        /// comes from the column itself.
        /// </summary>
        private void AddColumnValue(PropertyMap options, SqlGeneralColumn column, SqlExpression valueExpr, QueryParameterCollection parms, bool addParameter)
        {
            // Get target schema
            String sTargetCollection = _q.GetStatement().GetTableName().ToLower();

            // Get needed information
            String sColumnName = column.GetColumnName();
            // Criteria callers pass the comparison's right side. Column-list callers pass null and
            // rely on the column's own expression.
            if (valueExpr == null)
				valueExpr = column.GetValueExpr();
            // The option key defaults to the column name exactly as written in the SQL.
            String sPropertyName = sColumnName;

            // Use internal name?
            if (DataAccessRegistry.OptionBuilder.GetConfigAsBoolean(DbOptions.UseInternalName))
            {
                ColumnInfoCollection op = _conn.FindColumnsDetailed(null, null, sTargetCollection, false, true);

                // The lookup uses the name with any '#' suffix removed, for example "Name#2"
                // becomes "Name".
                String sSearchName = GetBaseName(sColumnName);
                if (op.ContainsKey(sSearchName))
                {
                    // Replaced only when the table metadata has that column. An empty or missing
                    // internal name falls back to the SQL name just below.
                    sPropertyName = op.GetExtraInfo2(sSearchName, "internalcolumnname");
                }

                if (string.IsNullOrEmpty(sPropertyName))
                    sPropertyName = sColumnName;
            }

            // Establish what we need to process...

            ValueConverter wrTor = _conn.GetQueryFormatter();
            // Two converters cooperate: the schema converter parses text into an object of the
            // column's type, and the query converter formats objects into the option string.
            ValueConverter rdTor = _conn.GetSchemaFormatter();

            // Get table info to determine the C# type
            ColumnInfoCollection colInf = null;
            // A table-qualified column is looked up by its table's valid name, otherwise by the
            // statement's lowercased target table name.
            if (column.GetTable() != null)
            {
                colInf = GetTableColumns().Get(column.GetTable().GetValidName());
            }
            else
            {
                colInf = GetTableColumns().Get(sTargetCollection);
            }

            // Default column info used when no metadata is found. Its type code is not one of the
            // converted groups below, so text values pass through unchanged.
            ColumnInfo cinInf = new ColumnInfo(column.GetColumnName(), 16, 2000);
            if (colInf != null)
            {
                if (colInf.ContainsKey(column.GetColumnName()))
                    cinInf = colInf.ColumnByName(column.GetColumnName());
            }

            // Depending on our data types, we will need to process our 
            // inputs correctly...
            if (ExpressionParser.IsParameter(valueExpr))
            {
                // QueryParameter
                QueryParameter parm = FindParameter(parms, ((SqlValueExpression)valueExpr).GetParameterName());
                // A missing parameter or a null value adds nothing. If the map already has a key
                // equal to the raw column name, the value is skipped, so the first value for a
                // column wins here.
                if (parm != null && parm.GetOriginalValue() != null)
                {
                    // Optimization (we don't need to insert if key exists)
                    if (!options.ContainsKey(sColumnName))
                    {
                        // Force to proper type...
                        object realObjValue = parm.GetOriginalValue();
                        String value;

                        // String values for the five listed type codes are parsed with the
                        // column's type and scale and then reformatted. Other strings are stored
                        // verbatim, and non-string values go straight to the query formatter.
                        if (realObjValue is String)
                        {
                            if (7 == cinInf.GetDataType()
                                || 8 == cinInf.GetDataType()
                                || 15 == cinInf.GetDataType()
                                || 6 == cinInf.GetDataType()
                                || 5 == cinInf.GetDataType()
                            )
                            {
                                Object param = rdTor.ConvertValue((String)realObjValue, cinInf.GetDataType(), cinInf.GetScale());
                                value = wrTor.FormatValue(param);
                            }
                            else
                            {
                                value = (String)realObjValue;
                            }
                        }
                        else
                        {
                            value = wrTor.FormatValue(parm.GetOriginalValue());
                        }

                        // A null from the formatter means no option is added for this column.
                        if (value != null)
                            AddOption(options, sPropertyName, value, addParameter);
                    }
                }
            }
            else if (valueExpr is SqlExpressionList)
            {
                // Get expr list
                TextBuilder tmp = new TextBuilder();
                // Builds a parenthesised, comma-separated list such as an IN list. For example,
                // literals 'a','b' give "('a','b')" and literals 1,2 give "(1,2)", with numbers
                // converted through the column's type first.
                foreach (SqlExpression exp in ((SqlExpressionList)valueExpr).GetExprList())
                {
                    if (tmp.Length > 0)
                        tmp.Append(",");

                    // Defaults: an element whose parameter is missing or null contributes an
                    // empty, unquoted entry.
                    SqlValueType t = SqlValueType.UNKNOWN;
                    String cmpValue = "";
                    // It's either a SqlValue or a QueryParameter 

                    // QueryParameter
                    if (ExpressionParser.IsParameter(exp))
                    {
                        // For a parameter element the quoting type comes from the column's type
                        // code, not from the value itself.
                        QueryParameter parm = FindParameter(parms, ((SqlValueExpression)exp).GetParameterName());
                        if (parm != null && parm.GetOriginalValue() != null)
                        {
                            // Optimization (we don't need to insert if key exists)
                            if (!options.ContainsKey(sColumnName))
                            {
                                // Determine the type from our column info...
                                // Force to proper type...
                                t = ProviderHelper.ToSqlValueType(cinInf.GetDataType());
                                // Same conversion rules as the single-parameter branch above:
                                // listed type codes parse and reformat strings, and other strings
                                // stay verbatim.
                                object realObjValue = parm.GetOriginalValue();
                                if (realObjValue is String)
                                {
                                    if (7 == cinInf.GetDataType()
                                        || 8 == cinInf.GetDataType()
                                        || 15 == cinInf.GetDataType()
                                        || 6 == cinInf.GetDataType()
                                        || 5 == cinInf.GetDataType()
                                    )
                                    {
                                        Object param = rdTor.ConvertValue((String)realObjValue, cinInf.GetDataType(), cinInf.GetScale());
                                        cmpValue = wrTor.FormatValue(param);
                                    }
                                    else
                                    {
                                        cmpValue = (String)realObjValue;
                                    }
                                }
                                else
                                {
                                    cmpValue = wrTor.FormatValue(realObjValue);
                                }
                            }
                        }
                    }
                    else
                    {
                        // SqlValue Objct
                        SqlValue v = exp.Evaluate();
                        // For a literal element the quoting type is taken from the evaluated
                        // literal.
                        t = v.GetValueType();
                        String strVal = v.GetValueAsString("");

                        // Numeric literals go through the shared converter with the column's type
                        // and scale before formatting. Other literals keep their raw text.
                        if (SqlValueType.NUMBER == t)
                        {
                            Object param = ValueConverter.Instance.ConvertValue(strVal, cinInf.GetDataType(), cinInf.GetScale());
                            cmpValue = wrTor.FormatValue(param);
                        }
                        else
                        {
                            cmpValue = strVal;
                        }
                    }

                    // Only string and datetime values are wrapped in single quotes.
                    if (t == SqlValueType.STRING || t == SqlValueType.DATETIME)
                    {
                        tmp.Append("'").Append(cmpValue).Append("'");
                    }
                    else
                    {
                        tmp.Append(cmpValue);
                    }
                }

                // The list is added even if some or all elements produced empty values.
                AddOption(options, sPropertyName, "(" + tmp.ToString() + ")", addParameter);
            }
            else if (valueExpr is SqlValueExpression)
            {
                // Single-literal branch: a SQL NULL literal adds no option.
                SqlValue v = valueExpr == null ? null : valueExpr.Evaluate();
                if (v != null &&
                    v.GetValueType() != SqlValueType.NULL)
                {
                    String value;

                    // For the first three type codes, numeric literals use the shared converter
                    // and other literals use the schema converter. Codes 6 and 5 always use the
                    // schema converter, and every other type keeps the literal's text.
                    if (7 == cinInf.GetDataType()
                        || 8 == cinInf.GetDataType()
                        || 15 == cinInf.GetDataType()
                    )
                    {
                        if (v.GetValueType() == SqlValueType.NUMBER)
                        {
                            Object param = ValueConverter.Instance.ConvertValue(v.GetValueAsString(null), cinInf.GetDataType(), cinInf.GetScale());
                            value = wrTor.FormatValue(param);
                        }
                        else
                        {
                            Object param = rdTor.ConvertValue(v.GetValueAsString(null), cinInf.GetDataType(), cinInf.GetScale());
                            value = wrTor.FormatValue(param);
                        }
                    }
                    else if (
                        6 == cinInf.GetDataType()
                        || 5 == cinInf.GetDataType()
                    )
                    {
                        Object param = rdTor.ConvertValue(v.GetValueAsString(null), cinInf.GetDataType(), cinInf.GetScale());
                        value = wrTor.FormatValue(param);
                    }
                    else
                    {
                        value = v.GetValueAsString(null);
                    }

                    // A null formatted value is dropped rather than stored.
                    if (value != null)
                        AddOption(options, sPropertyName, value, addParameter);
                }
            }
        }

        /// <summary>
        /// Column metadata for every table in the statement is resolved once per Build call and
        /// cached; if resolving fails the map stays empty and columns fall back to the default
        /// type.
        /// </summary>
        private KeyValueMap<String, ColumnInfoCollection> GetTableColumns()
        {
            // Loaded at most once per Build, on the first column that needs type info.
            if (_tableColumns == null)
            {
                _tableColumns = new KeyValueMap<String, ColumnInfoCollection>();
                if (_q.GetStatement() != null)
                {
                    try
                    {
                        // One call resolves every table referenced by the statement. Its keys are
                        // what the two lookups in AddColumnValue match against.
                        _tableColumns = _conn.ResolveStatementColumns(_q.GetStatement());
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }

            return _tableColumns;
        }

        /// <summary>
        /// Throws ColumnDoesNotExistException when the column is absent from the table's detailed
        /// info. It throws ReadOnlyException for a read-only column unless the connection's
        /// allowreadonlycolumnsinupdate property is true.
        /// </summary>
        private static void CheckColumnUpdatable(ConnectionBase _currConnection, SqlColumn column, ColumnInfoCollection extensions)
        {
            if (!extensions.ContainsKey(column.GetColumnName()))
                throw ErrorFactory2.Create("ColumnDoesNotExistException", "The column [{0}] does not exist", column.GetColumnName());

            if (!_currConnection.GetBoolProperty("allowreadonlycolumnsinupdate", false)
                && extensions.IsReadonlyByName(column.GetColumnName()))
                throw ErrorFactory2.Create("ReadOnlyException", "Column [{0}] could not be updated. This column is read-only.", column.GetColumnName());
        }

        /// <summary>
        /// Thin wrapper so every parameter lookup in this builder goes through the provider helper
        /// by name.
        /// </summary>
        private static QueryParameter FindParameter(QueryParameterCollection parms, string x)
        {
            return ProviderHelper.FindParameterByName(parms, x);
        }

        /// <summary>
        /// Returns the text before the first '#', for example "Price#1" becomes "Price". When '#'
        /// is the first character the whole name is kept with its '#' replaced by '_', so "#x"
        /// becomes "_x". A name without '#' is returned unchanged.
        /// </summary>
        private static String GetBaseName(String x)
        {
            if (x.Contains("#"))
            {
                String leftSide = StringHelper.Substring(x, 0, x.IndexOf('#'));
                if (StringUtil.IsNullOrEmpty(leftSide))
                {
                    leftSide = StringUtil.Replace(x, "#", "_");
                }
                return leftSide;
            }

            return x;
        }

        /// <summary>
        /// Maps procedure parameters by position, not by name: the i-th bound parameter takes type
        /// and scale from the i-th procedure parameter of the two accepted kinds. Parameters beyond
        /// the metadata use defaults. Unnamed or null-valued parameters are skipped, and keys are
        /// the parameter names unchanged.
        /// </summary>
        private PropertyMap BuildProcedureParameters(QueryParameterCollection parms)
        {
            PropertyMap wCol = new PropertyMap();

            ValueConverter r = _conn.GetQueryFormatter();
            ValueConverter rdTor = _conn.GetSchemaFormatter();

            // See if we are using parameters instead
            SqlTable tbl = (_q.GetStatementType() == StatementType.SP) ? new SqlTable(_q.GetOriginal()) : _q.GetStatement().GetTable();
            SpParameterInfo[] spParams = new SpParameterInfo[0];

            // Get the ordinal list
            ItemList<SpParameterInfo> ordList = new ItemList<SpParameterInfo>();

            try
            {
                // If metadata lookup fails, the array stays empty and every parameter falls back
                // to the default type and scale.
                spParams = _conn.GetProcedureParameters(tbl.GetCatalog(), tbl.GetSchema(), tbl.GetName());
            }
            catch (System.Exception)
            {
            }

            foreach (SpParameterInfo spi in spParams)
            {
                // Only parameters of kinds 1 and 2 enter the ordinal list, so other kinds do not
                // shift the positional pairing.
                if (1 == spi.GetParamType() || 2 == spi.GetParamType())
                    ordList.Add(spi);
            }

            for (int i = 0; parms != null && i < parms.Size(); i++)
            {
                QueryParameter qp = parms.Get(i);

                // Defaults used when a bound parameter has no matching metadata entry. Type code
                // 16 is outside the converted group below, so strings pass through.
                int colType = 16;
                int scale = 255;

                if (i < ordList.Count())
                {
                    colType = ordList.Get(i).GetDataType();
                    scale = ordList.Get(i).GetScale();
                }

                if (qp.GetName() != null &&
                    qp.GetOriginalValue() != null)
                {
                    // ID
                    Object realObjValue = qp.GetOriginalValue();
                    // Starts from ToString so that a failed conversion below still leaves a usable
                    // value.
                    String value = realObjValue.ToString();
                    if (realObjValue is String)
                    {
                        // Unlike AddColumnValue, this group omits type code 5, and conversion
                        // errors are swallowed instead of propagated.
                        if (7 == colType
                            || 8 == colType
                            || 15 == colType
                            || 6 == colType
                        )
                        {
                            try
                            {
                                Object param = rdTor.ConvertValue((String)realObjValue, colType, scale);
                                value = r.FormatValue(param);
                            }
                            catch (System.Exception)
                            {
                            }
                        }
                        else
                        {
                            value = (String)realObjValue;
                        }
                    }
                    else
                    {
                        value = r.FormatValue(qp.GetOriginalValue());
                    }

                    // Set replaces any earlier value stored under the same parameter name.
                    wCol.Set(qp.GetName(), value);
                }
            }

            return wCol;
        }

        /// <summary>
        /// Stores one value under its final key. The key is the base name unless flexible schema is
        /// on. With mapped input, a "map:mappednameN" entry records the real key and the value goes
        /// under "mappednameN". For example, the first option for "Name#1" yields map:mappedname1 =
        /// "Name" and mappedname1 = the value.
        /// </summary>
        private void AddOption(PropertyMap options, String key, String val, bool addParameter)
        {
            String keyName = DataAccessRegistry.OptionBuilder.GetConfigAsBoolean(DbOptions.FlexibleSchema) ? key : GetBaseName(key);
            if (DataAccessRegistry.OptionBuilder.GetConfigAsBoolean(DbOptions.UseMappedInput))
            {
                options.Set("map:mappedname" + this._mappedIndex, keyName);
                // Every mapped option gets a new number, so with mapped input on, keys never
                // repeat and the list branch below does not fire.
                keyName = "mappedname" + this._mappedIndex++;
            }

            // Add property
            if (options.ContainsKey(keyName) && addParameter)
            {
                Object prop = options.Get(keyName);
                if (prop is ItemList<string>)
                {
                    ((ItemList<string>)prop).Add(val);
                }
                else
                {
                    // The existing entry must be a single string here, because only this method
                    // stores lists under option keys.
                    String oldValue = (String)prop;

                    // Convert to array
                    options.Remove(keyName);
                    ItemList<string> lst = new ItemList<string>();
                    lst.Add(oldValue);
                    lst.Add(val);

                    options.Set(keyName, lst);
                }
            }
            else
            {
                options.Set(keyName, val);
            }
        }
    }

    //
    // The metadata response from the provider.
    //
    internal sealed partial class MetadataVisitor : ISqlQueryVisitor
    {
        protected internal ColumnInfoCollection metadata;
        private String _tableName;
        private ItemList<DataRow2> _results;

        /// <summary>
        /// Builds column metadata from provider schema rows. The table name is taken from the first
        /// row whose TableName is non-null, falling back to the tableName argument when that is
        /// empty. Each built column is then relabelled with its row's BaseColumnName. When cols is
        /// null, metadata stays null and the table name is null.
        /// </summary>
        public MetadataVisitor(ConnectionBase conn, String tableName, ItemList<DataRow2> results, ItemList<DataRow2> cols)
        {
            _results = results;
            String tableNm = null;
            if (cols != null)
            {
                // Determine the target 'table' name of the results to figure out the table name for the CMD.
                for (int i = 0; i < cols.Count(); i++)
                {
                    // Stops at the first non-null TableName, even an empty one, which the check
                    // below then replaces with the argument.
                    if (tableNm != null)
                        break;
                    tableNm = cols.Get(i).GetValue("TableName");
                }

                if (StringUtil.IsNullOrEmpty(tableNm))
                {
                    tableNm = tableName;
                }

                // Convert the schema rows into columns
                ScriptConnection corProc = new ScriptConnection(conn, null);
                ColumnInfo[] cmd = corProc.BuildColumnInfos(tableNm, cols, false);

                // Relabel the columns (BaseColumnName now => ColumnName)
                ColumnInfo[] aSchemaColumns = new ColumnInfo[cmd.Length];
                for (int i = 0; i < cmd.Length; i++)
                {
                    ColumnInfo real = cmd[i];
                    // Pairs each built column with the schema row at the same index. Rows without
                    // BaseColumnName keep the built column's name.
                    String colBaseName = cols.Get(i).GetValue("BaseColumnName");

                    if (colBaseName == null)
                        colBaseName = real.GetColumnName();

                    // Table name and alias are both set to the real table name, and column name
                    // and alias are both set to the base name.
                    aSchemaColumns[i] = MetaInfo.CreateFrom(i,
                        real.GetTableName(), real.GetTableName(), colBaseName,
                        colBaseName, real
                    );
                }

                metadata = new ColumnInfoCollection(aSchemaColumns);
            }

            _tableName = tableNm;
        }

        /// <summary>
        /// Wraps an existing collection. The table name comes from its first column, falling back
        /// to the argument. cem must not be null because Count is called on it.
        /// </summary>
        public MetadataVisitor(String tableName, ItemList<DataRow2> results, ColumnInfoCollection cem)
        {
            _results = results;
            String x = null;
            if (cem.Count() > 0)
                x = cem.TableNameAt(0);

            if (StringUtil.IsNullOrEmpty(x))
                x = tableName;

            metadata = cem;
            _tableName = x;
        }

        public ColumnInfoCollection GetMetadata()
        {
            return metadata;
        }

        /// <summary>
        /// Returns a one-entry map keyed by the lowercased table name, or an empty map when no
        /// table name is known.
        /// </summary>
        public KeyValueMap<String, ColumnInfoCollection> GetTableMap()
        {
            KeyValueMap<String, ColumnInfoCollection> map = new KeyValueMap<String, ColumnInfoCollection>();
            if (!StringUtil.IsNullOrEmpty(_tableName))
            {
                map.Add(_tableName.ToLower(), GetMetadata());
            }

            return map;
        }

        public ItemList<DataRow2> GetResultInfo()
        {
            return _results;
        }

        // Interface methods...
        public void Visit(SqlTable r)
        {
        }

        public void Visit(SqlStatement r)
        {
        }

        /// <summary>
        /// Attaches metadata to each visited column. Table, statement and condition visits do
        /// nothing.
        /// </summary>
        public void Visit(SqlColumn n)
        {
            ApplyMetadata(n, this.metadata);
            if (n.GetMetadata() == null)
            {
                throw ErrorFactory2.Create("MetadataSchemaMgr", "Unrecognized column [{0}] in query for table [{1}].", n.GetColumnName(), "");
            }
        }

        public void Visit(SqlConditionNode node)
        {
        }

        /// <summary>
        /// Tries a lookup with the column's table name first, then without it. A column found in
        /// neither gets placeholder metadata carrying only its name and alias.
        /// </summary>
        private void ApplyMetadata(SqlColumn column, ColumnInfoCollection columns)
        {
            String columnName = column.GetColumnName();
            String alias = column.GetAlias();
            String tableName = column.GetTableName();
            ColumnInfo info = null;
            if (columns != null)
            {
                int index = columns.FindColumnIndex(tableName, columnName, alias);
                if (index == -1)
                    index = columns.FindColumnIndex(columnName, alias);

                if (index > -1)
                    info = columns.GetItem(index);
            }

            if (info != null)
            {
                column.SetMetadata(CreateColumnMeta(info));
                return;
            }

            column.SetMetadata(new SqlColumnMeta(new MetaInfo(-1, "", "", "", "", columnName, alias, 16, 0, 2000, 0, 0, false, false, false, true, true, false, false, null, null, null)));
        }

        /// <summary>
        /// OriginalName is set from the column alias of the matched metadata.
        /// </summary>
        private SqlColumnMeta CreateColumnMeta(ColumnInfo info)
        {
            SqlColumnMeta meta = new SqlColumnMeta(MetaInfo.CreateFrom(info.GetOrdinal(), info.GetTableName(), info.GetTableAlias(), info.GetColumnName(), info.GetColumnAlias(), info));
            meta.OriginalName = info.GetColumnAlias();
            return meta;
        }
    }

    //
    // Operation that downloads a license file and writes it to a directory
    //
    internal sealed class LicenseInstaller : CachedQuery
    {
        public string GetDescription()
        {
            return null;
        }

        /// <summary>
        /// Validates the request, builds a license request URL from the request values and provider
        /// settings, downloads it with redirects followed, and writes the body to
        /// "&lt;ProviderNamespace&gt;.lic" in the given directory. Name, Email and an existing
        /// directory in FileLocation are required. An empty ProductKey requests a trial license
        /// instead.
        /// </summary>
        public void Execute(RequestContext3 request)
        {
            String username = request.GetValue("Name");
            String email = request.GetValue("Email");
            String userKey = request.GetValue("ProductKey");
            String destinationLocation = request.GetValue("FileLocation");
            if (StringUtil.IsNullOrEmpty(username))
            {
                throw new MirorelException("", "The 'Name' is required.");
            }

            if (StringUtil.IsNullOrEmpty(email))
            {
                throw new MirorelException("", "The 'Email' is required.");
            }

            if (StringUtil.IsNullOrEmpty(destinationLocation))
            {
                throw new MirorelException("", "The 'FileLocation' is required.");
            }

            // Existence is checked before the directory test, so a missing path and a file path
            // produce different messages.
            if (!StringUtil.Exists(destinationLocation))
            {
                throw new MirorelException("", "The location doesn't exist. '" + destinationLocation + "'");
            }

            if (!StringUtil.IsDirectory(destinationLocation))
            {
                throw new MirorelException("", "The FileLocation should be a directory name.");
            }

            String prodCode = ProviderConfig.ProductCode;
            String buildString = ProviderConfig.BuildNumber;
            String registerFileName = ProviderConfig.ProviderNamespace;
            String LIC_DOMAIN = "licenses.example/lic/";
            // An empty or missing product key selects the trial request parameters and the word
            // used in error messages.
            bool isEvalLicense = StringUtil.IsNullOrEmpty(userKey);
            String serverStr = isEvalLicense ? "trial license" : "license";

            String prodUri = LicenseValidator.GetHostIdentifier();
            TextBuilder rqstParms = new TextBuilder();
            // The user name is sent twice, as uid and as name, and the request values are appended
            // as given.
            rqstParms.Append("https://").Append(LIC_DOMAIN).Append("?prod=").Append(prodCode)
                    .Append("&nodeid=").Append(prodUri).Append("&bld=").Append(buildString).Append(
                            "&uid=").Append(username).Append("&name=").Append(
                            username).Append("&email=").Append(email).Append(
                            "&canemail=").Append("0").Append("&c=").Append("1").Append(
                            "&setup=").Append("true");

            // Trial requests send action "itrial" with exp=0. Keyed requests send the key as sno
            // together with rtk=true and action "xset".
            if (isEvalLicense)
            {
                rqstParms.Append("&a=").Append("itrial");
                rqstParms.Append("&exp=").Append("0");
            }
            else
            {
                rqstParms.Append("&sno=").Append(userKey);
                rqstParms.Append("&rtk=").Append("true");
                rqstParms.Append("&a=").Append("xset");
            }

            HttpRequester2 licDload = new HttpRequester2(null, this);
            String regData;
            try
            {
                licDload.Config("EncodeURL=true");
                licDload.SetFollowRedirects(1);
                // Any failure in configuring or fetching is rethrown as one error that names the
                // license kind.
                licDload.Get(rqstParms.ToString());
            }
            catch (System.Exception e)
            {
                throw new MirorelException("", "Unable to download " + serverStr + " file: " + StringUtil.GetErrorMessage(e));
            }

            regData = StringUtil.ToText(licDload.GetResponseBody());

            // The body must begin with "REGEDIT4". Otherwise the error message includes the whole
            // received text.
            if (!regData.StartsWith("REGEDIT4"))
            {
                throw new MirorelException("", "Invalid " + serverStr + " data: " + regData);
            }

            // The file name is the provider namespace with ".lic" appended, placed inside the
            // destination directory.
            String filePath = StringUtil.CombinePath(destinationLocation, registerFileName + ".lic");
            try
            {
                StringUtil.WriteToFile(regData, filePath);
            }
            catch (System.Exception e)
            {
                throw new MirorelException("", "Unable to write " + serverStr + " file: " + StringUtil.GetErrorMessage(e));
            }
        }
    }

    //
    // Hook that is called to initialize a connection
    //
    internal class ConnectionInitializer
    {
        /// <summary>
        /// Empty virtual hook: the base class does nothing, and subclasses override it to adjust a
        /// connection.
        /// </summary>
        public virtual void Initialize(ConnectionBase p)
        {
        }
    }

    //
    // Column collection that reports which columns hold references.
    //
    internal class ReferenceColumnSet : ColumnInfoCollection
    {
        public ReferenceColumnSet(ColumnInfo[] cols) : base(cols)
        {
        }

        /// <summary>
        /// True when the column at index has a non-empty reference value.
        /// </summary>
        public bool SchemaNameAt(int index)
        {
            return StringUtil.IsNullOrEmpty(GetItem(index).GetReference()) == false;
        }

        /// <summary>
        /// Same test as above, but finds the column by key instead of position.
        /// </summary>
        public bool ColumnByName(String col)
        {
            return StringUtil.IsNullOrEmpty(GetByKey(col).GetReference()) == false;
        }
    }

    //
    // Internal error of the provider
    //
    internal class InternalException : MirorelException
	{
		/// <summary>
		/// Always raises with the fixed category "Internal".
		/// </summary>
		public InternalException( String message ) : base( "Internal", message )
		{}
	}

    //
    // Message event arguments.
    //
    internal sealed class MessageEventArgs : EventArgs
    {
        /// <summary>
        /// Message text and its numeric level, set once by the constructor.
        /// </summary>
        public string Message;
        public int Level;

        public MessageEventArgs(string msg, int msgseverity)
        {
            Message = msg;
            Level = msgseverity;
        }
    }

    internal sealed class PseudoTypeResolver : DriverFactory
    {
        /// <summary>
        /// Lazily created singleton returned by GetInstance.
        /// </summary>
        private static DriverFactory instance;
        /// <summary>
        /// Built-in name-to-type table, filled on the first lookup that misses the registry.
        /// </summary>
        private static KeyValueMap<String, Type> builtInTypes;

        public static DriverFactory GetInstance()
        {
            if (instance == null)
                instance = new PseudoTypeResolver();
            return instance;
        }

        /// <summary>
        /// Resolves an operation name in three steps: types registered in DataAccessRegistry win,
        /// then the built-in table, then the formatter registry for any other name.
        /// </summary>
        public Type ResolveType(String tokenName)
        {
            lock (instance)
            {
                // Look to local collection for the value first (it will override any
                // built-in values)
                if (DataAccessRegistry.StatementTypes.ContainsKey(tokenName))
                {
                    return (Type)DataAccessRegistry.StatementTypes.Get(tokenName);
                }

                // Else, look to the code instead
                if (builtInTypes == null)
                {
                    builtInTypes = new KeyValueMap<String, Type>();
                    // Fixed operation names mapped to the command types that run them. A registry
                    // entry with the same name overrides these.
                    builtInTypes.Add("MELMETRO.COREOPS.PSEUDOTABLESELECT", typeof(RowQueryCommand));
                    builtInTypes.Add("MELMETRO.COREOPS.PSEUDOTABLEINSERT", typeof(NonQueryCommand));
                    builtInTypes.Add("MELMETRO.COREOPS.PSEUDOTABLEUPDATE", typeof(RowCountCommand));
                    builtInTypes.Add("MELMETRO.COREOPS.PSEUDOTABLEDELETE", typeof(ExecuteCountCommand));
                    builtInTypes.Add("MELMETRO.COREOPS.EXECOPERATION", typeof(ExecuteQueryOperation));
                    builtInTypes.Add("MELMETRO.COREOPS.INSTALLLICENSE", typeof(LicenseInstaller));
                    builtInTypes.Add("MELMETRO.COREOPS.CLEARMETADATACACHE", typeof(CacheTableManager));
                }


                // Else, if not exists, then map pseudo-column as resource names
                if (builtInTypes.ContainsKey(tokenName))
                {
                    return (Type)builtInTypes.Get(tokenName);
                }
                else
                {
                    return FormatterRegistry.ResolveFormatterType(tokenName);
                }
            }
        }

        /// <summary>
        /// Always returns null.
        /// </summary>
        public Object GetOptionValue(String value)
        {
            return null;
        }
    }

    //
    // Object that is used to hold query execution results
    //
    internal partial class QueryState
    {
        private ConnectionBase _conn;
        private SqlTable _statementTable;
        private SqlTable _table;
        private SqlParser _parser;
        private IResultSet _resultSet;
        private ItemList<DataRow2> _results;
        /// <summary>
        /// Row count of the last result. -1 means no count has been recorded, both after
        /// construction and after Reset.
        /// </summary>
        private int _rowCount;
        private String _queryName;

        public QueryState(ConnectionBase c)
        {
            this._conn = c;
            this._rowCount = -1;
        }

        public String GetCatalog()
        {
            if (_table != null)
                return _table.GetCatalog();
            return null;
        }

        public String GetSchema()
        {
            if (_table != null)
                return _table.GetSchema();
            return null;
        }

        public String GetTableName()
        {
            if (_table != null)
                return _table.GetName();
            return null;
        }

        public SqlTable GetTable()
        {
            return _table;
        }

        public SqlTable GetStatementTable()
        {
            return _statementTable;
        }

        public SqlParser GetParser()
        {
            return _parser;
        }

        public String GetQueryName()
        {
            return _queryName;
        }

        public ItemList<DataRow2> GetResults()
        {
            return _results;
        }

        /// <summary>
        /// Returns the stored results when present. Otherwise it copies rows of the connection's
        /// "LastResultInfo" bulk table into a new list without caching it, and returns null when
        /// that table does not exist.
        /// </summary>
        public ItemList<DataRow2> LoadResults()
        {
            if (_results != null) return _results;

            BulkRowsTable wrtDict = _conn.GetBulkRowsTable();
            if (wrtDict.TableExists("LastResultInfo"))
            {
                DataRow2[] llr = wrtDict.SelectRows("LastResultInfo");
                ItemList<DataRow2> lst = new ItemList<DataRow2>();

                foreach (DataRow2 jf in llr)
                    lst.Add(jf);
                return lst;
            }

            return null;
        }

        public int GetRecordCount()
        {
            return this._rowCount;
        }

        /// <summary>
        /// Returns the stored results only when metaInfo is non-empty and the list has rows.
        /// Otherwise it returns a new empty list. At verbosity 5 or higher with a log file set, the
        /// last row is also logged as "name : value" pairs joined by " ; ".
        /// </summary>
        public ItemList<DataRow2> GetLastResults(String metaInfo)
        {
            ItemList<DataRow2> list = _results;
            if (!(StringUtil.IsNullOrEmpty(metaInfo) || list == null || list.Count() <= 0))
            {
                if (metaInfo == null || metaInfo.Equals("") || StringHelper.StartsWith(metaInfo, metaInfo))
                {
                    int iLogLevel = _conn.GetVerbosity();
                    String strLogFname = _conn.GetLogFile();
                    if (iLogLevel >= 5 && !StringUtil.IsNullOrEmpty(strLogFname))
                    {
                        try
                        {
                            String s = "";
                            DataRow2 wr = list.Get(list.Count() - 1);
                            String[] hdrs = wr.GetNames();
                            for (int i = 0; i < hdrs.Length; i++)
                            {
                                if (s.Length > 0)
                                    s += " ; ";
                                // Only the first value of each named field is logged.
                                s += hdrs[i] + " : " + wr.GetValueAt(hdrs[i], 0);
                            }

                            // Logged at level 5, and MirorelException failures while building or
                            // writing the line are ignored.
                            _conn.WriteLog("[LastResults] " + s + "\r\n", 5);
                        }
                        catch (MirorelException)
                        {
                        }
                    }

                    return list;
                }
            }

            return new ItemList<DataRow2>();
        }

        /// <summary>
        /// First phase of a query: records the statement table, parser and open result set.
        /// SetResult later records the outcome.
        /// </summary>
        public void SetStatement(SqlTable si, SqlParser sma, IResultSet rs)
        {
            this._statementTable = si;
            this._parser = sma;
            this._resultSet = rs;
        }

        /// <summary>
        /// Second phase: stores the result table, query name, rows and row count.
        /// </summary>
        public void SetResult(SqlTable out_st, String metaInfo, ItemList<DataRow2> results, int num_rows)
        {
            _table = out_st;
            _queryName = metaInfo;
            _results = results;
            this._rowCount = num_rows;
        }

        /// <summary>
        /// Closes any open result set, ignoring errors, and clears both phases. _table is not
        /// cleared, so GetCatalog, GetSchema and GetTableName still report the last result table.
        /// </summary>
        public void Reset()
        {
            if (_resultSet != null)
            {
                try
                {
                    _resultSet.Close();
                }
                catch (System.Exception)
                {
                }
            }

            this._statementTable = null;
            this._parser = null;
            this._resultSet = null;
            this._results = null;
            this._rowCount = -1;
            this._queryName = null;
        }
    }

    // Utility Class...
    internal class FileLogger
    {
        /// <summary>
        /// Fallback log path. WriteLog passes it on only when the logfile argument is null.
        /// </summary>
        public static string DefaultLogPath;
        /// <summary>
        /// Fallback root directory used when the caller passes a null root path.
        /// </summary>
        public static string DefaultLogDirectory;
        /// <summary>
        /// Level cap used when the caller passes -1 as its log level.
        /// </summary>
        public static int MaxLevel;
        /// <summary>
        /// Timestamp with milliseconds and UTC offset written at the start of every line.
        /// </summary>
        private const string DateFormat = "yyyy-MM-dd'T'HH:mm:ss.fffzzzz";
        /// <summary>
        /// Lock object that serialises file writes across all threads in the process.
        /// </summary>
        private static object syncRoot = new Object();

        /// <summary>
        /// Writes one tab-separated line (timestamp, severity, "[Connection: name]", message). It
        /// returns early when no log file is given or severity exceeds the cap. For example,
        /// severity 3 with logLevel 2 writes nothing, while logLevel -1 uses MaxLevel instead.
        /// </summary>
        internal static void WriteLog(string pName, string message,int severity,string logfile,string rootpath, int logLevel, string logFileMaxSize)
        {
            int maxLogLevel = logLevel != -1 ? logLevel : MaxLevel;

            // Short circuit if no logfile set.
            if (StringUtil.IsNullOrEmpty(logfile))
                return;

            // Short circuit if we do not want to log at this level.
            if ((severity > maxLogLevel))
                return;

            String timestamp = System.DateTime.Now.ToString(DateFormat);
            String message2 = StringUtil.Format("{0}\t{1}\t{2}\t{3}", new string[] { timestamp, ("" + severity), "[Connection: " + pName + "]", message });
            AppendLog(((logfile != null) ? logfile : DefaultLogPath), message2, ((rootpath != null) ? rootpath : DefaultLogDirectory), logFileMaxSize);
        }

        /// <summary>
        /// A rooted path is used as given, and a relative one is combined with rootpath. The file
        /// is rotated by size before the write, and MirorelException failures are ignored so
        /// logging never throws from here.
        /// </summary>
        private static void AppendLog(string logfile, string message, string rootpath, string logFileMaxSize)
        {
            String strLogfile = "";

            if (System.IO.Path.IsPathRooted(logfile))
            {
                strLogfile = logfile;
            }
            else
            {
                strLogfile = StringUtil.CombinePath(rootpath, logfile);
            }
            // Rotation runs outside the lock, so only the write itself is serialised.
            StringUtil.RotateLog(strLogfile, logFileMaxSize);
            try
            {
                lock (syncRoot)
                {
                    StringUtil.WriteToFile(message, strLogfile);
                }
            }
            catch (MirorelException)
            {
            }
        }
    }
}
