/*
 * Owns engine-wide services for one configuration path and engine name: an EventBroker, an
 * ErrorLogger bound to it and a ConnectorLoader, which every RequestContext made from this host
 * reuses. CreateRequest builds a context with the handler as its root callback, copies profile
 * settings into its response state and wraps it in a CallFacade. The static Apply methods fill
 * _input from request data and end by running ApplyFormatAttributes, then UpdateLink. The stored
 * query string therefore reflects the input after format parameters were handled. A static
 * registry keeps three parallel lists indexed together.
 */
using System.Collections;

namespace App.Messaging
{
    internal sealed class ServiceHost
    {
        internal const string EmptyString = "";
        internal const string CacheExtension = ".cache";
        internal const string XValue = "x";
        internal const string LocalCacheUri = "rsbcache://local/";
        public const string ApiVersion = "v2";
        internal const string UndefinedSnoKey = "INVALID_UNDEFINED_SNO";
        public static bool IsEnabled = false;
        public const string ApiNamespace = "http://www.melmetro.com/ns?MirorelOps/v2/";
        public const string AnonymousApiNamespace = "http://www.melmetro.com/ns?MirorelOps/v2/anonymous/";
        private string configPath;
        private string engineName;
        private ErrorLogger logger;
        private EventBroker broker;
        private int handlerCount;
        public static string DefaultTitle = "";
        public static string DefaultDescription = "";
        public static string DefaultKeywords = "";
        public static string DefaultUrl = "";
        public static string DefaultTreatAs = "";
        public static string DefaultConnection = "";
        public static string DefaultUser = "";
        public static string DefaultRole = "";
        public static string PlatformName = ".NET";
        private IDataSource dataSource;
        /// <summary>
        /// Never reassigned in this class; CreateRequest copies it into responseState.UserAgent.
        /// </summary>
        private string serialNumber = "INVALID_UNDEFINED_SNO";
        /// <summary>
        /// A null path is stored as an empty string. The broker is created before the logger that
        /// takes it. A non-empty use_managed_security_api setting is inverted: true turns the
        /// native API off, while false or an unparsable value turns it on. A missing value leaves
        /// the setting as it is.
        /// </summary>
        public ServiceHost(string path, string name)
        {
            if (path == null)
            {
                this.configPath = "";
            }
            else
            {
                this.configPath = path;
            }

            this.engineName = name;
            ProfileStore profile = new ProfileStore(this.configPath);
            this.broker = new EventBroker(this);
            this.logger = new ErrorLogger(this.broker);
            this.dataSource = new ConnectorLoader(this.engineName, this.logger);
            string value = profile.GetValue("use_managed_security_api");
            if (!StringUtil.IsNullOrEmpty(value))
            {
                PlatformInfo.SetUseNativeApi(!StringUtil.ParseBool(value, false));
            }
        }

        public IDataSource GetEngineConfig()
        {
            return this.dataSource;
        }

        public string GetConfigPath()
        {
            return this.configPath;
        }

        public string GetEngineName()
        {
            return this.engineName;
        }

        public ErrorLogger GetEngineHost()
        {
            return this.logger;
        }

        public EventBroker GetSecurityApi()
        {
            return this.broker;
        }

        /// <summary>
        /// A new ProfileStore is built on each call. Each setting is copied into a responseState
        /// field only when its value is not null, so an absent setting keeps that field's default.
        /// The ssl_enabled_protocols value is parsed by MirorelHelpers.ParseSslProtocols before it
        /// is stored.
        /// </summary>
        public RequestContext3 CreateRequest(ChainedResultHandler handler, ByteStream2 output, ByteStream2 input, DriverFactory factory)
        {
            RequestContext context = null;
            context = new RequestContext(this, (IEventTarget)handler, output, input, factory);
            IRecordView view = ContextProvider.GetDefaultContext();
            if (view != null)
            {
                view.GetSource();
            }

            context.responseState.Region = this.engineName;
            ProfileStore profile = new ProfileStore(this.configPath);
            string value = profile.GetValue("proxy_server");
            if (value != null)
            {
                context.responseState.Cookie = value;
            }

            value = profile.GetValue("proxy_port");
            if (value != null)
            {
                context.responseState.ProxyHeader = value;
            }

            value = profile.GetValue("proxy_user");
            if (value != null)
            {
                context.responseState.Charset = value;
            }

            value = profile.GetValue("proxy_password");
            if (value != null)
            {
                context.responseState.MimeType = value;
            }

            value = profile.GetValue("proxy_ssl");
            if (value != null)
            {
                context.responseState.Note = value;
            }

            value = profile.GetValue("");
            if (value != null)
            {
                context.responseState.Label = value;
            }

            value = profile.GetValue("proxy_auto");
            if (value != null)
            {
                context.responseState.Tag = value;
            }

            value = profile.GetValue("ssl_enabled_protocols");
            if (value != null)
            {
                context.responseState.Retries = MirorelHelpers.ParseSslProtocols(value);
            }

            context.responseState.Locale = this.configPath;
            context.responseState.UserAgent = this.serialNumber;
            return new CallFacade(context);
        }

        private static void UpdateLink(RequestContext context)
        {
            string query = MirorelHelpers.SerializeQueryString(context.PeekInput());
            context.EnsureItem("_meta").SetAttr("rss:link", MirorelHelpers.GetServerRoot() + "?@html");
            context.responseState.Alias = query;
        }

        public static void ApplyParameters(RequestContext3 request, IDictionary parameters)
        {
            ServiceHost.ApplyDictionary(((CallFacade)(object)request).GetContext(), parameters);
        }

        /// <summary>
        /// Clears every _input attribute first, so earlier parameters do not survive. Keys that
        /// ParseMirorelName does not recognize go through ToParamName. String values are written
        /// once, each entry of an IList is written under the key with # appended, and values of any
        /// other type are skipped. A non-string list entry throws InvalidCastException.
        /// </summary>
        public static void ApplyDictionary(RequestContext context, IDictionary parameters)
        {
            DataRecord input = context.EnsureItem("_input");
            input.ClearAttr("*");
            if (parameters != null)
            {
                IEnumerator keys = PlatformUtils.GetDictionaryEnumerator(parameters);
                while (keys.MoveNext())
                {
                    string key = (string)keys.Current;
                    object value = PlatformUtils.GetEntry(parameters, (object)key);
                    if (MirorelHelpers.ParseMirorelName(key) == null)
                    {
                        key = StringUtil.ToParamName(key);
                    }

                    if (value is string)
                    {
                        input.WriteAttr(key, (string)value);
                    }
                    else if (value is IList)
                    {
                        foreach (object entry in (IList)value)
                        {
                            input.WriteAttr(key + "#", (string)entry);
                        }
                    }
                }
            }

            context.ApplyFormatAttributes();
            ServiceHost.UpdateLink(context);
        }

        /// <summary>
        /// Replaces _input with a copy of the row's record, passing false to CopyFrom. It then runs
        /// the same format and link steps as ApplyDictionary.
        /// </summary>
        public static void ApplyInputItem(RequestContext3 request, DataRow2 item)
        {
            RequestContext context = ((CallFacade)(object)request).GetContext();
            DataRecord input = context.EnsureItem("_input");
            input.ClearAttr("*");
            DataRecord source = ((MirorelItemView)(object)item).GetData();
            input.CopyFrom(source, false);
            context.ApplyFormatAttributes();
            ServiceHost.UpdateLink(context);
        }

        /// <summary>
        /// Does not clear _input. ApplyFormatAttributes runs first because it may set UseTls. When
        /// UseTls is set, each up_ attribute on the top input record is also written under its name
        /// minus the first three characters, so up_file also appears as file.
        /// </summary>
        public static void ApplyUploads(RequestContext3 request, IStringAccessor accessor)
        {
            RequestContext context = ((CallFacade)(object)request).GetContext();
            context.ApplyFormatAttributes();
            MirorelHelpers.RemoveServerHeaders(context.EnsureItem("_input"));
            if (context.responseState.UseTls)
            {
                DataRecord input = context.PeekInput();
                ObjectList3 names = input.FindAttrs("up_*");
                for (int index = 0; index < names.Size(); index++)
                {
                    string name = (string)names.ItemAt(index);
                    string value = input.GetAttr(name);
                    input.WriteAttr(StringHelper.Substring(name, 3), value);
                }
            }

            ServiceHost.UpdateLink(context);
        }

        /// <summary>
        /// A second call finds broker null and only clears the fields again.
        /// </summary>
        public void Close()
        {
            if (this.broker != null)
            {
                this.broker.Stop();
            }

            this.broker = null;
            this.logger = null;
        }

        /// <summary>
        /// Exceptions from Close are swallowed, so finalization does not throw.
        /// </summary>
        ~ServiceHost()
        {
            try
            {
                this.Close();
                return;
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// Static, so one map is shared by every ServiceHost in the process.
        /// </summary>
        private static PropertyMap sharedState = new PropertyMap();
        public static PropertyMap GetSharedState()
        {
            return ServiceHost.sharedState;
        }

        /// <summary>
        /// Parallel lists: index i in each one holds a query, its rows and its stored result.
        /// RegisterHandlers appends to all three together, and ResetHandlers replaces all three.
        /// </summary>
        private static ObjectList3 handlerTypes = new ObjectList3();
        private static ObjectList3 handlerItems = new ObjectList3();
        private static ObjectList3 handlerResults = new ObjectList3();
        public static void RegisterHandlers(CachedQuery query, DataRow2[] rows)
        {
            // A null query is ignored, which keeps the three lists the same length.
            if (query != null)
            {
                ServiceHost.handlerTypes.Add((object)query);
                ServiceHost.handlerItems.Add((object)rows);
                ServiceHost.handlerResults.Add((object)null);
            }
        }

        public static void ResetHandlers()
        {
            ServiceHost.handlerTypes = new ObjectList3();
            ServiceHost.handlerItems = new ObjectList3();
            ServiceHost.handlerResults = new ObjectList3();
        }

        /// <summary>
        /// Matches by runtime type, not by instance, and keeps scanning, so the last registration
        /// wins. With matches at 0 and 2 the result is 2; no match gives -1.
        /// </summary>
        public static int FindHandlerIndex(CachedQuery query)
        {
            int found = -1;
            for (int index = 0; index < ServiceHost.handlerTypes.Size(); index++)
            {
                CachedQuery candidate = (CachedQuery)ServiceHost.handlerTypes.ItemAt(index);
                if (query.GetType() == candidate.GetType())
                {
                    found = index;
                }
            }

            return found;
        }

        /// <summary>
        /// An index of -1 gives null, while a registration stored with null rows gives an empty
        /// array.
        /// </summary>
        public static DataRow2[] GetHandlers(int index)
        {
            DataRow2[] rows = null;
            if (index != -1)
            {
                rows = (DataRow2[])ServiceHost.handlerItems.ItemAt(index);
                if (rows == null)
                {
                    rows = new DataRow2[0];
                }
            }

            return rows;
        }

        /// <summary>
        /// Stores the row in the results list at the index from FindHandlerIndex, where GetHandler
        /// reads it.
        /// </summary>
        public static void SetHandler(DataRow2 row, int index)
        {
            ServiceHost.handlerResults.Set(index, (object)row);
        }

        /// <summary>
        /// Looks up by runtime type and returns the stored result. It returns null when the type is
        /// unregistered or no result was set.
        /// </summary>
        public static DataRow2 GetHandler(CachedQuery query)
        {
            DataRow2 row = null;
            int index = ServiceHost.FindHandlerIndex(query);
            if (index != -1)
            {
                row = (DataRow2)ServiceHost.handlerResults.ItemAt(index);
            }

            return row;
        }
    }
}
