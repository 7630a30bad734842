/*
 * Runs templates, scripts and operations against a request executor and collects what they
 * produce. Every TemplateEngine shares one static ServiceHost, which the first constructor
 * creates. Each engine gets its own Executor (a RequestContext3) from that host. Callers set up
 * the executor's RequestContext through the engine (streams, options, parameters, input items),
 * then call one of the Execute methods. Each Execute method reads results from the context's
 * ChainedResultHandler when it finishes, and GetResults returns them. FormatterLoader turns names
 * into operation, formatter and compiled-script instances: it queries the context's schema lookup,
 * creates the resolved type, keeps it only if its kind matches the request, and wraps script-API
 * types in adapters.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Threading;
using System.Security.Principal;
using System.Collections.Concurrent;

namespace App.Messaging {
	internal class TemplateEngine:IDisposable {
		public const int CodeOne=1;
		public const int CodeTwo=2;
		public const int CodeThree=3;
		public const int CodeFour=4;
		public const int CodeSix=6;
		public const int CodeSeven=7;
		public const int CodeEight=8;
		public const string CertificateText="-----BEGIN CERTIFICATE-----\r\nMIIDrjCCAxegAwIBAgIJAI3A16VCSor3MA0GCSqGSIb3DQEBBQUAMIGXMQswCQYD\r\nVQQGEwJVUzEXMBUGA1UECBMOTm9ydGggQ2Fyb2xpbmExDzANBgNVBAcTBkR1cmhh\r\nbTEUMBIGA1UEChMLUlNTQnVzIEluYy4xDjAMBgNVBAsTBVNhbGVzMRcwFQYDVQQD\r\nEw5TYWxlcyAtIFJTU0J1czEfMB0GCSqGSIb3DQEJARYQc2FsZXNAcnNzYnVzLmNv\r\nbTAeFw0xMTA0MDQxNjAzMDZaFw0yMTA0MDExNjAzMDZaMIGXMQswCQYDVQQGEwJV\r\nUzEXMBUGA1UECBMOTm9ydGggQ2Fyb2xpbmExDzANBgNVBAcTBkR1cmhhbTEUMBIG\r\nA1UEChMLUlNTQnVzIEluYy4xDjAMBgNVBAsTBVNhbGVzMRcwFQYDVQQDEw5TYWxl\r\ncyAtIFJTU0J1czEfMB0GCSqGSIb3DQEJARYQc2FsZXNAcnNzYnVzLmNvbTCBnzAN\r\nBgkqhkiG9w0BAQEFAAOBjQAwgYkCgYEAnOkNJhKqdSLIeqAddgSeBbzpUv0aKC71\r\nSIjaTgFqQVgYKXXRXbGpLBuC2ZUjdPzBMXXkaLYJ9LPe3PcwsnH3SKv9qsDiLjZ1\r\nSCxcYeksz7Y/z4oN2fUtLtmn0TCox8IG10A2o/JIW3ctPJL8oBX0KuY1jEQE+eU4\r\nzq7RHBsjM7UCAwEAAaOB/zCB/DAdBgNVHQ4EFgQULLKAEYGsG8G89FnGlt4HJuZj\r\n7cowgcwGA1UdIwSBxDCBwYAULLKAEYGsG8G89FnGlt4HJuZj7cqhgZ2kgZowgZcx\r\nCzAJBgNVBAYTAlVTMRcwFQYDVQQIEw5Ob3J0aCBDYXJvbGluYTEPMA0GA1UEBxMG\r\nRHVyaGFtMRQwEgYDVQQKEwtSU1NCdXMgSW5jLjEOMAwGA1UECxMFU2FsZXMxFzAV\r\nBgNVBAMTDlNhbGVzIC0gUlNTQnVzMR8wHQYJKoZIhvcNAQkBFhBzYWxlc0Byc3Ni\r\ndXMuY29tggkAjcDXpUJKivcwDAYDVR0TBAUwAwEB/zANBgkqhkiG9w0BAQUFAAOB\r\ngQA4gUFbuEQyBnHn/At8b3dzRjXTzNL39TRDZKQi13O6FlxJ2eMcOSwcz1I0umSO\r\nQYjZI6l2PiX8bwuc0yCTZxZto4GtTbedmlonmgOVFVDMJH64lnxaFw65tgBc4rNb\r\nP1IrQphk65DgPuTprCmOEkIwB86MqcrWFT8uZpE2sGsvng==\r\n-----END CERTIFICATE-----";
		public const int CodeEightB=8;
		/// <summary>
		/// Most instance methods cast this field through object to CallFacade, so the host must
		/// hand back a CallFacade or those calls throw InvalidCastException. ResetExecutor replaces
		/// it.
		/// </summary>
		internal RequestContext3 Executor=null;
		public static string ProviderName="EvdeFen Provider";
		private DriverFactory driverFactory=null;
		/// <summary>
		/// Holds the handler's results from the most recent Execute call. It is null before the
		/// first run and after ResetExecutor.
		/// </summary>
		private ObjectList3 results=null;
		private bool loggingEnabled=false;
		public static bool FlagOne=false;
		public static bool FlagTwo=false;
		/// <summary>
		/// Shared by every TemplateEngine in the process. It is never cleared in this class, so
		/// once built it lasts for the life of the process.
		/// </summary>
		private static ServiceHost host=null;
		public static string Transport="net";
		public static bool DebugMode=false;
		/// <summary>
		/// Double-checked creation under a lock, so concurrent constructors build only one host.
		/// Only the first caller's rootPath and configPath are used; later engines created with
		/// other paths reuse that first host.
		/// </summary>
		private void EnsureHost(string rootPath, string configPath) {
			if (host == null) {
				lock ("v2") {
					if (host == null) {
						host=new ServiceHost(rootPath, configPath);
					}
				}
			}
		}

		/// <summary>
		/// These static flags and their setters are process-wide, so changing one affects every
		/// engine at once.
		/// </summary>
		public static bool SkipValidation=false;
		public static void SetDebugMode(bool enabled) {
			DebugMode=enabled;
		}

		public static void SetSkipValidation(bool skip) {
			SkipValidation=skip;
		}

		public static void Reset() {
		}

		/// <summary>
		/// Uses the current directory "." as root, with no config path and no driver factory.
		/// </summary>
		public TemplateEngine():this(".", null) {
		}

		public static string GetVersion() {
			return "";
		}

		public TemplateEngine(string rootPath, string configPath):this(rootPath, configPath, null) {
		}

		/// <summary>
		/// EnsureHost must run first because host is dereferenced right after it. The factory is
		/// stored so that ResetExecutor and CreateExecutor build later executors with the same
		/// driver factory.
		/// </summary>
		public TemplateEngine(string rootPath, string configPath, DriverFactory factory) {
			EnsureHost(rootPath, configPath);
			driverFactory=factory;
			Executor=host.CreateRequest(new ChainedResultHandler(null), (ByteStream2)null, (ByteStream2)null, factory);
		}

		public static void RunOperation(CachedQuery operation, DataRow2[] items) {
			ServiceHost.RegisterHandlers(operation, items);
		}

		/// <summary>
		/// Example: a non-null item becomes a one-element array {item}. A null item passes a null
		/// array, the same as RunOperationNoItems.
		/// </summary>
		public static void RunOperationWithItem(CachedQuery operation, DataRow2 item) {
			DataRow2[] items=null;
			if (item != null) {
				items=new DataRow2[1];
				items[0]=item;
			}
			RunOperation(operation, items);
		}

		public static void RunOperationNoItems(CachedQuery operation) {
			RunOperation(operation, null);
		}

		public static DataRow2 ReadOperationResult(CachedQuery operation) {
			return ServiceHost.GetHandler(operation);
		}

		/// <summary>
		/// Builds a new executor from the shared host with a fresh null-source handler and the
		/// stored factory. Clearing results makes GetResults return null until the next Execute
		/// call.
		/// </summary>
		public void ResetExecutor() {
			Executor=host.CreateRequest(new ChainedResultHandler(null), (ByteStream2)null, (ByteStream2)null, driverFactory);
			results=null;
		}

		/// <summary>
		/// Returns a separate executor and leaves Executor and results untouched, so later calls on
		/// this engine still use the old executor.
		/// </summary>
		public RequestContext3 CreateExecutor() {
			return host.CreateRequest(new ChainedResultHandler(null), (ByteStream2)null, (ByteStream2)null, driverFactory);
		}

		public static void ClearHost() {
			ServiceHost.ResetHandlers();
		}

		public RequestContext3 GetExecutor() {
			return Executor;
		}

		public DataRow2 GetCurrentItem() {
			return Executor.GetWorkItem();
		}

		/// <summary>
		/// The name is compared case-insensitively, and only "removepusheditem" has any effect; any
		/// other name is ignored. A null name throws at ToLower. The value is parsed by
		/// ValueConverter3.ParseBool and stored in the response state's Chunked flag.
		/// </summary>
		public void ApplyOption(string name, string value) {
			ServiceRequest request=((CallFacade)(object)Executor).GetContext().responseState;
			if (name.ToLower().Equals("removepusheditem")) {
				request.Chunked=ValueConverter3.ParseBool(value);
			}
		}

		/// <summary>
		/// The item must really be a MirorelItemView, such as one built by CreateItemFromText,
		/// because the cast goes through object. Its underlying data is pushed onto the context's
		/// output.
		/// </summary>
		public void AddResultItem(DataRow2 item) {
			((CallFacade)(object)Executor).GetContext().PushOutput(((MirorelItemView)(object)item).GetData());
		}

		/// <summary>
		/// The name is stored in the response state's Timezone field.
		/// </summary>
		public void SetTemplateName(string name) {
			((CallFacade)(object)Executor).GetContext().responseState.Timezone=name;
		}

		public void SetParameters(Hashtable parameters) {
			ServiceHost.ApplyParameters(Executor, parameters);
		}

		public void InsertItem(DataRow2 item) {
			ServiceHost.ApplyInputItem(Executor, item);
		}

		public DataRow2 GetSelectedItem() {
			return Executor.GetInputItem();
		}

		public DataRow2 GetLastItem() {
			return Executor.GetOutputItem();
		}

		public DataRow2 GetItems() {
			return Executor.CreateItem();
		}

		/// <summary>
		/// Parses the text into a fresh DataRecord with RssFeedReader.ParseItem. The record is then
		/// wrapped in a MirorelItemView marked writable, so the returned row can be changed.
		/// </summary>
		public static DataRow2 CreateItemFromText(string text) {
			DataRecord record=new DataRecord();
			RssFeedReader reader=new RssFeedReader();
			reader.ParseItem(record, text);
			MirorelItemView view=new MirorelItemView(record);
			view.SetWritable(true);
			return view;
		}

		/// <summary>
		/// The stream must be a ByteStream2, or the cast throws InvalidCastException. A null stream
		/// passes the cast and clears the output stream, so CompileToOutput then skips its write.
		/// </summary>
		public void SetOutputStream(Stream stream) {
			((CallFacade)(object)Executor).GetContext().OutputStream=(ByteStream2)stream;
		}

		/// <summary>
		/// Replaces the context's root callback with a ChainedResultHandler wrapping the source.
		/// The Execute methods cast the current callback to ChainedResultHandler, so any callback
		/// installed another way must also be of that type.
		/// </summary>
		public void SetSource(EventSource source) {
			((CallFacade)(object)Executor).GetContext().SetRootCallback(new ChainedResultHandler(source));
		}

		public void AddInputItems(CommandParameter[] parameters) {
			BindInputs(((CallFacade)(object)Executor).GetContext(), parameters);
		}

		public static string GetHostInfo() {
			if (host != null) {
				return host.GetConfigPath();
			}
			return "";
		}

		public void ApplyOptions(RenderOptions options) {
			// Fills a new RequestOptions per call and adds it through AddHeader. Each call with a
			// source therefore adds another header.
			RequestContext context=((CallFacade)(object)Executor).GetContext();
			RequestOptions requestOptions=new RequestOptions();
			// The header options are added only when options.source is set; the other fields are copied
			// one by one, and null values leave the existing response state unchanged.
			if (options.source != null) {
				requestOptions.Limit=options.limit;
				requestOptions.Category=options.category;
				requestOptions.Description=options.description;
				requestOptions.Source=options.source;
				requestOptions.Timeout=options.timeoutSeconds;
				requestOptions.Title=options.title;
				requestOptions.Filter=options.filter;
				requestOptions.Format=options.format;
				context.AddHeader(requestOptions);
			}
			if (options.cookie != null) {
				context.responseState.Cookie=options.cookie;
			}

			if (options.charset != null) {
				context.responseState.Charset=options.charset;
			}

			if (options.mimeType != null) {
				context.responseState.MimeType=options.mimeType;
			}

			if (options.proxyHeader != null) {
				context.responseState.ProxyHeader=options.proxyHeader;
			}

			if (options.origin != null) {
				context.responseState.Origin=options.origin;
			}

			if (options.tag != null) {
				context.responseState.Tag=options.tag;
			}

			if (options.label != null) {
				context.responseState.Label=options.label;
			}

			if (options.note != null) {
				context.responseState.Note=options.note;
			}

		}

		/// <summary>
		/// As with SetOutputStream, the stream must be a ByteStream2 or the cast throws.
		/// </summary>
		public void SetInputStream(Stream stream) {
			((CallFacade)(object)Executor).GetContext().inputStream=(ByteStream2)stream;
		}

		/// <summary>
		/// Copies the stored list into a new array in index order. Example: a results list of size
		/// 3 gives a three-element array. Before any run, or after ResetExecutor, the method
		/// returns null rather than an empty array.
		/// </summary>
		public DataRow2[] GetResults() {
			if (results == null) {
				return null;
			}
			DataRow2[] items=new DataRow2[results.Size()];
			for (int index=0; index < results.Size(); index++) {
				items[index]=(DataRow2)results.Get(index);
			}
			return items;
		}

		public void EnableLogging(bool enabled) {
			loggingEnabled=enabled;
		}

		/// <summary>
		/// Only MirorelException is caught, logged and passed to the handler; other exceptions
		/// propagate. In every case the finally block captures the results and completes the
		/// handler, so GetResults reflects the last run even after a failure.
		/// </summary>
		public void ExecuteTemplate(string template) {
			RequestContext context=((CallFacade)(object)Executor).GetContext();
			// The current callback must be a ChainedResultHandler; it is both the error sink and
			// the source of results for this run.
			ChainedResultHandler handler=(ChainedResultHandler)(object)context.CurrentCallback();
			string source="MIRORELEngine.Excute(Template)";
			// Capture is only ever switched on here. With logging off, SetCapture is not called,
			// so the handler keeps whatever capture state it already had.
			if (loggingEnabled) {
				handler.SetCapture(loggingEnabled);
			}
			try {
				// The compiler is built without a file path, so the template text is parsed
				// straight from the string. The response state's Locale goes in as the first
				// argument, and the source label names the script for logging and errors.
				ScriptCompiler compiler=new ScriptCompiler((string)null);
				string locale=context.responseState.Locale;
				compiler.ParseScript(locale, source, template, "", "");
				compiler.Filter(context);
				return;
			}
			catch (MirorelException ex) {
				this.LogErrorDetailed(source, null, ex);
				handler.Fail(context, ex);
				return;
			}
			finally 
			{
				// Results are read from the handler before Complete is called on it. This happens
				// on success, after a caught MirorelException, and when another exception
				// propagates.
				results=handler.GetResults();
				handler.Complete(context);
			}
		}

		public void ExecuteScript(string script) {
			RequestContext context=((CallFacade)(object)Executor).GetContext();
			ChainedResultHandler handler=(ChainedResultHandler)(object)context.CurrentCallback();
			if (loggingEnabled) {
				handler.SetCapture(loggingEnabled);
			}
			try {
				// The script string is both the name invoked on the executor and the source passed
				// to LogErrorDetailed on failure.
				Executor.CallByName(script);
				return;
			}
			catch (MirorelException ex) {
				this.LogErrorDetailed(script, null, ex);
				handler.Fail(context, ex);
				return;
			}
			finally 
			{
				results=handler.GetResults();
				handler.Complete(context);
			}
		}

		public void ExecuteOperation(CachedQuery operation) {
			RequestContext context=((CallFacade)(object)Executor).GetContext();
			ChainedResultHandler handler=(ChainedResultHandler)(object)context.CurrentCallback();
			if (loggingEnabled) {
				handler.SetCapture(loggingEnabled);
			}
			try {
				((CallFacade)(object)Executor).CallByReference(operation);
				return;
			}
			catch (MirorelException ex) {
				// The operation's ToString text is used as the log source.
				this.LogErrorDetailed(operation.ToString(), null, ex);
				handler.Fail(context, ex);
				return;
			}
			finally 
			{
				results=handler.GetResults();
				handler.Complete(context);
			}
		}

		public void CompileTemplate(string path) {
			CompileToOutput(path, null, null);
		}

		public void CompileTemplateWithArgs(string path, string transformPath) {
			CompileToOutput(path, transformPath, null);
		}

		public void CompileToOutput(string path, string transformPath, string target) {
			RequestContext context=((CallFacade)(object)Executor).GetContext();
			// Relative paths resolve against the top entry of the context's Scope stack, which is
			// peeked and left in place, through MirorelHelpers.CombinePath.
			string fullPath=MirorelHelpers.CombinePath(context, (string)context.Scope.Peek(), path);
			ScriptCompiler compiler=new ScriptCompiler(fullPath);
			// Whitespace is preserved for the compile. CompileTemplate passes a null
			// transformPath, and CompileTemplateWithArgs passes the caller's.
			compiler.SetPreserveWhitespace(true);
			compiler.SetTransformPath(transformPath);
			compiler.LoadFile();
			// Both wrapper methods pass a null target, so only direct callers of CompileToOutput
			// choose the builder target.
			CodeBuilder builder=CodeBuilder.Create(target);
			compiler.Emit(builder, fullPath);
			// Without an output stream the compiled text is built and then dropped; with one, it
			// is written as UTF-8 bytes.
			if (context.GetOutputStream() != null) {
				try {
					context.GetOutputStream().WriteBytes(StringHelper.GetUtf8Bytes(builder.ToString()));
				}
				catch (IOException ex) {
					// Only IOException is wrapped as an MirorelException; other errors from the write
					// propagate unchanged.
					throw new MirorelException("mirorel:compile", "Could not write the compile result to output stream. The write failed becasue of the following error. " + MailException.GetMessage(ex));
				}
			}
		}

		public void Initialize() {
		}

		/// <summary>
		/// All three logging methods do nothing when no host exists or the host has no engine host;
		/// they throw nothing in that case.
		/// </summary>
		public void LogError(string source, Exception ex) {
			if (host != null && host.GetEngineHost() != null) {
				host.GetEngineHost().LogException(source, ex);
			}
		}

		public void LogErrorDetailed(string source, string detail, Exception ex) {
			if (host != null && host.GetEngineHost() != null) {
				host.GetEngineHost().LogException(source, detail, ex);
			}
		}

		public void LogMessage(string source, string category, string message) {
			if (host != null && host.GetEngineHost() != null) {
				host.GetEngineHost().LogMessage(source, category, message);
			}
		}

		public void Dispose() {
		}

		/// <summary>
		/// Each parameter's query name is added to the response state's Trailers and used as the
		/// key for a WrappedItem in the context's items. A null array throws NullReferenceException
		/// from the foreach.
		/// </summary>
		internal static void BindInputs(RequestContext context, CommandParameter[] parameters) {
			foreach (CommandParameter parameter  in parameters) {
				context.responseState.Trailers.Add(parameter.GetQueryName());
				context.items[parameter.GetQueryName()]=new WrappedItem(parameter);
			}
		}

	}

	/// <summary>
	/// Resolves a name plus a kind code to a new instance through the RequestContext's schema
	/// lookup. The kind code picks both the lookup and the type check applied to the created
	/// object.
	/// </summary>
	internal sealed class FormatterLoader {
		/// <summary>
		/// The public loaders pass the literals 1 to 5, which match these constants. GetKind
		/// returns the same codes, so a created object is accepted only when its code equals the
		/// one requested.
		/// </summary>
		public const int OperationKind=1;
		public const int FormatterKind=2;
		public const int ItemFormatterKind=3;
		public const int FeedFormatterKind=4;
		public const int CompiledScriptKind=5;
		public const string FormattersPrefix="MelmeTro.Formatters.";
		public const string FeedFormattersPrefix="MelmeTro.FeedFormatters.";
		public const string ItemFormattersPrefix="MelmeTro.ItemFormatters.";
		private string rootPath=null;
		private ErrorLogger logger=null;
		public FormatterLoader() {
		}

		/// <summary>
		/// Stores the root path and logger; the enabled argument is not kept.
		/// </summary>
		public FormatterLoader(string rootPath, bool enabled, ErrorLogger logger) {
			this.rootPath=rootPath;
			this.logger=logger;
		}

		public CachedQuery LoadOperation(string name, RequestContext context) {
			// Kind 1 is accepted only for a CachedQuery or a MIRORELOperation, so when instance is
			// not null, one of the two branches below applies.
			object instance=FindInstance(name, 1, context);
			if (instance == null) {
				throw new MirorelException("mirorel:load_operation", "The operation '" + name + "' could not be found.");
			}
			// An operation of 017's script API (MelmeTro.FileOps.*) runs through its own Exec, with
			// the call as its context.
			return instance as CachedQuery ?? new ScriptApiOperation((MelmeTro.MIRORELOperation)instance);
		}

		public ElementFormatterBase LoadFormatter(string name, RequestContext context) {
			object instance=FindInstance(name, 2, context);
			if (instance == null) {
				throw new MirorelException("mirorel:load_formatter", "The formatter '" + name + "' could not be found.");
			}
			// A formatter of 017's script API (MelmeTro.Formatters.*) is called through its own
			// Format, 015's GetValue under another name.
			return instance as ElementFormatterBase ?? new ScriptApiFormatter((MelmeTro.MIRORELFormatter)instance);
		}

		public ItemFormatter LoadItemFormatter(string name, RequestContext context) {
			// Instantiate has already checked that GetKind returned ItemFormatterKind, so the cast
			// below cannot fail.
			object instance=FindInstance(name, 3, context);
			if (instance == null) {
				throw new MirorelException("mirorel:load_formatter", "The formatter '" + name + "' could not be found.");
			}
			return (ItemFormatter)instance;
		}

		public FeedFormatter LoadFeedFormatter(string name, RequestContext context) {
			// GetKind returns FeedFormatterKind only for a FeedFormatter, so this cast holds once
			// FindInstance returns non-null.
			object instance=FindInstance(name, 4, context);
			if (instance == null) {
				throw new MirorelException("mirorel:load_formatter", "The formatter '" + name + "' could not be found.");
			}
			return (FeedFormatter)instance;
		}

		public IRowSource LoadCompiledScript(string name, RequestContext context) {
			// Unlike the other loaders, this does a single exact-name lookup with no prefixed
			// fallbacks.
			ResolvedTarget target=context.GetSchemaLookup().FindColumn(name, 5);
			if (target == null || target.TargetType == (Type)null) {
				throw new MirorelException("mirorel:load_compiled_script", "The compiled script type '" + name + "' could not be found.");
			}
			return (IRowSource)Instantiate(target, 5);
		}

		/// <summary>
		/// Lookup order is the plain operation name, then the same name with the "MelmeTro." prefix,
		/// then the plain name again, then for formatter kinds the formatter prefixes in exact,
		/// lower-cased and raw-name-lower-cased forms. Returns null when every attempt fails; the
		/// public loaders turn that into an MirorelException.
		/// </summary>
		private object FindInstance(string name, int kind, RequestContext context) {
			ResolvedTarget target=null;
			ISchemaLookup lookup=context.GetSchemaLookup();
			// ToOperationName may return null, and in that case the raw name is used for the first
			// three lookups.
			string operationName=MirorelHelpers.ToOperationName(name);
			if (operationName == null) {
				operationName=name;
			}
			target=lookup.FindColumn(operationName, kind);
			object instance=Instantiate(target, kind);
			if (instance == null) {
				target=lookup.FindColumn("MelmeTro." + operationName, kind);
				instance=Instantiate(target, kind);
				if (instance == null) {
					target=lookup.FindColumn(operationName, kind);
					instance=Instantiate(target, kind);
					if (instance == null) {
						// Example: for kind 4, the search tries FormattersPrefix with
						// operationName, then its lower-cased form, then the lower-cased raw name.
						// Only if all three fail does it try the same three forms with
						// FeedFormattersPrefix. Kind 2 gets only the FormattersPrefix forms.
						if (kind == FormatterKind || kind == ItemFormatterKind || kind == FormatterLoader.FeedFormatterKind) {
							instance=Instantiate(lookup.FindColumn(FormattersPrefix + operationName, kind), kind);
							if (instance == null) {
								instance=Instantiate(lookup.FindColumn(FormattersPrefix + operationName.ToLowerInvariant(), kind), kind);
							}
							if (instance == null) {
								instance=Instantiate(lookup.FindColumn(FormattersPrefix + name.ToLowerInvariant(), kind), kind);
							}
							if (instance == null && kind == ItemFormatterKind) {
								instance=Instantiate(lookup.FindColumn(FormatterLoader.ItemFormattersPrefix + operationName, kind), kind);
								if (instance == null) {
									instance=Instantiate(lookup.FindColumn(FormatterLoader.ItemFormattersPrefix + operationName.ToLowerInvariant(), kind), kind);
								}
								if (instance == null) {
									instance=Instantiate(lookup.FindColumn(FormatterLoader.ItemFormattersPrefix + name.ToLowerInvariant(), kind), kind);
								}
							}
							else if (instance == null && kind == FormatterLoader.FeedFormatterKind) {
								instance=Instantiate(lookup.FindColumn(FeedFormattersPrefix + operationName, kind), kind);
								if (instance == null) {
									instance=Instantiate(lookup.FindColumn(FeedFormattersPrefix + operationName.ToLowerInvariant(), kind), kind);
								}
								if (instance == null) {
									instance=Instantiate(lookup.FindColumn(FeedFormattersPrefix + name.ToLowerInvariant(), kind), kind);
								}
							}
						}
					}
				}
			}
			return instance;
		}

		/// <summary>
		/// A null target, or one with no TargetType, yields null so that the next fallback in
		/// FindInstance runs.
		/// </summary>
		private object Instantiate(ResolvedTarget target, int kind) {
			if (target == null) {
				return null;
			}
			object instance=null;
			if (target.TargetType != (Type)null) {
				// Activator.CreateInstance needs a public parameterless constructor; otherwise it
				// throws, and the exception escapes FindInstance instead of returning null. An
				// object whose kind does not match is created and then dropped.
				instance=Activator.CreateInstance(target.TargetType);
			}
			if (instance != null && GetKind(instance) == kind) {
				return instance;
			}
			return null;
		}

		/// <summary>
		/// The checks run in order and the first match wins. For example, a type that is both an
		/// ElementFormatterBase and a FeedFormatter reports FormatterKind, so a FeedFormatter
		/// lookup rejects it. The -1 code matches no requested kind.
		/// </summary>
		private int GetKind(object instance) {
			if (instance is CachedQuery || instance is MelmeTro.MIRORELOperation) {
				return OperationKind;
			}
			if (instance is ElementFormatterBase || instance is MelmeTro.MIRORELFormatter) {
				return FormatterKind;
			}
			if (instance is FeedFormatter) {
				return FormatterLoader.FeedFormatterKind;
			}
			if (instance is ItemFormatter) {
				return FormatterLoader.ItemFormatterKind;
			}
			if (instance is IRowSource) {
				return FormatterLoader.CompiledScriptKind;
			}
			return -1;
		}

		/// <summary>
		/// Adapts a script-API operation to CachedQuery: GetDescription forwards to Info and
		/// Execute forwards to Exec.
		/// </summary>
		internal sealed class ScriptApiOperation : CachedQuery {
			private readonly MelmeTro.MIRORELOperation operation;

			public ScriptApiOperation(MelmeTro.MIRORELOperation operation) {
				this.operation=operation;
			}

			public string GetDescription() {
				return this.operation.Info();
			}

			public void Execute(RequestContext3 context) {
				// The RequestContext3 passed in must also be a MIRORELContext, or this cast throws
				// InvalidCastException.
				this.operation.Exec((MelmeTro.MIRORELContext)context);
			}
		}

		/// <summary>
		/// Adapts a script-API formatter to ElementFormatterBase by forwarding the names and values
		/// arrays unchanged.
		/// </summary>
		private sealed class ScriptApiFormatter : ElementFormatterBase {
			private readonly MelmeTro.MIRORELFormatter formatter;

			public ScriptApiFormatter(MelmeTro.MIRORELFormatter formatter) {
				this.formatter=formatter;
			}

			public string GetValue(string[] names, string[] values) {
				return this.formatter.Format(names, values);
			}

			/// <summary>
			/// The script-API formatter exposes no description, so null is returned.
			/// </summary>
			public string Describe() {
				return null;
			}
		}

	}
}
