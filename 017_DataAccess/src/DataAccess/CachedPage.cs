using System;
using System.Collections;
using System.IO;
using TDS.Core;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
    sealed class CachedPage : IEventSink
    {
        private FeedSession.StringHolder label = new FeedSession.StringHolder();

        public string LastModified = null;
        public string FilePath = null;
        public int Revision = StateDefault;
        /// <summary>
        /// StateActive and StatePending share the value 1 and StateDefault and StateNone share 0,
        /// so comparisons against either name in a pair behave the same.
        /// </summary>
        public static int StateDefault = 0, StateActive = 1, StatePending = 1, StateFailed = 3, StateNone = 0, StateClosed = 2;
        public bool IsReadOnly = false;
        private JavaVector items = new JavaVector();
        public int CurrentState = StateActive;
        public ConfigNode Root = null;
        private JavaVector previousItems = new JavaVector();

        private IPacketSink packetSink = null;

        public int Position;
        public bool IsSaved;

        ///<summary>Construct New Document</summary>
        public CachedPage(string name, string tablePrefix)
            : base()
        {
            this.Position = 0;
            label.Text = ResponseParser.Encode(3, 333513041, '¢');
            IsSaved = false;
            string newVal = tablePrefix;
            label.Text = newVal;
            this.packetSink = ConfigParser.CreateHandler(name, tablePrefix);
        }

        ///<summary>Construct New Document</summary>
        public CachedPage(FeedContext conn, string name, string type)
            : base()
        {
            this.Position = 0;
            label.Text = ResponseParser.Encode(6, 333513044, '¯');
            IsSaved = false;
            label.Text = type;
            this.packetSink = ConfigParser.ResolveConnection(conn, name, type);
        }

        public CachedPage(FeedContext conn, string name, MIRORELOperation operation_)
            : base()
        {
            this.Position = 0;
            label.Text = ResponseParser.Encode(1, 333513043, 'R');
            IsSaved = false;
            this.packetSink = new MirorelOperationRunner(operation_);
        }

        /// <summary>
        /// Writes rows to path: row 0 is the header that receives the timestamp and every later row
        /// is written as data. Empty or null rows are a no-op, but a null path with rows throws.
        /// </summary>
        public static void SaveItems(FeedContext conn, JavaVector rows, string path)
        {
            if (rows == null || rows.Size() == 0)
                return;
            if (path == null)
                throw new MIRORELException(TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorks.DefaultEHTTPEvents), 7, 1094187532), DaemonDataSourceFactory.ResolveName('\u0081', 6, 1485113699, typeof(MirorelItemReader.ColumnBinding)));

            ConfigNode header = (ConfigNode)rows.ElementAt(0);
            DateTime now = DateParameterHelper.GetCurrentDate(163, 175);
            string stamp = BasicCSVEvents.FormatDateTime<string>(ref now, MelmeTro.Formatters.toitalic.Ⴃ(991548643, '\u0082', 2), 837, 780);
            MIRORELFileService fileService = (MIRORELFileService)conn.ResolveTypeFor(ResponseParser.Encode(8, 333518462, '$'));
            CoreStream stream = null;
            SessionWriter writer = null;
            try
            {
                try
                {
                    header.SetValue(StringResolver.DecodeString(14L, null, 994171816, 0), stamp ?? ResponseParser.Encode(6, 333513044, '\u008B'));
                    stream = new CoreStream(fileService.Open(path, StringResolver.DecodeString(7L, null, 994165970, 1), true));
                    writer = new SessionWriter();
                    writer.Channel = header;
                    writer.Stream = stream;
                    for (int i = 1; i < rows.Size(); i++)
                    {
                        writer.OnEvent(null, (ConfigNode)rows.ElementAt(i));
                    }
                }
                catch (IOException ex)
                {
                    throw new MIRORELException(TDS_Token.DecodeCachedString(typeof(ChannelBase), 7, 1094187532), QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.Encode(1, 333536439, '\u0083'), ProtocolException.FormatException(ex), 56, 46));
                }
                catch (MIRORELException ex)
                {
                    // A failure raised while writing is reported through the writer, if it exists,
                    // and rethrown otherwise; an IOException is instead wrapped and rethrown.
                    if (writer != null)
                        writer.WriteError(null, ex);
                    else
                        throw;
                }
            }
            finally
            {
                // Closing runs on every path, and a failure while closing the stream is swallowed
                // so it cannot hide the first error.
                if (writer != null)
                    writer.WriteClosing(null);
                if (stream != null)
                {
                    try
                    {
                        stream.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Compares a cached row to a newly loaded row
        /// </summary>
        private bool RowsMatch(ConfigNode row1, ConfigNode row2, bool matchTags)
        {
            Object name1 = row1.TryGetValue(ResponseParser.Encode(8, 333537094, 'F'), false);
            Object name2 = row2.TryGetValue(ResponseParser.Encode(0, 333537102, '\u009F'), false);
            Object tag1 = row1.TryGetValue(DaemonDataSourceFactory.ResolveName('\u0003', 0, 1485123980, typeof(CryptoUtils)), false);
            Object tag2 = row2.TryGetValue(DaemonDataSourceFactory.ResolveName('W', 4, 1485123976, typeof(SecureSession)), false);

            /* no name to compare */
            if (name1 == null || name2 == null)
                return false;

            bool result = SmpSessionTable.KeysEqual<string, string>((string)name1, (string)name2, 'ì', '\u0082');

            if (tag1 is string && tag2 != null && matchTags)
            {
                result = SmpSessionTable.KeysEqual<string, string>(tag1 as string, tag2 as string, 'Ǖ', 'ƻ');
            }

            return result;
        }

        public void OnEvent(FeedContext conn, ConfigNode row) 
        {
            // cache it
            object r2 = ConfigNode.DeepCopy(row, false);
            items.AddElement(r2 as ConfigNode);
        }

        public JavaVector GetItems() 
        {
            object obj=items;
            return (JavaVector)obj;
        }

        public void Load(FeedContext conn) 
        {
            Update(conn, new ConfigNode());
        }

        public void Update(FeedContext conn, ConfigNode root)
        {
            // Load state into the connection before calling the sink; the pushes here are matched
            // by pops in the finally block, so they are undone even if the sink throws.
            if (CurrentState == StateNone || CurrentState == StateActive || CurrentState == StateFailed)
            {
                ConfigNode operation = new ConfigNode();
                conn.ReturnOperation(operation);
                conn.ReturnToPool(root);
                try
                {
                    if (!IsSaved)
                        conn.ReturnEntry(new ConfigNode());
                    conn.ReturnSettings(this);
                    packetSink.SetAck(conn, false);
                    // In the failed state with nothing cached, the rows are reloaded from the file
                    // instead of keeping an empty list headed by the root.
                    if (CurrentState != StateFailed || items.Size() > 0)
                        items.InsertElementAt(root, 0);
                    else
                        this.Refresh(conn);
                }
                finally
                {
                    conn.TryPopSettings();
                    conn.TryPopOperation();
                    conn.TryPopPoolEntry();
                    if (!IsSaved)
                        conn.TryPopEntry();
                }
            }
            else if (CurrentState == StateClosed)
            {
                this.Refresh(conn);
            }

            JavaVector updated = null;
            if (CurrentState == StateNone)
            {
                // The current rows become the baseline, Refresh reloads into a fresh list, and the
                // result is then moved to updated so items is left holding only the carried-over
                // header.
                previousItems = items;
                items = new JavaVector();
                this.Refresh(conn);

                updated = items;
                items = new JavaVector();
                // The first element of the previous rows is carried over as the head of the new
                // list, so it assumes previousItems is non-empty; Update always inserts a root at
                // index 0 in the paths that reach here.
                items.InsertElementAt(previousItems.ElementAt(0), 0);

                ConfigNode header = new ConfigNode();
                header.SetValue(ResponseParser.GetString2(8, 851951484, 'Ì'), ResponseParser.Encode(6, 333513044, 'Z'));
                // The first reloaded row is dropped before the new header is put in its place at
                // index 0.
                if (updated.Size() > 0)
                    ValueExtractor.RemoveItemAndCount<ArrayList, object>(updated, (object)0, '\u001B', 47);
                updated.InsertElementAt(header, 0);

                // Starts at 1 because index 0 of both lists is a header row, not data. Each
                // earlier row is looked for in the newly loaded rows, first from its own position
                // forward, then backward to index 1, so rows that merely shifted are still found.
                for (int f = 1; f < previousItems.Size(); f++)
                {
                    ConfigNode previous = (ConfigNode)previousItems.ElementAt(f);
                    bool foundMatch = false;
                    int i;
                    for (i = f; i < updated.Size(); i++)
                    {
                        if (RowsMatch(previous, (ConfigNode)updated.ElementAt(i), IsReadOnly))
                        {
                            foundMatch = true;
                            break;
                        }
                    }
                    if (!foundMatch)
                    {
                        // The i < updated.Size() bound matters when the new list is shorter than
                        // the old one; without it the backward scan would start past the end.
                        for (i = f - 1; i >= 1 && i < updated.Size(); i--)
                        {
                            if (RowsMatch(previous, (ConfigNode)updated.ElementAt(i), IsReadOnly))
                            {
                                foundMatch = true;
                                break;
                            }
                        }
                    }
                    // A row with no match has gone; a removal entry is added to the updated list
                    // only if it has a name, or a tag when IsReadOnly is set, since an entry with
                    // neither could not be matched later.
                    if (!foundMatch)
                    {
                        ValueResultSet.AddToList<object, ArrayList>(items, previous, 189, 140);
                        ConfigNode removed = new ConfigNode();
                        bool hasValues = false;
                        if (previous.GetString(ResponseParser.Encode(4, 333537098, 'I')) != null)
                        {
                            removed.AppendValue(ResponseParser.Encode(1, 333537103, '¢'), previous.GetString(ResponseParser.Encode(4, 333537098, 'b')));
                            hasValues = true;
                        }
                        if (previous.GetString(DaemonDataSourceFactory.ResolveName('\u0004', 3, 1485123983, typeof(ParserCore))) != null && IsReadOnly)
                        {
                            removed.AppendValue(DaemonDataSourceFactory.ResolveName('B', 0, 1485123980, typeof(SshChannel)), previous.GetString(DaemonDataSourceFactory.ResolveName('ÿ', 3, 1485123983, typeof(Community.CsharpSqlite.Sqlite3.sqlite3_index_info))));
                            hasValues = true;
                        }
                        if (hasValues)
                            ValueResultSet.AddToList<object, ArrayList>(updated, removed, 734, 751);
                    }
                }
            }

            // Without a file path nothing is saved; the cache is still updated in memory.
            if (FilePath == null)
                return;

            if (CurrentState == StateActive || CurrentState == StateFailed)
            {
                SaveItems(conn, items, FilePath);
            }
            else if (CurrentState == StateNone)
            {
                SaveItems(conn, updated, FilePath);
            }
        }

        private string AppendTag(string compliance, ConfigNode row)
        {
            string tag = ConfigParser.SerializeParams(row);
            if (!SmpSessionTable.KeysEqual<string, string>(tag, ResponseParser.Encode(4, 333513046, '#'), 'Π', 'ώ'))
            {
                compliance = ConditionNormalizer2.ConcatOrReplace<string, string, string>(compliance, ReturnValueCommand.DecodeTableEntry(1079453049, 17, 2, 2L), tag, 'Ϣ', 904);
            }
            return compliance;
        }

        /// <summary>
        /// Returns null for an index out of range instead of throwing.
        /// </summary>
        public ConfigNode GetItemAt(int row) 
        {
            ConfigNode r=null;
            try{
                r=(ConfigNode)items.ElementAt(row);
            }catch(Exception e){
                r=null;
            }
            return r;
        }

        public int GetCount() 
        {
            return items.Size();
        }

        /// <summary>
        /// Reloads rows from FilePath only when Revision equals StatePending, and silently does
        /// nothing when the file does not exist; LastModified is taken from the file before
        /// loading.
        /// </summary>
        private void Refresh(FeedContext conn) {

            // When not saved, the entry pushed by Update is popped here and its serialized form is
            // joined to the label.
            if (!IsSaved) {
                ConfigParser.NormalizeValue(AppendTag(label.Text, conn.PopEntry()));
            } else {
                ConfigParser.NormalizeValue(label.Text);
            }

            if (Revision != StatePending) {
                return;
            }
            if (FilePath == null) {
                throw new MIRORELException(TDS_Token.DecodeCachedString(typeof(IHttpRequestEvents), 2, 1094187529), DaemonDataSourceFactory.ResolveName('D', 4, 1485113697, typeof(ColumnInfoRowMapper)));
            }
            JavaFile f = new JavaFile(FilePath);
            if (!f.Exists()) {
                return;
            }
            DateTime modified = new DateTime(f.LastModified());
            this.LastModified = BasicCSVEvents.FormatDateTime<string>(ref modified, MelmeTro.Formatters.toitalic.Ⴃ(991548641, 'â', 0), 97, 40);

            try {
                ConfigNode entry = conn.CreateEntry() as ConfigNode;
                ConfigNode rootRow = new ConfigNode();
                conn.ReturnToPool(rootRow);
                conn.ReturnOperation(entry);
                conn.ReturnSettings(this);
                string path = FilePath;
                if (IndexEncoder.IndexOfSequence<string, string>(path, MIMEPart.Ⴃ(null, 1, '3', 278958138), 998, 1017) != -1) {
                    path = QueryPreparationStatement.ConcatenateValues<string, string>(ReturnValueCommand.DecodeTableEntry(1079454788, 17, 5, 15L), path, 357, 371);
                }
                FileLoader loader = new FileLoader(path, true);
                loader.SetAck(conn, false);
                // The root row is placed at index 0 so later code can treat index 0 as the header.
                items.Add(0, rootRow);
            } finally {
                conn.TryPopPoolEntry();
                conn.TryPopOperation();
                conn.TryPopSettings();
            }
        }
    }
}
