using System;
using System.Collections;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
	/// <summary>
	/// The running state of one script request: the stacks of operation (output), entry (input) and
	/// pool (meta) nodes and of event sinks, the streams, the named entries and variables, and the
	/// settings (ResultState) an operation reaches through FeedContext2. The Pop* members read the
	/// top of a stack, the TryPop* members remove it and the Return* members push onto it.
	/// </summary>
	internal sealed partial class FeedContext
	{
		private ConnectionSession session;
		private MIRORELKnownOperations operation;
		private int flags;
		private JavaArrayList operations = new JavaArrayList();
		private JavaArrayList entries = new JavaArrayList();
		private JavaArrayList pool = new JavaArrayList();
		private JavaArrayList settings = new JavaArrayList();
		private JavaHashtable headers = new JavaHashtable();
		private JavaHashtable variables = new JavaHashtable();
		private OperationResolver2 resolver;
		private IQueryDispatcher dispatcher;
		private RequestQueue queue;
		internal IExecutionObserver observer;
		internal int level;

		/// <summary>The response stream operations write to.</summary>
		public CoreStream InputStream;
		/// <summary>The request stream.</summary>
		public CoreStream OutputStream;
		public JavaHashtable Registry = new JavaHashtable();
		public JavaHashtable Bindings = new JavaHashtable();
		public ErrorReporter Formatter;
		public bool IsComplete;

		public FeedContext(ConnectionSession session, IEventSink sink, CoreStream input, CoreStream output, MIRORELKnownOperations operation, int flags)
		{
			this.session = session;
			this.operation = operation;
			this.flags = flags;
			this.Formatter = session.GetReader();
			this.queue = session.GetFormatter();
			this.resolver = new OperationResolver2();
			this.InputStream = input;
			this.OutputStream = output;
			this.Options.Push(null);
			// The output node is the first input too, as in the request's own item stacks.
			ConfigNode poolEntry = new ConfigNode();
			ConfigNode operationNode = new ConfigNode();
			this.ReturnEntry(operationNode);
			this.ReturnOperation(operationNode);
			this.ReturnToPool(poolEntry);
			this.ReturnSettings(sink);
			this.dispatcher = new ProxyRouter(new OperationResolver(session.GetResultSet(), operation), session.GetResultSet());
		}

		private static object Peek(JavaArrayList stack)
		{
			return stack.Count == 0 ? null : stack[stack.Count - 1];
		}

		private static object Pop(JavaArrayList stack)
		{
			if (stack.Count == 0)
				return null;
			object value = stack[stack.Count - 1];
			stack.RemoveAt(stack.Count - 1);
			return value;
		}

		public ConfigNode PopOperation()
		{
			return (ConfigNode)Peek(this.operations);
		}

		public ConfigNode PopEntry()
		{
			return (ConfigNode)Peek(this.entries);
		}

		public ConfigNode PopPoolEntry()
		{
			return (ConfigNode)Peek(this.pool);
		}

		public IEventSink PopSettings()
		{
			return (IEventSink)Peek(this.settings);
		}

		public ConfigNode TryPopOperation()
		{
			return (ConfigNode)Pop(this.operations);
		}

		public ConfigNode TryPopEntry()
		{
			return (ConfigNode)Pop(this.entries);
		}

		public ConfigNode TryPopPoolEntry()
		{
			return (ConfigNode)Pop(this.pool);
		}

		public IEventSink TryPopSettings()
		{
			return (IEventSink)Pop(this.settings);
		}

		public void ReturnOperation(ConfigNode node)
		{
			this.operations.Add(node);
		}

		public void ReturnEntry(ConfigNode node)
		{
			this.entries.Add(node);
		}

		public void ReturnToPool(ConfigNode node)
		{
			this.pool.Add(node);
		}

		public void ReturnSettings(IEventSink sink)
		{
			this.settings.Add(sink);
		}

		/// <summary>The first pool (meta) node, the request's own.</summary>
		public ConfigNode GetFirstEntry()
		{
			return (ConfigNode)this.pool[0];
		}

		/// <summary>The first event sink, the one the request was started with.</summary>
		public IEventSink GetFirstSource()
		{
			return (IEventSink)this.settings[0];
		}

		/// <summary>Replaces the first event sink.</summary>
		public void DiscardSettings(IEventSink sink)
		{
			this.settings[0] = sink;
		}

		/// <summary>Hands the node to the current event sink.</summary>
		public void ApplySettings(ConfigNode node)
		{
			this.PopSettings().OnEvent(this, node);
		}

		/// <summary>Hands the node to the first event sink.</summary>
		public void ApplyToAllSettings(ConfigNode node)
		{
			this.GetFirstSource().OnEvent(this, node);
		}

		public ConfigNode CreateEntry()
		{
			return new ConfigNode();
		}

		public JavaHashtable GetRegistry()
		{
			return this.Registry;
		}

		/// <summary>The entry registered under exactly this key, or null.</summary>
		public ConfigNode GetEntry(string key)
		{
			return (ConfigNode)this.Registry.Get(key);
		}

		/// <summary>The entry registered under exactly this key, created when missing.</summary>
		public ConfigNode GetOrAddEntry(string name)
		{
			ConfigNode entry = (ConfigNode)this.Registry.Get(name);
			if (entry == null)
			{
				entry = new ConfigNode();
				this.Registry.Put(name, entry);
				entry.Name = name;
			}
			return entry;
		}

		/// <summary>
		/// The entry of the normalized name, created when missing. An invalid name throws, as does
		/// a missing name starting with '_' (those are the context's own).
		/// </summary>
		public ConfigNode RequireEntry(string name)
		{
			string key = ConfigParser.NormalizeKey(name);
			ConfigNode entry = (ConfigNode)this.Registry.Get(key);
			if (entry == null)
			{
				if (key[0] == '_')
				{
					throw new MIRORELException("mirorel:create_item", "Item names starting with the character '_' are reserved for internal items.Such items cannot be created.  Item name \"" + key + "\".");
				}
				entry = new ConfigNode();
				this.Registry.Put(key, entry);
				entry.Name = key;
			}
			return entry;
		}

		/// <summary>The entry of the normalized name; null when missing or when the name is invalid.</summary>
		public ConfigNode TryGetEntry(string name)
		{
			try
			{
				return (ConfigNode)this.Registry.Get(ConfigParser.NormalizeKey(name));
			}
			catch (MIRORELException)
			{
			}
			return null;
		}

		public ConfigNode LookupEntry(string name)
		{
			return this.TryGetEntry(name);
		}

		/// <summary>A registry key not in use yet: the prefix followed by the first free number.</summary>
		public string ExpandTemplate(string prefix)
		{
			lock (this)
			{
				string candidate;
				int counter = 1;
				do
				{
					candidate = string.Concat((object)prefix, (object)counter++);
				} while (this.GetEntry(candidate) != null);
				return candidate;
			}
		}

		public void Register(ParserOptions options)
		{
			this.headers.Put(StripQuery(options.Source), options);
		}

		public void Unregister(ParserOptions options)
		{
			if (this.headers.Get(StripQuery(options.Source)) != null)
			{
				this.headers.Remove(StripQuery(options.Source));
			}
		}

		private static string StripQuery(string source)
		{
			int index = source.IndexOf('?');
			return index == -1 ? source : source.Substring(0, index);
		}

		public object GetVariable(string name)
		{
			if (name != null)
			{
				string key = name.ToUpper();
				if (this.variables.ContainsKey(key))
				{
					return this.variables.Get(key);
				}
			}
			return null;
		}

		public void SetVariable(string name, object value)
		{
			if (name == null)
			{
				throw new MIRORELException("mirorel:setObject", "The 'objName' can not be null.");
			}
			string key = name.ToUpper();
			if (value != null)
			{
				this.variables.Put(key, value);
			}
			else if (this.variables.ContainsKey(key))
			{
				this.variables.Remove(key);
			}
		}

		public CoreStream GetCurrentStream()
		{
			return this.InputStream;
		}

		public CoreStream GetOutputStream()
		{
			return this.InputStream;
		}

		public void SetOutputStream(CoreStream stream)
		{
			this.InputStream = stream;
		}

		public IQueryDispatcher GetOutputState()
		{
			return this.dispatcher;
		}

		public MIRORELOperation CreateOperation(string name)
		{
			return this.resolver.GetOperation(name, this);
		}

		public MIRORELFormatter CreateFormatter(string name)
		{
			return this.resolver.GetFormatter(name, this);
		}

		public MIRORELItemFormatter CreateItemFormatter(string name)
		{
			return this.resolver.GetItemFormatter(name, this);
		}

		public MIRORELFeedFormatter CreateFeedFormatter(string name)
		{
			return this.resolver.GetFeedFormatter(name, this);
		}

		/// <summary>
		/// The service an operation asks its context for by name (015's RequestContext.GetService):
		/// the file service, a RoutingFileService over this context, under the names 017's file
		/// operations ask for it by ("file", "MIRORELFileService"); null for any other name.
		/// </summary>
		public object ResolveTypeFor(string name)
		{
			if (name == "file" || name == "MIRORELFileService")
			{
				return new RoutingFileService(this);
			}
			return null;
		}

		/// <summary>
		/// A script's call of a static method by name (015's RequestContext.Evaluate): this engine
		/// runs none, so the value is null.
		/// </summary>
		public object InvokeMethod(string typeName, string value, string[] arguments)
		{
			return null;
		}

		public bool IsMode(int mode)
		{
			return this.flags == mode;
		}

		public void SetLevel(int level)
		{
			this.level = level;
		}

		public void NotifyStart(IResultTarget target)
		{
			if (this.observer != null)
				this.observer.OnStarted(this, target);
		}

		public void NotifyEnd(IResultTarget target)
		{
			if (this.observer != null)
				this.observer.OnCompleted(this, target);
		}

		public void NotifyError(IResultTarget target, MIRORELException error)
		{
			if (this.observer != null)
				this.observer.OnFailed(this, target, error);
		}

		/// <summary>Runs the script or resource at path (resolved against the current directory).</summary>
		public void RunCommand(string path, ConfigNode input, IEventSink sink, ConfigNode output, ConfigNode meta)
		{
			IPacketSink target = ConfigParser.ResolveConnection(this, (string)this.Options.Peek(), path);
			this.Run(target, input, sink, output, meta, path);
		}

		public void RunOperation(MIRORELOperation operation, ConfigNode input, IEventSink sink, ConfigNode output, ConfigNode meta)
		{
			IPacketSink target = new MirorelOperationRunner(operation);
			this.Run(target, input, sink, output, meta, ConfigParser.GetOperationName(operation));
		}

		/// <summary>
		/// Pushes the given nodes and sink for the run and pops them afterwards, also when the run
		/// throws. The first run names the request.
		/// </summary>
		private void Run(IPacketSink target, ConfigNode input, IEventSink sink, ConfigNode output, ConfigNode meta, string url)
		{
			try
			{
				if (input != null)
					this.ReturnEntry(input);
				if (output != null)
					this.ReturnOperation(output);
				if (meta != null)
					this.ReturnToPool(meta);
				if (sink != null)
					this.ReturnSettings(sink);
				if (this.ResultState.Token == null)
					this.ResultState.Token = url;
				target.SetAck(this, true);
			}
			finally
			{
				if (input != null)
					this.TryPopEntry();
				if (output != null)
					this.TryPopOperation();
				if (meta != null)
					this.TryPopPoolEntry();
				if (sink != null)
					this.TryPopSettings();
			}
		}

		/// <summary>Queues the script at path to run apart from this request.</summary>
		public void ExecuteOperation(string path, ConfigNode input, MIRORELCallback callback, ConfigNode meta, ConfigNode extra)
		{
			this.queue.Enqueue(path, input, callback, meta, extra);
		}

		/// <summary>
		/// Loads the page with input as the current entry; the first produced node is copied into
		/// meta when no item is given, and the others are returned.
		/// </summary>
		public JavaVector CollectResults(CachedPage page, ConfigNode input, ConfigNode item, ConfigNode meta)
		{
			JavaVector result = new JavaVector();
			page.CurrentState = CachedPage.StateActive;
			try
			{
				if (input != null)
				{
					page.IsSaved = true;
					this.ReturnEntry(input);
				}
				else
				{
					page.IsSaved = false;
				}
				if (item == null)
					page.Load(this);
				else
					page.Update(this, item);
				JavaVector produced = page.GetItems();
				if (produced != null && produced.Size() > 1)
				{
					if (item == null && meta != null)
						meta.CopyFrom((ConfigNode)produced.Get(0), true);
					for (int index = 1; index < produced.Size(); index++)
						result.AddElement(produced.Get(index));
				}
			}
			finally
			{
				if (input != null)
					this.TryPopEntry();
			}
			return result;
		}

		/// <summary>
		/// A new context on the same session with the given sink and streams, sharing the variables;
		/// meta, when given, is copied into its pool node.
		/// </summary>
		public FeedContext CreateChild(IEventSink sink, CoreStream input, CoreStream output, ConfigNode meta)
		{
			FeedContext context = new FeedContext(this.session, sink, input, output, this.operation, this.flags);
			if (meta != null)
				context.PopPoolEntry().CopyFrom(meta, true);
			foreach (DictionaryEntry variable in this.variables)
				context.variables.Put(variable.Key, variable.Value);
			return context;
		}
	}
}
