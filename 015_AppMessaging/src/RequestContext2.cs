/*
 * Builds script calls against one connection and resolves object names to script sources.
 * CreateRequest creates one shared TemplateEngine lazily under a lock and then fills each call's
 * context with the connection, the data access, a logger, the query and the options.
 * ResolveObjectName tries the server name mapper, then a file on disk, then the schema registry.
 * The ResolvedObjectName it returns drives ApplyObjectName, BuildResult and CreateDescriptor,
 * which use either the file path or the inline definition.
 */
using System;
using App.Messaging;
using EvdeFen.Sql;

namespace App.Messaging {
	internal class RequestContext2  {
		private Object syncRoot = new Object();
		private TemplateEngine templateEngine;
		private ScriptRegistry registry;
		private ConnectionBase connection;
		private IDataAccess dataAccess;
		private String basePath;
		private ILogger logger;
		public RequestContext2 (ConnectionBase connection, IDataAccess dataAccess) : base(){
			this.connection = connection;
			this.dataAccess = dataAccess;
			this.logger = (null == this.connection) ? null : this.connection.GetLogger();
		}
		public RequestContext3 CreateRequest (QueryRequest request, RowBatch batch) {
			RequestContext3 call = null;
			// Double-checked creation: only the thread that builds the engine takes its existing
			// executor and clears it, so that executor is handed out once; all other calls create
			// a fresh executor.
			if (this.templateEngine == null) {
				lock (this.syncRoot) {
					if (this.templateEngine == null) {
						this.templateEngine = RequestContext2.CreateEngine(this.connection);
						call = this.templateEngine.GetExecutor();
						this.templateEngine.Executor = null;
					}
				}
			}
			if (null == call) call = this.templateEngine.CreateExecutor();
			// The call is marked internal and quiet and given, under fixed names, the objects that
			// scripts read from the context.
			RequestContext context = ((CallFacade) call).GetContext();
			context.responseState.Internal = true;
			context.responseState.Quiet = true;
			context.SetObject("connection", this.connection);
			context.SetObject("dataaccess", this.dataAccess);
			ILogger requestLogger = (null == this.connection) ? null : this.connection.GetLogger();
			context.SetObject("logger", requestLogger);
			context.SetObject("statestore", new TaskRegistry(requestLogger));
			if (null != request) {
				SQLQuery query = request.GetQuery();
				// The parsed query is cloned, so the call works on its own copy rather than on the
				// one the SQLQuery holds.
				SqlParser parser = (null == query) ? null : (SqlParser) query.GetQuery().Clone();
				context.SetObject("query", parser);
				context.SetObject("parameters", request.GetParameters());
				context.SetObject("behavior", request.GetBehavior());
				context.SetObject("queryid", (null == query) ? "" : query.GetQueryId());
				CommandParameter[] inputs = new CommandParameter[2];
				inputs[0] = new ConnectionPropertyAccessor(this.GetConnection());
				inputs[1] = new QueryItemResolver(parser, request.GetParameters(), request.GetBehavior());
				TemplateEngine.BindInputs(context, inputs);
			}
			if (null != batch) context.SetResultHandler(new ChainedResultHandler(batch));
			PropertyMap options = (null == request) ? null : request.GetOptions();
			// A new map is used only when the request carries no options; otherwise the caller's
			// map is written to. Codes 0 to 4 become GET, POST, MERGE, DELETE and GETDELETED, and
			// any other code adds nothing.
			if (null == options) options = new PropertyMap();
			if (null != request) {
				switch (request.GetHttpMethod()) {
					case 0:
						options.Put("@x-http-method", "GET");
						break;
					case 1:
						options.Put("@x-http-method", "POST");
						break;
					case 2:
						options.Put("@x-http-method", "MERGE");
						break;
					case 3:
						options.Put("@x-http-method", "DELETE");
						break;
					case 4:
						options.Put("@x-http-method", "GETDELETED");
						break;
				}
			}
			ServiceHost.ApplyDictionary(context, options);
			return call;
		}
		public IDataAccess GetDataAccess () {
			return this.dataAccess;
		}
		public ConnectionBase GetConnection () {
			return this.connection;
		}
		/// <summary>
		/// One registry is cached per context; checking for null before the lock lets later calls
		/// skip locking.
		/// </summary>
		public ScriptRegistry GetSchema () {
			if (null != this.registry) return this.registry;
			lock (this.syncRoot) {
				if (null == this.registry) {
					String shop;
					// With multiple schemas, or with no schema name on the connection, the fixed
					// "DrabeDex" registry is used.
					if (DataAccessRegistry.OptionBuilder.GetConfigAsBoolean(DbOptions.SupportsMultipleSchemas)) {
						shop = "DrabeDex";
					} else {
						shop = this.GetConnection().GetSchemaName();
						if (StringUtil.IsNullOrEmpty(shop)) {
							shop = "DrabeDex";
						}
					}
					this.registry = ScriptRegistry.ForShop(shop);
				}
				return this.registry;
			}
		}
		public ResolvedObjectName ResolveObjectName (String name) {
			return this.ResolveObjectName(name, RequestContext2.FileLookup | RequestContext2.SchemaLookup | RequestContext2.ServerLookup);
		}
		/// <summary>
		/// lookups is a bit mask of the three flags. Whatever the mask, the order tried is server,
		/// then file, then schema, and the first hit returns.
		/// </summary>
		public ResolvedObjectName ResolveObjectName (String name, int lookups) {
			if (StringUtil.IsNullOrEmpty(name)) return null;
			ResolvedObjectName result = new ResolvedObjectName();
			try {
				// A relative name is resolved against the connection's base path. A name that Path
				// rejects is logged at level 5 and gives null.
				String directory = System.IO.Path.GetDirectoryName(name);
				result.FileName = System.IO.Path.GetFileName(name);
				if (System.IO.Path.IsPathRooted(name)) {
					result.Directory = directory;
				} else {
					result.Directory = StringUtil.ResolvePath(this.GetBasePath(), directory, false);
				}
			} catch (Exception) {
				if (null != this.logger) {
					this.logger.Log(5, "Engine", ResourceMessages.Format("Invalid object name '{0}'.", new object[] {name}));
				}
				return null;
			}
			if (0 < (lookups & RequestContext2.ServerLookup)) {
				// A non-empty mapped definition wins and clears the directory. An exception from
				// the mapper ends resolution with null instead of falling through to the file and
				// schema lookups.
				INameMapper mapper = this.connection.GetAuxiliaryHandler();
				if (null != mapper) {
					try {
						String mapped = mapper.MapName(result.FileName);
						if (false == StringUtil.IsNullOrEmpty(mapped)) {
							result.Directory = null;
							result.Source = RequestContext2.ServerLookup;
							result.Definition = mapped;
							return result;
						}
					} catch (Exception ex) {
						if (null != this.logger) {
							this.logger.Log(5, "Engine", ResourceMessages.Format("Warning: {0}", new object[] {StringUtil.GetMessage(ex)}));
						}
						return null;
					}
				}
			}
			// Unlike a mapper error, a file error is only logged, and resolution goes on to the
			// schema lookup.
			if (0 < (lookups & RequestContext2.FileLookup)) {
				try {
					String fullPath = StringUtil.CombinePath(result.Directory, result.FileName);
					if (StringUtil.FileExists(fullPath)) {
						result.FullPath = fullPath;
						result.Definition = null;
						result.Source = RequestContext2.FileLookup;
						return result;
					}
				} catch (Exception ex) {
					if (null != this.logger) {
						this.logger.Log(5, "Engine", ResourceMessages.Format("Warning: {0}", new object[] {StringUtil.GetMessage(ex)}));
					}
				}
			}
			if (0 < (lookups & RequestContext2.SchemaLookup)) {
				String definition = this.GetSchema().GetFile(result.FileName);
				if (false == StringUtil.IsNullOrEmpty(definition)) {
					result.FullPath = null;
					result.Definition = definition;
					result.Source = RequestContext2.SchemaLookup;
					return result;
				}
			}
			// When nothing matched, the name is logged without its extension, falling back to the
			// full file name if stripping the extension throws IOException.
			if (null != this.logger) {
				String displayName;
				try {
					displayName = StringUtil.StripExtension(result.FileName);
				} catch (System.IO.IOException) {
					displayName = result.FileName;
				}
				this.logger.Log(5, "Engine", ResourceMessages.Format("Invalid object name '{0}'.", new object[] {displayName}));
			}
			return null;
		}
		public ItemList<DataRow2> GetObjectInfo (ResolvedObjectName name) {
			PropertyMap options = new PropertyMap();
			options.Put("@info", "1");
			RowBatch batch = new RowBatch();
			RequestContext3 call = this.CreateRequest(QueryRequest.Create(null, options), batch);
			this.ApplyObjectName(call, name);
			return batch.TakeRows();
		}
		public void ApplyObjectName (RequestContext3 call, ResolvedObjectName name) {
			// With no inline definition, the file at FullPath is called by path; otherwise the
			// definition is parsed and filtered into the call's context.
			if (StringUtil.IsNullOrEmpty(name.Definition)) {
				call.CallByName(name.FullPath);
			} else {
				ScriptCompiler compiler = new ScriptCompiler((String) null);
				RequestContext context = ((CallFacade) call).GetContext();
				compiler.ParseScript(name.Directory, name.FileName, name.Definition, null, null);
				compiler.Filter(context);
			}
		}
		public void ExecuteWithOptions (RequestContext3 call, ResolvedObjectName name, PropertyMap options) {
			if (null != options) {
				ServiceHost.ApplyDictionary(((CallFacade) call).GetContext(), options);
			}
			this.ApplyObjectName(call, name);
		}
		/// <summary>
		/// Uses the same split as ApplyObjectName: a file is loaded from FullPath, and an inline
		/// definition is parsed.
		/// </summary>
		internal MirorelIterator BuildResult (RequestContext3 call, ResolvedObjectName name, PropertyMap options, IEventTarget target) {
			CallFacade facade = (CallFacade) call;
			if (StringUtil.IsNullOrEmpty(name.Definition)) {
				ScriptCompiler fileCompiler;
				fileCompiler = new ScriptCompiler(name.FullPath);
				fileCompiler.LoadFile();
				return MirorelIterator.Create(facade, fileCompiler, (DataRow2) null, options, target, true);
			}
			ScriptCompiler compiler = new ScriptCompiler((String) null);
			compiler.ParseScript(name.Directory, name.FileName, name.Definition, null, null);
			return MirorelIterator.Create(facade, compiler, (DataRow2) null, options, target, true);
		}
		/// <summary>
		/// Gives null for a null name or one with neither a definition nor a path. Here any
		/// non-null definition, even an empty one, takes priority over the path.
		/// </summary>
		internal ScriptCompiler CreateDescriptor (ResolvedObjectName name) {
			ScriptCompiler compiler = null;
			if (null != name) {
				if (null != name.Definition) {
					compiler = new ScriptCompiler((String) null);
					compiler.ParseScript(name.Directory, name.FileName, name.Definition, null, null);
					return compiler;
				}
				if (null != name.FullPath) {
					compiler = new ScriptCompiler(name.FullPath);
					compiler.LoadFile();
				}
			}
			return compiler;
		}
		private String GetBasePath () {
			// Computed from the effective schema on first use and kept for the life of the
			// context.
			if (null == this.basePath) {
				this.basePath = this.connection.ResolvePath(this.connection.GetEffectiveSchema(), false);
			}
			return this.basePath;
		}
		/// <summary>
		/// Driver assemblies are looked for next to the connection's location: the parent directory
		/// if it holds any .dll, otherwise its bin subdirectory if that holds any. If neither does,
		/// or anything throws, driverPath stays null.
		/// </summary>
		private static TemplateEngine CreateEngine (ConnectionBase connection) {
			String driverPath = null;
			try {
				String directory = StringUtil.GetParentDirectory(connection.GetLocation());
				if (false == StringUtil.IsNullOrEmpty(directory)) {
					String binDirectory = StringUtil.CombinePath(directory, "bin");
					if (0 != StringUtil.GetFiles(directory, "*.dll").Length) {
						driverPath = directory;
					} else if (StringUtil.DirectoryExists(binDirectory) && (0 != StringUtil.GetFiles(binDirectory, "*.dll").Length)) {
						driverPath = binDirectory;
					}
				}
			} catch (Exception) {
			}
			return new TemplateEngine((String) null, driverPath, RequestContext2.GetDriverFactory());
		}
		private static DriverFactory GetDriverFactory () {
			return PseudoTypeResolver.GetInstance();
		}
		/// <summary>
		/// The flags are distinct bits so that they can be ORed into the lookups mask.
		/// </summary>
		public static readonly int FileLookup = 1;
		public static readonly int SchemaLookup = 2;
		public static readonly int ServerLookup = 4;
	}
}
