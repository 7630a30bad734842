/*
 * Maps the generic provider contract onto Oracle. Numeric types collapse to Number, strings become
 * VARCHAR2 or CLOB, booleans are stored as 0 or 1, and parameters use the :name form. Identifiers
 * are uppercased inside the default double quotes. BuildOracleSelect does paging by wrapping the
 * built statement in a rownum subquery, and upserts are emitted as MERGE statements.
 * GetDefaultProviderName reports the driver name passed to the constructor, and every instance
 * shares the static OracleDialect.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
    /// <summary>The Oracle client provider.</summary>
    internal class OracleProvider : ProviderBase
    {
        /// <summary>Oracle.DataAccess.Client</summary>
        public const string OracleDataAccessName = "Oracle.DataAccess.Client";

        /// <summary>System.Data.OracleClient</summary>
        public const string OracleClientName = "System.Data.OracleClient";

        /// <summary>
        /// Set once by the constructor and returned by GetDefaultProviderName. The parameterless
        /// constructor uses OracleDataAccessName.
        /// </summary>
        private string driverName;

        public OracleProvider(string name)
        {
            driverName = name;
        }

        public OracleProvider() : this(OracleDataAccessName)
        {
        }

        public override Dialect GetDialect()
        {
            return OracleDialect;
        }

        public override string GetDateTypeName()
        {
            return "DATE";
        }

        public override string DateTimeTypeName()
        {
            return "TIMESTAMP";
        }

        public override string TimeTypeName()
        {
            return "TIMESTAMP";
        }

        public override string DoubleTypeName()
        {
            return "Number";
        }

        /// <summary>
        /// GetMaxScale is not overridden, so the base returns this same 31 as the scale limit.
        /// Precision 40 with scale 35 becomes decimal(31, 31).
        /// </summary>
        protected internal override int GetMaxPrecision()
        {
            return 31;
        }

        public override string Int64TypeName()
        {
            return "Number";
        }

        public override string Int32TypeName()
        {
            return "Number";
        }

        public override string TinyIntTypeName()
        {
            return "Number";
        }

        public override string BooleanTypeName()
        {
            return "Number";
        }

        public override string MaxStringTypeName()
        {
            return "CLOB";
        }

        /// <summary>
        /// VARCHAR2 lengths are counted in characters. Non-key columns longer than 4000 become
        /// CLOB; keys stay VARCHAR2, capped at 4000.
        /// </summary>
        public override string GetStringTypeName(bool isKey, int length)
        {
            if (!isKey && length > 4000)
            {
                return "CLOB";
            }
            return "VARCHAR2(" + Math.Min(length, 4000) + " CHAR)";
        }

        public override string GetParameterFormat()
        {
            return ":{0}";
        }

        public override bool RequiresRowIdColumn()
        {
            return true;
        }

        public override bool SupportsAutoIncrement()
        {
            return false;
        }

        public override bool SupportsNationalStrings()
        {
            return false;
        }

        public override bool SupportsDuplicateKeyUpdate()
        {
            return false;
        }

        /// <summary>
        /// Paired with MapDbType below. A bool true becomes 1 and false becomes 0, matching the
        /// Int32 type the parameter is mapped to. Other values go to the base, which returns them
        /// unchanged. The check is on the value's runtime type, not on the type argument.
        /// </summary>
        public override object ConvertValue(object value, System.Data.DbType type)
        {
            if (value is bool)
            {
                return (bool)value ? 1 : 0;
            }
            return base.ConvertValue(value, type);
        }

        public override System.Data.DbType MapDbType(System.Data.DbType type)
        {
            if (type == System.Data.DbType.Boolean)
            {
                return System.Data.DbType.Int32;
            }
            return type;
        }

        /// <summary>
        /// Uses the parameterless constructor, so the copy reports OracleDataAccessName whatever
        /// driver name this instance was built with.
        /// </summary>
        protected internal override ProviderBase CreateInstance()
        {
            return new OracleProvider();
        }

        public override string BuildSelect(SqlParser parser)
        {
            return BuildOracleSelect(parser, GetRebuildOptions(), GetDialect());
        }

        /// <summary>
        /// Rename SQL is delegated to a static helper on SqliteDialect.
        /// </summary>
        public override string BuildRenameSql(string tableName, string newName)
        {
            return SqliteDialect.BuildRenameTableSql(tableName, newName);
        }

        public override bool SupportsTableRebuild()
        {
            return false;
        }

        /// <summary>Returns the data in the provided SqlParser object in the form of a SQL statement ready for execution. The SQL statement will use the required syntax for the specified SQL Dialect.</summary>
        /// <param name="parser">Object containing a compiled SQL statement.</param>
        /// <param name="options">Object containing SQL statement syntax options.</param>
        /// <param name="dialect">SQL Dialect to be used when formatting the statement.</param>
        /// <returns>A Oracle DML statement.</returns>
        internal static string BuildOracleSelect(SqlParser parser, RebuildOptions options, Dialect dialect)
        {
            // If the parsed statement is not a select, or neither limit nor offset is positive,
            // the method returns the plain built statement at its end.
            SqlQueryStatement _select = parser.GetSelect();
            SqlBuilder _sqlBuilder = SqlBuilder.CreateBuilder(dialect);
            _sqlBuilder.SetBuildOptions(options);
            if (_select != null)
            {
                // The inner statement is numbered with rownum as row_number, and {1} receives the
                // comparison on that column.
                string sql = "SELECT * FROM ( SELECT sql.*, rownum row_number FROM ({0}) sql ) WHERE row_number {1}";
                if (_select.GetLimit() > 0 && _select.GetOffset() > 0)
                {
                    // Both set: limit 10 with offset 20 yields row_number > 20 and row_number <=
                    // 30, which keeps rows 21 through 30.
                    string where = "> " + _select.GetOffset() + " and row_number <= " + (_select.GetLimit() + _select.GetOffset());
                    sql = StringUtil.Format(sql, new string[] { _sqlBuilder.Build(parser.GetStatement()), where });
                    return sql;
                }
                else if (_select.GetLimit() > 0 || _select.GetOffset() > 0)
                {
                    if (_select.GetOffset() > 0)
                    {
                        // Offset only: offset 20 yields row_number > 20, which keeps every row
                        // after the first 20.
                        string where = "> " + _select.GetOffset() + "";
                        sql = StringUtil.Format(sql, new string[] { _sqlBuilder.Build(parser.GetStatement()), where });
                        return sql;
                    }
                    else if (_select.GetLimit() > 0)
                    {
                        // Limit only: limit 10 yields row_number <= 10, and the formatted sql is
                        // returned after this branch.
                        string where = "<= " + _select.GetLimit() + "";
                        sql = StringUtil.Format(sql, new string[] { _sqlBuilder.Build(parser.GetStatement()), where });
                    }
                    return sql;
                }

            }
            return _sqlBuilder.Build(parser.GetStatement());
        }

        public override string GetDefaultProviderName()
        {
            return driverName;
        }

        /// <summary>
        /// lib collects the ON conditions for key columns, lib2 the UPDATE SET pairs for the other
        /// columns, lib3 the insert column list and lib4 the B. values. For columns ID and NAME
        /// with keyIndexes {0} the result is MERGE INTO T A USING S B ON (A."ID"=B."ID") WHEN
        /// MATCHED THEN UPDATE SET A."NAME"=B."NAME" WHEN NOT MATCHED THEN INSERT ("ID","NAME")
        /// VALUES (B."ID",B."NAME").
        /// </summary>
        public override string BuildMergeStatement(string target, string source, ItemList<string> columns, int[] keyIndexes)
        {
            TextBuilder lib = new TextBuilder();
            TextBuilder lib2 = new TextBuilder();
            TextBuilder lib3 = new TextBuilder();
            TextBuilder lib4 = new TextBuilder();
            for (int index = 0; index < columns.Size(); index++)
            {
                string column = columns.Get(index);
                if (lib3.Length > 0)
                {
                    lib3.Append(",");
                }
                lib3.Append(QuoteName(column));
                bool isKey = false;
                for (int k = 0; k < keyIndexes.Length; k++)
                {
                    if (keyIndexes[k] == index)
                    {
                        isKey = true;
                        if (lib.Length > 0)
                        {
                            lib.Append(" AND ");
                        }
                        lib.Append("A.").Append(QuoteName(column)).Append("=B.").Append(QuoteName(column));
                        // Stops at the first matching key index, so a repeated index adds its
                        // condition only once.
                        break;
                    }
                }
                if (!isKey)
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
            // When every column is a key, lib2 is empty and the WHEN MATCHED clause is left out,
            // so no empty SET list is produced.
            return "MERGE INTO " + target + " A USING " + source + " B ON (" + lib.ToString() + ")" + ((lib2.Length > 0) ? (" WHEN MATCHED THEN UPDATE SET " + lib2.ToString()) : "") + " WHEN NOT MATCHED THEN INSERT (" + lib3.ToString() + ") VALUES (" + lib4.ToString() + ")";
        }

        public override string GetVersion()
        {
            return "9.0.0";
        }

        /// <summary>
        /// Uppercases the name and wraps it with the inherited double-quote format, so my_col
        /// becomes "MY_COL". Null or empty names are passed to the format unchanged.
        /// </summary>
        public override string FormatQuoted(string name)
        {
            if (!StringUtil.IsNullOrEmpty(name))
            {
                name = StringUtil.ToUpperCase(name);
            }
            return string.Format(QuoteFormat(), name);
        }

        public override string GetAutoIncrementClause()
        {
            return " INTEGER Primary Key";
        }

        public static Dialect OracleDialect = new OracleDialect();
    }
}
