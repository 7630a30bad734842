/*
 * Holds all the state for one request run. That includes a map of named items, parallel stacks of
 * input, output and meta records and of event targets, a path stack for resolving names, a
 * case-insensitive object map, and the ServiceRequest that collects response settings. The
 * constructor seeds the built-in underscore items and puts a base entry on every stack. Run,
 * RunCommand and Execute push the records they are given before an operation and pop them in
 * finally, so those pushes are undone even when the operation throws. ApplyFormatAttributes turns
 * @ parameters on _input into response settings. The members at the end are alternate names for
 * the same stacks and maps.
 */
using System;
using System.Diagnostics;
using System.Text;

namespace App.Messaging
{
    internal sealed class RequestContext
    {
        public const string FeedsKey = "_feeds";
        public const string HttpHeadersKey = "_httpheaders";
        public const string InputKey = "_input";
        public const string MetaKey = "_meta";
        public const string OutputKey = "_output";
        /// <summary>
        /// Marks internal items. RemoveItem ignores normalized names that start with it, and
        /// CreateNamedItem refuses to create them, although EnsureItem accepts any name.
        /// </summary>
        public const string KeyPrefix = "_";
        public const string ProfileKey = "_profile";
        public const string ConnectionKey = "_connection";
        public const string QueryKey = "_query";
        public const string UpdateKey = "_update";
        public const string WhereKey = "_where";
        /// <summary>
        /// Stack of event targets. The constructor pushes the caller's callback first, and
        /// RunRecord and PushCallback add more. Index 0 is the slot that SetRootCallback,
        /// HandleRoot and CurrentCallback use.
        /// </summary>
        private ValueStack callbacks;
        private ServiceHost host;
        /// <summary>
        /// Optional. NotifyObserver commits to it only after one has been set through SetObserver.
        /// </summary>
        internal IRowCommitter observer;
        private ValueStack inputs = null;
        internal PropertyMap items;
        /// <summary>
        /// Holds whatever SetStatusCode last received. InfoCommand and the SetLine aliases store a
        /// script line number here.
        /// </summary>
        internal int statusCode;
        internal IDataSource engineConfig;
        private ValueStack metas;
        internal bool completed;
        private ValueStack outputs;
        internal bool aborted;
        public ByteStream2 OutputStream;
        internal FormatterLoader loader;
        public ErrorLogger Logger;
        /// <summary>
        /// Starts with one null entry, so Peek always has a value. RenderItem, Run and
        /// RenderWithFormat resolve names relative to its top.
        /// </summary>
        internal ValueStack pathStack;
        internal ByteStream2 inputStream;
        internal EventBroker broker;
        private DriverFactory driverFactory;
        /// <summary>
        /// Chains with a null DriverFactory, so GetParamText on a context made this way always
        /// returns null.
        /// </summary>
        public RequestContext(ServiceHost host, IEventTarget callback, ByteStream2 output, ByteStream2 input) : this(host, callback, output, input, (DriverFactory)null)
        {
        }

        internal PropertyMap properties = new PropertyMap();
        internal string lineSeparator = "\n";
        /// <summary>
        /// Collects response settings from ApplyFormatAttributes and ServiceHost.CreateRequest. Its
        /// Credentials field also holds the schema lookup, and its Url is set by the first
        /// RunRecord.
        /// </summary>
        public ServiceRequest responseState = new ServiceRequest();
        internal PropertyMap headers = new PropertyMap();
        internal string contextName = "";
        internal PropertyMap values = new PropertyMap();
        /// <summary>
        /// GetObject and SetObject upper-case the keys. Child and clean contexts receive the same
        /// value objects under the same keys.
        /// </summary>
        private PropertyMap objects = new PropertyMap();
        /// <summary>
        /// The order matters. The item map and the stacks must exist before EnsureItem and the
        /// pushes run, and InitializeSchemaLookup runs last because it reads engineConfig and
        /// driverFactory. Logger, engineConfig and broker are the host's own instances, shared by
        /// every context made from that host.
        /// </summary>
        public RequestContext(ServiceHost host, IEventTarget callback, ByteStream2 output, ByteStream2 input, DriverFactory factory)
        {
            this.host = host;
            this.driverFactory = factory;
            this.Logger = host.GetEngineHost();
            this.engineConfig = host.GetEngineConfig();
            this.broker = host.GetSecurityApi();
            this.loader = new FormatterLoader();
            this.SetInputStream(input);
            this.OutputStream = output;
            this.items = new PropertyMap();
            this.inputs = new ValueStack();
            this.outputs = new ValueStack();
            this.metas = new ValueStack();
            this.callbacks = new ValueStack();
            this.pathStack = new ValueStack();
            this.pathStack.Push((object)null);
            // EnsureItem already stores the record under its name, so the Put that follows rebinds
            // the same object.
            DataRecord inputItem = this.EnsureItem("_input");
            this.GetItems().Put("_input", inputItem);
            DataRecord metaItem = this.EnsureItem("_meta");
            DataRecord outputItem = this.EnsureItem("_output");
            // The _output record is linked to _input and becomes the base of both the input and
            // output stacks, while _meta is the base of the meta stack. PeekInput therefore
            // returns the _output record, not _input, until something else is pushed.
            outputItem.LinkTo(inputItem);
            this.GetItems().Put("_output", outputItem);
            this.PushInput(outputItem);
            this.PushOutput(outputItem);
            this.PushMeta(metaItem);
            this.callbacks.Push((object)callback);
            // Each built-in item receives this context. LogItem and ProfileItem are stored under
            // names that their own classes define.
            LogItem logItem = new LogItem(this);
            this.GetItems().Put(LogItem.LogName, logItem);
            AboutItem aboutItem = new AboutItem(this);
            this.GetItems().Put("_about", aboutItem);
            ContextItem contextItem = new ContextItem(this);
            this.GetItems().Put("_context", contextItem);
            ProfileItem profileItem = new ProfileItem(this);
            this.GetItems().Put(ProfileItem.ProfileName, profileItem);
            MirorelItem mirorelItem = new MirorelItem(this);
            this.GetItems().Put("_mirorel", mirorelItem);
            this.InitializeSchemaLookup();
        }

        /// <summary>
        /// Keyed by the source after MirorelHelpers.StripQueryString. RemoveHeader computes the
        /// same key, so adding and then removing one header leaves no entry.
        /// </summary>
        public void AddHeader(RequestOptions header)
        {
            this.headers.Put(MirorelHelpers.StripQueryString(header.Source), header);
        }

        public void RemoveHeader(RequestOptions header)
        {
            if (this.headers.Get(MirorelHelpers.StripQueryString(header.Source)) != null)
            {
                this.headers.Remove(MirorelHelpers.StripQueryString(header.Source));
            }
        }

        /// <summary>
        /// Resolves the name against the top of pathStack, which is null until a path is pushed,
        /// and asks the resulting store for its record.
        /// </summary>
        public OperationInfo RenderItem(string name)
        {
            return MirorelHelpers.ResolveSource(this, (string)this.pathStack.Peek(), name).GetRecord(this);
        }

        /// <summary>
        /// Resolves the name the same way as RenderItem, then hands the store to RunRecord with the
        /// name as the URL candidate.
        /// </summary>
        public void Run(string name, DataRecord input, IEventTarget callback, DataRecord output, DataRecord meta)
        {
            IRecordStore store = MirorelHelpers.ResolveSource(this, (string)this.pathStack.Peek(), name);
            this.RunRecord(store, input, callback, output, meta, name);
        }

        public void RunCommand(CachedQuery query, DataRecord input, IEventTarget callback, DataRecord output, DataRecord meta)
        {
            IRecordStore store = new OperationRunner(query);
            this.RunRecord(store, input, callback, output, meta, MirorelHelpers.TypeNameOf(query));
        }

        /// <summary>
        /// Pushes only the arguments that are not null, then runs the store through SetActive(this,
        /// true). The finally block pops exactly the stacks it pushed, so a null argument leaves
        /// that stack alone and an exception still undoes the pushes. Example: Run("a", rec, null,
        /// null, null) makes PeekInput return rec during the run and the earlier top afterwards.
        /// </summary>
        private void RunRecord(IRecordStore store, DataRecord input, IEventTarget callback, DataRecord output, DataRecord meta, string url)
        {
            try
            {
                if (input != null)
                {
                    this.PushInput(input);
                }

                if (output != null)
                {
                    this.PushOutput(output);
                }

                if (meta != null)
                {
                    this.PushMeta(meta);
                }

                if (callback != null)
                {
                    this.PushCallback(callback);
                }

                // Only the first run in a context records its URL; nested and later runs keep that
                // value.
                if (this.responseState.Url == null)
                {
                    this.responseState.Url = url;
                }

                store.SetActive(this, true);
            }
            finally
            {
                if (input != null)
                {
                    this.PopInput();
                }

                if (output != null)
                {
                    this.PopOutput();
                }

                if (meta != null)
                {
                    this.PopMeta();
                }

                if (callback != null)
                {
                    this.PopCallback();
                }
            }
        }

        /// <summary>
        /// Goes to the host's EventBroker, which every context from the same host shares, instead
        /// of running through RunRecord.
        /// </summary>
        public void Dispatch(string name, DataRecord input, EventSource source, DataRecord output, DataRecord meta)
        {
            this.broker.Enqueue(name, input, source, output, meta);
        }

        public DataRecord CreateItem()
        {
            return new DataRecord();
        }

        /// <summary>
        /// Sets the transform to execute mode. When input is given, it sets skipScope and pushes
        /// the input for the duration, popping it in finally. From the produced list, entry 0 is
        /// copied into target only when no item was passed, and entries from index 1 on are
        /// returned. Example: three produced entries fill target from entry 0 and return entries 1
        /// and 2. Zero or one entries give an empty result and leave target untouched.
        /// </summary>
        public ObjectList3 Execute(FeedTransform transform, DataRecord input, DataRecord item, DataRecord target)
        {
            ObjectList3 result = new ObjectList3();
            transform.activeMode = FeedTransform.ModeExecute;
            try
            {
                if (input != null)
                {
                    transform.skipScope = true;
                    this.PushInput(input);
                }
                else
                {
                    transform.skipScope = false;
                }

                if (item == null)
                {
                    transform.Execute(this);
                }
                else
                {
                    transform.ExecuteWith(this, item);
                }

                ObjectList3 produced = transform.GetItems();
                if (produced != null && produced.Size() > 1)
                {
                    if (item == null && target != null)
                    {
                        target.CopyFrom((DataRecord)produced.ItemAt(0), true);
                    }

                    for (int index = 1; index < produced.Size(); index++)
                    {
                        result.Add(produced.Get(index));
                    }
                }
            }
            finally
            {
                if (input != null)
                {
                    this.PopInput();
                }
            }

            return result;
        }

        /// <summary>
        /// Wraps a LibraryResolver in an ImportingResolver over the same engine config.
        /// GetSchemaLookup returns what is stored here.
        /// </summary>
        private void InitializeSchemaLookup()
        {
            ISchemaLookup lookup = new ImportingResolver(new LibraryResolver(this.engineConfig, this.driverFactory), this.engineConfig);
            this.responseState.Credentials = lookup;
        }

        /// <summary>
        /// Reads the driver option by name. Byte arrays, ByteStream2 and System.IO.Stream values
        /// are read in full and turned into text, any other non-null value uses ToString, and a
        /// missing factory or value gives null.
        /// </summary>
        public string GetParamText(string name)
        {
            string text = null;
            if (this.driverFactory != null)
            {
                object value = this.driverFactory.GetOptionValue(name);
                if (value is byte[])
                {
                    text = StringUtil.GetString((byte[])value);
                }
                else if (value is ByteStream2)
                {
                    text = StringUtil.GetString(StringUtil.ReadAll((ByteStream2)value));
                }
                else if (value is System.IO.Stream)
                {
                    text = StringUtil.GetString(StringUtil.ReadAll(new ByteStream2((System.IO.Stream)value)));
                }
                else if (value != null)
                {
                    text = value.ToString();
                }
            }

            return text;
        }

        /// <summary>
        /// Normalizes the name first. Internal names are left in place, while a found item is
        /// removed from the map and its Name cleared. A MirorelException from normalizing is
        /// ignored, so the call does nothing in that case.
        /// </summary>
        public void RemoveItem(string name)
        {
            try
            {
                string itemName = MirorelHelpers.NormalizeItemName(name);
                if (itemName[0] == '_')
                {
                    return;
                }

                DataRecord item = (DataRecord)this.GetItems().Get(itemName);
                if (item != null)
                {
                    this.GetItems().Remove(itemName);
                    item.Name = "";
                }
            }
            catch (MirorelException)
            {
            }
        }

        public void NotifyObserver()
        {
            if (this.observer != null)
            {
                this.observer.Commit(this);
            }
        }

        /// <summary>
        /// Produces diagnostic text that lists each item key followed by its attribute names and
        /// values. An exception while reading one attribute is written in place of its value, and
        /// the listing continues.
        /// </summary>
        public string Dump()
        {
            string text = "";
            IReadable keys = this.GetItems().EnumerateKeys();
            while (keys.HasValue())
            {
                string key = (string)keys.GetValueObject();
                text = text + "\nItem " + key + "\n";
                text += "--------------------------------------------------------\n";
                DataRecord item = this.GetItemByKey(key);
                ObjectList3 names = item.ListAttrs(null, false);
                for (int index = 0; index < names.Size(); index++)
                {
                    try
                    {
                        text = text + "\n" + (string)names.Get(index) + " = ";
                        text += item.GetAttr((string)names.Get(index));
                    }
                    catch (System.Exception ex)
                    {
                        text += MailException.GetMessage(ex);
                    }
                }
            }

            return text;
        }

        /// <summary>
        /// Returns index 0 of the callback stack, the same slot that SetRootCallback replaces and
        /// HandleRoot calls. This is not necessarily the entry PeekCallback returns.
        /// </summary>
        public IEventTarget CurrentCallback()
        {
            return (IEventTarget)this.callbacks.Get(0);
        }

        /// <summary>
        /// For a context made by NewChildContext, this is the parent's top meta, since that record
        /// is the only entry on the new meta stack.
        /// </summary>
        public DataRecord GetRootMeta()
        {
            return (DataRecord)this.metas.Get(0);
        }

        public PropertyMap GetItems()
        {
            return this.items;
        }

        public FeedFormatter GetFeedFormatter(string name)
        {
            return this.loader.LoadFeedFormatter(name, this);
        }

        public ElementFormatterBase GetFormatter(string name)
        {
            return this.loader.LoadFormatter(name, this);
        }

        public void Trace(string name, string value, string[] args)
        {
        }

        public object Evaluate(string name, string value, string[] args)
        {
            return null;
        }

        public DataRecord LookupItem(string name)
        {
            return this.GetItem(name);
        }

        /// <summary>
        /// An existing item is returned whatever its name, so "_input" yields the built-in record,
        /// but a missing name starting with '_' throws. A new record is stored under the normalized
        /// name and given that name.
        /// </summary>
        public DataRecord CreateNamedItem(string name)
        {
            string itemName = MirorelHelpers.NormalizeItemName(name);
            DataRecord item = (DataRecord)this.GetItems().Get(itemName);
            if (item == null)
            {
                if (itemName[0] == '_')
                {
                    throw new MirorelException("mirorel:create_item", "Item names starting with the character '_' are reserved for internal items.Such items cannot be created.  Item name \"" + itemName + "\".");
                }

                item = new DataRecord();
                this.GetItems().Put(itemName, item);
                item.Name = itemName;
            }

            return item;
        }

        /// <summary>
        /// Uses the name exactly as given, with no normalizing and no reserved-name check. This is
        /// how the constructor creates the underscore items.
        /// </summary>
        public DataRecord EnsureItem(string name)
        {
            DataRecord item = (DataRecord)this.GetItems().Get(name);
            if (item == null)
            {
                item = new DataRecord();
                this.GetItems().Put(name, item);
                item.Name = name;
            }

            return item;
        }

        public ItemFormatter GetItemFormatter(string name)
        {
            return this.loader.LoadItemFormatter(name, this);
        }

        /// <summary>
        /// A name that fails to normalize gives null, the same result as a name with no item.
        /// </summary>
        public DataRecord GetItem(string name)
        {
            try
            {
                string itemName = MirorelHelpers.NormalizeItemName(name);
                return (DataRecord)this.GetItems().Get(itemName);
            }
            catch (MirorelException)
            {
            }

            return null;
        }

        /// <summary>
        /// Raw key lookup with no normalizing. Dump and UniqueName call it with keys exactly as
        /// stored.
        /// </summary>
        public DataRecord GetItemByKey(string key)
        {
            return (DataRecord)this.GetItems().Get(key);
        }

        public int GetStatusCode()
        {
            return this.statusCode;
        }

        public FormatterLoader GetLoader()
        {
            return this.loader;
        }

        public ISchemaLookup GetSchemaLookup()
        {
            return this.responseState.Credentials;
        }

        public IDataSource GetEngineConfig()
        {
            return this.engineConfig;
        }

        public CachedQuery GetOperation(string name)
        {
            return this.loader.LoadOperation(name, this);
        }

        public IRowSource GetCompiledScript(string name)
        {
            return this.loader.LoadCompiledScript(name, this);
        }

        public ByteStream2 GetRequestStream()
        {
            return this.GetInputStream();
        }

        public string GetContextName()
        {
            return this.contextName;
        }

        /// <summary>
        /// A null or empty prefix becomes _default. The counter starts at 1 and rises until no item
        /// has that exact key, so with row1 and row2 present, prefix row gives row3. The lock
        /// serializes callers on this context; the name is only returned, and no item is created.
        /// </summary>
        public string UniqueName(string prefix)
        {
            if (prefix == null || prefix.Equals(""))
            {
                prefix = "_default";
            }

            lock (this)
            {
                string candidate;
                int counter = 1;
                do
                {
                    candidate = string.Concat((object)prefix, (object)counter++);
                } while (this.GetItemByKey(candidate) != null);

                return candidate;
            }
        }

        /// <summary>
        /// Makes an independent context on the same host and driver factory, with fresh items,
        /// stacks and headers. A given meta's attributes are copied into the new context's top
        /// meta, and the object map entries are copied across. A null callback throws.
        /// </summary>
        public RequestContext NewCleanContext(IEventTarget callback, ByteStream2 output, ByteStream2 input, DataRecord meta)
        {
            if (callback == null)
            {
                throw new MirorelException("newCleanContext", "Callback can't be null.");
            }

            RequestContext context = new RequestContext(this.host, callback, output, input, this.driverFactory);
            if (meta != null)
            {
                ((DataRecord)context.PeekMeta()).CopyFrom(meta, true);
            }

            IReadable keys = this.objects.EnumerateKeys();
            while (keys.HasValue())
            {
                object key = keys.GetValueObject();
                context.objects.Put(key, this.objects.Get(key));
            }

            return context;
        }

        /// <summary>
        /// Unlike NewCleanContext, the child shares the parent's current meta record, both as its
        /// _meta item and as the only entry on its meta stack. It also shares the parent's header
        /// map instance, so a header added in either context is seen by both. Items and the other
        /// stacks stay fresh.
        /// </summary>
        public RequestContext NewChildContext(IEventTarget callback, ByteStream2 output, ByteStream2 input)
        {
            if (callback == null)
            {
                throw new MirorelException("newCleanContext", "Callback can't be null.");
            }

            RequestContext context = new RequestContext(this.host, callback, output, input, this.driverFactory);
            DataRecord meta = this.PeekMeta();
            context.items.Put("_meta", meta);
            context.PopMeta();
            context.PushMeta(meta);
            context.headers = this.headers;
            IReadable keys = this.objects.EnumerateKeys();
            while (keys.HasValue())
            {
                object key = keys.GetValueObject();
                context.objects.Put(key, this.objects.Get(key));
            }

            return context;
        }

        /// <summary>
        /// Creates a new service object on each call for the three known names. Any other name, or
        /// null, gives null.
        /// </summary>
        public object GetService(string name)
        {
            if (name == null)
            {
                return null;
            }

            if (name.Equals("file.service"))
            {
                return new FileServiceRouter(this);
            }

            if (name.Equals("language.service"))
            {
                return new FeedScriptHost(this);
            }

            if (name.Equals("log.service"))
            {
                return new ErrorLogger2(this);
            }

            return null;
        }

        public IEventTarget PeekCallback()
        {
            return (IEventTarget)this.callbacks.Peek();
        }

        public DataRecord PeekInput()
        {
            return (DataRecord)this.inputs.Peek();
        }

        public DataRecord PeekMeta()
        {
            return (DataRecord)this.metas.Peek();
        }

        public DataRecord PeekOutput()
        {
            return (DataRecord)this.outputs.Peek();
        }

        /// <summary>
        /// In each of the four Pop methods, any exception from the stack is swallowed and null is
        /// returned, so an unbalanced pop does not throw.
        /// </summary>
        public IEventTarget PopCallback()
        {
            try
            {
                return (IEventTarget)this.callbacks.Pop();
            }
            catch (System.Exception)
            {
            }

            return null;
        }

        public DataRecord PopInput()
        {
            try
            {
                return (DataRecord)this.inputs.Pop();
            }
            catch (System.Exception)
            {
            }

            return null;
        }

        public DataRecord PopMeta()
        {
            try
            {
                return (DataRecord)this.metas.Pop();
            }
            catch (System.Exception)
            {
            }

            return null;
        }

        public DataRecord PopOutput()
        {
            try
            {
                return (DataRecord)this.outputs.Pop();
            }
            catch (System.Exception)
            {
            }

            return null;
        }

        public void ApplyFormatAttributes()
        {
            DataRecord input = this.EnsureItem("_input");
            DataRecord meta = this.PeekMeta();
            ObjectList3 names = input.FindAttrs("*");
            bool hasFormat = false;
            for (int index = 0; index < names.Size(); index++)
            {
                string name = (string)names.Get(index);
                string value = (string)input.GetAttrValues(name, true).Get(0);
                if (name.StartsWith("@"))
                {
                    // @format=json is rewritten to @json and handled the same way. A value with no
                    // branch of its own, such as @format=xyz, reaches the hasFormat branch and
                    // sets the content type to xyz.
                    if (name.Equals("@format"))
                    {
                        hasFormat = true;
                        name = "@" + value;
                    }

                    if (name.Equals("@html"))
                    {
                        this.responseState.ContentTypeHeader = "html";
                    }
                    else if (name.Equals("@html-x"))
                    {
                        this.responseState.ContentTypeHeader = "html";
                        MirorelHelpers.AppendTraceLine("ex_non_rss", this.responseState);
                    }
                    else if (name.Equals("@info"))
                    {
                        this.responseState.Accept = "info";
                    }
                    else if (name.Equals("@info-j"))
                    {
                        this.responseState.ContentTypeHeader = "info-j";
                        this.responseState.Accept = "info";
                    }
                    else if (name.Equals("@x-http-method"))
                    {
                        // The override applies only when the current method is absent, post or
                        // get, and it is stored lower-cased. With post and a value of DELETE the
                        // method becomes delete, while an existing put is kept.
                        string method = meta.ReadAttr("data:httpmethod", false);
                        if (method == null || StringHelper.EqualsIgnoreCase(method, "post") || StringHelper.EqualsIgnoreCase(method, "get"))
                        {
                            meta.SetAttr("data:httpmethod", value.ToLower());
                        }
                    }
                    else if (name.Equals("@odata"))
                    {
                        this.responseState.ContentTypeHeader = "odata";
                    }
                    else if (name.Equals("@odataj"))
                    {
                        this.responseState.ContentTypeHeader = "odata_json";
                    }
                    else if (name.Equals("@infoxml"))
                    {
                        this.responseState.ContentTypeHeader = "infoxml";
                        this.responseState.Accept = "info";
                    }
                    else if (name.Equals("@json"))
                    {
                        this.responseState.ContentTypeHeader = "json";
                    }
                    else if (name.Equals("@json-x"))
                    {
                        this.responseState.ContentTypeHeader = "json";
                        MirorelHelpers.AppendTraceLine("ex_non_rss", this.responseState);
                    }
                    else if (name.Equals("@jsonp") || name.Equals("@callback"))
                    {
                        this.responseState.ContentTypeHeader = "jsonp";
                        // The callback name falls back in order to the callback parameter, then
                        // the jsonp parameter, then jsonpResponse. The result is stored in
                        // Encoding.
                        if (MirorelHelpers.IsEmpty(value))
                        {
                            ObjectList3 callbackValues = input.GetAttrValues("callback", true);
                            if (callbackValues != null)
                            {
                                value = (string)callbackValues.Get(0);
                            }
                        }

                        if (MirorelHelpers.IsEmpty(value))
                        {
                            ObjectList3 jsonpValues = input.GetAttrValues("jsonp", true);
                            if (jsonpValues != null)
                            {
                                value = (string)jsonpValues.Get(0);
                            }
                        }

                        if (MirorelHelpers.IsEmpty(value))
                        {
                            value = "jsonpResponse";
                        }

                        this.responseState.Encoding = value;
                    }
                    else if (name.Equals("@rss"))
                    {
                        this.responseState.ContentTypeHeader = "rss";
                    }
                    else if (name.Equals("@csv"))
                    {
                        this.responseState.ContentTypeHeader = "csv";
                    }
                    else if (name.Equals("@console"))
                    {
                        this.responseState.ContentTypeHeader = "console";
                    }
                    else if (name.Equals("@csv-x"))
                    {
                        this.responseState.ContentTypeHeader = "csv";
                        MirorelHelpers.AppendTraceLine("ex_non_rss", this.responseState);
                    }
                    else if (name.Equals("@tsv"))
                    {
                        this.responseState.ContentTypeHeader = "tsv";
                    }
                    else if (name.Equals("@tsv-x"))
                    {
                        this.responseState.ContentTypeHeader = "tsv";
                        MirorelHelpers.AppendTraceLine("ex_non_rss", this.responseState);
                    }
                    else if (name.Equals("@ctable"))
                    {
                        this.responseState.KeepAlive = true;
                    }
                    else if (name.Equals("@infocon"))
                    {
                        this.responseState.Accept = "info";
                        this.responseState.ContentTypeHeader = "infocon";
                    }
                    else if (name.Equals("@igoogle"))
                    {
                        // Only the value info selects the gadget info type. Any other value sets
                        // UseTls instead, which ServiceHost.ApplyUploads checks.
                        if (value.Equals("info"))
                        {
                            this.responseState.Accept = "info";
                            this.responseState.ContentTypeHeader = "googlegadgetinfo";
                        }
                        else
                        {
                            this.responseState.UseTls = true;
                        }
                    }
                    else if (name.Equals("@xls"))
                    {
                        this.responseState.ContentTypeHeader = "iqy";
                        this.responseState.Accept = "info";
                    }
                    else if (name.Equals("@xls-x"))
                    {
                        this.responseState.ContentTypeHeader = "iqy";
                        this.responseState.Accept = "info";
                        MirorelHelpers.AppendTraceLine("ex_non_rss", this.responseState);
                    }
                    else if (name.Equals("@atom"))
                    {
                        this.responseState.ContentTypeHeader = "atom";
                    }
                    else if (name.Equals("@csize"))
                    {
                        this.responseState.HostHeader = value;
                    }
                    else if (name.Equals("@soap"))
                    {
                        this.responseState.ContentTypeHeader = "soap";
                    }
                    else if (name.Equals("@fmtoptions"))
                    {
                        MirorelHelpers.AppendTraceLine(value, this.responseState);
                    }
                    else if (name.Equals("@wsdl"))
                    {
                        this.responseState.Accept = "info";
                        this.responseState.ContentTypeHeader = "wsdl";
                    }
                    else if (name.StartsWith("@odata"))
                    {
                        this.responseState.ContentTypeHeader = "odata";
                    }
                    else if (name.StartsWith("@dsdefault"))
                    {
                        this.responseState.ContentTypeHeader = "dsdefault";
                    }
                    else if (name.Equals("@phone"))
                    {
                        this.responseState.ContentTypeHeader = "phone";
                    }
                    else if (name.Equals("@phoneinfo"))
                    {
                        this.responseState.ContentTypeHeader = "phoneinfo";
                        this.responseState.Accept = "info";
                    }
                    else if (name.Equals("@" + AuthFields.AuthToken))
                    {
                        this.responseState.Timezone = value;
                    }
                    else if (hasFormat)
                    {
                        this.responseState.ContentTypeHeader = value;
                    }
                    else if (name.StartsWith("@ns:"))
                    {
                        XmlNamespaceDecl nsDecl = new XmlNamespaceDecl();
                        // Prefixing xml turns @ns:a into xmlns:a=value, the same text the @xmlns:
                        // branch builds. Both forms therefore set the same prefix on _input when
                        // parsing yields one.
                        nsDecl.Parse("xml" + StringHelper.Substring(name, 1) + "=" + value);
                        if (nsDecl.Prefix != null)
                        {
                            input.ResetAttr(nsDecl.Prefix, nsDecl.Uri);
                        }
                    }
                    else if (name.StartsWith("@xmlns:"))
                    {
                        XmlNamespaceDecl xmlnsDecl = new XmlNamespaceDecl();
                        xmlnsDecl.Parse(StringHelper.Substring(name, 1) + "=" + value);
                        if (xmlnsDecl.Prefix != null)
                        {
                            input.ResetAttr(xmlnsDecl.Prefix, xmlnsDecl.Uri);
                        }
                    }
                    else
                    {
                        // An @ parameter that matched nothing has its values set to null on
                        // _input.
                        input.SetAttrValues(name, (ObjectList3)null);
                    }
                }
            }
        }

        public void PushCallback(IEventTarget callback)
        {
            this.callbacks.Push((object)callback);
        }

        public void PushInput(DataRecord item)
        {
            this.inputs.Push((object)item);
        }

        /// <summary>
        /// Sends the record to the top callback; HandleRoot sends it to index 0 instead.
        /// </summary>
        public void HandleCurrent(DataRecord item)
        {
            this.PeekCallback().Handle(this, item);
        }

        public void HandleRoot(DataRecord item)
        {
            ((IEventTarget)this.callbacks.Get(0)).Handle(this, item);
        }

        public void PushMeta(DataRecord item)
        {
            this.metas.Push((object)item);
        }

        public void PushOutput(DataRecord item)
        {
            this.outputs.Push((object)item);
        }

        /// <summary>
        /// Overwrites index 0 in place and leaves the stack depth unchanged.
        /// </summary>
        public void SetRootCallback(IEventTarget callback)
        {
            this.callbacks.Set(callback, 0);
        }

        public void SetObserver(IRowCommitter committer)
        {
            this.observer = committer;
        }

        public void SetStatusCode(int code)
        {
            this.statusCode = code;
        }

        public void SetRequestStream(ByteStream2 stream)
        {
            this.SetInputStream(stream);
        }

        public void SetContextName(string name)
        {
            this.contextName = name;
        }

        public void SetInputStream(ByteStream2 stream)
        {
            this.inputStream = stream;
        }

        public ByteStream2 GetInputStream()
        {
            return this.inputStream;
        }

        public ServiceRequest GetResponseState()
        {
            return this.responseState;
        }

        /// <summary>
        /// Compares by reference. Every item key bound to oldItem, and every output stack entry
        /// equal to it, is rebound to newItem. Input and meta stacks are not touched, so the base
        /// input entry, the _output record, still points at oldItem if that was the record
        /// replaced.
        /// </summary>
        public void ReplaceItem(DataRecord oldItem, DataRecord newItem)
        {
            IReadable keys = this.items.EnumerateKeys();
            while (keys.HasValue())
            {
                string key = (string)keys.GetValueObject();
                if ((object)(DataRecord)this.items.Get(key) == (object)oldItem)
                {
                    this.items.Put(key, newItem);
                }
            }

            for (int index = 0; index < this.outputs.Count(); index++)
            {
                if ((object)(DataRecord)this.outputs.Get(index) == (object)oldItem)
                {
                    this.outputs.Set(newItem, index);
                }
            }
        }

        /// <summary>
        /// Records the name in the response trailer list and stores the item under the same name,
        /// replacing any item already there.
        /// </summary>
        public void AddTrailerItem(string name, DataRecord item)
        {
            this.responseState.Trailers.Add((object)name);
            this.items.Put(name, item);
        }

        /// <summary>
        /// The lookup upper-cases the name, so connection and CONNECTION reach the same entry. A
        /// null name gives null.
        /// </summary>
        public object GetObject(string name)
        {
            if (name != null)
            {
                string key = name.ToUpper();
                if (this.objects.ContainsKey((object)key))
                {
                    return this.objects.Get(key);
                }
            }

            return null;
        }

        /// <summary>
        /// A null value removes the key if present instead of storing null, and a null name throws.
        /// GetConnection reads what SetObject("connection", ...) stored and throws
        /// InvalidCastException if that value is not a ConnectionBase.
        /// </summary>
        public void SetObject(string name, object value)
        {
            if (name != null)
            {
                string key = name.ToUpper();
                if (value != null)
                {
                    this.objects.Put(key, value);
                    return;
                }

                if (this.objects.ContainsKey((object)key))
                {
                    this.objects.Remove(key);
                    return;
                }
            }
            else
            {
                throw new MirorelException("mirorel:setObject", "The 'objName' can not be null.");
            }
        }

        public string RenderTemplate(string name, string transformPath, string format)
        {
            return this.RenderWithFormat(name, transformPath, format, null);
        }

        /// <summary>
        /// Combines the name with the top of pathStack and normalizes it. It then loads and
        /// compiles that file with whitespace kept and the given transform path, emits it through
        /// the CodeBuilder made for format with the settings applied, and returns the text.
        /// </summary>
        public string RenderWithFormat(string name, string transformPath, string format, DataRow2 settings)
        {
            string path = MirorelHelpers.NormalizeRootPath(MirorelHelpers.CombinePath(this, (string)this.pathStack.Peek(), name));
            ScriptCompiler compiler = new ScriptCompiler(path);
            compiler.SetPreserveWhitespace(true);
            compiler.SetTransformPath(transformPath);
            compiler.LoadFile();
            CodeBuilder builder = CodeBuilder.Create(format);
            builder.SetSettings(settings);
            compiler.Emit(builder, path);
            return builder.ToString();
        }

        // ---- the names the script elements call these under ----

        internal ContextSettings contextSettings = new ContextSettings();
        /// <summary>
        /// Scope and Environment both return the path stack, whereas PushScope and PopScope below
        /// work on the input stack. Values and SavedFeeds are the same map.
        /// </summary>
        internal ContextSettings Settings { get { return this.contextSettings; } }
        public ContextSettings GetSettings() { return this.contextSettings; }
        internal ValueStack Scope { get { return this.pathStack; } }
        internal ValueStack Environment { get { return this.pathStack; } }
        public ConnectionBase GetConnection() { return (ConnectionBase)this.GetObject("connection"); }
        internal PropertyMap Values { get { return this.values; } set { this.values = value; } }
        internal PropertyMap SavedFeeds { get { return this.values; } }
        internal ErrorLogger Log { get { return this.Logger; } }
        internal ByteStream2 outputStream { get { return this.OutputStream; } }
        internal ByteStream2 InputStream { get { return this.inputStream; } }
        public ByteStream2 GetOutputStream() { return this.OutputStream; }
        public void SetOutputStream(ByteStream2 stream) { this.OutputStream = stream; }

        public DataRecord GetInput() { return this.PeekInput(); }
        public DataRecord GetInputItem() { return this.PeekInput(); }
        public DataRecord GetCurrentInput() { return this.PeekInput(); }
        public void PushScope(DataRecord item) { this.PushInput(item); }
        public DataRecord PopScope() { return this.PopInput(); }
        public DataRecord GetOutputItem() { return this.PeekOutput(); }
        public DataRecord GetCurrentItem() { return this.PeekOutput(); }
        public void PushCurrent(DataRecord item) { this.PushOutput(item); }
        public DataRecord PopCurrent() { return this.PopOutput(); }
        public DataRecord NewOutputItem() { return this.CreateItem(); }
        public DataRecord GetRequestRecord() { return this.PeekMeta(); }
        public IEventTarget GetEventTarget() { return this.PeekCallback(); }
        public void PushTarget(IEventTarget callback) { this.PushCallback(callback); }
        public IEventTarget PopTarget() { return this.PopCallback(); }
        public void SetResultHandler(IEventTarget callback) { this.SetRootCallback(callback); }
        public DataRecord FindItem(string name) { return this.LookupItem(name); }
        public void SetLine(int line) { this.SetStatusCode(line); }
        public void SetLineNumber(int line) { this.SetStatusCode(line); }
        /// <summary>
        /// Both header getters ignore their argument and return the _httpheaders item, or null when
        /// nothing is stored under that key.
        /// </summary>
        public DataRecord GetHttpHeaders(string name) { return this.GetItemByKey(HttpHeadersKey); }
        public DataRecord GetResponseHeaders(string name) { return this.GetItemByKey(HttpHeadersKey); }

        /// <summary>
        /// Compiles script text passed in, not a file. The compiler is built with no path and
        /// ParseScript receives path and root; output is then emitted as in RenderWithFormat.
        /// </summary>
        public string RenderWithPath(string script, string path, string root, string transformPath, string format, DataRow2 settings)
        {
            ScriptCompiler compiler = new ScriptCompiler((string)null);
            compiler.SetPreserveWhitespace(true);
            compiler.SetTransformPath(transformPath);
            compiler.ParseScript(script, path, root, null, null);
            CodeBuilder builder = CodeBuilder.Create(format);
            builder.SetSettings(settings);
            compiler.Emit(builder, path);
            return builder.ToString();
        }
    }
}
