namespace DataAccess
{
    #region 
    using MelmeTro.core;
    using MelmeTro.Formatters;
    #endregion
    internal sealed partial class CommandExecutor2
        : TransferChannel
    {
        protected internal override string ReadSettingValue(ConfigSetting setting)
        {
            if (setting.Matches(StringResolver.DecodeString(2L, null, 994092288, 5)))
            {
                if (setting.IsQuery())
                {
                    return (string)SubExpressionWrapper.ToText<object>(this.GetAutoCommit(), 'ȇ', 580);
                }
                this.SetAutoCommit(setting.GetValueAsBoolean());
            }
            else if (setting.Matches(MIMEPart.DecodeString(null, 1, '±', 278937107)))
            {
                if (setting.IsQuery())
                {
                    return this.GetDescription();
                }
                this.SetServer(setting.GetValueAsString());
            }
            else if (setting.Matches(TDS.Core.TDS_Token.DecodeCachedString(typeof(CryptoAlgorithmFactory), 5, 1094138434)))
            {
                if (setting.IsQuery())
                {
                    return (string)SubExpressionWrapper.ToText<object>(this.IsStrictMode(), 'ň', 267);
                }
                this.SetStrictMode(setting.GetValueAsBoolean());
            }
            else if (setting.Matches(ConnectionOption.DecodeString(10, 1116060084, 5)))
            {
            }
            else if (setting.Matches(nsoftware.IPWorks.ECertMgr.DecodeString(13, 4, 675222762)))
            {
                if (setting.IsQuery())
                {
                    return (string)SubExpressionWrapper.ToText<object>(this.GetBytes2(), '˲', 689);
                }
                this.SetComplete(setting.GetValueAsBoolean());
            }
            else if (setting.Matches(ConnectionOption.DecodeString(15, 1116024971, 6)))
            {
                if (setting.IsQuery())
                {
                    return this.GetSource();
                }
                this.SetSource(setting.GetValueAsString());
            }
            else if (setting.Matches(StringResolver.DecodeString(15L, null, 994164181, 6)))
            {
                if (setting.IsQuery())
                {
                    return this.ReadRawText();
                }
                this.SetCommandText(setting.GetValueAsString());
            }
            else if (setting.Matches(ReturnValueCommand.DecodeTableEntry(1079434902, 12, 0, 12L))
                || setting.Matches(MIMEPart.DecodeString(null, 3, '\\', 278937199)))
            {
                if (setting.IsQuery())
                {
                    return (string)SubExpressionWrapper.ToText<object>(this.TotalLength, 'ġ', 354);
                }
                this.TotalLength = setting.GetValueAsLong();
            }
            else if (setting.Matches(nsoftware.IPWorks.ECertMgr.DecodeString(11, 7, 675223326)) && setting.IsQuery())
            {
                return ByteConverter.BytesToText(this.GetPayload());
            }
            else if (setting.Matches(ResponseParser.DecodeStringAlternate(7, 333552609, 'f')) && setting.IsQuery())
            {
                return this.GetCredentialString();
            }
            else if (setting.Matches(ConnectionOption.DecodeString(7, 1116060116, 1)) && setting.IsQuery())
            {
                return this.GetPath();
            }
            else if (setting.Matches(DaemonDataSourceFactory.ResolveName('\u0013', 8, 1485176574, typeof(nsoftware.IPWorks.EIPDaemon))))
            {
                if (setting.IsQuery())
                {
                    return this.GetSnapshot() ?? ResponseParser.DecodeStringAlternate(3, 333513041, ';');
                }
                this.ResetBuffer(ByteConverter.EqualsOrdinalIgnoreCase(setting.GetValue(), nsoftware.IPWorks.ECertMgr.DecodeString(8, 3, 675223473)));
            }
            else if (setting.Matches(MIMEPart.DecodeString(null, 6, 'Ã', 278966382)) && setting.IsQuery())
            {
                return this.bufferData != null
                    ? this.BuildPageText(ByteConverter.BytesToText(this.bufferData), this.Protocol)
                    : ResponseParser.DecodeStringAlternate(0, 333513042, '6');
            }
            else if (setting.Matches(nsoftware.IPWorks.ECertMgr.DecodeString(2, 5, 675223482)))
            {
                if (setting.IsQuery())
                {
                    return this.Protocol;
                }
                this.Protocol = setting.GetValue();
            }
            else if (setting.Matches(DaemonDataSourceFactory.ResolveName('õ', 3, 1485176544, typeof(nsoftware.core.ITripledesEvents))) && setting.IsQuery())
            {
                return this.GetServerCertificate();
            }
            else if (setting.Matches(nsoftware.IPWorks.ECertMgr.DecodeString(0, 5, 675265052)))
            {
                if (setting.IsQuery())
                {
                    return (string)SubExpressionWrapper.ToText<object>(this.GetCount(), '̳', 880);
                }
                this.SetOpen(setting.GetValueAsBoolean());
            }
            else if (setting.Matches(StringResolver.DecodeString(7L, null, 994150416, 0)))
            {
                if (setting.IsQuery())
                {
                    return (string)SubExpressionWrapper.ToText<object>(this.ChunkReader.GetChunkSize(), 'Æ', 133);
                }
                this.ChunkReader.SetChunkSize(setting.GetValueAsInteger());
            }
            else if (setting.Matches(ConnectionOption.DecodeString(10, 1116060096, 6)))
            {
                if (setting.IsQuery())
                {
                    return this.ChunkReader.GetPrefix();
                }
                this.ChunkReader.SetPrefix(setting.GetValueAsString());
            }
            else if (setting.Matches(nsoftware.IPWorks.ECertMgr.DecodeString(9, 6, 675253548)))
            {
                if (setting.IsQuery())
                {
                    return this.ChunkReader.GetSuffix();
                }
                this.ChunkReader.SetSuffix(setting.GetValueAsString());
            }
            else if (setting.Matches(StringResolver.DecodeString(12L, null, 994150490, 5)))
            {
                if (setting.IsQuery())
                {
                    return this.ChunkReader.GetSeparator();
                }
                this.ChunkReader.SetSeparator(setting.GetValueAsString());
            }
            else if (setting.Matches(nsoftware.IPWorks.ECertMgr.DecodeString(12, 5, 675253565)))
            {
                if (setting.IsQuery())
                {
                    return this.ChunkReader.GetCharset();
                }
                this.ChunkReader.SetCharset(setting.GetValueAsString());
            }
            else if (setting.Matches(StringResolver.DecodeString(2L, null, 994150487, 4)))
            {
                if (setting.IsQuery())
                {
                    return (string)SubExpressionWrapper.ToText<object>(this.ChunkReader.GetMinimum(), '\u0003', 64);
                }
                this.ChunkReader.SetMinimum(setting.GetValueAsInteger());
            }
            else if (setting.Matches(ConnectionOption.DecodeString(12, 1116060149, 6)))
            {
                if (setting.IsQuery())
                {
                    return (string)SubExpressionWrapper.ToText<object>(this.ChunkReader.GetMaximum(), 'Ý', 158);
                }
                this.ChunkReader.SetMaximum(setting.GetValueAsInteger());
            }
            else if (setting.Matches(ResponseParser.DecodeStringFromTable(0, 851932390, '5')))
            {
                if (setting.IsQuery())
                {
                    return this.GetUsername();
                }
                this.SetUsername(setting.GetValue());
            }
            else if (setting.Matches(StringResolver.DecodeString(10L, null, 994092328, 5)))
            {
                if (setting.IsQuery())
                {
                    return base.CloseFile();
                }
                this.SetSourceName(setting.GetValue());
            }
            else if (setting.Matches(MIMEPart.DecodeString(null, 5, 'F', 278937204)))
            {
                if (setting.IsQuery())
                {
                    return (string)SubExpressionWrapper.ToText<object>(this.options.Size, 'ľ', 381);
                }
                this.options.Size = setting.GetValueAsInteger();
            }
            else if (setting.Matches(nsoftware.IPWorks.ECertMgr.DecodeString(6, 2, 675223466)))
            {
                if (setting.IsQuery())
                {
                    return (string)SubExpressionWrapper.ToText<object>(this.BlockSize, 'ɛ', 536);
                }
                this.BlockSize = setting.GetValueAsInteger();
            }
            else if (setting.Matches(ResponseParser.DecodeStringFromTable(2, 851932402, ',')))
            {
                if (setting.IsQuery())
                {
                    return this.databaseName ?? ResponseParser.DecodeStringAlternate(8, 333513050, 'æ');
                }
                this.databaseName = setting.GetValueAsString();
            }
            else if (setting.Matches(DaemonDataSourceFactory.ResolveName('Ë', 8, 1485176513, typeof(TDS.Core.TDSPacket))))
            {
                if (setting.IsQuery())
                {
                    return (string)SubExpressionWrapper.ToText<object>(this.options.UseBinary, 'Ί', 969);
                }
                this.options.UseBinary = setting.GetValueAsBoolean();
            }
            else if (setting.Matches(MIMEPart.DecodeString(null, 0, 'g', 278937158)))
            {
                if (setting.IsQuery())
                {
                    return (string)SubExpressionWrapper.ToText<object>(this.isReady, 'ȫ', 616);
                }
                this.isReady = setting.GetValueAsBoolean();
            }
            else if (setting.Matches(nsoftware.IPWorks.ECertMgr.DecodeString(1, 8, 675223120)))
            {
                if (setting.IsQuery())
                {
                    return (string)SubExpressionWrapper.ToText<object>(this.isBusy, 'ʦ', 741);
                }
                this.isBusy = setting.GetValueAsBoolean();
            }
            else if (setting.Matches(ResponseParser.DecodeStringFromTable(7, 851932292, 'Z')))
            {
                if (setting.IsQuery())
                {
                    return (string)SubExpressionWrapper.ToText<object>(this.IsLocked, 'a', 34);
                }
                this.IsLocked = setting.GetValueAsBoolean();
            }
            else if (setting.Matches(ReturnValueCommand.DecodeTableEntry(1079434891, 23, 6, 4L)))
            {
                if (setting.IsQuery())
                {
                    return (string)SubExpressionWrapper.ToText<object>(this.isComplete2, 'µ', 246);
                }
                this.isComplete2 = setting.GetValueAsBoolean();
            }
            else if (setting.Matches(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.Expr._u), 3, 1094138473)))
            {
                if (setting.IsQuery())
                {
                    return (string)SubExpressionWrapper.ToText<object>(this.IsSecure5, 'ę', 346);
                }
                this.IsSecure5 = setting.GetValueAsBoolean();
            }
            else if (setting.Matches(toitalic.DecodeString(991522095, 'y', 7)))
            {
                if (setting.IsQuery())
                {
                    return (string)SubExpressionWrapper.ToText<object>(this.options.Append, '̠', 867);
                }
                this.options.Append = setting.GetValueAsBoolean();
            }
            else if (setting.Matches(toitalic.DecodeString(991547493, 'À', 7)))
            {
                if (setting.IsQuery())
                {
                    return (string)SubExpressionWrapper.ToText<object>(base.IsSecure, 'Ŋ', 265);
                }
                base.IsSecure = setting.GetValueAsBoolean();
            }
            else if (setting.Matches(ResponseParser.DecodeStringAlternate(2, 333552537, '\u0099')))
            {
                if (setting.IsQuery())
                {
                    return (string)SubExpressionWrapper.ToText<object>(this.IsAuthenticated, 'ɏ', 524);
                }
                this.IsAuthenticated = setting.GetValueAsBoolean();
            }
            else if (setting.Matches(ConnectionOption.DecodeString(7, 1116060132, 2)))
            {
                if (setting.IsQuery())
                {
                    return (string)SubExpressionWrapper.ToText<object>(this.GetPriority(), 'ů', 300);
                }
                this.SetPriority(setting.GetValueAsInteger());
            }
            else if (setting.Matches(ResponseParser.DecodeStringFromTable(4, 851932328, 'ð')))
            {
                if (setting.IsQuery())
                {
                    return (string)SubExpressionWrapper.ToText<object>(this.PayloadLength, 'Κ', 985);
                }
                this.PayloadLength = setting.GetValueAsInteger();
            }
            else if (setting.Matches(ReturnValueCommand.DecodeTableEntry(1079434941, 10, 6, 5L)))
            {
                if (setting.IsQuery())
                {
                    return this.instanceName ?? ResponseParser.DecodeStringAlternate(3, 333513041, 'Ã');
                }
                this.instanceName = setting.GetValueAsString();
            }
            else if (setting.Matches(toitalic.DecodeString(991547965, '6', 5)) && setting.IsQuery())
            {
                return (string)SubExpressionWrapper.ToText<object>(this.options.State, 'ɘ', 539);
            }
            else if (setting.Matches(DaemonDataSourceFactory.ResolveName('¹', 5, 1485173048, typeof(SettingsSchemaMarker))))
            {
                if (setting.IsQuery())
                {
                    return (string)SubExpressionWrapper.ToText<object>(this.Checksum, 'Ř', 283);
                }
                this.Checksum = setting.GetValueAsInteger();
                this.options.Channel.GetStream().SetChecksum(this.Checksum);
            }
            else if (setting.Matches(toitalic.DecodeString(991522085, 'Å', 6)))
            {
                if (setting.IsQuery())
                {
                    return (string)SubExpressionWrapper.ToText<object>(this.options.Passive, '̷', 884);
                }
                this.options.Passive = setting.GetValueAsBoolean();
            }
            else if (setting.Matches(StringResolver.DecodeString(9L, null, 994092509, 1)))
            {
                if (setting.IsQuery())
                {
                    return (string)SubExpressionWrapper.ToText<object>(base.IsCompressed, '϶', 949);
                }
                base.IsCompressed = setting.GetValueAsBoolean();
            }
            else if (setting.Matches(ResponseParser.DecodeStringFromTable(3, 851953214, '\u008A')) && setting.IsQuery())
            {
                return this.BuildReport();
            }
            else if (setting.Matches(ConnectionOption.DecodeString(14, 1116059156, 0)))
            {
                if (setting.IsQuery())
                {
                    return this.GetFilter() ?? ResponseParser.DecodeStringAlternate(3, 333513041, '_');
                }
                this.SetFilter(setting.GetValueAsString());
            }
            else if (setting.Matches(ConnectionOption.DecodeString(5, 1116059139, 4)) && !setting.IsQuery())
            {
                this.SetMode(2);
                this.SetCommandText(QueryPreparationStatement.ConcatenateValues<string, string>(MIMEPart.DecodeString(null, 2, '#', 278937061), setting.GetValue(), 358, 368));
            }
            else if (setting.Matches(TDS.Core.TDS_Token.DecodeCachedString(typeof(ProcessTable), 3, 1094138387)) && setting.IsQuery())
            {
                return this.RemoteFileName;
            }
            else if (setting.Matches(toitalic.DecodeString(991522122, '{', 5)))
            {
                if (setting.IsQuery())
                {
                    return (string)SubExpressionWrapper.ToText<object>(this.GetLogLevel(), '˳', 688);
                }
                this.SetLogLevel(setting.GetValueAsInteger());
            }
            else if (setting.Matches(DaemonDataSourceFactory.ResolveName('T', 7, 1485173046, typeof(MySQL.Core.MySqlCharset))))
            {
                if (setting.IsQuery())
                {
                    return string.Concat((object)this.isCompressed);
                }
                this.isCompressed = setting.GetValueAsBoolean();
                this.SetKeepAlive(this.isCompressed);
            }
            else if (setting.Matches(ResponseParser.DecodeStringAlternate(3, 333552566, 'A')))
            {
                if (setting.IsQuery())
                {
                    return string.Concat((object)this.options.Verbose);
                }
                this.options.Verbose = setting.GetValueAsBoolean();
            }
            else
            {
                return base.ReadSettingValue(setting);
            }
            return ResponseParser.DecodeStringAlternate(6, 333513044, 'P');
        }
    }
}
