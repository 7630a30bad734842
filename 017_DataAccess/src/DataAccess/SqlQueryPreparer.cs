/*
 * Prepares and runs a query that can read rows from the connection's last results instead of
 * running a new query. OnPrepare finds the table's prepared schema and, when the select is flagged
 * to read from the last results, checks that the first updated row carries every selected column.
 * If any is missing, it sets requery and rebuilds the statement with criteria taken from the
 * table's key columns and that row's values. ExecuteQuery then either runs the rebuilt query
 * through the base class or wraps the last updated rows in a QueryResultSet, so OnPrepare must run
 * first.
 */
namespace DataAccess {
    using System;
    using System.Collections;
    using System.Net;
    using System.Windows.Forms;
    using EvdeFen.Sql;
    using nsoftware.IPWorks;
    using MelmeTro;
    using MelmeTro.core;
    using MelmeTro.core.j2cs;
    using MelmeTro.Formatters;

    internal sealed class SqlQueryPreparer : QueryCommand5 {
        protected internal override void OnPrepare() {
            base.OnPrepare();
            this.PrepareSchemas();
            object schema = null;
            string str = (this._table != null) ? this._table.GetName() : null;
            if ((str != null) && (this._preparedSchemas != null)) {
                // The table name is cleaned before it is used as the lookup key; schema stays null
                // when there is no table, no prepared schemas or no matching key.
                string key = StringCleaner.Clean<string>(str, '#', '9');
                if (ShellChannel.ContainsKeyOf<Hashtable, object>(this._preparedSchemas, key, 721, 707)) {
                    schema = this._preparedSchemas.Get(key);
                }
            }
            SqlStatement select = this._query.GetSelect();
            SqlQueryStatement statement = select as SqlQueryStatement;
            // Only statements flagged to read from the last results go further; any other
            // statement keeps what the base preparation produced.
            if ((statement == null) || !statement.GetFromLast()) {
                return;
            }
            JavaArrayList<MIRORELItem> list = this.GetLastUpdatedRows();
            if ((list == null) || (list.Size() <= 0)) {
                return;
            }
            // Only the first updated row is checked and supplies the key values.
            MIRORELItem item = list.Get(0);
            ColumnCollection columns = schema as ColumnCollection;
            // A schema that is not a ColumnCollection, or a select with no columns, throws with
            // the table name passed into the message.
            if ((columns == null) || (this._query.GetSelect().GetColumns().Size() <= 0)) {
                throw new MIRORELException(ResponseParser.DecodeStringAlternate(2, 333513040, 'ç'), CoreProviderExceptions.LocalizedMessage(ConnectionOption.DecodeString(5, 1116030330, 6), new object[] { str }));
            }
            foreach (SqlColumn column in this._query.GetSelect().GetColumns()) {
                // One missing attribute is enough to requery, so the scan stops there.
                if (item.GetAttr(column.GetColumnName()) == null) {
                    this.requery = true;
                    break;
                }
            }
            if (this.requery) {
                SqlParser parser = BuildKeyQuery(str, columns, item);
                SqlBuilder builder = SqlBuilder.CreateBuilder();
                // The flag is cleared before the builder takes the statement, so the rebuilt
                // statement no longer reads from the last results.
                statement.SetFromLast(false);
                builder.SetStatement(statement);
                // Only the criteria of the key query are used; the selected columns come from the
                // original statement.
                builder.SetCriteria(parser.GetSelect().GetCriteria());
                this.UpdateQuery(SqlParser.Parse(builder.Build()));
            }
        }

        protected internal override IResultSet ExecuteQuery() {
            if (this.requery) {
                return base.ExecuteQuery();
            }
            JavaArrayList<MIRORELItem> rows;
            // When the last results are not a LastResults, the result set is built over an empty
            // list.
            if (this._dataConnection.GetLastResults() is LastResults) {
                rows = this.GetLastUpdatedRows();
            } else {
                rows = new JavaArrayList<MIRORELItem>();
            }
            SqlParser parser = (SqlParser) this.ParseQuery();
            return new QueryResultSet(rows, parser.GetStatement(), (ICoreConnection) this._dataConnection, this);
        }

        /// <summary>
        /// Returns null without a LastResults, all updated rows when there is no table or its name
        /// is empty, and otherwise only that table's rows.
        /// </summary>
        private JavaArrayList<MIRORELItem> GetLastUpdatedRows() {
            string tableName = (this._table != null) ? this._table.GetName() : null;
            LastResults lastResults = this._dataConnection.GetLastResults() as LastResults;
            if (lastResults == null) {
                return null;
            }
            if ((this._table == null) || Utilities.IsNullOrEmpty(tableName)) {
                return lastResults.GetUpdatedRows();
            }
            return lastResults.GetUpdatedRows(tableName);
        }

        private static SqlParser BuildKeyQuery(string tableName, ColumnCollection columns, MIRORELItem item) {
            ByteBuffer buffer = new ByteBuffer();
            buffer.Append(ReturnValueCommand.DecodeTableEntry(1079471019, 16, 6, 7L)).Append(tableName).Append(ECertMgr.DecodeString(0, 6, 675275129));
            bool first = true;
            // A separator fragment goes before every key column but the first, and a collection
            // with no key columns adds no column text.
            for (int index = 0; index < columns.GetCount(); index++) {
                if (!columns.GetIsKey(index)) {
                    continue;
                }
                if (!first) {
                    buffer.Append(ResponseParser.DecodeStringAlternate(3, 333520874, 'ä'));
                }
                string columnName = columns.GetColumnName(index);
                buffer.Append(toitalic.DecodeString(991545746, '\u0080', 8)).Append(columnName).Append(StringResolver.DecodeString(10L, null, 994179318, 8));
                bool quoted;
                // Data type codes 4, 5, 6, 7, 9, 11, 13 and 14 append the value as it is; every
                // other code escapes the value and wraps it in two fragments.
                switch (columns.GetDataType(index)) {
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                    case 9:
                    case 11:
                    case 13:
                    case 14:
                        quoted = false;
                        break;

                    default:
                        quoted = true;
                        break;
                }
                if (quoted) {
                    buffer.Append(StringResolver.DecodeString(2L, null, 994161528, 0)).Append(EscapeLiteral(item.GetAttr(columnName))).Append(StringResolver.DecodeString(9L, null, 994161533, 5));
                } else {
                    buffer.Append(item.GetAttr(columnName));
                }
                first = false;
            }
            return SqlParser.Parse(ValueConverter.GetValueOr<object>(buffer, 197, 'ò'));
        }

        /// <summary>
        /// Doubles single quotes, so O'Brien becomes O''Brien; a null value gives null.
        /// </summary>
        private static string EscapeLiteral(object value) {
            string text = (value == null) ? null : value.ToString();
            return (text == null) ? null : text.Replace("'", "''");
        }

        /// <summary>
        /// Set by OnPrepare and read by ExecuteQuery; nothing in this class sets it back to false.
        /// </summary>
        private bool requery = false;

        static SqlQueryPreparer() {
            // Registers the resource resolver once, before the class is first used.
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// Returns the request's proxy; key and salt are not read.
        /// </summary>
        internal static IWebProxy GetProxy<T0>(T0 request, int key, short salt) where T0: WebRequest {
            return request.Proxy;
        }

        /// <summary>
        /// Replaces the text box's lines with the given array; key and salt are not read.
        /// </summary>
        internal static void SetLines<T0>(T0 textBox, string[] lines, int key, char salt) where T0: TextBoxBase {
            textBox.Lines = lines;
        }
    }
}
