namespace DataAccess
{
    internal class ConnectionSettings4 : RecordBase
    {
        private int flagValue;
        private int modeValue;
        private int limitValue;
        public int Timeout;
        protected internal CacheNode Root;
        private CacheNode parent;
        public bool IsNew;
        private ConnectionSetting.Descriptor descriptor;

        public ConnectionSettings4(string first)
            : this(first, ResponseParser.DecodeStringAlternate(0, 333513042, '\u001F'), ResponseParser.DecodeStringAlternate(5, 333513047, '\u007F'))
        {
        }

        public ConnectionSettings4(string first, string second)
            : this(first, second, ResponseParser.DecodeStringAlternate(8, 333513050, 'a'))
        {
        }

        /// <summary>
        /// The three writes run after the base constructor has built the root, since each one walks
        /// from Root.
        /// </summary>
        public ConnectionSettings4(string first, string second, string third)
            : this(null, null, -1, ResponseParser.DecodeStringAlternate(7, 333513045, 'Õ'))
        {
            WriteDelete(first);
            WriteKeywordBlock(second);
            WriteJoin(third);
        }

        public ConnectionSettings4()
            : this(null, null, -1, ResponseParser.DecodeStringAlternate(4, 333513046, '÷'))
        {
        }

        /// <summary>
        /// All fields are reset before the arguments are applied. A null root gets a new node under
        /// parent, and non-empty text marks the instance as not new, so that text is served as the
        /// cached rendering.
        /// </summary>
        public ConnectionSettings4(CacheNode root, CacheNode parent, int timeout, string text)
        {
            descriptor = new ConnectionSetting.Descriptor();
            descriptor.Index = 0;
            flagValue = 0;
            modeValue = 0;
            limitValue = 0;
            Timeout = -1;
            Root = null;
            this.parent = null;
            IsNew = true;
            Title = ResponseParser.DecodeStringAlternate(7, 333513045, 'Í');
            descriptor.Kind = new ItemList();
            if (root == null)
            {
                root = new CacheNode(parent, ResponseParser.DecodeStringAlternate(6, 333513044, 'Y'), nsoftware.IPWorks.ECertMgr.DecodeString(timeout, 3, 675280768), ResponseParser.DecodeStringAlternate(8, 333513050, '¶'), nsoftware.IPWorks.ECertMgr.DecodeString(0, 4, 675280775), new ItemList(), new ItemList(), -1, -1);
            }
            Root = root;
            this.parent = parent;
            Timeout = timeout;
            if (text.Length > 0)
            {
                IsNew = false;
            }
            Title = text;
        }

        public CacheNode GetNode()
        {
            return Root;
        }

        public void SetChildren(ItemList list)
        {
            descriptor.Kind = list;
        }

        protected internal ConnectionEntry3 FindEntry(ItemList list, string key)
        {
            for (int i = 0; i < list.CountItems(); i++)
            {
                if (((ConnectionEntry3)list.GetItem(i)).GetCrLf() == key)
                {
                    return (ConnectionEntry3)list.GetItem(i);
                }
            }
            return null;
        }

        /// <summary>
        /// Splits a single path at its separator into node path and entry key, then returns the
        /// parsed kind of that entry, or -1 when the node or entry is missing.
        /// </summary>
        public int IndexOfName(string path)
        {
            CacheNode node = Root;
            string key = StringDecoder.SubstringFrom(path, path.IndexOf(nsoftware.IPWorks.ECertMgr.DecodeString(3, 1, 675265719)) + 1);
            path = StringDecoder.Substring(path, 0, path.IndexOf(nsoftware.IPWorks.ECertMgr.DecodeString(9, 0, 675265718)));
            node = node.FindChild(path);
            if (node != null && FindEntry(node.Names, key) != null)
            {
                return ParseKind(FindEntry(node.Names, key).GetOsMajorVersion());
            }
            return -1;
        }

        /// <summary>
        /// Walks a dotted path; a segment containing the key separator after its first character
        /// ends with the entry key. An empty key returns the node's text, otherwise the named
        /// entry's value; a missing node or entry yields the fallback string rather than null.
        /// </summary>
        public string ReadValue(string path)
        {
            string[] parts = StringDecoder.SplitStringSimple(path, ResponseParser.DecodeStringAlternate(5, 333515557, 'x'));
            CacheNode node = Root;
            string key = ResponseParser.DecodeStringAlternate(8, 333513050, 'Z');
            for (int i = 0; i < parts.Length; i++)
            {
                string part = parts[i];
                // The test is > 0, not >= 0, so a separator in the first position is not read as a
                // key split.
                if (part.IndexOf(nsoftware.IPWorks.ECertMgr.DecodeString(7, 4, 675265714)) > 0)
                {
                    key = StringDecoder.SubstringFrom(part, part.IndexOf(nsoftware.IPWorks.ECertMgr.DecodeString(5, 6, 675265712)) + 1);
                    part = StringDecoder.Substring(part, 0, part.IndexOf(nsoftware.IPWorks.ECertMgr.DecodeString(14, 0, 675265718)));
                }
                node = node.FindChild(part);
                if (node == null)
                {
                    return ResponseParser.DecodeStringAlternate(4, 333513046, '·');
                }
            }
            if (key.Length <= 0)
            {
                return node.ToText();
            }
            if (FindEntry(node.Names, key) != null)
            {
                return FindEntry(node.Names, key).GetOsMajorVersion();
            }
            return ResponseParser.DecodeStringAlternate(7, 333513045, 'Ø');
        }

        public string GetOsMajorVersion()
        {
            return ReadValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.SqlConditionExists), 3, 1094140134));
        }

        public string GetCrLf()
        {
            return ReadValue(ResponseParser.DecodeStringAlternate(1, 333556856, '´'));
        }

        public string ReadDatabase()
        {
            return ReadValue(nsoftware.IPWorks.ECertMgr.DecodeString(7, 0, 675249147));
        }

        public string GetHeaderSeparator()
        {
            return ReadValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(IStatusNotifier), 6, 1094140048));
        }

        public string GetQuoteString()
        {
            return ReadValue(ResponseParser.DecodeStringAlternate(8, 333556835, '×'));
        }

        public string ReadFilePath()
        {
            return ReadValue(MelmeTro.core.MIMEPart.DecodeString(null, 7, 'Á', 278950539));
        }

        public string ReadSchema()
        {
            return ReadValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(EncryptorFactory), 4, 1094186867));
        }

        /// <summary>
        /// The stored entry wins over the field; -1 from IndexOfName means absent, so a stored kind
        /// can never itself be -1.
        /// </summary>
        public int GetCursor()
        {
            int value = IndexOfName(StringResolver.DecodeString(9L, null, 994084812, 1));
            return value == -1 ? descriptor.Index : value;
        }

        public string ReadServer()
        {
            return ReadValue(DaemonDataSourceFactory.ResolveName('J', 4, 1485164826, typeof(nsoftware.core.ITwofishEvents)));
        }

        public string ReadTimeoutText()
        {
            return ReadValue(ResponseParser.DecodeStringFromTable(7, 851930930, '8'));
        }

        public string ReadCharset()
        {
            return ReadValue(MelmeTro.Formatters.toitalic.DecodeString(991499195, '\u0088', 3));
        }

        public string ReadProtocol()
        {
            return ReadValue(MelmeTro.Formatters.toitalic.DecodeString(991536531, 'O', 5));
        }

        public string ReadAuthType()
        {
            return ReadValue(ReturnValueCommand.DecodeTableEntry(1079433141, 3, 3, 0L));
        }

        public string ReadRegion()
        {
            return ReadValue(nsoftware.IPWorks.ECertMgr.DecodeString(2, 2, 675257949));
        }

        public string ReadDriver()
        {
            return ReadValue(ResponseParser.DecodeStringAlternate(4, 333556765, 'þ'));
        }

        public string ReadEncoding()
        {
            return ReadValue(MelmeTro.core.MIMEPart.DecodeString(null, 6, '\u0012', 278981220));
        }

        public string ReadLocale()
        {
            return ReadValue(ReturnValueCommand.DecodeTableEntry(1079322029, 22, 5, 6L));
        }

        public string ReadSslMode()
        {
            return ReadValue(StringResolver.DecodeString(2L, null, 994084863, 3));
        }

        public string ReadCertificate()
        {
            return ReadValue(DaemonDataSourceFactory.ResolveName('Î', 5, 1485164815, typeof(EvdeFen.Sql.SqlOffsetFetch)));
        }

        public string ReadAlias()
        {
            return ReadValue(ResponseParser.DecodeStringFromTable(4, 851930818, '\u0019'));
        }

        public string ReadVersion()
        {
            return ReadValue(MelmeTro.Formatters.toitalic.DecodeString(991499215, 'Ã', 5));
        }

        public string ReadCatalog()
        {
            return ReadValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(BufferedReadStream), 0, 1094136358));
        }

        public string ReadSchemaName()
        {
            return ReadValue(nsoftware.IPWorks.ECertMgr.DecodeString(7, 1, 675249133));
        }

        public string ReadOwner()
        {
            return ReadValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.COT), 3, 1094140038));
        }

        public int GetFlags()
        {
            int value = IndexOfName(ResponseParser.DecodeStringAlternate(7, 333556737, '\u000B'));
            return value == -1 ? flagValue : value;
        }

        public string ReadTag()
        {
            return ReadValue(ResponseParser.DecodeStringAlternate(5, 333538070, '\u0007'));
        }

        public string ReadScope()
        {
            return ReadValue(MelmeTro.core.ConnectionOption.DecodeString(8, 1116034322, 5));
        }

        public int GetMode()
        {
            int value = IndexOfName(StringResolver.DecodeString(11L, null, 994084849, 3));
            return value == -1 ? modeValue : value;
        }

        public string ReadLabel()
        {
            return ReadValue(DaemonDataSourceFactory.ResolveName('º', 3, 1485114254, typeof(PassthroughQueryHandler)));
        }

        public int GetLimit()
        {
            int value = IndexOfName(ResponseParser.DecodeStringFromTable(7, 851930834, 'a'));
            return value == -1 ? limitValue : value;
        }

        public string ReadToken()
        {
            return ReadValue(ResponseParser.DecodeStringFromTable(7, 851945220, '\u0012'));
        }

        public void WriteRaw(string value)
        {
            WriteNamed(TDS.Core.TDS_Token.DecodeCachedString(typeof(SecondaryDbFactory), 3, 1094140134), value);
        }

        public void WriteDot(string value)
        {
            WriteNamed(ResponseParser.DecodeStringAlternate(3, 333556858, '0'), value);
        }

        public void WriteQuoted(string value)
        {
            WriteNamed(nsoftware.IPWorks.ECertMgr.DecodeString(2, 0, 675249147), value);
        }

        public void WriteBracket(string value)
        {
            WriteNamed(TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorks.IEJSONEvents), 2, 1094140052), value);
        }

        public void WriteComma(string value)
        {
            WriteNamed(ResponseParser.DecodeStringAlternate(0, 333556843, 'Þ'), value);
        }

        public void WriteStatement(string value)
        {
            WriteNamed(MelmeTro.core.MIMEPart.DecodeString(null, 3, '\r', 278950543), value);
        }

        /// <summary>
        /// The paired kind entry is written after the value, so on a non-empty value the node
        /// already exists for SetKind to tag; on an empty value SetKind removes it instead.
        /// </summary>
        public void WriteKeywordBlock(string value)
        {
            WriteNamed(TDS.Core.TDS_Token.DecodeCachedString(typeof(ISessionHost), 4, 1094186867), value);
            SetKind(StringResolver.DecodeString(13L, null, 994084815, 2), GetCursor(), value.Length == 0);
        }

        public void SetCursor(int value)
        {
            descriptor.Index = value;
            SetKind(StringResolver.DecodeString(11L, null, 994084810, 7), value, false);
        }

        public void WriteFunction(string value)
        {
            WriteNamed(DaemonDataSourceFactory.ResolveName('+', 2, 1485164828, typeof(TDS.Core.TDS_FEATUREEXTACK)), value);
        }

        public void WriteOperator(string value)
        {
            WriteNamed(ResponseParser.DecodeStringFromTable(3, 851930934, '\u0099'), value);
        }

        public void WriteAlias(string value)
        {
            WriteNamed(MelmeTro.Formatters.toitalic.DecodeString(991499192, 'Þ', 0), value);
        }

        public void WriteTable(string value)
        {
            WriteNamed(MelmeTro.Formatters.toitalic.DecodeString(991536534, 'n', 0), value);
        }

        public void WriteColumn(string value)
        {
            WriteNamed(ReturnValueCommand.DecodeTableEntry(1079433143, 2, 1, 0L), value);
        }

        public void WriteValue(string value)
        {
            WriteNamed(nsoftware.IPWorks.ECertMgr.DecodeString(11, 5, 675257946), value);
        }

        public void WriteLiteral(string value)
        {
            WriteNamed(ResponseParser.DecodeStringAlternate(6, 333556767, '±'), value);
        }

        public void WriteJoin(string value)
        {
            WriteNamed(MelmeTro.core.MIMEPart.DecodeString(null, 5, '\u0094', 278981223), value);
        }

        public void WriteWhere(string value)
        {
            WriteNamed(ReturnValueCommand.DecodeTableEntry(1079322030, 9, 6, 5L), value);
        }

        public void WriteOrder(string value)
        {
            WriteNamed(StringResolver.DecodeString(8L, null, 994084860, 0), value);
        }

        public void WriteGroup(string value)
        {
            WriteNamed(DaemonDataSourceFactory.ResolveName('\u0093', 0, 1485164810, typeof(EvdeFen.Sql.SqlCriteria)), value);
        }

        public void WriteHaving(string value)
        {
            WriteNamed(ResponseParser.DecodeStringFromTable(1, 851930823, 'y'), value);
        }

        public void WriteLimit(string value)
        {
            WriteNamed(MelmeTro.Formatters.toitalic.DecodeString(991499213, '^', 7), value);
        }

        public void WriteOffset(string value)
        {
            WriteNamed(TDS.Core.TDS_Token.DecodeCachedString(typeof(TaggedEntry), 0, 1094136358), value);
        }

        public void WriteUnion(string value)
        {
            WriteNamed(nsoftware.IPWorks.ECertMgr.DecodeString(2, 2, 675249134), value);
        }

        public void WriteSelect(string value)
        {
            WriteNamed(TDS.Core.TDS_Token.DecodeCachedString(typeof(DaemonDataSourceFactory), 1, 1094140036), value);
            SetKind(ResponseParser.DecodeStringAlternate(3, 333556741, 'î'), GetFlags(), value.Length == 0);
        }

        public void SetIndex(int value)
        {
            flagValue = value;
            SetKind(ResponseParser.DecodeStringAlternate(5, 333556739, 'U'), value, false);
        }

        public void WriteInsert(string value)
        {
            WriteNamed(ResponseParser.DecodeStringAlternate(2, 333538065, '\t'), value);
        }

        public void WriteUpdate(string value)
        {
            WriteNamed(MelmeTro.core.ConnectionOption.DecodeString(1, 1116034321, 6), value);
            SetKind(StringResolver.DecodeString(0L, null, 994084858, 8), GetMode(), value.Length == 0);
        }

        public void SetDepthCursor(int value)
        {
            modeValue = value;
            SetKind(StringResolver.DecodeString(11L, null, 994084851, 1), value, false);
        }

        public void WriteDelete(string value)
        {
            WriteNamed(DaemonDataSourceFactory.ResolveName('Ú', 2, 1485114255, typeof(KeyMaterial)), value);
            SetKind(ResponseParser.DecodeStringFromTable(6, 851930835, '\u0018'), GetLimit(), value.Length == 0);
        }

        public void SetLevel(int value)
        {
            limitValue = value;
            SetKind(ResponseParser.DecodeStringFromTable(4, 851930833, 'Z'), value, false);
        }

        public void WriteReturn(string value)
        {
            WriteNamed(ResponseParser.DecodeStringFromTable(1, 851945218, '§'), value);
        }

        /// <summary>
        /// Records the numeric option kind as an entry on the node addressed by path. When remove
        /// is true the whole node named by the path prefix is dropped from the root first; the
        /// FindChild check that follows then finds nothing and returns, so removal leaves no marker
        /// behind.
        /// </summary>
        private void SetKind(string path, int kind, bool remove)
        {
            CacheNode node = Root;
            string key = StringDecoder.SubstringFrom(path, path.IndexOf(nsoftware.IPWorks.ECertMgr.DecodeString(6, 3, 675265717)) + 1);
            path = StringDecoder.Substring(path, 0, path.IndexOf(nsoftware.IPWorks.ECertMgr.DecodeString(kind, 1, 675265719)));
            if (remove)
            {
                Root.RemoveByName(path);
            }
            // SetKind never creates nodes; if the owning node is absent the kind is silently not
            // stored, though the matching field setter has already kept the value.
            if (node.FindChild(path) == null)
            {
                return;
            }
            node = node.FindChild(path);
            ConnectionEntry3 entry = FindEntry(node.Names, key);
            if (entry != null)
            {
                // Stores the kind as its textual name from KindName; ParseKind maps that name
                // back, with any unknown name reading as 0.
                entry.Tag = KindName(kind);
            }
            else
            {
                entry = new ConnectionEntry3(key, ResponseParser.DecodeStringAlternate(0, 333513042, '3'), ResponseParser.DecodeStringAlternate(6, 333513044, '\u0082'), KindName(kind));
                node.Names.Add(entry);
            }
            IsNew = true;
        }

        public void WriteNamed(string path, string value)
        {
            // An empty value means deletion; it goes to RemovePath and never creates nodes, so
            // writing "" to a missing path leaves the tree unchanged.
            if (value.Length == 0)
            {
                RemovePath(path);
                return;
            }
            string[] parts = StringDecoder.SplitStringSimple(path, ResponseParser.DecodeStringAlternate(5, 333515557, '"'));
            CacheNode node = Root;
            string key = ResponseParser.DecodeStringAlternate(2, 333513040, '´');
            for (int i = 0; i < parts.Length; i++)
            {
                string part = parts[i];
                if (part.IndexOf(nsoftware.IPWorks.ECertMgr.DecodeString(6, 8, 675265726)) > 0)
                {
                    key = StringDecoder.SubstringFrom(part, part.IndexOf(nsoftware.IPWorks.ECertMgr.DecodeString(5, 8, 675265726)) + 1);
                    part = StringDecoder.Substring(part, 0, part.IndexOf(nsoftware.IPWorks.ECertMgr.DecodeString(6, 3, 675265717)));
                }
                // Missing path segments are created on the way down, so a write always lands on a
                // node even in a fresh document.
                if (node.FindChild(part) == null)
                {
                    CacheNode child = new CacheNode();
                    child.Reset(ResponseParser.DecodeStringAlternate(0, 333513042, '\u008D'), part, StringResolver.DecodeString(7L, null, 994165452, 8));
                    node.AttachChild(child);
                    node = node.FindChild(part);
                }
                else
                {
                    node = node.FindChild(part);
                }
            }
            // Without a key the value becomes the node's text; with a key it becomes an entry on
            // the node's Names list, updated in place if that key already exists.
            if (key.Length <= 0)
            {
                node.SetText(value);
                IsNew = true;
                return;
            }
            ConnectionEntry3 entry = FindEntry(node.Names, key);
            // The entry branch does not set IsNew, so a cached ReadConnectionString result can
            // survive an entry-only write; only text writes and removals mark the cache stale.
            if (entry != null)
            {
                entry.Tag = value;
            }
            else
            {
                entry = new ConnectionEntry3(key, ResponseParser.DecodeStringAlternate(1, 333513043, 'þ'), ResponseParser.DecodeStringAlternate(5, 333513047, 'g'), value);
                node.Names.Add(entry);
            }
        }

        private void RemovePath(string path)
        {
            string[] parts = StringDecoder.SplitStringSimple(path, ResponseParser.DecodeStringAlternate(7, 333515559, 'Ä'));
            CacheNode node = Root;
            string key = ResponseParser.DecodeStringAlternate(7, 333513045, 'î');
            for (int i = 0; i < parts.Length; i++)
            {
                string part = parts[i];
                if (part.IndexOf(nsoftware.IPWorks.ECertMgr.DecodeString(13, 8, 675265726)) > 0)
                {
                    key = StringDecoder.SubstringFrom(part, part.IndexOf(nsoftware.IPWorks.ECertMgr.DecodeString(3, 0, 675265718)) + 1);
                    part = StringDecoder.Substring(part, 0, part.IndexOf(nsoftware.IPWorks.ECertMgr.DecodeString(14, 3, 675265717)));
                }
                // A path that does not exist is a no-op: the method returns before touching IsNew,
                // so the cached text stays valid.
                if (node.FindChild(part) == null)
                {
                    return;
                }
                node = node.FindChild(part);
            }
            // With no key the path names a node itself, and only the pruning loop below runs; with
            // a key that is not present, nothing is removed and IsNew is left unchanged.
            if (key.Length > 0)
            {
                ConnectionEntry3 entry = FindEntry(node.Names, key);
                if (entry == null)
                {
                    return;
                }
                node.Names.Remove(entry);
            }
            // Walks back up from the addressed node, unlinking each node that has no child nodes
            // and whose entries are empty or all share the one name tested in HasOnlyKindEntries.
            // It stops at the first node still holding content, so at most one ancestor per path
            // segment is pruned and occupied parents survive.
            for (int i = parts.Length - 1; i >= 0; i--)
            {
                // A node whose only entries are the ones HasOnlyKindEntries accepts counts as
                // empty here, so a type marker left behind by SetKind does not keep an otherwise
                // emptied node alive.
                if (node.Count() != 0 || (node.Names.CountItems() != 0 && !HasOnlyKindEntries(node.Names)))
                {
                    break;
                }
                // The child is kept before the parent is fetched through GetTail, because Unlink
                // needs the child after node has moved up a level.
                CacheNode child = node;
                node = node.GetTail();
                node.Unlink(child);
            }
            IsNew = true;
        }

        private bool HasOnlyKindEntries(ItemList entries)
        {
            bool result = true;
            for (int i = 0; i < entries.CountItems(); i++)
            {
                if (((ConnectionEntry3)entries.GetValueAt(i)).GetCrLf() != TDS.Core.TDS_Token.DecodeCachedString(typeof(StatementRouter.TableMatcher), 7, 1094170400))
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Renders lazily: the text is rebuilt only when IsNew is set or no cached Title exists,
        /// and an empty tree returns the fallback string without touching the cache.
        /// </summary>
        public string ReadConnectionString()
        {
            if (Root == null || Root.Count() == 0)
            {
                return ResponseParser.DecodeStringAlternate(0, 333513042, '¹');
            }
            if (IsNew || Title == null || Title.Length <= 0)
            {
                ByteBuffer7 buffer = new ByteBuffer7();
                WriteAllNodes(buffer);
                Title = buffer.GetAllText();
            }
            // Cleared after every read, so repeated calls reuse Title until the next change sets
            // IsNew again.
            IsNew = false;
            return Title;
        }

        /// <summary>
        /// Parses the text into a fresh tree that replaces Root. When Timeout is non-negative the
        /// new tree is also inserted into parent at that position, so Timeout must be -1 whenever
        /// parent is null.
        /// </summary>
        public virtual void Connect(string text)
        {
            FileTransfer parser = new FileTransfer(this, new object());
            parser.Reset(StringResolver.DecodeString(11L, null, 994165446, 2));
            parser.Initialize(text, true, false);
            if (Timeout > -1)
            {
                parent.InsertAt(parser.PrimarySession, Timeout);
            }
            Root = parser.PrimarySession;
            // The source text becomes the cache directly, so a read right after loading returns
            // the input unchanged rather than a re-rendering of it.
            Title = text;
            IsNew = false;
        }

        /// <summary>
        /// A top-level document writes its leading declaration, while a nested one only changes the
        /// indent. Each descriptor item adds a namespace declaration, prefixed only when its prefix
        /// differs from the compared value, before the nodes are written one level deeper.
        /// </summary>
        public void WriteAllNodes(ByteBuffer7 buffer)
        {
            string indent = ResponseParser.DecodeStringAlternate(1, 333513043, '&');
            if (parent == null)
            {
                buffer.WriteText(MelmeTro.core.ConnectionOption.DecodeString(0, 1116023785, 5));
            }
            else
            {
                indent = ResponseParser.DecodeStringAlternate(6, 333518439, '¬');
            }
            buffer.WriteText(DaemonDataSourceFactory.ResolveName('\u0008', 5, 1485138187, typeof(nsoftware.core.IRshellEvents)) + indent + TDS.Core.TDS_Token.DecodeCachedString(typeof(KeyedHashVariantG), 2, 1094187615));
            for (int i = 0; i < descriptor.Kind.CountItems(); i++)
            {
                CellReader column = (CellReader)descriptor.Kind.GetValueAt(i);
                buffer.WriteText(MelmeTro.Formatters.toitalic.DecodeString(991499159, '\u0080', 2));
                if (column.GetSecondValue() != ResponseParser.DecodeStringFromTable(3, 851946174, '6'))
                {
                    buffer.WriteText(ResponseParser.DecodeStringFromTable(1, 851956695, 'f'));
                    buffer.WriteText(column.GetSecondValue());
                }
                buffer.WriteText(ResponseParser.DecodeStringFromTable(6, 851954676, 'k'));
                buffer.WriteText(column.GetFirstValue());
                buffer.WriteText(StringResolver.DecodeString(11L, null, 994163262, 8));
            }
            buffer.WriteText(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.SqlLiteralExpression), 5, 1094168030));
            WriteNodes(Root, buffer, indent + ResponseParser.DecodeStringAlternate(3, 333518434, '¤'));
            buffer.WriteText(DaemonDataSourceFactory.ResolveName('ý', 6, 1485138184, typeof(prirolor.RedShiftDataAccess)) + indent + ResponseParser.DecodeStringAlternate(4, 333539579, '²'));
        }

        /// <summary>
        /// Recursive depth-first writer. A node with children recurses with a longer indent; a leaf
        /// with text writes it via WriteNodeText; a node with neither gets the short closing form.
        /// </summary>
        private void WriteNodes(CacheNode node, ByteBuffer7 buffer, string indent)
        {
            for (int i = 0; i < node.Count(); i++)
            {
                CacheNode child = node.NodeAt(i);
                buffer.WriteText(DaemonDataSourceFactory.ResolveName('b', 3, 1485138189, typeof(execmodel.BaseValue.LongArithmeticOperation)) + indent + nsoftware.IPWorks.ECertMgr.DecodeString(5, 2, 675264707) + child.ReadContent());
                for (int j = 0; j < child.Names.CountItems(); j++)
                {
                    ConnectionEntry3 entry = (ConnectionEntry3)child.Names.GetItem(j);
                    string name;
                    // Entries with a namespace qualifier are written as qualifier plus separator
                    // plus name, otherwise by bare name.
                    if (entry.GetQuoteString().Length > 0)
                    {
                        name = entry.GetQuoteString() + ResponseParser.DecodeStringFromTable(0, 851956694, 'h') + entry.GetCrLf();
                    }
                    else
                    {
                        name = entry.GetCrLf();
                    }
                    buffer.WriteText(ReturnValueCommand.DecodeTableEntry(1079453762, 20, 5, 1L) + name + ResponseParser.DecodeStringFromTable(1, 851954675, 'À') + entry.GetOsMajorVersion() + StringResolver.DecodeString(11L, null, 994163254, 0));
                }
                if (child.Count() != 0 || child.ToText().Length != 0)
                {
                    buffer.WriteText(TDS.Core.TDS_Token.DecodeCachedString(typeof(VersionedData), 0, 1094168027));
                    if (child.Count() <= 0)
                    {
                        if (child.ToText().Length > 0)
                        {
                            WriteNodeText(child, buffer);
                            buffer.WriteText(ReturnValueCommand.DecodeTableEntry(1079453571, 21, 0, 8L) + child.ReadContent() + TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.Updategrams), 5, 1094168030));
                        }
                    }
                    else
                    {
                        WriteNodes(child, buffer, indent + ResponseParser.DecodeStringAlternate(6, 333518439, '@'));
                        buffer.WriteText(DaemonDataSourceFactory.ResolveName('N', 3, 1485138189, typeof(IOperationListener)) + indent + ReturnValueCommand.DecodeTableEntry(1079453579, 14, 8, 15L) + child.ReadContent() + TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.j2cs.MD2CryptoServiceProvider), 1, 1094168026));
                    }
                }
                else
                {
                    buffer.WriteText(ReturnValueCommand.DecodeTableEntry(1079500417, 23, 3, 11L));
                }
            }
        }

        /// <summary>
        /// Chooses the text encoding from the node's kind entry: kind 0 escapes markup characters,
        /// kind 2 wraps the text unless the first marker appears and precedes the second, and any
        /// other kind, or no entry at all, writes the raw text.
        /// </summary>
        private void WriteNodeText(CacheNode node, ByteBuffer7 buffer)
        {
            if (FindEntry(node.Names, TDS.Core.TDS_Token.DecodeCachedString(typeof(IPreparedStatement), 7, 1094170400)) == null)
            {
                buffer.WriteText(node.ToText());
                return;
            }
            string kind = FindEntry(node.Names, TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.IProjectedSqlCollection), 0, 1094170407)).GetOsMajorVersion();
            switch (ParseKind(kind))
            {
                case 0:
                    buffer.WriteText(Escape(node.ToText(), false));
                    break;
                case 2:
                    {
                        string text = node.ToText();
                        if (text.IndexOf(ResponseParser.DecodeStringFromTable(0, 851930856, '-')) < 0
                            || text.IndexOf(TDS.Core.TDS_Token.DecodeCachedString(typeof(SessionChannel), 6, 1094168029)) < text.IndexOf(ResponseParser.DecodeStringFromTable(0, 851930856, 'P')))
                        {
                            text = ReturnValueCommand.DecodeTableEntry(1079388785, 31, 6, 9L) + text + ReturnValueCommand.DecodeTableEntry(1079388800, 3, 4, 14L);
                        }
                        buffer.WriteText(text);
                        break;
                    }
                default:
                    buffer.WriteText(node.ToText());
                    break;
            }
        }

        /// <summary>
        /// The double quote is replaced only when quotes is true; &amp;, &lt; and &gt; are always
        /// replaced, so the output stays well-formed element content.
        /// </summary>
        private static string Escape(string text, bool quotes)
        {
            TextBuffer buffer = new TextBuffer();
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                switch (ch)
                {
                    case '"':
                        if (quotes)
                        {
                            buffer.Append(DaemonDataSourceFactory.ResolveName('>', 8, 1485130341, typeof(nsoftware.core.IPoly1305Events)));
                        }
                        else
                        {
                            buffer.Append(ch);
                        }
                        break;
                    case '&':
                        buffer.Append(ReturnValueCommand.DecodeTableEntry(1079458708, 1, 4, 1L));
                        break;
                    case '<':
                        buffer.Append(ResponseParser.DecodeStringAlternate(0, 333519780, 'ý'));
                        break;
                    case '>':
                        buffer.Append(nsoftware.IPWorks.ECertMgr.DecodeString(12, 3, 675263372));
                        break;
                    default:
                        buffer.Append(ch);
                        break;
                }
            }
            return buffer.ToText();
        }

        private string KindName(int kind)
        {
            switch (kind)
            {
                case 0:
                    return MelmeTro.Formatters.toitalic.DecodeString(991544976, 'A', 0);
                case 1:
                    return TDS.Core.TDS_Token.DecodeCachedString(typeof(TDS.Core.TDS_UDT_INFO), 2, 1094182802);
                case 2:
                    return StringResolver.DecodeString(10L, null, 994170485, 3);
                case 3:
                    return ResponseParser.DecodeStringFromTable(1, 851948275, 'ð');
                default:
                    return ResponseParser.DecodeStringAlternate(7, 333513045, '9');
            }
        }

        private int ParseKind(string name)
        {
            if (StringDecoder.EqualsIgnoreCase(name, TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.IdList_item), 6, 1094182806)))
            {
                return 1;
            }
            if (StringDecoder.EqualsIgnoreCase(name, StringResolver.DecodeString(8L, null, 994170494, 8)))
            {
                return 2;
            }
            if (StringDecoder.EqualsIgnoreCase(name, ResponseParser.DecodeStringFromTable(8, 851948282, '\u0081')))
            {
                return 3;
            }
            return 0;
        }

        /// <summary>
        /// Shallow copy: the clone shares Root, parent and descriptor with the original, so tree
        /// edits through either one show in both.
        /// </summary>
        public override object Clone()
        {
            return MemberwiseClone();
        }

        static ConnectionSettings4()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        internal sealed class CipherContext
        {
            internal HashState2 Hash;
            internal Poly1305 Mac;
            internal long Counter;
            internal int TagBits;
            internal byte[] Key;
            internal long DataLength;

            internal CipherContext()
            {
            }
        }
    }
}
