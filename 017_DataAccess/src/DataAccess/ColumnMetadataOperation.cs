/*
 * Runs a select-all query against a table named by the context inputs, using the data connection
 * held in the context, and then writes the result's column metadata and rows as output items. Exec
 * builds the statement, runs it through the connection's data context chain, and passes the result
 * set to WriteColumnMetadata. The result set is closed in a finally block. Any failure inside that
 * block is wrapped in MIRORELException. WriteColumnMetadata first pushes one item per column, then
 * switches the output item to vector mode and pushes one item per row, all sharing a key index
 * from alias to column position.
 */
using System;
using System.Collections;
using EvdeFen.Sql;
using nsoftware.core;
using nsoftware.IPWorks;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using TDS.Core;

namespace DataAccess
{
    internal sealed class ColumnMetadataOperation : MIRORELOperation
    {
        // Return Info
        public string Info()
        {
            return ReturnValueCommand.DecodeTableEntry(1079431883, 13, 4, 2L);
        }

        // Execution Body
        public void Exec(MIRORELContext context)
        {
            // The first input is read with "as", so a non-string value yields a null table name,
            // while the cast on the next line throws for a non-string. Both happen before the try,
            // so those errors escape unwrapped.
            string name = context.GetInput(MelmeTro.Formatters.toitalic.DecodeString(991551874, 'Ñ', 2)) as string;
            string connection = (string) context.GetInput(ResponseParser.DecodeStringAlternate(3, 333521329, '\u0092'));
            DaemonDataConnection dataConnection = (DaemonDataConnection) context.GetObject(ResponseParser.DecodeStringFromTable(3, 851967320, '8'));
            // The chain is cast to IDataAccess with "as" inside the try, so a chain that does not
            // implement it fails there and is wrapped like any other query failure.
            object sysChain = dataConnection.GetDataContextChain();
            // A statement with a null dialect and a single wildcard column selects every column of
            // the table.
            SqlSelectStatement statement = new SqlSelectStatement((Dialect) null);
            SqlCollection<SqlColumn> columns = new SqlCollection<SqlColumn>();
            columns.Add(new SqlWildcardColumn());
            statement.SetColumns(columns);
            // The table reference takes a null first part, the table name input, and the
            // connection input.
            statement.SetTable(
                new SqlTable(
                    (string) null,
                    name,
                    connection
                )
            );
            try
            {
                IResultSet rs = (sysChain as IDataAccess).ExecuteQuery(
                    new SQLQuery(
                        new SqlParser(
                            ObjectHelper.GetValueOr<object>(statement, 287, 'Ĩ'),
                            statement,
                            StatementType.SELECT
                        ),
                        1
                    ),
                    null,
                    0
                ) as IResultSet;
                // The inner finally closes the result set whether writing succeeds or throws,
                // before the outer catch wraps the error.
                try
                {
                    WriteColumnMetadata(context, rs);
                }
                finally
                {
                    rs.Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure in querying or writing metadata is rethrown as MIRORELException with the
                // original exception kept as the inner exception.
                throw new MIRORELException(null, ProtocolException.FormatException(ex), ex);
            }
        }

        /// <summary>
        /// Emits metadata before data: every column item is pushed ahead of any row item, and the
        /// row items depend on the index that the column loop builds.
        /// </summary>
        public static void WriteColumnMetadata(MIRORELContext context, IResultSet resultSet)
        {
            // Maps each normalized alias to its zero-based column position. The same instance is
            // attached to every row item.
            JavaHashtable keyIndex = new JavaHashtable();
            ColumnInfo[] columns = (ColumnInfo[]) resultSet.GetMetadata();
            for (int index = 0; index < columns.Length; index++)
            {
                ColumnInfo column = columns[index];
                string alias = column.GetColumnAlias();
                // A column with no alias is published under its name, so a column "ID" with a null
                // or empty alias gets alias "ID".
                if (Utilities.IsNullOrEmpty(alias))
                {
                    alias = column.GetColumnName();
                }
                // The column's position is written as text, so the first column reports 0.
                context.SetOutput(TDS_Token.DecodeCachedString(typeof(FirstArgumentFunction), 2, 1094172508),
                    SubExpressionWrapper.ToText<object>(index, 'ú', 185));
                context.SetOutput(ReturnValueCommand.DecodeTableEntry(1079450821, 18, 1, 3L),
                    ReturnValueCommand.DecodeTableEntry(1079452920, 25, 1, 5L));
                // The key flag chooses between two fixed values. The auto-increment output below
                // uses the same kind of choice.
                context.SetOutput(
                    ReturnValueCommand.DecodeTableEntry(1079456132, 17, 4, 14L),
                    column.GetIsKey() ?
                        ReturnValueCommand.DecodeTableEntry(1079452920, 8, 1, 9L) :
                        TDS_Token.DecodeCachedString(typeof(execmodel.BaseValue.NegatedDoubleOperand), 7, 1094166852));
                context.SetOutput(TDS_Token.DecodeCachedString(typeof(InputArgsBuilder), 5, 1094172497),
                    SubExpressionWrapper.ToText<object>(column.GetScale(), 'Π', 995));
                context.SetObject(MelmeTro.Formatters.toitalic.DecodeString(991551692, '¢', 7),
                    SubExpressionWrapper.ToText<object>(column.GetPrecision(), 'ˎ', 653));
                context.SetOutput(StringResolver.DecodeString(12L, null, 994152180, 0),
                    SubExpressionWrapper.ToText<object>(column.GetColumnSize(), 'æ', 165));
                context.SetOutput(MIMEPart.DecodeString(null, 5, '±', 278969482),
                    MetadataUtil.GetTypeName(column.GetDataType()));
                context.SetOutput(MelmeTro.Formatters.toitalic.DecodeString(991553329, 'õ', 3),
                    column.GetDescription());
                context.SetOutput(
                    TDS_Token.DecodeCachedString(typeof(UserListQuery), 3, 1094172472),
                    column.GetIsAutoIncrement() ?
                        ReturnValueCommand.DecodeTableEntry(1079452920, 1, 1, 3L) :
                        TDS_Token.DecodeCachedString(typeof(LoggingOptionsPanel.PanelState), 5, 1094166854));
                context.SetOutput(ResponseParser.DecodeStringFromTable(3, 851965889, 'Î'),
                    column.GetCatalogName());
                context.SetOutput(ECertMgr.DecodeString(2, 2, 675252255),
                    column.GetSchemaName());
                context.SetOutput(MelmeTro.Formatters.toitalic.DecodeString(991552551, '\u0006', 2),
                    column.GetTableName());
                context.SetOutput(MIMEPart.DecodeString(null, 4, 'Ñ', 278969627),
                    column.GetTableAlias());
                context.SetOutput(ReturnValueCommand.DecodeTableEntry(1079447462, 20, 7, 11L),
                    column.GetColumnName());
                context.SetOutput(ResponseParser.DecodeStringFromTable(6, 851965930, '\u0081'),
                    alias);
                // Pushing here makes one output item per column, in result-set order.
                context.PushItem();
                keyIndex.Put(
                    StringConverter2.Normalize<string>(alias, 'ŏ', 'ŕ'),
                    index
                );
            }
            MIRORELItem item = context.GetOutputItem();
            // Vector mode is turned on only after all column items are pushed, so it affects only
            // the row items that follow.
            item.UseVectorItem(true);
            while (resultSet.Next())
            {
                JavaVector values = new JavaVector();
                for (int index = 0; index < columns.Length; index++)
                {
                    // Each value is requested by position and cast to string. A value that does
                    // not come back as a string throws, and Exec wraps the error.
                    string value = (string) resultSet.GetValue(index, 16);
                    ValueResultSet.AddElement<object, ArrayList>(values, value, 709, 756);
                }
                // Giving every row the same key index lets a row's values be found by column alias
                // as well as by position.
                item.SetKeyIndex(keyIndex);
                item.SetValues(values);
                context.PushItem();
            }
        }

        internal sealed class ExecState
        {
            internal string Alias;
            internal bool Active;
            internal ISftpserverEvents SftpEvents;
        }
    }
}
