/*
 * Turns incoming TDS request parameters into result objects for two kinds of request.
 * BuildTableListResult gathers the data source's tables and views and builds column metadata rows
 * for each one under a fixed result column layout. ExecuteSqlQuery parses SQL text and, when it
 * yields a statement, rebuilds it through a SqlBuilder chosen from the configured dialect. It then
 * binds the remaining parameters by name and runs the query. Both methods rethrow any failure as a
 * TDSProtocolException with code 20.
 */
namespace DataAccess
{
    using System;
    using MelmeTro;
    using MelmeTro.core;
    using MelmeTro.core.j2cs;
    using EvdeFen.Sql;
    using TDS.Core;

    internal sealed partial class MetadataBuilder
    {
        /// <summary>
        /// Parameters are matched by name, ignoring case; an unnamed parameter counts only at
        /// position 0 (the schema value) or position 1 (the second value). For example, unnamed
        /// values ("dbo", "x") set type to "dbo" and query to "x".
        /// </summary>
        public static ITDSResult BuildTableListResult(DaemonDataSource rssCon, TDS_COLLATION collate, TDS_ParameterData[] p, SqlTable table)
        {
            object columns = ColumnCatalog.BuildResultColumns(ColumnCatalog.ColumnSetNine, null);
            object result;

            JavaVector v = new JavaVector();
            object type = null;
            object query = null;
            int i = 0;
            // Every parameter is visited, so a later match for the same key overwrites an earlier
            // one.
            while (i < p.Length)
            {
                object obj = p[i].ParamName;
                if (!Utilities.IsNullOrEmpty(obj as string))
                {
                    if (Converter.GetEqualsIgnoreCase((string)obj, ConfigText42))
                    {
                        type = (string)p[i].Value;
                    }
                    else if (Converter.GetEqualsIgnoreCase((string)obj, ColumnNameKeyB))
                    {
                        query = (string)p[i].Value;
                    }
                }
                else if (i == 0)
                {
                    type = (string)p[i].Value;
                }
                else if (i == 1)
                {
                    query = (string)p[i].Value;
                }
                i++;
            }
            try
            {
                // Tables are added before views, so all table rows come ahead of the view rows in
                // the result.
                TableCollection tc = new TableCollection();
                tc.Add(new TableCollection(rssCon.GetTables(null, null)));
                tc.Add(new TableCollection(rssCon.GetViews(null, null)));
                for (i = 0; i < tc.GetCount(); i++)
                {
                    string tableName = tc.GetItem(i).GetTableName();
                    // A supplied schema value replaces each item's own schema; only when it is
                    // null or empty is the item's schema used.
                    object schemaName = type as string;
                    if (Utilities.IsNullOrEmpty(schemaName as string))
                    {
                        schemaName = tc.GetItem(i).GetSchemaName();
                    }
                    // The catalog always comes from the table argument, not from the listed item.
                    v.AddAll(BuildColumnMetadata(tableName, table.GetCatalog(), schemaName as string, rssCon, collate));
                }
            }
            catch (Exception exception)
            {
                // Failures from listing or from building metadata all surface as the same protocol
                // error.
                throw new TDSProtocolException(20, ProtocolException.FormatException(exception));
            }
            result = new TdsResultSet(columns as JavaVector, v);
            return (ITDSResult) result;
        }

        /// <summary>
        /// p[0] holds the SQL text, and binding starts at p[2]. A null or empty p returns an empty
        /// result set without touching the data source.
        /// </summary>
        public static ITDSResult ExecuteSqlQuery(DaemonDataSource rssCon, TDS_ParameterData[] p, long _start)
        {
            EvdeFen.Sql.SqlParser sqlParser;
            object result;
            if (p == null || p.Length < 1)
            {
                result = new TdsResultSet(new JavaVector(), new JavaVector());
                return (ITDSResult)result;
            }

            try
            {
                String sql = (String)p[0].Value;
                sqlParser = SqlParser.Parse(sql, new TermReaderDialect());

                object x = sqlParser.GetStatement();
                SqlBuilder sqlBuilder;
                // When the first parse yields no statement, the original parser is kept and
                // executed unchanged.
                if (x != null)
                {
                    sqlBuilder = null;
                    // x is reused to hold the configured dialect, which may be a Dialect object or
                    // a string name. When nothing is configured, the default builder is used.
                    x = MelmeTro.core.ProviderOptions.Configurations.GetConfigAsObject(DbOptions.Dialect);
                    if (x != null)
                    {
                        if (x is EvdeFen.Sql.Dialect)
                        {
                            sqlBuilder = SqlBuilder.CreateBuilder((EvdeFen.Sql.Dialect)x);
                        }
                        else
                        {
                            sqlBuilder = SqlBuilder.CreateBuilder((string)x);
                        }
                    }
                    else
                    {
                        sqlBuilder = SqlBuilder.CreateBuilder();
                    }

                    // The rebuilt SQL is parsed again with the Dialect object when there is one. A
                    // dialect given only by name is parsed with the default rules.
                    sql = sqlBuilder.Build(sqlParser.GetStatement());
                    if (x is EvdeFen.Sql.Dialect)
                    {
                        sqlParser = SqlParser.Parse(sql, (EvdeFen.Sql.Dialect)x);
                    }
                    else
                    {
                        sqlParser = SqlParser.Parse(sql);
                    }
                }

                QueryParameterCollection param2 = new QueryParameterCollection();
                int i;
                if (p.Length >= 2)
                {
                    Object paramName;
                    Object value;
                    QueryParameter parameter;

                    String paramDefinitions = (String)p[1].Value;
                    // For example, a p of length 4 yields two query parameters, taken from p[2]
                    // and p[3].
                    i = 2;
                    while (i < p.Length)
                    {
                        paramName = p[i].ParamName;
                        value = p[i].Value;
                        parameter = new QueryParameter(paramName as String, value);
                        param2.Add(parameter);
                        i++;
                    }
                }
                result = new TDSGeneralResult(sqlParser.GetStatement().GetTable(), rssCon.ExecuteQuery(sqlParser, param2, 0) as EvdeFen.Sql.IResultSet, _start);
            }
            catch (Exception e)
            {
                throw new TDSProtocolException(20, ProtocolException.FormatException(e));
            }

            return (ITDSResult)result;
        }
    }

}
