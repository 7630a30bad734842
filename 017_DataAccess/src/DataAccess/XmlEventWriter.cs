namespace DataAccess {
    using System;
    using System.IO;
    
    
    internal sealed class XmlEventWriter : ConnectionHandler2 {
        
        private string newLine;
        
        private ByteStream output;
        
        private NodeStack elements;
        
        private int stage;
        
        private char quoteChar;
        
        private nsoftware.IPWorksSSH.DefaultECertMgrEvents.XmlWriterState state;

        public XmlEventWriter(object events, object owner) : 
                base(owner) {
            this.state = new nsoftware.IPWorksSSH.DefaultECertMgrEvents.XmlWriterState();
            bool flag;
            this.state.Label = ((string)(ResponseParser.DecodeStringAlternate(5, 333513047, '×')));
            this.state.Name = ResponseParser.DecodeStringAlternate(4, 333518437, 'ü') as string;
            this.newLine = DaemonDataSourceFactory.ResolveName('d', 0, 1485138190, typeof(MelmeTro.core.ProviderFunctionsFilter));
            this.state.Options = null;
            this.output = null;
            this.state.IsEnabled = true;
            this.state.IsOpen = true;
            this.state.Reader = new ByteBuffer7();
            this.elements = new NodeStack();
            this.stage = 0;
            this.state.Depth = 0;
            this.quoteChar = '"';
            this.state.IsClosed = false;
            flag = (events is nsoftware.core.IXmlwEvents);
            if (flag) {
                this.state.XmlEvents = ((nsoftware.core.IXmlwEvents)events);
            }
            ((DataChannelBase)this).SetServerName(ResponseParser.DecodeStringFromTable(4, 851957644, 'Ú'));
        }

        public string GetKeepAlive() {
            return (this.state.Label as string);
        }

        public void ValidateTitle(string fileName) {
            bool flag;
            this.state.Label = fileName ?? ResponseParser.DecodeStringAlternate(5, 333513047, '¿');
            flag = !(this.state.Label.Length > 0);
            if (flag) {
                this.state.Options = null;
            }
        }

        public string GetStatusMessage() {
            return ((string)this.state.Name);
        }

        public void ReadText(string indent) {
            this.state.Name = indent ?? ResponseParser.DecodeStringAlternate(1, 333513043, 'Ä');
        }

        public string GetActive() {
            return this.newLine;
        }

        public void ParseNumber(string lineBreak) {
            this.newLine = lineBreak ?? ResponseParser.DecodeStringAlternate(3, 333513041, 'V');
        }

        public bool GetStopRequested() {
            return this.state.IsEnabled;
        }

        public void SetStatusBit(bool value) {
            this.state.IsEnabled = value;
        }

        public char GetStatusText() {
            return this.quoteChar;
        }

        public void SetQuoteChar(char value) {
            this.quoteChar = value;
        }

        public byte[] StopThreads() {
            return (this.state.Reader.ToArray() as byte[]);
        }

        protected internal override string ReadValue(QueryParser parser) {
            if (parser.ContainsValue(MelmeTro.core.MIMEPart.Ⴃ(null, 4, 'þ', 278947889))) {
                if (parser.HasNoSeparator()) {
                    return ((string)(SubExpressionWrapper.ToText<object>(((object)(this.GetStopRequested())), '¤', 231)));
                }
                this.SetStatusBit(parser.ValidateTokens());
                return ResponseParser.DecodeStringAlternate(0, 333513042, 'ð');
            }
            if (parser.ContainsValue(MelmeTro.Formatters.toitalic.Ⴃ(991504172, '\u000E', 3))) {
                if (parser.HasNoSeparator()) {
                    return ((string)(SubExpressionWrapper.ToText<object>(((object)(this.GetStatusText())), 'ǋ', 392)));
                }
                this.SetQuoteChar(parser.GetSourceText()[0]);
                return ResponseParser.DecodeStringAlternate(0, 333513042, 'ð');
            }
            return base.ReadValue(parser);
        }

        public void PumpWorker() {
            try {
                this.CloseOutput();
            }
            catch (AppException) {
            }
            this.state.Reader.Trim();
            this.elements.Clear();
            this.stage = 0;
            this.state.Depth = 0;
            this.state.IsClosed = false;
        }

        public void GetWorkerThread() {
            AppException error = null;
            try {
                while (elements.Count() > 0) {
                    this.GetStatusDetail();
                }
            }
            catch (AppException ex) {
                error = ex;
            }
            this.CloseOutput();
            this.elements.Clear();
            this.stage = 0;
            this.state.Depth = 0;
            if (error != null) {
                throw error;
            }
        }

        public void AttachWriter(ByteStream stream) {
            bool flag;
            this.state.Options = stream;
            flag = (this.state.Options != null);
            if (flag) {
                this.state.Label = ((string)(ResponseParser.DecodeStringAlternate(0, 333513042, '\u0005')));
            }
        }

        public void AddEntry(string name, string namespaceUri) {
            string[] prefix = new string[1];
            string[] localName = new string[1];
            this.SplitName(name, prefix, localName);
            this.Transition(1);
            ItemRecord element = new ItemRecord(prefix[0], localName[0], namespaceUri);
            if (this.elements.IsEmpty()) {
                element.AddItem(ResponseParser.DecodeStringAlternate(1, 333513043, 'y'), ResponseParser.DecodeStringAlternate(2, 333513040, 'Ø')).ႷႳႷ(true);
            }
            this.elements.Append((object)element);
            if ((this.FindNamespace(prefix[0], namespaceUri, true) == null)) {
                element.AddItem(prefix[0], namespaceUri);
            }
            this.WriteRaw(QueryPreparationStatement.ConcatenateValues<string, string>(nsoftware.IPWorks.ECertMgr.Ⴍ(1, 6, 675264711), name, 17, 7));
        }

        public void GetStatusDetail() {
            this.Transition(2);
            this.elements.Pop();
        }

        public void WriteElement(string name, string namespaceUri, string text) {
            this.AddEntry(name, namespaceUri);
            this.SetServerName(text);
            this.GetStatusDetail();
        }

        public void WriteAttribute(string name, string namespaceUri, string value) {
            string[] localName = new string[1];
            string[] prefix = new string[1];
            this.SplitName(name, prefix, localName);
            this.Transition(3);
            if (this.IsReservedPrefix(prefix[0], localName[0])) {
                this.WriteRaw(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ReturnValueCommand.DecodeTableEntry(1079453775, 31, 8, 2L), name, ResponseParser.DecodeStringAlternate(2, 333513745, 'ë'), 'é', 131));
                this.WriteQuoted(value);
                return;
            }
            if (this.IsNamespaceDeclaration(prefix, localName)) {
                if ((this.FindNamespace(localName[0], value, true) == null)) {
                    ((ItemRecord)this.elements.Peek()).AddItem(localName[0], value);
                }
                return;
            }
            this.WriteRaw(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ReturnValueCommand.DecodeTableEntry(1079453762, 14, 5, 2L), name, ResponseParser.DecodeStringAlternate(0, 333513747, 'z'), 'Y', 51));
            this.WriteQuoted(value);
            if (this.IsNullOrEmpty(prefix[0]) && this.IsNullOrEmpty(namespaceUri)) {
                return;
            }
            if (this.IsNullOrEmpty(prefix[0])) {
                prefix[0] = ((ItemRecord)this.elements.Peek()).Title;
            }
            if ((this.FindNamespace(prefix[0], namespaceUri, false) == null)) {
                ((ItemRecord)this.elements.Peek()).AddItem(prefix[0], namespaceUri);
            }
        }

        public void SetServerName(string text) {
            if (text == null || text.Length <= 0) {
                return;
            }
            this.Transition(4);
            this.WriteContent(text, true);
        }

        public void GetValueLength(string text) {
            if (text == null || text.Length <= 0) {
                return;
            }
            this.Transition(8);
            this.WriteContent(text, false);
        }

        public void WriteComment(string text) {
            if (text == null || text.Length <= 0) {
                return;
            }
            this.Transition(5);
            this.WriteRaw(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.SqlConditionNode), 5, 1094145644));
            this.WriteContent(text, true);
            this.WriteRaw(StringResolver.DecodeString(0L, null, 994110571, 7));
        }

        public void WriteProcessingInstruction(string text) {
            if (text == null || text.Length <= 0) {
                return;
            }
            this.Transition(6);
            this.WriteContent(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringAlternate(3, 333561537, 'á'), text, StringResolver.DecodeString(3L, null, 994090677, 0), '̍', 871), false);
        }

        public void WriteDeclaration(string version, bool withEncoding, bool standalone) {
            this.Transition(7);
            this.WriteRaw(ResponseParser.DecodeStringFromTable(6, 851903349, '\u0092'));
            this.WriteQuoted(version);
            if (withEncoding) {
                this.WriteRaw(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.smdxRollback), 3, 1094145634));
                this.WriteQuoted(StringUtil.ႠႣ());
            }
            if (standalone) {
                this.WriteRaw(DaemonDataSourceFactory.ResolveName('E', 3, 1485152912, typeof(EncryptedPayload)));
                this.WriteQuoted(DaemonDataSourceFactory.ResolveName('\u0091', 2, 1485130693, typeof(TransferContext)));
            }
            this.WriteRaw(DaemonDataSourceFactory.ResolveName('\u0082', 2, 1485113481, typeof(LayoutMetrics)));
        }

        private bool IsNullOrEmpty(string text) {
            return ((text == null) 
                        || (text.Length == 0));
        }

        private void SplitName(string name, string[] prefix, string[] localName) {
            bool valid = false;
            prefix[0] = ResponseParser.DecodeStringAlternate(4, 333513046, 'j');
            localName[0] = name;
            int index = Sha256Variant.IndexOfChar<string>(name, ':', 100, 18);
            if (index > 0) {
                prefix[0] = StringDecoder.Substring(name, 0, index);
                localName[0] = StringDecoder.SubstringFrom(name, (index + 1));
                valid = (this.IsValidName(prefix[0]) && this.IsValidName(localName[0]));
            }
            else if (index < 0) {
                valid = this.IsValidName(localName[0]);
            }
            if (!valid) {
                throw new AppException(402, ConditionNormalizer2.ConcatOrReplace<string, string, string>(StringResolver.DecodeString(15L, null, 994110575, 4), name, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.DaemonDSManager), 5, 1094186472), '˥', 655));
            }
        }

        private bool IsValidName(string name) {
            if (name.Length == 0) {
                return false;
            }
            if (!this.IsNameStartChar(name[0])) {
                return false;
            }
            for (int i = 1; i < name.Length; i++) {
                char c = name[i];
                if (this.IsNameStartChar(c)) {
                    continue;
                }
                if ((c == '-') || (c == '.')) {
                    continue;
                }
                if ((c >= '0') && (c <= '9')) {
                    continue;
                }
                if (c == '\u00B7') {
                    continue;
                }
                if (MelmeTro.core.SyncBlock.IsLetter(c, 798, '̺')) {
                    continue;
                }
                return false;
            }
            return true;
        }

        private bool IsNameStartChar(char c) {
            return (((c >= 'A') 
                        && (c <= 'Z')) 
                        || (((c >= 'a') 
                        && (c <= 'z')) 
                        || (c == '_')));
        }

        private bool IsNamespaceDeclaration(string[] prefix, string[] localName) {
            if (SmpSessionTable.KeysEqual<string, string>(prefix[0], ResponseParser.DecodeStringFromTable(8, 851946165, 'Ù'), 'Ȝ', 'ɲ')) {
                return true;
            }
            if ((prefix[0].Length == 0) 
                        && SmpSessionTable.KeysEqual<string, string>(localName[0], ResponseParser.DecodeStringFromTable(7, 851946170, 'á'), 'û', '\u0095')) {
                localName[0] = ResponseParser.DecodeStringAlternate(3, 333513041, 'ä');
                return true;
            }
            return false;
        }

        private bool IsReservedPrefix(string prefix, string localName) {
            return SmpSessionTable.KeysEqual<string, string>(prefix, MelmeTro.core.MIMEPart.Ⴃ(null, 8, 'm', 278958205), '»', 'Õ');
        }

        private void Transition(int next) {
            if ((this.output == null)) {
                if ((this.state.Label.Length > 0)) {
                    try {
                        this.output = ((ByteStream)((Stream)(new DelegatingStream(new FileInputStream(this.state.Label)))));
                        this.state.IsOpen = true;
                        this.state.IsClosed = false;
                    }
                    catch (IOException) {
                        throw new AppException(306, ConditionNormalizer2.ConcatOrReplace<string, string, string>(DaemonDataSourceFactory.ResolveName('&', 8, 1485111962, typeof(MelmeTro.core.IBinaryDataOperation)), this.state.Label, TDS.Core.TDS_Token.DecodeCachedString(typeof(AvgAggregate), 5, 1094186472), 'ƕ', 511));
                    }
                }
                else {
                    if ((this.state.Options != null)) {
                        this.output = this.state.Options;
                    }
                    this.state.IsOpen = this.state.IsEnabled;
                    this.state.IsClosed = false;
                }
            }
            ItemRecord current = (this.elements.IsEmpty() 
                        ? null 
                        : ((ItemRecord)(this.elements.Peek())));
            bool inStartTag = ((this.stage == 1) 
                        || (this.stage == 3));
            switch (next) {
                case 1:
                    if (inStartTag) {
                        this.WriteNamespaces(false);
                    }
                    this.WriteIndent();
                    this.state.Depth = (this.state.Depth + 1);
                    break;
                case 2:
                    if (this.elements.IsEmpty()) {
                        throw new AppException(401, ReturnValueCommand.DecodeTableEntry(1079314490, 2, 3, 1L));
                    }
                    if (inStartTag) {
                        this.WriteNamespaces(true);
                        this.state.Depth = (this.state.Depth - 1);
                    }
                    else {
                        this.state.Depth = (this.state.Depth - 1);
                        this.WriteIndent();
                        this.WriteRaw(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ReturnValueCommand.DecodeTableEntry(1079453570, 20, 1, 8L), current.GetPath(), TDS.Core.TDS_Token.DecodeCachedString(typeof(ResultCursor2), 5, 1094168030), '¤', 206));
                    }
                    break;
                case 3:
                    if (!inStartTag) {
                        throw new AppException(401, TDS.Core.TDS_Token.DecodeCachedString(typeof(TDS.Core.TDSTypeConverter), 0, 1094145564));
                    }
                    break;
                case 4:
                    if (this.elements.IsEmpty()) {
                        throw new AppException(401, StringResolver.DecodeString(9L, null, 994110610, 3));
                    }
                    if (inStartTag) {
                        this.WriteNamespaces(false);
                    }
                    current.IsLoaded = true;
                    break;
                case 5:
                    if (inStartTag) {
                        this.WriteNamespaces(false);
                    }
                    this.WriteIndent();
                    break;
                case 6:
                    if (inStartTag) {
                        this.WriteNamespaces(false);
                    }
                    if ((current != null)) {
                        current.IsLoaded = true;
                    }
                    break;
                case 7:
                    if (((this.stage != 0) 
                                && (this.stage != 2))) {
                        throw new AppException(401, ReturnValueCommand.DecodeTableEntry(1079314524, 18, 7, 11L));
                    }
                    break;
                case 8:
                    if (inStartTag) {
                        this.WriteNamespaces(false);
                    }
                    if ((current != null)) {
                        current.IsLoaded = true;
                    }
                    break;
            }
            this.stage = next;
        }

        private void WriteNamespaces(bool closeEmpty) {
            ItemRecord current;
            CellReader column;
            current = ((ItemRecord)(this.elements.Peek()));
            for (int i = 0; (i < current.Items.ႠႷ()); i = (i + 1)) {
                column = ((CellReader)(current.Items.ႠႨ(i)));
                if (column.IsEnabled11()) {
                    continue;
                }
                column.LengthTable(true);
                this.WriteRaw(MelmeTro.Formatters.toitalic.Ⴃ(991499157, '¾', 0));
                if ((column.GetSecondValue().Length > 0)) {
                    this.WriteRaw(QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.DecodeStringFromTable(2, 851956692, '\u0013'), column.GetSecondValue(), 490, 508));
                }
                this.WriteRaw(ResponseParser.DecodeStringAlternate(7, 333513748, 'L'));
                this.WriteQuoted(column.GetFirstValue());
            }
            this.WriteRaw((closeEmpty 
                            ? ResponseParser.DecodeStringAlternate(8, 333561542, '°') 
                            : TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.smdxCommit), 1, 1094168026)));
        }

        private CellReader FindNamespace(string prefix, string namespaceUri, bool allowRedeclare) {
            CellReader column;
            for (int i = 0; (i < this.elements.Count()); i = (i + 1)) {
                column = (((ItemRecord)(this.elements.PeekAt(i))).FindItem(prefix) as CellReader);
                if ((column == null)) {
                    continue;
                }
                if (column.MatchesFirstValue(namespaceUri)) {
                    return column;
                }
                if (((i != 0) 
                            || allowRedeclare)) {
                    return null;
                }
                string[] parts = new string[7];
                parts[0] = ReturnValueCommand.DecodeTableEntry(1079314539, 15, 0, 7L);
                parts[1] = prefix;
                parts[2] = MelmeTro.core.MIMEPart.Ⴃ(null, 7, '\u0002', 278949062);
                parts[3] = namespaceUri;
                parts[4] = ResponseParser.DecodeStringAlternate(1, 333561569, '\u0081');
                parts[5] = column.GetFirstValue();
                parts[6] = TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorks.IEXMPPEvents), 1, 1094186476);
                throw new AppException(401, string.Concat(parts));
            }
            return null;
        }

        private void WriteIndent() {
            if (!this.state.IsClosed) {
                return;
            }
            if ((!this.elements.IsEmpty() 
                        && ((ItemRecord)(this.elements.Peek())).IsLoaded)) {
                return;
            }
            if ((this.newLine.Length > 0)) {
                this.WriteRaw(this.newLine);
            }
            if ((this.state.Name.Length > 0)) {
                for (int i = 0; (i < this.state.Depth); i = (i + 1)) {
                    this.WriteRaw(this.state.Name);
                }
            }
        }

        private void WriteQuoted(string value) {
            this.WriteRaw(SqlExpression2.JoinStrings<object, object, object>(((object)(this.quoteChar)), this.Escape(value), ((object)(this.quoteChar)), 439, 416));
        }

        private void WriteRaw(string text) {
            this.WriteContent(text, false);
        }

        private void WriteContent(string text, bool escape) {
            string content;
            if (text == null || text.Length <= 0) {
                return;
            }
            if (!escape) {
                content = text;
            }
            else {
                content = this.Escape(text);
            }
            this.WriteBytes(StringUtil.ႠႠ(content));
        }

        private void WriteBytes(byte[] data) {
            this.state.IsClosed = true;
            if ((this.output == null)) {
                this.state.Reader.WriteBuffer(data);
                return;
            }
            try {
                this.output.Write(data, 0, data.Length);
            }
            catch (IOException ex) {
                throw new AppException(((Exception)(ex)));
            }
        }

        private void CloseOutput() {
            if ((this.state.IsOpen 
                        && (this.output != null))) {
                try {
                    this.output.CloseStream();
                }
                catch (IOException) {
                }
            }
            this.output = null;
            this.state.Options = null;
            this.state.IsClosed = false;
        }
        
        private string Escape(string text) {
            text = text.Replace(TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorksSSH.IESSHReverseTunnelEvents), 1, 1094166774), ReturnValueCommand.DecodeTableEntry(1079458707, 8, 3, 13L));
            text = text.Replace(nsoftware.IPWorks.ECertMgr.Ⴍ(0, 4, 675264709), ResponseParser.DecodeStringAlternate(6, 333519778, '}'));
            text = text.Replace(TDS.Core.TDS_Token.DecodeCachedString(typeof(SecTrustResultType), 2, 1094168025), nsoftware.IPWorks.ECertMgr.Ⴍ(8, 2, 675263373));
            text = text.Replace(StringResolver.DecodeString(3L, null, 994163252, 2), DaemonDataSourceFactory.ResolveName('\'', 3, 1485130350, typeof(EventForwarder)));
            text = text.Replace(StringResolver.DecodeString(12L, null, 994161520, 8), MelmeTro.Formatters.toitalic.Ⴃ(991553626, '+', 8));
            return text;
        }
        
        public override void FireError(int code, string description) {
            bool flag;
            flag = (this.state.XmlEvents == null);
            if (!flag) {
                this.state.XmlEvents.FireError(code, description);
            }
        }

        static XmlEventWriter() 
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
