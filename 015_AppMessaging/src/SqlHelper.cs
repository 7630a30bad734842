using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using EvdeFen.Sql;

namespace App.Messaging
{
    internal class SqlHelper
    {
        private SqlHelper()
        {
        }

        public static DatabaseSession CreateSession(string providerName, string connectionString, ConnectionOptions2 options)
        {
            return new DatabaseSession(providerName, connectionString, options);
        }

        /// <summary>
        /// Reads the provider's "Tables" schema collection and takes names from TABLE_NAME, or from
        /// NAME when that column is missing. If neither column exists, the result is an empty
        /// array.
        /// </summary>
        public static string[] GetTableNames(DbConnection connection, string schema)
        {
            List<string> names = new List<string>();
            DataTable tables = connection.GetSchema("Tables");
            string column = "TABLE_NAME";
            if (!tables.Columns.Contains(column))
            {
                column = "NAME";
            }
            if (tables.Columns.Contains(column))
            {
                foreach (DataRow row in tables.Rows)
                {
                    names.Add(row[column].ToString());
                }
            }
            return names.ToArray();
        }

        public static bool TableExists(DatabaseSession session, SqlTable table)
        {
            return TableExistsInSchema(session, table, null);
        }

        /// <summary>
        /// The reader is closed first so the schema query does not run alongside an open result.
        /// Names are compared ignoring case, so "Orders" matches "ORDERS".
        /// </summary>
        public static bool TableExistsInSchema(DatabaseSession session, SqlTable table, string schema)
        {
            if (session.IsClosed())
            {
                session.Open();
            }
            session.CloseReader();
            string effectiveSchema = table.GetSchema() == null ? schema : table.GetSchema();
            foreach (string name in session.GetTableNames(effectiveSchema))
            {
                if (StringHelper.EqualsIgnoreCase(name, table.GetName()))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The where text is appended as given, with no parameters. A null or empty where gives a
        /// bare SELECT * FROM.
        /// </summary>
        public static string BuildSelect(DatabaseSession session, SqlTable table, string where)
        {
            string sql = "SELECT * FROM " + session.QuoteTable(table);
            if (where != null && !where.Equals(""))
            {
                sql = sql + " WHERE " + where;
            }
            return sql;
        }

        /// <summary>
        /// Existence is checked first, so dropping a missing table does nothing instead of raising
        /// a database error.
        /// </summary>
        public static void DropTable(DatabaseSession session, SqlTable table)
        {
            if (session.IsClosed())
            {
                session.Open();
            }
            if (!TableExists(session, table))
            {
                return;
            }
            string sql = "DROP TABLE " + session.QuoteTable(table);
            session.Prepare(sql, false);
            session.ExecuteNonQuery();
        }

        public static void ExecuteSql(DatabaseSession session, string sql)
        {
            if (session.IsClosed())
            {
                session.Open();
            }
            session.Prepare(sql, false);
            session.ExecuteNonQuery();
        }

        /// <summary>
        /// Every value is bound as a string and unnamed, so Execute names them p0, p1, ... after
        /// the provider prefix, in list order.
        /// </summary>
        public static void ExecuteParameterized(DatabaseSession session, string sql, ObjectList3 values)
        {
            if (session.IsClosed())
            {
                session.Open();
            }
            session.Prepare(sql, false);
            for (int index = 0; index < values.Count(); index++)
            {
                session.AddParameter(DatabaseSession.StringType, values.Get(index));
            }
            session.ExecuteNonQuery();
        }

        /// <summary>
        /// A null session is ignored, and any error while closing is swallowed.
        /// </summary>
        public static void CloseSession(DatabaseSession session)
        {
            try
            {
                if (session != null)
                {
                    session.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        public static void ApplySqlitePragmas(DatabaseSession session)
        {
            if (session == null || !session.GetProviderName().ToLower().Equals("Community.CsharpSqlite.SQLiteClient.SqliteConnection".ToLower()))
            {
                return;
            }
            ExecuteSql(session, "PRAGMA journal_mode = OFF;");
            ExecuteSql(session, "PRAGMA synchronous = OFF;");
            ExecuteSql(session, "PRAGMA auto_vacuum = 1;");
            ExecuteSql(session, "PRAGMA count_changes = 0;");
        }

        /// <summary>
        /// Builds CREATE TABLE with bare column names and no types. The table name goes through
        /// QuoteName, so it gains the session schema, and each column goes through
        /// QuoteIdentifier3. A null or empty list creates nothing.
        /// </summary>
        public static void CreateTable(DatabaseSession session, ObjectList3 columns, string tableName)
        {
            if (columns == null || columns.Count() <= 0)
            {
                return;
            }
            TextBuilder builder = new TextBuilder();
            builder.Append("CREATE TABLE " + session.QuoteName(tableName) + " (");
            for (int index = 0; index < columns.Count(); index++)
            {
                string column = (string)columns.Get(index);
                if (index > 0)
                {
                    builder.Append(",");
                }
                builder.Append(session.QuoteIdentifier3(column));
            }
            builder.Append(")");
            ExecuteSql(session, builder.ToString());
        }

        public static string BuildInsertSql(DatabaseSession session, string tableName, ObjectList3 columns)
        {
            if (columns == null || columns.Count() <= 0)
            {
                return null;
            }
            TextBuilder builder = new TextBuilder();
            builder.Append("INSERT INTO " + session.QuoteName(tableName) + " (");
            for (int index = 0; index < columns.Count(); index++)
            {
                string column = (string)columns.Get(index);
                if (index > 0)
                {
                    builder.Append(",");
                }
                builder.Append(session.QuoteIdentifier3(column));
            }
            builder.Append(") VALUES (");

            int parameterNumber = 1;
            for (int index = 0; index < columns.Count(); index++)
            {
                if (index > 0)
                {
                    builder.Append(",");
                }
                builder.Append("@p" + parameterNumber++);
            }
            builder.Append(")");
            return builder.ToString();
        }
    }
}
