/*
 * Renders three statement kinds back into SQL text, each through an override of GetSqlText that
 * reads the inherited statement field. Each override first checks that the field holds its own
 * statement type, and otherwise returns a fixed resolved string. On a match it appends resolved
 * fragments and the statement's parts to a ByteBuffer in a fixed order. The two overrides that
 * emit column-value pairs pass the value of one particular column through
 * Utilities.MaskConnectionString with the inherited Keywords instead of writing it as is.
 */
using System;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
    internal sealed class ConnectionStringBuilder2 : StatementBase
    {
        public override string GetSqlText()
        {
            ColumnListStatement columnList = (object)statement as ColumnListStatement;
            // A statement of any other type, or a null statement, yields the fixed fallback string
            // instead of an exception.
            if (columnList == null)
            {
                return ResponseParser.DecodeStringAlternate(4, 333513046, 'J');
            }

            ByteBuffer text = new ByteBuffer();
            text.Append(DaemonDataSourceFactory.ResolveName('Æ', 6, 1485164445, typeof(execmodel.VariableBoundary.LessOrEqualEqual)));
            // The flag adds an extra fragment between the leading keyword text and the statement
            // name.
            if (columnList.IsFlagged())
            {
                text.Append(nsoftware.IPWorks.ECertMgr.Ⴍ(14, 3, 675275505));
            }
            text.Append(columnList.GetStatementName());

            ByteBuffer items = new ByteBuffer();
            for (int index = 0; index < columnList.GetItemCount(); index++)
            {
                // The separator goes before every item except the first, so three items give item,
                // separator, item, separator, item with nothing trailing.
                if (items.Length > 0)
                {
                    items.Append(ResponseParser.DecodeStringAlternate(0, 333517662, '\u0097'));
                }
                // Each item must be a SqlAssignment; any other item type makes this cast throw.
                SqlAssignment item = (SqlAssignment)columnList.GetItem(index);
                items.Append(item.ColumnName).Append(MelmeTro.Formatters.toitalic.Ⴃ(991557701, '\u008F', 4));
                // The column name is compared without regard to case, and only a matching column
                // has its value masked.
                if (Utilities.EqualIgnoreCase(ResponseParser.DecodeStringAlternate(1, 333554173, '='), item.ColumnName))
                {
                    items.Append(Utilities.MaskConnectionString((string)item.Value, Keywords));
                }
                else
                {
                    items.Append(item.Value);
                }
                items.Append(StringResolver.DecodeString(7L, null, 994161534, 6));
            }

            // The joined item list is appended once, after the statement name and one more
            // resolved fragment.
            text.Append(ReturnValueCommand.DecodeTableEntry(1079453775, 11, 8, 3L)).Append(ObjectHelper.GetValueOr<object>(items, 619, 'ɜ'));
            return ObjectHelper.GetValueOr<object>(text, 471, 'Ǡ') as string;
        }

        public ConnectionStringBuilder2()
        {
        }

        /// <summary>
        /// A static constructor runs once, before the first instance or static member is used, so
        /// the resolver is registered before GetSqlText runs.
        /// </summary>
        static ConnectionStringBuilder2()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }

    internal sealed class ValueExtractor : StatementBase
    {
        public override string GetSqlText()
        {
            AliasStatement alias = (object)statement as AliasStatement;
            if (alias == null)
            {
                return ResponseParser.DecodeStringAlternate(7, 333513045, '\u009F');
            }

            ByteBuffer text = new ByteBuffer();
            text.Append(nsoftware.IPWorks.ECertMgr.Ⴍ(12, 5, 675244347));
            // The alias fragment is only inserted when the statement reports an alias, and it goes
            // ahead of the source text.
            if (alias.HasAlias())
            {
                text.Append(nsoftware.IPWorks.ECertMgr.Ⴍ(4, 2, 675275504));
            }
            text.Append(alias.GetSource());
            text.Append(ResponseParser.DecodeStringAlternate(8, 333554059, '\u0099'));
            return ObjectHelper.GetValueOr<object>(text, 802, '̕') as string;
        }

        public ValueExtractor()
        {
        }

        static ValueExtractor()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        internal sealed class ExtractionState
        {
            internal ByteBuffer Buffer;
            internal bool IsReady;
            internal ConfigNode Source;
            internal JavaHashtable Table;

            internal ExtractionState()
            {
            }
        }

        /// <summary>
        /// ArrayList.Remove drops only the first element equal to item and does nothing if none
        /// matches; key1 and key2 are not read.
        /// </summary>
        internal static void RemoveItemAndCount<T0, T1>(T0 list, T1 item, char key1, int key2) where T0 : System.Collections.ArrayList where T1 : class
        {
            list.Remove(item);
        }
    }

    internal sealed class BufferedConnectionWriter : StatementBase
    {
        public override string GetSqlText()
        {
            SqlUpdateStatement2 update = (object)statement as SqlUpdateStatement2;
            if (update == null)
            {
                return ResponseParser.DecodeStringAlternate(7, 333513045, '$');
            }

            ByteBuffer text = new ByteBuffer();
            text.Append(DaemonDataSourceFactory.ResolveName('\u0082', 6, 1485164416, typeof(UseDatabaseHandler2)));
            // A delete gets an extra fragment here and a different ending below, and it never
            // emits the assignment list.
            if (update.GetKind() == Endpoint.Delete)
            {
                text.Append(ResponseParser.DecodeStringFromTable(6, 851934516, '9'));
            }
            text.Append(MelmeTro.core.MIMEPart.Ⴃ(null, 8, 'á', 278938032));
            if (update.GetFlag())
            {
                text.Append(ResponseParser.DecodeStringAlternate(0, 333531118, 'Ì'));
            }
            text.Append(update.GetTarget());

            // This check repeats the one above so that a delete returns right after the target,
            // skipping the column loop.
            if (update.GetKind() == Endpoint.Delete)
            {
                text.Append(ResponseParser.DecodeStringAlternate(1, 333554050, 'x'));
                return ObjectHelper.GetValueOr<object>(text, 210, 'å') as string;
            }

            ByteBuffer assignments = new ByteBuffer();
            // Columns are emitted in the order GetColumnNames returns them, not in the order the
            // assignments are stored.
            JavaArrayListEnum<string> names = (JavaArrayListEnum<string>)((JavaArrayList<string>)update.GetColumnNames()).GetEnumerator();
            try
            {
                while (names.MoveNext())
                {
                    string columnName = names.Current as string;
                    if (assignments.Length > 0)
                    {
                        assignments.Append(ResponseParser.DecodeStringAlternate(7, 333517657, 'A'));
                    }
                    // Every listed column name needs a matching assignment; a null result would
                    // fail on the ColumnName access below.
                    SqlAssignment assignment = (SqlAssignment)update.FindAssignment(columnName);
                    assignments.Append(assignment.ColumnName).Append(MelmeTro.Formatters.toitalic.Ⴃ(991557701, '\0', 4));
                    if (Utilities.EqualIgnoreCase(ResponseParser.DecodeStringAlternate(5, 333554169, '0'), assignment.ColumnName))
                    {
                        assignments.Append(Utilities.MaskConnectionString((string)assignment.Value, Keywords));
                    }
                    else
                    {
                        assignments.Append(assignment.Value);
                    }
                    assignments.Append(StringResolver.DecodeString(6L, null, 994161520, 8));
                }
            }
            finally
            {
                // Disposing in finally releases the enumerator even when a cast or lookup inside
                // the loop throws.
                if (names != null)
                {
                    ((IDisposable)names).Dispose();
                }
            }

            text.Append(ReturnValueCommand.DecodeTableEntry(1079453761, 22, 6, 9L)).Append(ObjectHelper.GetValueOr<object>(assignments, 63, '\u0008'));
            return text.ToString();
        }

        public BufferedConnectionWriter()
        {
        }

        static BufferedConnectionWriter()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
