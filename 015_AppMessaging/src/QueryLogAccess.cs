using System;
using System.IO;
using System.Text;
using EvdeFen.Sql;

namespace App.Messaging
{
    /// <summary>
    /// The target of SELECT ... INTO [csv://file]: the CREATE TABLE the export sends writes the
    /// header line of the file (replacing an older file), and each INSERT appends one record with
    /// the parameter values in order. The file is the connection text ("_connection") up to its
    /// first ';'; the "delimiter" property sets the separator (a comma by default, "tab" for a tab).
    /// </summary>
    internal sealed class QueryLogAccess : ProxyIDataAccess
    {
        private IDataConnection connection;
        private string fileName;
        private string delimiter;

        public QueryLogAccess(IDataConnection connection, IDataAccess next) : base(connection, next)
        {
            this.connection = connection;
        }

        public override void Connect()
        {
            string target = connection.GetConnectionProperty("_connection");
            int end = target == null ? -1 : target.IndexOf(';');
            fileName = (end < 0 ? target : target.Substring(0, end)).Trim();
            delimiter = connection.GetConnectionProperty("delimiter");
            if (StringUtil.IsNullOrEmpty(delimiter) || StringUtil.EqualsIgnoreCase(delimiter, CsvTable.CommaKeyword))
            {
                delimiter = CsvTable.CommaSeparator;
            }
            else if (StringUtil.EqualsIgnoreCase(delimiter, CsvTable.TabKeyword))
            {
                delimiter = CsvTable.TabSeparator;
            }
        }

        public override void Disconnect()
        {
        }

        public override IResultSet PrepareQuery(SQLQuery sqlQuery)
        {
            return null;
        }

        public override IResultSet ExecuteQuery(SQLQuery sqlQuery, QueryParameterCollection commandParameters, int behavior)
        {
            SqlParser parser = sqlQuery.GetQuery();
            if (parser.GetCreateTable() != null)
            {
                ItemList<string> names = new ItemList<string>();
                foreach (SqlColumnDefinition column in parser.GetCreateTable().GetColumnDefinitions())
                {
                    names.Add(column.ColumnName);
                }
                File.WriteAllText(fileName, ToRecord(names), Encoding.UTF8);
                return new AffectedRowsResultSet(0);
            }
            if (parser.GetInsert() != null)
            {
                ItemList<string> values = new ItemList<string>();
                if (commandParameters != null)
                {
                    foreach (QueryParameter parameter in commandParameters)
                    {
                        values.Add(parameter.GetOriginalValue() == null ? "" : parameter.GetValueAsString());
                    }
                }
                File.AppendAllText(fileName, ToRecord(values), Encoding.UTF8);
                return new AffectedRowsResultSet(1);
            }
            throw new MirorelException("", ErrorFactory2.Format("Statement not supported by the csv export: {0}", new object[] { parser.GetOriginal() }));
        }

        /// <summary>
        /// One line; a field holding the delimiter, a quote or a line break is quoted, with quotes
        /// doubled.
        /// </summary>
        private string ToRecord(ItemList<string> fields)
        {
            StringBuilder line = new StringBuilder();
            for (int i = 0; i < fields.Size(); i++)
            {
                if (i > 0)
                {
                    line.Append(delimiter);
                }
                string field = fields.Get(i) ?? "";
                if (field.Contains(delimiter) || field.IndexOf('"') >= 0 || field.IndexOf('\n') >= 0 || field.IndexOf('\r') >= 0)
                {
                    field = "\"" + field.Replace("\"", "\"\"") + "\"";
                }
                line.Append(field);
            }
            return line.Append(CsvTable.LineSeparator).ToString();
        }
    }
}
