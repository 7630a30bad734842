using System;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using MelmeTro.Formatters;
using TDS.Core;

namespace DataAccess
{
    /// <summary>
    /// Builds the text description of one table as a single string, in a fixed section order:
    /// header, columns, pairs, links, declarations, prefix, footer.
    /// </summary>
    internal sealed class MessageBuilder
    {
        /// <summary>
        /// Registers the resource resolver once per process before any instance builds a message.
        /// </summary>
        static MessageBuilder()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public MessageBuilder()
        {
        }

        /// <summary>
        /// Derives the service name from the request address path with its extension removed; never
        /// returns the result of a failed parse, using a fixed default instead.
        /// </summary>
        internal static string StripExtension()
        {
            string text = null;
            bool flag = NullFactory.CreateNullValue() == null;
            // With no configuration source available, a fixed default name is returned instead of
            // reading the address.
            if (flag)
            {
                return ConnectionOption.DecodeString(6, 1116041831, 0);
            }
            object reader = NullFactory.CreateNullValue().GetConfig();
            // Any failure reading the configuration or parsing the address falls back to the same
            // fixed name used when no factory value exists.
            try
            {
                UrlUtil url = new UrlUtil(((IConfigReader)reader).GetPassword());
                text = ConfigParser.NormalizeName2(url.GetPath());
                // Cuts the path at the first '.' past position zero, so "orders.svc" gives
                // "orders"; a name that starts with '.' or has no '.' is kept whole.
                int num = Sha256Variant.IndexOfChar<string>(text, '.', 116, 2);
                bool flag2 = num > 0;
                if (flag2)
                {
                    text = MelmeTro.core.j2cs.Converter.GetSubstring(text, 0, num);
                }
            }
            catch (Exception)
            {
                text = ConnectionOption.DecodeString(6, 1116041831, 0);
            }
            return text;
        }

        /// <summary>
        /// The service name is read once and reused for every section so all sections refer to the
        /// same name; the set name is that name with a fixed suffix appended.
        /// </summary>
        public string BuildMessage(QueryBuilder query, ConfigNode node)
        {
            string baseUrl = this.GetFormattedUrl();
            string separator = toitalic.DecodeString(991535825, '.', 6);
            string name = StripExtension();
            string setName = QueryPreparationStatement.ConcatenateValues<string, string>(name, TDS_Token.DecodeCachedString(typeof(HashDigest), 0, 1094126577), 900, 914);
            ByteBuffer buffer = new ByteBuffer();
            buffer.Append(toitalic.DecodeString(991536545, 'à', 3)).Append(toitalic.DecodeString(991536577, 'â', 1)).Append(separator).Append(ReturnValueCommand.DecodeTableEntry(1079456180, 2, 1, 10L)).Append(ReturnValueCommand.DecodeTableEntry(1079388815, 15, 2, 1L)).Append(separator).Append(ReturnValueCommand.DecodeTableEntry(1079456189, 21, 8, 3L)).Append(nsoftware.IPWorks.ECertMgr.DecodeString(4, 5, 675267470)).Append(nsoftware.IPWorks.ECertMgr.DecodeString(8, 4, 675267518)).Append(ReturnValueCommand.DecodeTableEntry(1079456178, 10, 7, 9L)).Append(nsoftware.IPWorks.ECertMgr.DecodeString(4, 0, 675267522)).Append(nsoftware.IPWorks.ECertMgr.DecodeString(15, 8, 675267520)).Append(nsoftware.IPWorks.ECertMgr.DecodeString(2, 7, 675267088));
            buffer.Append(MIMEPart.DecodeString(null, 1, '^', 278981345));
            // Columns must be written before the pairs and links, since the document sections are
            // emitted strictly in append order.
            this.AppendColumns(buffer, name, setName, query.ColumnNames, query.ColumnValues, node);
            buffer.Append(TDS_Token.DecodeCachedString(typeof(HeaderToken), 2, 1094126510));
            this.AppendPair(buffer, StringResolver.DecodeString(11L, null, 994170547, 3), QueryPreparationStatement.ConcatenateValues<string, string>(nsoftware.IPWorks.ECertMgr.DecodeString(2, 8, 675267082), name, 530, 516));
            this.AppendPair(buffer, nsoftware.IPWorks.ECertMgr.DecodeString(15, 2, 675267087), QueryPreparationStatement.ConcatenateValues<string, string>(nsoftware.IPWorks.ECertMgr.DecodeString(0, 7, 675267077), setName, 676, 690));
            this.AppendLinks(buffer, name, StringResolver.DecodeString(11L, null, 994170545, 1), nsoftware.IPWorks.ECertMgr.DecodeString(2, 1, 675267084));
            this.AppendDeclarations(buffer, name);
            // The prefix section gets the formatted base address with a fixed path appended.
            this.AppendPrefix(buffer, name, query.Prefix, QueryPreparationStatement.ConcatenateValues<string, string>(baseUrl, ReturnValueCommand.DecodeTableEntry(1079388835, 28, 8, 13L), 156, 138));
            buffer.Append(ResponseParser.DecodeStringAlternate(3, 333539446, 'ÿ'));
            return buffer.ToString();
        }

        private string GetFormattedUrl()
        {
            return ConfigParser.FormatUrl() as string;
        }

        /// <summary>
        /// True only when the node's value list has two or more entries; zero or one entry means
        /// every column is listed regardless of child counts.
        /// </summary>
        private bool HasMultipleValues(ConfigNode node)
        {
            int count = node.GetValueList(ResponseParser.DecodeStringFromTable(8, 851956672, 'w')).Size();
            return count > 1;
        }

        private void AppendDeclarations(ByteBuffer buffer, string name)
        {
            buffer.Append(ConnectionOption.DecodeString(13, 1116041881, 4)).Append(name).Append(StringResolver.DecodeString(13L, null, 994170541, 7)).Append(StringResolver.DecodeString(12L, null, 994170586, 4)).Append(StringResolver.DecodeString(14L, null, 994170583, 0)).Append(':').Append(name).Append(toitalic.DecodeString(991536613, '\u0013', 2)).Append(toitalic.DecodeString(991536628, 'ï', 0)).Append(toitalic.DecodeString(991536402, '\0', 2)).Append(toitalic.DecodeString(991536460, '£', 5)).Append(toitalic.DecodeString(991536451, '\u00AD', 2)).Append(name).Append(nsoftware.IPWorks.ECertMgr.DecodeString(5, 0, 675267095)).Append(ReturnValueCommand.DecodeTableEntry(1079388887, 23, 2, 8L)).Append(toitalic.DecodeString(991535825, '\u0098', 6)).Append('#').Append(name).Append(toitalic.DecodeString(991536458, 'ë', 3)).Append(ResponseParser.DecodeStringFromTable(2, 851945037, '\u001B')).Append(ResponseParser.DecodeStringFromTable(1, 851945024, 'x')).Append(ResponseParser.DecodeStringFromTable(1, 851945061, '&')).Append(ResponseParser.DecodeStringFromTable(8, 851945075, 'Ï')).Append(ResponseParser.DecodeStringFromTable(0, 851945025, '\u0099')).Append(ResponseParser.DecodeStringFromTable(7, 851944971, '\u007F')).Append(ResponseParser.DecodeStringFromTable(3, 851944961, '&')).Append(ResponseParser.DecodeStringFromTable(0, 851945005, '\u008D'));
        }

        private void AppendPair(ByteBuffer buffer, string key, string value)
        {
            buffer.Append(nsoftware.IPWorks.ECertMgr.DecodeString(2, 8, 675267128)).Append(key).Append(nsoftware.IPWorks.ECertMgr.DecodeString(15, 7, 675267088)).Append(DaemonDataSourceFactory.ResolveName('U', 1, 1485111487, typeof(from_unixtime))).Append(value).Append(toitalic.DecodeString(991536461, '©', 4)).Append(MIMEPart.DecodeString(null, 8, '\u00A0', 278984789));
        }

        private void AppendLinks(ByteBuffer buffer, string name, string first, string second)
        {
            buffer.Append(TDS_Token.DecodeCachedString(typeof(VersionedData), 1, 1094126422)).Append(name).Append(toitalic.DecodeString(991536613, '(', 2)).Append(toitalic.DecodeString(991536451, '%', 2)).Append(name).Append(nsoftware.IPWorks.ECertMgr.DecodeString(12, 7, 675267088)).Append(MIMEPart.DecodeString(null, 7, '\u0019', 278981489)).Append(StringResolver.DecodeString(14L, null, 994170578, 5)).Append(':').Append(first).Append(toitalic.DecodeString(991536462, ']', 7)).Append(DaemonDataSourceFactory.ResolveName('\u009E', 1, 1485111451, typeof(prirolor.AccessDataAccess))).Append(StringResolver.DecodeString(2L, null, 994170580, 3)).Append(':').Append(second).Append(toitalic.DecodeString(991536463, '7', 6)).Append(ResponseParser.DecodeStringFromTable(2, 851944960, '2')).Append(nsoftware.IPWorks.ECertMgr.DecodeString(8, 5, 675267115));
        }

        /// <summary>
        /// Writes value columns first, then key columns, then the target section; names holds the
        /// key columns and values the value columns, each entry read as session options.
        /// </summary>
        private void AppendColumns(ByteBuffer buffer, string name, string target, JavaVector names, JavaVector values, ConfigNode node)
        {
            bool multiple = this.HasMultipleValues(node);
            buffer.Append(TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.dxMallocMem), 7, 1094126403)).Append(toitalic.DecodeString(991535825, 'ø', 6)).Append(ReturnValueCommand.DecodeTableEntry(1079456178, 20, 7, 12L)).Append(nsoftware.IPWorks.ECertMgr.DecodeString(8, 1, 675267523)).Append(TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.IQueryEvaluationResult), 6, 1094126438)).Append(ReturnValueCommand.DecodeTableEntry(1079456179, 14, 6, 9L)).Append(TDS_Token.DecodeCachedString(typeof(FileDecoder), 3, 1094126342));
            bool found = false;
            // Scans the value columns for one whose name matches a fixed marker; if any matches,
            // the whole value-column list is replaced by a fixed block and the target section
            // below switches form too.
            for (int i = 0; i < values.Size(); i++)
            {
                SessionOptions option = (SessionOptions)values.Get(i);
                if (SmpSessionTable.KeysEqual<string, string>(option.Password, ResponseParser.DecodeStringFromTable(3, 851956683, 'J'), 'ī', 'Ņ'))
                {
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                buffer.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ReturnValueCommand.DecodeTableEntry(1079388898, 22, 7, 4L), target, nsoftware.IPWorks.ECertMgr.DecodeString(1, 5, 675267163), '\u0018', 114)).Append(StringResolver.DecodeString(9L, null, 994170598, 8));
                for (int i = 0; i < values.Size(); i++)
                {
                    SessionOptions option = (SessionOptions)values.Get(i);
                    string column = option.Password;
                    int count = 0;
                    // Any exception from the child count is swallowed and leaves the count at
                    // zero.
                    try
                    {
                        count = node.CountChildren(column);
                    }
                    catch (Exception)
                    {
                    }
                    // When the node has more than one value, only columns the node actually has
                    // children for are listed; a lookup failure counts as zero children and so
                    // skips the column in that case.
                    if (!multiple || count > 0)
                    {
                        string type = ResponseParser.DecodeStringFromTable(7, 851953110, 'Ô');
                        // A column name containing '#' after its first character is treated as
                        // marked: the final character is dropped and a different type string is
                        // written. Example: "price#" becomes "price". A '#' at index zero is
                        // ignored because the test needs a position above zero.
                        if (Sha256Variant.IndexOfChar<string>(column, '#', 174, 216) > 0)
                        {
                            // Only the last character is removed, not everything after the '#';
                            // this assumes the marker is the final character of the name.
                            column = MelmeTro.core.j2cs.Converter.GetSubstring(column, 0, execmodel.ExistsExecutor.GetLength<string>(column, 'ʓ', 'ʧ') - 1);
                            type = TDS_Token.DecodeCachedString(typeof(StringConverter), 1, 1094126808);
                        }
                        buffer.Append(nsoftware.IPWorksSSH.ESExec.ConcatStrings(new string[]
                        {
                            TDS_Token.DecodeCachedString(typeof(RecordItem), 8, 1094126813),
                            column,
                            DaemonDataSourceFactory.ResolveName('Q', 1, 1485111431, typeof(ProfileNode)),
                            this.GetDatabaseOrDefault(option),
                            DaemonDataSourceFactory.ResolveName('Ð', 7, 1485111550, typeof(sin)),
                            type,
                            TDS_Token.DecodeCachedString(typeof(EmptyFilter), 5, 1094126846)
                        }, 829, 798));
                    }
                }
                buffer.Append(StringResolver.DecodeString(0L, null, 994170724, 2)).Append(StringResolver.DecodeString(14L, null, 994170775, 1));
            }
            else
            {
                buffer.Append(StringResolver.DecodeString(5L, null, 994170569, 4)).Append(StringResolver.DecodeString(0L, null, 994170604, 2)).Append(StringResolver.DecodeString(15L, null, 994170648, 5)).Append(StringResolver.DecodeString(3L, null, 994170673, 6)).Append(StringResolver.DecodeString(7L, null, 994170726, 0)).Append(StringResolver.DecodeString(6L, null, 994170775, 1)).Append(StringResolver.DecodeString(8L, null, 994170758, 7)).Append(StringResolver.DecodeString(9L, null, 994170600, 6)).Append(StringResolver.DecodeString(12L, null, 994170790, 4)).Append(StringResolver.DecodeString(13L, null, 994170726, 0)).Append(StringResolver.DecodeString(7L, null, 994170782, 8));
            }
            buffer.Append(TDS_Token.DecodeCachedString(typeof(TokenReader), 5, 1094126800)).Append(name).Append(nsoftware.IPWorks.ECertMgr.DecodeString(2, 7, 675267088)).Append(ReturnValueCommand.DecodeTableEntry(1079388958, 14, 5, 8L));
            for (int i = 0; i < names.Size(); i++)
            {
                SessionOptions option = (SessionOptions)names.Get(i);
                string column = option.Password;
                int count = 0;
                try
                {
                    count = node.CountChildren(column);
                }
                catch (Exception)
                {
                }
                // Key columns follow the same filter as value columns, so with multiple values a
                // key with no children in the node is left out.
                if (!multiple || count > 0)
                {
                    string type = ResponseParser.DecodeStringFromTable(3, 851953106, 'û');
                    // Same marker rule as for value columns: a '#' past the first character drops
                    // the final character and switches the type string.
                    if (Sha256Variant.IndexOfChar<string>(column, '#', 884, 770) > 0)
                    {
                        column = MelmeTro.core.j2cs.Converter.GetSubstring(column, 0, execmodel.ExistsExecutor.GetLength<string>(column, 'ɏ', 'ɻ') - 1);
                        type = TDS_Token.DecodeCachedString(typeof(TreeNode5), 4, 1094126813);
                    }
                    buffer.Append(nsoftware.IPWorksSSH.ESExec.ConcatStrings(new string[]
                    {
                        TDS_Token.DecodeCachedString(typeof(LookupTables.FixedBlock7), 6, 1094126803),
                        column,
                        DaemonDataSourceFactory.ResolveName('Í', 7, 1485111425, typeof(DispositionLine)),
                        this.GetDatabaseOrDefault(option),
                        DaemonDataSourceFactory.ResolveName('¥', 2, 1485111547, typeof(ParameterizedQueryModifier)),
                        type,
                        TDS_Token.DecodeCachedString(typeof(EmptyTextFormatterF), 5, 1094126846)
                    }, 715, 744));
                }
            }
            buffer.Append(ReturnValueCommand.DecodeTableEntry(1079388977, 17, 6, 4L)).Append(ResponseParser.DecodeStringFromTable(6, 851947785, 'ó')).Append(ReturnValueCommand.DecodeTableEntry(1079388903, 17, 2, 4L)).Append(target).Append(nsoftware.IPWorks.ECertMgr.DecodeString(7, 8, 675267149));
            // The target section mirrors the earlier marker check, so both places stay consistent
            // for the same column set.
            if (!found)
            {
                buffer.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ConnectionOption.DecodeString(8, 1116041869, 6), target, StringResolver.DecodeString(12L, null, 994125837, 8), '˞', 692));
            }
            else
            {
                buffer.Append(MIMEPart.DecodeString(null, 6, '#', 278981443));
            }
            buffer.Append(ReturnValueCommand.DecodeTableEntry(1079388978, 7, 5, 11L)).Append(TDS_Token.DecodeCachedString(typeof(MySQL.Core.MySqlInitialHandshakePacket), 2, 1094126807)).Append(target).Append(ConnectionOption.DecodeString(10, 1116041903, 6)).Append(target).Append(TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorks.IEPOPEvents), 7, 1094126844)).Append(StringResolver.DecodeString(15L, null, 994125916, 7));
        }

        private void AppendPrefix(ByteBuffer buffer, string name, string prefix, string url)
        {
            buffer.Append(MIMEPart.DecodeString(null, 4, '\u000C', 278981521)).Append(name).Append(ConnectionOption.DecodeString(10, 1116041946, 2)).Append(ConnectionOption.DecodeString(8, 1116041922, 8)).Append(prefix).Append(StringResolver.DecodeString(13L, null, 994125889, 8)).Append(StringResolver.DecodeString(8L, null, 994125941, 3)).Append(name).Append(TDS_Token.DecodeCachedString(typeof(SmpWriter), 4, 1094126824)).Append(StringResolver.DecodeString(15L, null, 994170582, 1)).Append(':').Append(name).Append(ReturnValueCommand.DecodeTableEntry(1079389012, 1, 1, 1L)).Append(ReturnValueCommand.DecodeTableEntry(1079388996, 19, 7, 4L)).Append(url).Append(toitalic.DecodeString(991536458, 'Ó', 3)).Append(TDS_Token.DecodeCachedString(typeof(TableNameResolver), 7, 1094126741)).Append(TDS_Token.DecodeCachedString(typeof(FeedJsonWriter), 3, 1094126733));
        }

        /// <summary>
        /// Falls back to a fixed default when the option's database name counts as missing.
        /// </summary>
        private string GetDatabaseOrDefault(SessionOptions option)
        {
            bool flag = ConfigParser.IsMissingValue(option.DatabaseName);
            if (flag)
            {
                return toitalic.DecodeString(991554489, 'Q', 2);
            }
            return option.DatabaseName;
        }
    }
}
