/*
 * Returns the key-column values of the table named by the connection's metadata loader as an
 * in-memory paged result. It builds a bracketed table name, optionally qualified by catalog and
 * schema, and resolves that table's columns. It then rewrites the statement's query to select only
 * the key columns and annotates it with SqlMetadataVisitor. Finally it projects each row from the
 * loader's results onto those columns. Execute is overridden without calling the base, so
 * StatementBase's logging, preparation, rewriting and telemetry steps don't run here.
 */
using System;
using EvdeFen.Sql;
using App.Messaging;

namespace App.Messaging
{
    internal sealed class SchemaStatement : StatementBase
    {
        public SchemaStatement(ConnectionBase connection)
        {
            Connection = connection;
        }

        protected internal override IResultSet ExecuteCore()
        {
            return null;
        }

        public override IResultSet Execute(QueryParameterCollection parameters)
        {
            // With no loader the method returns null at once, without building any result.
            QueryState state = Connection.GetMetadataLoader();
            if (state == null)
            {
                return null;
            }
            ItemList<DataRow2> rows = new ItemList<DataRow2>();
            string text = "";
            // Catalog and schema prefixes are added only when the provider option allows them and
            // the table has a value. Example: catalog C, schema S and table T give [C].[S].[T];
            // with only the schema allowed, the name is [S].[T].
            if (DataAccessRegistry.OptionBuilder.GetConfigAsBoolean(DbOptions.SupportsMultipleCatalogs, false) && !StringUtil.IsNullOrEmpty(state.GetTable().GetCatalog()))
            {
                text = "[" + state.GetTable().GetCatalog() + "]";
            }
            if (DataAccessRegistry.OptionBuilder.GetConfigAsBoolean(DbOptions.SupportsMultipleSchemas, false) && !StringUtil.IsNullOrEmpty(state.GetTable().GetSchema()))
            {
                if (text.Length > 0)
                {
                    text += ".";
                }
                text = text + "[" + state.GetTable().GetSchema() + "].";
            }
            text = text + "[" + state.GetTableName() + "]";
            if (!StringUtil.IsNullOrEmpty(state.GetTableName()))
            {
                SqlParser sqlParser = SqlParser.Parse("SELECT * FROM " + text);
                // The column map is keyed by the lower-cased table name, so the lookup lower-cases
                // it too.
                ColumnInfoCollection columns = Connection.ResolveStatementColumns(sqlParser.GetStatement()).Get(state.GetTableName().ToLower());
                TextBuilder builder = new TextBuilder();
                for (int i = 0; i < columns.GetCount(); i++)
                {
                    // Only key columns go into the SELECT list; for example, keys Id and Code give
                    // SELECT [Id], [Code] FROM [T].
                    if (columns.IsKeyAt(i))
                    {
                        if (builder.Length > 0)
                        {
                            builder.Append(", ");
                        }
                        builder.Append("[").Append(columns.ColumnNameAt(i)).Append("]");
                    }
                }
                string text2 = "SELECT " + builder.ToString() + " FROM " + text + " ";
                // ReplaceQuery also rebinds the parameters with the date format, and from here on
                // Query is the key-only SELECT.
                ReplaceQuery(SqlParser.Parse(text2));
                KeyValueMap<string, ColumnInfoCollection> columnMap = new KeyValueMap<string, ColumnInfoCollection>();
                columnMap.Put(state.GetTableName().ToLower(), columns);
                SqlMetadataVisitor visitor = new SqlMetadataVisitor(Connection, null, null, null, state.GetTableName(), columnMap);
                Query.GetSelect().Accept(visitor);
                ItemList<DataRow2> results = state.LoadResults();
                if (results != null && Query.GetSelect().GetColumns().Size() > 0)
                {
                    // One shared map from lower-cased column name to position is attached to every
                    // row, so rows can be read by name as well as by index.
                    PropertyMap indexes = new PropertyMap();
                    for (int j = 0; j < Query.GetSelect().GetColumns().Size(); j++)
                    {
                        SqlColumn sqlColumn = Query.GetSelect().GetColumns().Get(j);
                        indexes.Put(sqlColumn.GetColumnName().ToLower(), j);
                    }
                    using (ItemEnumerator2<DataRow2> enumerator = results.Iterate())
                    {
                        while (enumerator.MoveNext())
                        {
                            DataRow2 source = enumerator.s;
                            ObjectList3 values = new ObjectList3();
                            DataRow2 row = RecordFactory.CreateEmptyRecord();
                            // Rows are case-insensitive, so lookups match the lower-cased stored
                            // names.
                            row.SetItemCaseSensitive(false);
                            // Values are taken in SELECT order, matching the positions stored in
                            // indexes.
                            foreach (SqlColumn column in Query.GetSelect().GetColumns())
                            {
                                string columnName = column.GetColumnName();
                                values.Add(source.GetValue(columnName));
                            }
                            row.SetArrayList(values);
                            row.SetHashtable(indexes);

                            rows.Add(row);
                        }
                    }
                }
            }
            try
            {
                // rows may be empty when the table name is empty or no results were loaded. A
                // failure here is logged at level 0 and turns into a null return.
                return new PagedResultSet(rows, Query.GetSelect(), Connection, this);
            }
            catch (Exception ex)
            {
                Connection.WriteLog(MailException.GetMessage(ex), 0);
            }
            return null;
        }
    }
}
