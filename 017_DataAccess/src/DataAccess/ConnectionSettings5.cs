using System;

namespace DataAccess
{
    internal sealed class ConnectionSettings5
    {
        public ConnectionSettings5()
        {
            this.LoadSettings();
        }

        public void LoadSettings()
        {
            this.server = ResponseParser.DecodeStringAlternate(7, 333513045, '\u0085');
            this.values.name = ResponseParser.DecodeStringFromTable(8, 851953125, '\u0002');
            this.values.alias = ResponseParser.DecodeStringAlternate(0, 333513042, 'J');
            this.database = ResponseParser.DecodeStringAlternate(7, 333513045, 'á');
            this.values.label = ResponseParser.DecodeStringAlternate(4, 333513046, '\u008F');
            this.values.dataType = ResponseParser.DecodeStringAlternate(0, 333513042, 'B');
            this.port = ResponseParser.DecodeStringAlternate(2, 333513040, 'Á');
            this.values.owner = ResponseParser.DecodeStringAlternate(7, 333513045, 'á');
            this.values.source = ResponseParser.DecodeStringAlternate(6, 333513044, 'L');
            this.values.target = ResponseParser.DecodeStringAlternate(2, 333513040, '=');
            this.values.path = ResponseParser.DecodeStringAlternate(5, 333513047, '\u009E');
            this.values.mode = ResponseParser.DecodeStringAlternate(6, 333513044, '^');
            this.values.comment = ResponseParser.DecodeStringAlternate(3, 333513041, 'Í');
            this.values.tag = ResponseParser.DecodeStringAlternate(0, 333513042, 's');
            this.dsp = ResponseParser.DecodeStringAlternate(2, 333513040, 'U');
        }

        internal bool HasAnyValue()
        {
            if (execmodel.ExistsExecutor.ParseOrLength<string>(this.server, 'Ī', 'Ğ') > 0)
            {
                return true;
            }
            if (execmodel.ExistsExecutor.ParseOrLength<string>(this.values.alias, 'ȁ', 'ȵ') > 0)
            {
                return true;
            }
            if (execmodel.ExistsExecutor.ParseOrLength<string>(this.database, 'ʭ', 'ʙ') > 0)
            {
                return true;
            }
            if (execmodel.ExistsExecutor.ParseOrLength<string>(this.dsp, 'Ŭ', 'Ř') > 0)
            {
                return true;
            }
            if (execmodel.ExistsExecutor.ParseOrLength<string>(this.values.label, 'Ȃ', 'ȶ') > 0)
            {
                return true;
            }
            if (execmodel.ExistsExecutor.ParseOrLength<string>(this.values.dataType, 'Χ', 'Γ') > 0)
            {
                return true;
            }
            if (execmodel.ExistsExecutor.ParseOrLength<string>(this.port, 'ȯ', 'ț') > 0)
            {
                return true;
            }
            if (execmodel.ExistsExecutor.ParseOrLength<string>(this.values.owner, 'ɂ', 'ɶ') > 0)
            {
                return true;
            }
            if (execmodel.ExistsExecutor.ParseOrLength<string>(this.values.source, '\u0099', '\u00AD') > 0)
            {
                return true;
            }
            if (execmodel.ExistsExecutor.ParseOrLength<string>(this.values.target, 'ɼ', 'Ɉ') > 0)
            {
                return true;
            }
            if (this.values.path.Length > 0)
            {
                return true;
            }
            if (this.values.tag.Length > 0)
            {
                return true;
            }
            if (this.values.comment.Length > 0)
            {
                return true;
            }
            return this.values.mode.Length > 0;
        }

        public string BuildConnectionString()
        {
            if (!this.HasAnyValue())
            {
                return ResponseParser.DecodeStringAlternate(7, 333513045, 'Ã');
            }
            ByteBuffer6 builder = new ByteBuffer6();
            CaldavEventRelay.WriteProperty(builder, DaemonDataSourceFactory.ResolveName('1', 8, 1485120483, typeof(CommandScriptRunner)), TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.BaseValue.ByteOperand), 5, 1094140010));
            CaldavEventRelay.WriteProperty(builder, DaemonDataSourceFactory.ResolveName('}', 7, 1485165045, typeof(MelmeTro.core.UpdateResultSet)), this.server);
            CaldavEventRelay.WriteProperty(builder, nsoftware.IPWorks.ECertMgr.Ⴍ(15, 4, 675248805), this.values.alias);
            if (execmodel.ExistsExecutor.ParseOrLength<string>(this.values.label, 'ĺ', 'Ď') > 0
                || execmodel.ExistsExecutor.ParseOrLength<string>(this.values.dataType, '͔', '͠') > 0
                || execmodel.ExistsExecutor.ParseOrLength<string>(this.port, 'ɡ', 'ɕ') > 0
                || execmodel.ExistsExecutor.ParseOrLength<string>(this.values.owner, '\u0095', '¡') > 0
                || execmodel.ExistsExecutor.ParseOrLength<string>(this.values.source, 'Ñ', 'å') > 0)
            {
                CaldavEventRelay.WriteProperty(builder, DaemonDataSourceFactory.ResolveName('x', 8, 1485120483, typeof(PhonebookEntry)), ResponseParser.DecodeStringFromTable(6, 851930723, '8'));
                CaldavEventRelay.WriteProperty(builder, ResponseParser.DecodeStringAlternate(5, 333556969, 'Q'), this.values.label);
                CaldavEventRelay.WriteProperty(builder, ResponseParser.DecodeStringAlternate(2, 333556888, 'I'), this.values.dataType);
                CaldavEventRelay.WriteProperty(builder, ResponseParser.DecodeStringAlternate(7, 333556869, '½'), this.port);
                CaldavEventRelay.WriteProperty(builder, DaemonDataSourceFactory.ResolveName('Ë', 1, 1485165032, typeof(execmodel.BaseValue.ShortOperations)), this.values.owner);
                CaldavEventRelay.WriteProperty(builder, DaemonDataSourceFactory.ResolveName('\u0092', 6, 1485165016, typeof(ConnectionPair2)), this.values.source);
                CaldavEventRelay.WriteProperty(builder, ResponseParser.DecodeStringAlternate(2, 333530287, '/'), ResponseParser.DecodeStringFromTable(3, 851930726, '§'));
            }
            if (execmodel.ExistsExecutor.ParseOrLength<string>(this.values.target, 'ƻ', 'Ə') > 0
                || execmodel.ExistsExecutor.ParseOrLength<string>(this.values.path, 'Õ', 'á') > 0
                || execmodel.ExistsExecutor.ParseOrLength<string>(this.values.mode, '{', 'O') > 0
                || execmodel.ExistsExecutor.ParseOrLength<string>(this.values.comment, 'ŝ', 'ũ') > 0
                || execmodel.ExistsExecutor.ParseOrLength<string>(this.values.tag, 'ɵ', 'Ɂ') > 0)
            {
                CaldavEventRelay.WriteProperty(builder, DaemonDataSourceFactory.ResolveName('Å', 1, 1485120490, typeof(execmodel.SqlSlicedStatement)), nsoftware.IPWorks.ECertMgr.Ⴍ(1, 2, 675248851));
                CaldavEventRelay.WriteProperty(builder, ResponseParser.DecodeStringAlternate(3, 333556975, 'O'), this.values.target);
                CaldavEventRelay.WriteProperty(builder, ResponseParser.DecodeStringAlternate(5, 333556895, 'Ú'), this.values.path);
                CaldavEventRelay.WriteProperty(builder, ResponseParser.DecodeStringAlternate(7, 333556869, '\u001C'), this.values.mode);
                CaldavEventRelay.WriteProperty(builder, DaemonDataSourceFactory.ResolveName('\u00A0', 6, 1485165039, typeof(TDS.Core.TDS_ControlToken)), this.values.comment);
                CaldavEventRelay.WriteProperty(builder, DaemonDataSourceFactory.ResolveName('\u0099', 2, 1485165020, typeof(NameParts)), this.values.tag);
                CaldavEventRelay.WriteProperty(builder, ResponseParser.DecodeStringAlternate(5, 333530280, 'q'), nsoftware.IPWorks.ECertMgr.Ⴍ(15, 1, 675248848));
            }
            CaldavEventRelay.WriteProperty(builder, ResponseParser.DecodeStringAlternate(0, 333530285, 'ù'), TDS.Core.TDS_Token.DecodeCachedString(typeof(SyncSession), 0, 1094140015));
            return builder.GetText();
        }

        public void ReadFromRecord(FileTransfer record)
        {
            TemplateFormatter formatter = new TemplateFormatter();
            if (record.TryResolve(TDS.Core.TDS_Token.DecodeCachedString(typeof(ColumnIdentifierResultSet), 3, 1094139937)))
            {
                record.ValidateInput(TDS.Core.TDS_Token.DecodeCachedString(typeof(AesCipher3.CbcEncryptor), 7, 1094139941));
                this.dsp = record.ReadName();
            }
            this.server = formatter.RenderTemplate(record, ReturnValueCommand.DecodeTableEntry(1079322112, 7, 2, 15L));
            this.values.alias = formatter.RenderTemplate(record, TDS.Core.TDS_Token.DecodeCachedString(typeof(AggregatePushdownMocker), 1, 1094140362));
            this.database = formatter.RenderTemplate(record, ResponseParser.DecodeStringAlternate(7, 333557580, '³'));
            this.values.label = formatter.RenderTemplate(record, MelmeTro.core.ConnectionOption.DecodeString(7, 1116068911, 4));
            this.values.dataType = formatter.RenderTemplate(record, nsoftware.IPWorks.ECertMgr.Ⴍ(3, 1, 675247404));
            this.port = formatter.RenderTemplate(record, TDS.Core.TDS_Token.DecodeCachedString(typeof(TDS.Core.TDS_ControlToken), 0, 1094140398));
            this.values.owner = formatter.RenderTemplate(record, MelmeTro.Formatters.toitalic.Ⴃ(991498814, '\u0001', 3));
            this.values.source = formatter.RenderTemplate(record, MelmeTro.core.ConnectionOption.DecodeString(5, 1116068982, 5));
            this.values.target = formatter.RenderTemplate(record, nsoftware.IPWorks.ECertMgr.Ⴍ(10, 1, 675247478));
            this.values.path = formatter.RenderTemplate(record, TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorks.IERESTEvents), 4, 1094140349));
            this.values.mode = formatter.RenderTemplate(record, ResponseParser.DecodeStringAlternate(8, 333557614, 'ª'));
            this.values.comment = formatter.RenderTemplate(record, MelmeTro.core.MIMEPart.Ⴃ(null, 6, '8', 278950789));
            this.values.tag = formatter.RenderTemplate(record, ReturnValueCommand.DecodeTableEntry(1079322168, 4, 6, 12L));
        }

        public void SetServer(string value)
        {
            this.server = value;
        }

        public void SetUser(string value)
        {
            this.values.alias = value;
        }

        public void SetDatabase(string value)
        {
            this.database = value;
        }

        public void SetPassword(string value)
        {
            this.values.label = value;
        }

        public void SetDomain(string value)
        {
            this.values.dataType = value;
        }

        public void SetPort(string value)
        {
            this.port = value;
        }

        public void SetCatalog(string value)
        {
            this.values.owner = value;
        }

        public void SetTimeout(string value)
        {
            this.values.source = value;
        }

        public void SetSchema(string value)
        {
            this.values.target = value;
        }

        public void SetToken(string value)
        {
            this.values.path = value;
        }

        public void SetCertificate(string value)
        {
            this.values.mode = value;
        }

        public void SetApplicationName(string value)
        {
            this.values.comment = value;
        }

        public void SetWorkstation(string value)
        {
            this.values.tag = value;
        }

        public string GetServer()
        {
            return this.server;
        }

        public string GetUser()
        {
            return this.values.alias;
        }

        public string GetDatabase()
        {
            return this.database;
        }

        public string GetPassword()
        {
            return this.values.label;
        }

        public string GetDomain()
        {
            return this.values.dataType;
        }

        public string GetPort()
        {
            return this.port;
        }

        public string GetCatalog()
        {
            return this.values.owner;
        }

        public string GetTimeout()
        {
            return this.values.source;
        }

        public string GetSchema()
        {
            return this.values.target;
        }

        public string GetToken()
        {
            return this.values.path;
        }

        public string GetCertificate()
        {
            return this.values.mode;
        }

        public string GetApplicationName()
        {
            return this.values.comment;
        }

        public string GetWorkstation()
        {
            return this.values.tag;
        }

        public static ConnectionSettings5 FromObject(object value)
        {
            if (value == null)
            {
                return null;
            }
            ConnectionSettings5 copy = new ConnectionSettings5();
            if (!(value is ConnectionSettings5))
            {
                return copy;
            }
            ConnectionSettings5 other = (ConnectionSettings5)value;
            copy.server = other.server;
            copy.values.name = other.values.name;
            copy.values.alias = other.values.alias;
            copy.database = other.database;
            copy.values.label = other.values.label;
            copy.values.dataType = other.values.dataType;
            copy.port = other.port;
            copy.values.owner = other.values.owner;
            copy.values.source = other.values.source;
            copy.values.target = other.values.target;
            copy.values.path = other.values.path;
            copy.values.mode = other.values.mode;
            copy.values.comment = other.values.comment;
            copy.values.tag = other.values.tag;
            copy.dsp = other.dsp;
            return copy;
        }

        public static bool AreEqual(object first, object second)
        {
            ConnectionSettings5 left = (first == null) ? new ConnectionSettings5() : (ConnectionSettings5)first;
            ConnectionSettings5 right = (second == null) ? new ConnectionSettings5() : (ConnectionSettings5)second;
            if (!SmpSessionTable.KeysEqual<string, string>(left.server, right.server, 'β', 'Ϝ'))
            {
                return false;
            }
            if (!SmpSessionTable.KeysEqual<string, string>(left.values.name, right.values.name, 'ǹ', 'Ɨ'))
            {
                return false;
            }
            if (!SmpSessionTable.KeysEqual<string, string>(left.values.alias, right.values.alias, 'ƿ', 'Ǒ'))
            {
                return false;
            }
            if (!SmpSessionTable.KeysEqual<string, string>(left.database, right.database, '\u0083', 'í'))
            {
                return false;
            }
            if (!SmpSessionTable.KeysEqual<string, string>(left.values.label, right.values.label, 'ƫ', 'ǅ'))
            {
                return false;
            }
            if (!SmpSessionTable.KeysEqual<string, string>(left.values.dataType, right.values.dataType, 'ċ', 'ť'))
            {
                return false;
            }
            if (!SmpSessionTable.KeysEqual<string, string>(left.port, right.port, 'ʊ', 'ˤ'))
            {
                return false;
            }
            if (!SmpSessionTable.KeysEqual<string, string>(left.values.owner, right.values.owner, 'ǹ', 'Ɨ'))
            {
                return false;
            }
            if (!SmpSessionTable.KeysEqual<string, string>(left.values.source, right.values.source, 'Ⱦ', 'ɐ'))
            {
                return false;
            }
            if (!SmpSessionTable.KeysEqual<string, string>(left.values.target, right.values.target, '\u008E', 'à'))
            {
                return false;
            }
            if (!SmpSessionTable.KeysEqual<string, string>(left.values.path, right.values.path, 'χ', 'Ω'))
            {
                return false;
            }
            if (!left.values.mode.Equals(right.values.mode))
            {
                return false;
            }
            if (!left.values.comment.Equals(right.values.comment))
            {
                return false;
            }
            if (!left.values.tag.Equals(right.values.tag))
            {
                return false;
            }
            return left.dsp.Equals(right.dsp);
        }

        static ConnectionSettings5()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        private string server;

        private string database;

        private string port;

        private string dsp;

        private StringStack.ColumnInfo2 values = new StringStack.ColumnInfo2();
    }
}
