/*
 * Adapts the provider contract to SQL Server: nvarchar strings, bracket quoting, booleans sent as
 * 0 or 1, a date-range check on DateTime values, sp_rename and MERGE upserts. BuildSelect first
 * normalizes a parsed select and runs SearchRewriteModifier over it. BuildSql then emits either
 * the plain statement or, when both limit and offset are set, a ROW_NUMBER() paging wrapper. The
 * modifier turns search(...) calls into CONTAINS predicates and reorders charindex arguments.
 * JtdsProvider reuses all of this under another driver name.
 */
using System;
using System.Data;
using EvdeFen.Sql;

namespace App.Messaging
{
    /// <summary>System.Data.SqlClient client provider.</summary>
    internal class SqlServerProvider : ProviderBase
    {
        /// <summary>System.Data.SqlClient</summary>
        public const string SqlClientDriverName = "System.Data.SqlClient";

        public SqlServerProvider()
        {
        }

        public override Dialect GetDialect()
        {
            return dialect;
        }

        public override string GetDateTypeName()
        {
            return "date";
        }

        public override string DateTimeTypeName()
        {
            return "datetime";
        }

        public override string DoubleTypeName()
        {
            return "float";
        }

        public override string Int64TypeName()
        {
            return "bigint";
        }

        /// <summary>
        /// GetMaxScale is not overridden, so scale is also limited to 38.
        /// </summary>
        protected internal override int GetMaxPrecision()
        {
            return 38;
        }

        public override string TimeTypeName()
        {
            return "time";
        }

        public override string Int32TypeName()
        {
            return "int";
        }

        public override string TinyIntTypeName()
        {
            return "tinyint";
        }

        public override string BooleanTypeName()
        {
            return "bit";
        }

        public override string MaxStringTypeName()
        {
            return "nvarchar(max)";
        }

        /// <summary>
        /// Keys stay length-bounded, capped at 4000, so the column can be indexed. Other columns
        /// longer than 4000 become nvarchar(max).
        /// </summary>
        public override string GetStringTypeName(bool isKey, int length)
        {
            // A key of length 6000 becomes nvarchar(4000), a non-key of length 6000 becomes
            // nvarchar(max), and length 100 stays nvarchar(100) either way.
            if (!isKey && length > 4000)
            {
                return "nvarchar(max)";
            }
            return "nvarchar(" + Math.Min(length, 4000) + ")";
        }

        public override string GetAutoIncrementClause()
        {
            return " INT IDENTITY(1,1) Primary Key ";
        }

        public override string GetDefaultProviderName()
        {
            return SqlClientDriverName;
        }

        public override bool SupportsAutoIncrement()
        {
            return false;
        }

        public override bool SupportsNationalStrings()
        {
            return true;
        }

        public override bool SupportsDuplicateKeyUpdate()
        {
            return false;
        }

        public override string QuoteFormat()
        {
            return "[{0}]";
        }

        protected internal override ProviderBase CreateInstance()
        {
            return new SqlServerProvider();
        }

        /// <summary>
        /// Paired with ConvertValue, which turns a bool into 1 or 0 for the Int32 parameter type
        /// given here.
        /// </summary>
        public override DbType MapDbType(DbType type)
        {
            if (type == DbType.Boolean)
            {
                return DbType.Int32;
            }
            return type;
        }

        /// <summary>
        /// For a Boolean type, a bool value becomes 1 or 0 and a value of any other runtime type
        /// passes through. For the Date, DateTime and DateTimeOffset types, a DateTime outside
        /// MinDateTime to MaxDateTime becomes null when NullOnOverflow is set, and otherwise the
        /// error built by ErrorFactory2 is thrown. The bounds themselves are accepted. Values of
        /// other types pass through unchanged.
        /// </summary>
        public override object ConvertValue(object value, DbType type)
        {
            object result = value;
            if (type != DbType.Boolean)
            {
                if ((type == DbType.Date || type == DbType.DateTime || type == DbType.DateTimeOffset) && value is DateTime)
                {
                    DateTime date = (DateTime)value;
                    if (date > MaxDateTime || date < MinDateTime)
                    {
                        if (GetNullOnOverflow())
                        {
                            return null;
                        }
                        throw ErrorFactory2.Create("SqlException", "Value [{0}] does not fall within the expected range,", new object[] { value.ToString() });
                    }
                }
            }
            else if (value is bool)
            {
                result = (bool)value ? 1 : 0;
            }
            return result;
        }

        /// <summary>
        /// Produces sp_rename old,new with the names inserted as given, so callers supply any
        /// quoting.
        /// </summary>
        public override string BuildRenameSql(string tableName, string newName)
        {
            TextBuilder lib = new TextBuilder();
            lib.Append("sp_rename ");
            lib.Append(tableName);
            lib.Append(",");
            lib.Append(newName);
            return lib.ToString();
        }

        /// <summary>
        /// Only select statements are normalized and rewritten. Normalization with PredictTrue runs
        /// before the modifier, both act on parser, and BuildSql then builds parser's statement.
        /// </summary>
        public override string BuildSelect(SqlParser parser)
        {
            if (parser.GetStatement() != null && parser.GetStatement() is SqlSelectStatement)
            {
                NormalizationOptionBuilder options = new NormalizationOptionBuilder();
                options.Config(NormalizationOptions.PredictTrue, true);
                parser.Normalize(options.Build(), null);
                SearchRewriteModifier modifier = new SearchRewriteModifier(this);
                modifier.Modify(parser);
            }
            return BuildSql(parser, GetRebuildOptions(), GetDialect());
        }

        internal static string BuildSql(SqlParser parser, RebuildOptions options, Dialect dialect)
        {
            SqlQueryStatement select = parser.GetSelect();
            SqlBuilder sqlBuilder = SqlBuilder.CreateBuilder(dialect);
            sqlBuilder.SetBuildOptions(options);
            // The wrapper is used only when both limit and offset are positive. A limit alone, an
            // offset alone or a non-select goes through the normal builder.
            if (select == null || select.GetLimit() <= 0 || select.GetOffset() <= 0)
            {
                return sqlBuilder.Build(parser.GetStatement());
            }
            // ROW_NUMBER() needs an ORDER BY to number rows, so a paged select without one is
            // rejected with an error instead of producing SQL.
            if (select.GetOrderBy().Size() <= 0)
            {
                throw ErrorMessages3.CreateException(0x193);
            }
            int offset = select.GetOffset();
            int limit = select.GetLimit();
            SqlExpression limitExpr = new SqlValueExpression(SqlValueType.NUMBER, (select.GetLimit() + offset) + "");
            select.SetLimitExpr(limitExpr);
            SqlExpression expr2 = new SqlValueExpression(SqlValueType.NUMBER, limit + "");
            select.SetLimitExpr(expr2);
            // The criteria text, when non-empty, becomes the inner WHERE clause.
            string str = "";
            if (!StringUtil.IsNullOrEmpty(sqlBuilder.BuildCriteria(select.GetCriteria())))
            {
                str = " WHERE " + sqlBuilder.BuildCriteria(select.GetCriteria());
            }
            // The inner query carries only the columns, the table's full name and the criteria.
            // Offset 20 with limit 10 gives RowNum >= 21 AND RowNum < 31, which keeps rows 21
            // through 30, ordered by RowNum.
            string str2 = "SELECT * FROM (SELECT ROW_NUMBER() OVER (" + BuildOrderBy(select, options) + ") AS RowNum, " + sqlBuilder.BuildColumns(select.GetColumns()) + " FROM " + select.GetTable().GetFullName() + str + ") AS RowConstrainedResult WHERE RowNum >= " + (offset + 1) + " AND RowNum < " + ((limit + offset) + 1) + " ORDER BY RowNum";
            return str2;
        }

        /// <summary>
        /// Column a ascending and column b descending give "ORDER BY a ASC ,b DESC ", with each
        /// name quoted by options.QuoteIdentifier. Any order other than Asc is written as DESC.
        /// </summary>
        private static string BuildOrderBy(SqlQueryStatement select, RebuildOptions options)
        {
            string str = "ORDER BY ";
            int num = 0;
            while (num < select.GetOrderBy().Size())
            {
                string str2 = ",";
                SqlOrderSpec spec = select.GetOrderBy().Get(num);
                string str3 = options.QuoteIdentifier(spec.GetResolvedColumnName());
                bool flag = spec.GetOrder() == SortOrder.Asc;
                if (num == 0)
                {
                    str2 = "";
                }
                str = str + str2 + str3 + (flag ? " ASC " : " DESC ");
                num++;
            }
            return str;
        }

        /// <summary>
        /// Uses the same four lists as the Oracle form: ON conditions for key columns, UPDATE SET
        /// pairs for the other columns, and the insert column and B. value lists. Here the
        /// statement reads MERGE target AS A USING source AS B and ends with the semicolon that
        /// T-SQL requires after MERGE. For columns id and name with keyIndexes {0} it contains ON
        /// (A.[id]=B.[id]) WHEN MATCHED THEN UPDATE SET A.[name]=B.[name].
        /// </summary>
        public override string BuildMergeStatement(string target, string source, ItemList<string> columns, int[] keyIndexes)
        {
            TextBuilder lib = new TextBuilder();
            TextBuilder lib2 = new TextBuilder();
            TextBuilder lib3 = new TextBuilder();
            TextBuilder lib4 = new TextBuilder();
            for (int i = 0; i < columns.Size(); i++)
            {
                string column = columns.Get(i);
                if (lib3.Length > 0)
                {
                    lib3.Append(",");
                }
                lib3.Append(QuoteName(column));
                bool flag = false;
                // The key scan has no break, so an index repeated in keyIndexes adds its ON
                // condition more than once.
                for (int j = 0; j < keyIndexes.Length; j++)
                {
                    if (keyIndexes[j] == i)
                    {
                        flag = true;
                        if (lib.Length > 0)
                        {
                            lib.Append(" AND ");
                        }
                        lib.Append("A.").Append(QuoteName(column)).Append("=B.").Append(QuoteName(column));
                    }
                }
                if (!flag)
                {
                    if (lib2.Length > 0)
                    {
                        lib2.Append(",");
                    }
                    lib2.Append("A.").Append(QuoteName(column)).Append("=B.").Append(QuoteName(column));
                }
                if (lib4.Length > 0)
                {
                    lib4.Append(",");
                }
                lib4.Append("B.").Append(QuoteName(column));
            }
            // When every column is a key, the WHEN MATCHED clause is omitted, so no empty SET list
            // is produced.
            return "MERGE " + target + " AS A USING " + source + " AS B ON (" + lib.ToString() + ")" + ((lib2.Length > 0) ? (" WHEN MATCHED THEN UPDATE SET " + lib2.ToString()) : "") + " WHEN NOT MATCHED THEN INSERT (" + lib3.ToString() + ") VALUES (" + lib4.ToString() + ");";
        }

        public override string GetVersion()
        {
            return "10.0.0";
        }

        /// <summary>
        /// Closing brackets are doubled before wrapping, so a]b becomes [a]]b].
        /// </summary>
        public override string FormatQuoted(string name)
        {
            if (!StringUtil.IsNullOrEmpty(name) && name.IndexOf(']') != -1)
            {
                name = StringUtil.Replace(name, "]", "]]");
            }
            return string.Format(QuoteFormat(), name);
        }

        private static Dialect dialect = new SqlServerDialect();

        private static DateTimeFormatter dateFormatter = new DateTimeFormatter("yyyy/MM/dd HH:mm:ss");

        /// <summary>
        /// Upper bound of the range ConvertValue accepts for DateTime values. The field is public
        /// and static, so a change here affects every SqlServerProvider.
        /// </summary>
        public static DateTime MaxDateTime = new DateTime(0x270f, 12, 0x1f, 0x17, 0x3b, 0x3b, 0);

        /// <summary>
        /// Lower bound of the same range that ConvertValue checks.
        /// </summary>
        public static DateTime MinDateTime = new DateTime(0x6c9, 1, 1, 0, 0, 0, 0);

        /// <summary>
        /// Tree visitor that BuildSelect runs on select statements. It holds the provider so that
        /// literal rewriting can use that provider's MapDbType and ConvertValue.
        /// </summary>
        internal sealed class SearchRewriteModifier : SqlModifier
        {
            public SearchRewriteModifier(ProviderBase owner)
            {
                provider = owner;
            }

            /// <summary>
            /// For a formula named charindex, compared without regard to case, the first two
            /// arguments are swapped in the existing parameter collection. They are returned in a
            /// new column with the same name and alias, so charindex(a, b) becomes charindex(b, a).
            /// Every other column is returned unchanged.
            /// </summary>
            protected override SqlColumn Visit(SqlColumn column)
            {
                if (column is SqlFormulaColumn)
                {
                    SqlFormulaColumn formula = (SqlFormulaColumn)column;
                    if (StringUtil.EqualsIgnoreCase(formula.GetColumnName(), "charindex"))
                    {
                        SqlCollection<SqlExpression> parameters = formula.GetParameters();
                        SqlExpression expression = parameters.Get(0);
                        SqlExpression expression2 = parameters.Get(1);
                        parameters.Set(0, expression2);
                        parameters.Set(1, expression);
                        return new SqlFormulaColumn(formula.GetColumnName(), formula.GetAlias(), parameters);
                    }
                }
                return column;
            }

            /// <summary>
            /// When RewriteCriteria returns a different node, that node is returned as it is, and
            /// base.Visit does not descend into it. Unchanged criteria and other conditions get the
            /// normal traversal.
            /// </summary>
            protected override SqlConditionNode Visit(SqlConditionNode condition)
            {
                SqlConditionNode node = null;
                if (condition is SqlCriteria)
                {
                    node = RewriteCriteria((SqlCriteria)condition);
                }
                if ((node != null) && (node != condition))
                {
                    return node;
                }
                return base.Visit(condition);
            }

            /// <summary>
            /// Only constant, non-parameter values are considered. The value is rewritten when the
            /// provider maps its type to the type for code 11 and its own type code is 3. It is
            /// then read as a bool, passed through ConvertValue with its original type, and
            /// replaced by a new literal typed with the mapped DbType. Everything else gets the
            /// normal traversal.
            /// </summary>
            protected override SqlExpression Visit(SqlExpression expressionNode)
            {
                if (expressionNode is SqlValueExpression)
                {
                    SqlValueExpression expression = (SqlValueExpression)expressionNode;
                    if (expression.IsEvaluatable() && !expression.IsParameter())
                    {
                        object boolValue = null;
                        SqlValue value = expression.Evaluate();
                        DbType dbType = provider.MapDbType(ProviderHelper.ToDbTypeFromCode(value.GetDataType()));
                        if ((dbType == ProviderHelper.ToDbTypeFromCode(11)) && (value.GetDataType() == 3))
                        {
                            boolValue = value.GetValueAsBool(false);
                            object converted = provider.ConvertValue(boolValue, ProviderHelper.ToDbTypeFromCode(value.GetDataType()));
                            return new SqlValueExpression(new SqlValue((int)dbType, converted, null));
                        }
                    }
                }
                return base.Visit(expressionNode);
            }

            /// <summary>
            /// A formula named search, compared without regard to case, becomes CONTAINS with
            /// grouped parameters, keeping its alias if it has one and its OVER clause. Any other
            /// formula gives null, which callers read as not rewritten.
            /// </summary>
            private SqlFormulaColumn RewriteSearch(SqlFormulaColumn formula)
            {
                if (StringUtil.EqualsIgnoreCase(formula.GetColumnName(), "search"))
                {
                    if (formula.HasAlias())
                    {
                        return new SqlFormulaColumn("CONTAINS", formula.GetAlias(), GroupSearchParameters(formula.GetParameters()), formula.GetOverClause());
                    }
                    return new SqlFormulaColumn("CONTAINS", GroupSearchParameters(formula.GetParameters()), formula.GetOverClause());
                }
                return null;
            }

            /// <summary>
            /// With more than two parameters, all but the last are packed into one expression list,
            /// so (a, b, c, 'term') becomes ((a, b, c), 'term'). A null collection or one with two
            /// or fewer parameters is returned as it is.
            /// </summary>
            private SqlCollection<SqlExpression> GroupSearchParameters(SqlCollection<SqlExpression> parameters)
            {
                if ((parameters != null) && (parameters.Size() > 2))
                {
                    int num = parameters.Size();
                    SqlExpression[] expressionArray = new SqlExpression[num - 1];
                    for (int i = 0; i < (num - 1); i++)
                    {
                        expressionArray[i] = parameters.Get(i);
                    }
                    return new SqlCollection<SqlExpression> { new SqlExpressionList(expressionArray), parameters.Get(num - 1) };
                }
                return parameters;
            }

            /// <summary>
            /// flag marks a rewritten right side, flag2 a rewritten left side, and flag3 a
            /// comparison against a false boolean literal. When a search call is compared with a
            /// boolean literal, the operator becomes PREDICT TRUE, and a false literal wraps the
            /// result in NOT. So search(col, 'x') = false turns into NOT of the CONTAINS criterion.
            /// With no search call the original criterion is returned, which the caller treats as
            /// unchanged.
            /// </summary>
            private SqlConditionNode RewriteCriteria(SqlCriteria original)
            {
                SqlCriteria criteria = original;
                SqlExpression right = original.GetRight();
                SqlExpression left = original.GetLeft();
                bool flag = false;
                bool flag2 = false;
                bool flag3 = false;
                string customOp = criteria.GetCustomOp();
                if (right is SqlFormulaColumn)
                {
                    right = RewriteSearch((SqlFormulaColumn)right);
                    flag = right != null;
                    if (flag && (left is SqlValueExpression))
                    {
                        SqlValue value2 = left.Evaluate();
                        if (value2.GetValueType() == SqlValueType.BOOLEAN)
                        {
                            customOp = "PREDICT TRUE";
                            flag3 = !value2.GetValueAsBool(false);
                        }
                    }
                }
                // If both sides are rewritten, the left-side check runs last, and its literal
                // decides customOp and flag3.
                if (left is SqlFormulaColumn)
                {
                    left = RewriteSearch((SqlFormulaColumn)left);
                    flag2 = left != null;
                    if (flag2 && (right is SqlValueExpression))
                    {
                        SqlValue value3 = right.Evaluate();
                        if (value3.GetValueType() == SqlValueType.BOOLEAN)
                        {
                            customOp = "PREDICT TRUE";
                            flag3 = !value3.GetValueAsBool(false);
                        }
                    }
                }
                SqlConditionNode node3 = null;
                if (flag && flag2)
                {
                    node3 = new SqlCriteria(left, criteria.GetOperator(), customOp, right, criteria.GetEscape());
                }
                else if (flag)
                {
                    // Only the rewritten side is replaced, and the other side keeps its original
                    // expression.
                    node3 = new SqlCriteria(criteria.GetLeft(), criteria.GetOperator(), customOp, right, criteria.GetEscape());
                }
                else if (flag2)
                {
                    node3 = new SqlCriteria(left, criteria.GetOperator(), customOp, criteria.GetRight(), criteria.GetEscape());
                }
                if (flag3 && (node3 != null))
                {
                    return new SqlConditionNot(node3);
                }
                if (flag3)
                {
                    return new SqlConditionNot(original);
                }
                if (node3 != null)
                {
                    return node3;
                }
                return original;
            }

            private ProviderBase provider;
        }
    }

    /// <summary>
    /// SQL Server provider that reports the jTDS driver name. The constructor also sets that name
    /// as the provider name, so GetProviderName returns it without falling back to the default.
    /// </summary>
    internal sealed class JtdsProvider : SqlServerProvider
    {
        public const string JtdsDriverName = "net.sourceforge.jtds.jdbc.Driver";

        public JtdsProvider()
        {
            SetProviderName(JtdsProvider.JtdsDriverName);
        }

        public override string GetDefaultProviderName()
        {
            return JtdsProvider.JtdsDriverName;
        }

        protected internal override ProviderBase CreateInstance()
        {
            return new JtdsProvider();
        }
    }
}
