/*
 * Adapts a source result set to the column list of a parsed SQL statement. Each statement column
 * is read from a matching source column, computed by evaluating a formula against the source row,
 * or taken from a constant. The constructor builds the column mapping once from the source
 * metadata. Cursor moves are forwarded to the source while rowIndex tracks them, and reads are
 * refused until a Next has succeeded. Paging calls pass through when the source supports paging
 * and otherwise raise a not-supported error.
 */
namespace App.Messaging;

using System;
using System.Data;
using EvdeFen.Sql;

class PagedResultWrapper : ResultSetBase, IPageResult {

    /// <summary>
    /// Pairs a statement column's name with the zero-based index of its source column, or with -1
    /// when there is none and the value must come from a formula or constant.
    /// </summary>
    protected internal sealed class ColumnMapping
    {
        private readonly int columnIndex;
        private readonly string columnName;
        public ColumnMapping(int index, string name) {
            columnIndex = index;
            columnName = name;
        }
        public int GetColumnIndex() {
            return columnIndex;
        }
        public string GetColumnName() {
            return columnName;
        }
    }

    protected internal IResultSet wrappedResult;
    /// <summary>
    /// Moves in step with the source; -1 means no successful Next yet, which GetValueInternal
    /// rejects.
    /// </summary>
    protected internal int rowIndex = -1;
    protected internal PagedResultWrapper.ColumnMapping[] columnMappings;
    /// <summary>
    /// When true, plain columns are matched by their select alias instead of their column name.
    /// </summary>
    private bool useAliases;

    public PagedResultWrapper(IResultSet result, SqlStatement sqlStatement, ConnectionBase sqlConnection) : this(result, sqlStatement, sqlConnection, false)
    {
    }

    public PagedResultWrapper(IResultSet result, SqlStatement sqlStatement, ConnectionBase sqlConnection, bool useAliasNames) : base(sqlStatement, sqlConnection, null) {
        useAliases = useAliasNames;
        wrappedResult = result;
        BuildColumnMappings();
    }

    public override void AddNextPageWatcher(INextPageWatcher watcher)
    {
        wrappedResult.AddNextPageWatcher(watcher);
    }

    public override object GetValueByColumn(int column)
    {
        // Type -99 asks for the value in the type that the column's metadata reports, or the raw
        // value when there is no such metadata.
        return GetValueInternal(column, -99);
    }

    public override object GetValueWithScale(int column, int dataType)
    {
        return GetValueInternal(column, dataType);
    }

    public override bool Previous() {
        try {
            bool moved = wrappedResult.Previous();
            if (moved) {
                rowIndex--;
            }
            return moved;
        } catch (Exception ex) {
            // Every source failure is rethrown as MirorelException, so callers see one exception type.
            throw new MirorelException("WrapperResultSet", MailException.GetMessage(ex));
        }
    }

    public override bool Next() {
        try {
            bool moved = wrappedResult.Next();
            if (moved) {
                rowIndex++;
            }
            return moved;
        } catch (Exception ex) {
            throw new MirorelException("WrapperResultSet", MailException.GetMessage(ex));
        }
    }

    public override bool Absolute(int row) {
        try {
            bool moved = wrappedResult.Absolute(row);
            if (moved) {
                rowIndex = row;
            }
            return moved;
        } catch (Exception ex) {
            throw new MirorelException("WrapperResultSet", MailException.GetMessage(ex));
        }
    }

    public override void Close() {
        try {
            wrappedResult.Close();
        } catch (Exception ex) {
            throw new MirorelException("WrapperResultSet", MailException.GetMessage(ex));
        }
    }
 
    public override int CountRemaining() {
        // Returns the row counter itself, not a count of rows left.
        return rowIndex;
    }

    public override int GetRowsAffected()
    {
        if (wrappedResult != null) {
            return wrappedResult.GetRowsAffected();
        }
        return -1;
    }

    /// <summary>
    /// This and the paging calls below delegate when the source implements IPageResult and
    /// otherwise throw a not-supported error.
    /// </summary>
    public bool SetIndexWithinPage(int index) {
        if (wrappedResult is IPageResult) {
            return ((IPageResult)wrappedResult).SetIndexWithinPage(index);
        }
        throw new MirorelException("WrapperResultSet", ErrorFactory2.Format("The method \'{0}\' is not supported yet.", new object[]{"setIndexWithinPage"}));
    }

    public void SetCacheSize(int size)
    {
        if (wrappedResult is IPageResult) {
            ((IPageResult)wrappedResult).SetCacheSize(size);
            return;
        }
        throw new MirorelException("WrapperResultSet", ErrorFactory2.Format("The method \'{0}\' is not supported yet.", new object[]{"setCacheSize"}));
    }

    public int GetRowsInPage()
    {
        if (wrappedResult is IPageResult) {
            return ((IPageResult)wrappedResult).GetRowsInPage();
        }
        throw new MirorelException("WrapperResultSet", ErrorFactory2.Format("The method \'{0}\' is not supported yet.", new object[]{"getRowsInPage"}));
    }

    public int GetCacheSize()
    {
        if (wrappedResult is IPageResult) {
            return ((IPageResult)wrappedResult).GetCacheSize();
        }
        throw new MirorelException("WrapperResultSet", ErrorFactory2.Format("The method \'{0}\' is not supported yet.", new object[]{"getCacheSize"}));
    }

    public bool MoveToFirstPage()
    {
        if (wrappedResult is IPageResult) {
            return ((IPageResult)wrappedResult).MoveToFirstPage();
        }
        throw new MirorelException("WrapperResultSet", ErrorFactory2.Format("The method \'{0}\' is not supported yet.", new object[]{"moveToFirstPage"}));
    }

    public bool NextPage() {
        if (wrappedResult is IPageResult) {
            return ((IPageResult)wrappedResult).NextPage();
        }
        throw new MirorelException("WrapperResultSet", ErrorFactory2.Format("The method \'{0}\' is not supported yet.", new object[]{"nextPage"}));
    }

    public bool IsPagingSupport()
    {
        // Unlike the other paging calls, this one reports false instead of throwing when the
        // source cannot page.
        return wrappedResult is IPageResult && ((IPageResult)wrappedResult).IsPagingSupport();
    }

    private object GetValueInternal(int column, int dataType) {
        if (rowIndex == -1) {
            throw new MirorelException("WrapperResultSet", ErrorFactory2.Format("You must iterate through the result set and check for the next row before reading from it.", new object[]{}));
        }
        // The column index selects from both the statement's column list and columnMappings. A
        // column without metadata, or a missing source, reads as null.
        SqlColumnMeta meta = statement.GetColumns().Get(column).GetMetadata();
        if (meta == null || wrappedResult == null || rowIndex == -1) {
            return null;
        }
        // A mapped index reads straight from the source. Unmapped columns go to the formula branch
        // and then the constant branch, and a column that matches none of them reads as null.
        int sourceIndex = columnMappings[column].GetColumnIndex();
        object value = null;
        if (sourceIndex > -1) {
            try {
                // With no requested type, the source is asked for the column's metadata type, so
                // values arrive typed as the statement declares them.
                if (dataType == -99) {
                    ColumnInfo sourceInfo = meta.GetInfo();
                    if (sourceInfo != null) {
                        value = wrappedResult.GetValue(sourceIndex, sourceInfo.GetDataType());
                    } else {
                        value = wrappedResult.GetValue(sourceIndex);
                    }
                } else {
                    value = wrappedResult.GetValue(sourceIndex, dataType);
                }
            } catch (Exception ex) {
                throw new MirorelException("WrapperResultSet", MailException.GetMessage(ex));
            }
        } else if (meta.Formula != null && meta.EvaluateFormula) {
            IFunction function;
            int returnType;
            // The target type defaults to the metadata type. returnType records what the formula
            // yields: the function's declared return type, replaced by the metadata type for a
            // deterministic SqlFunctionBase, or 16 when there is no function object.
            if (dataType == -99) {
                ColumnInfo formulaInfo = meta.GetInfo();
                if (formulaInfo != null) {
                    dataType = formulaInfo.GetDataType();
                }
            }
            function = meta.Formula.GetFunction();
            if (function != null) {
                returnType = function.GetReturnDataType();
                if (function is SqlFunctionBase && ((SqlFunctionBase)function).IsDeterministic()) {
                    ColumnInfo functionInfo = meta.GetInfo();
                    if (functionInfo != null) {
                        returnType = functionInfo.GetDataType();
                    }
                }
            } else {
                returnType = 16;
            }
            try {
                // The formula reads its inputs from the source's current row.
                object evaluated = meta.Formula.Evaluate(wrappedResult);
                value = evaluated;
            } catch (Exception ex) {
                throw new MirorelException("WrapperResultSet", MailException.GetMessage(ex));
            }
            try {
                ColumnInfo resultInfo = meta.GetInfo();
                // Conversion runs only when a target type is known and differs from the formula's
                // type: the value is formatted to a string and then parsed at the metadata scale.
                // Example: a formula typed 8 read as type 16 is converted, while read as 8 it is
                // returned as evaluated.
                if (dataType != -99 && dataType != returnType) {
                    int scale = resultInfo.GetScale();
                    value = ValueConverter.Instance.FormatValue(value);
                    value = ValueConverter.Instance.ConvertValue((string)value, dataType, scale);
                }
            } catch (Exception convertError) {
                // For type codes that IsIgnoredType accepts, a failed conversion is logged through
                // the connection, when there is one, and the column reads as null. Other failures
                // propagate unchanged.
                if (IsIgnoredType(dataType)) {
                    if (connection != null) {
                        connection.WriteLog(MailException.GetMessage(convertError), 0);
                    }
                    return null;
                }
                throw convertError;
            }
        } else if (meta.SqlConstant != null && meta.EvaluateConstant) {
            // A NULL constant reads as null whatever type is requested; without column info, a
            // constant is returned as its string form.
            if (meta.SqlConstant.GetValueType() == SqlValueType.NULL) {
                value = null;
            } else {
                value = meta.SqlConstant.GetValueAsString(null);
                ColumnInfo constantInfo = meta.GetInfo();
                // A constant with column info is converted, even without a requested type, using the
                // column's metadata type.
                if (constantInfo != null) {
                    if (dataType == -99) {
                        dataType = constantInfo.GetDataType();
                    }
                    int constantScale = constantInfo.GetScale();
                    value = converter.ConvertValue((string)value, dataType, constantScale);
                }
            }
        }
        return value;
    }

    public override int GetFetchOffset()
    {
        // Only a PagedResultSet source exposes a fetch offset; any other source gives -1.
        if (wrappedResult is PagedResultSet) {
            return ((PagedResultSet)wrappedResult).GetFetchOffset();
        }
        return -1;
    }

    public override ResultSetBase CloneResult() {
        return null;
    }

    /// <summary>
    /// Builds a lowercase lookup of source column positions, keyed by alias or by name when there
    /// is no alias. In a join the key is prefixed with the source's table alias, or with the
    /// statement's main table alias when the source gives none. The first source column wins on a
    /// duplicate key, and each statement column is then mapped to a position or to -1.
    /// </summary>
    protected internal virtual void BuildColumnMappings() {
        PropertyMap positions = null;
        bool isJoin = statement.IsJoinQuery();
        SqlTable mainTable;
        if (wrappedResult != null) {
            try {
                ColumnInfo[] sourceColumns = wrappedResult.GetMetadata();
                if (sourceColumns != null && sourceColumns.Length != 0) {
                    positions = new PropertyMap();
                    int position = 0;
                    foreach (ColumnInfo sourceColumn in sourceColumns) {
                        // Example: a source column ID with no alias and table alias O gives the
                        // key o.id in a join, and just id outside one.
                        string columnKey = sourceColumn.GetColumnAlias() != null ? sourceColumn.GetColumnAlias().ToLower() : sourceColumn.GetColumnName().ToLower();
                        if (isJoin) {
                            string tableAlias = sourceColumn.GetTableAlias();
                            string qualifiedKey;
                            if (StringUtil.IsNullOrEmpty(tableAlias)) {
                                SqlTable statementTable = statement.GetTable();
                                tableAlias = statementTable != null ? statementTable.GetAlias() : null;
                            }
                            if (StringUtil.IsNullOrEmpty(tableAlias)) {
                                qualifiedKey = columnKey;
                            } else {
                                qualifiedKey = tableAlias.ToLower() + "." + columnKey;
                            }
                            if (!positions.ContainsKey(qualifiedKey)) {
                                positions.Put(qualifiedKey, position);
                            }
                        } else if (!positions.ContainsKey(columnKey)) {
                            positions.Put(columnKey, position);
                        }
                        position++;
                    }
                }
            } catch (Exception ex) {
                throw new MirorelException("WrapperResultSet", MailException.GetMessage(ex));
            }
        }
        mainTable = statement.GetTable();
        columnMappings = new ColumnMapping[statement.GetColumns().Size()];
        for (int index = 0; index < statement.GetColumns().Size(); index++) {
            object found = null;
            SqlColumn column = statement.GetColumns().Get(index);
            SqlColumnMeta meta = column.GetMetadata();
            string columnName = column.GetColumnName();
            int sourceIndex;
            if (positions != null) {
                if (column is SqlGeneralColumn) {
                    // Plain columns whose formula is to be evaluated stay unmapped, so reading
                    // them evaluates the formula instead.
                    if (meta != null && meta.EvaluateFormula && meta.Formula != null) {
                        found = null;
                    } else {
                        // With useAliases the lookup uses the select alias when one exists, which
                        // must then match the alias the source reports.
                        string lookupName = useAliases && column.GetAlias() != null ? column.GetAlias() : column.GetColumnName();
                        // In a join the lookup name is prefixed with the column's table alias, or
                        // with the main table's alias when the column has no table, so it matches
                        // the qualified keys built above.
                        if (isJoin) {
                            SqlTable columnTable = column.GetTable();
                            if (columnTable == null) {
                                columnTable = mainTable;
                            }
                            if (columnTable != null) {
                                string columnTableAlias = columnTable.GetAlias();
                                if (!StringUtil.IsNullOrEmpty(columnTableAlias)) {
                                    lookupName = columnTableAlias.ToLower() + "." + lookupName;
                                }
                            }
                        }
                        if (lookupName != null) {
                            found = positions.Get(lookupName.ToLower());
                        }
                    }
                } else if (column is SqlConstantColumn) {
                    // Constants and subqueries match only by their unqualified alias. Formula
                    // columns that are not evaluated here match by alias, qualified with the main
                    // table's alias in a join.
                    string constantAlias = column.GetAlias();
                    if (constantAlias != null) {
                        found = positions.Get(constantAlias.ToLower());
                    }
                } else if (column is SqlFormulaColumn) {
                    if (meta != null && meta.Formula != null && meta.EvaluateFormula) {
                        found = null;
                    } else {
                        string formulaAlias = column.GetAlias();
                        if (isJoin && mainTable != null) {
                            string mainAlias = mainTable.GetAlias();
                            if (!StringUtil.IsNullOrEmpty(mainAlias)) {
                                formulaAlias = mainAlias.ToLower() + "." + formulaAlias;
                            }
                        }
                        found = positions.Get(formulaAlias.ToLower());
                    }
                } else if (column is SqlSubQueryColumn) {
                    string subQueryAlias = column.GetAlias();
                    found = positions.Get(subQueryAlias.ToLower());
                }
            }
            // Anything not found, including every column when the source had no metadata, maps to
            // -1.
            sourceIndex = -1;
            if (found != null) {
                sourceIndex = (int)found;
            }
            columnMappings[index] = new ColumnMapping(sourceIndex, columnName);
        }
    }
}
