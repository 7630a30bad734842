/*
 * Builds and configures connection contexts for one named service, and keeps a process-wide
 * registry of operations. The constructor reads service settings and profile values, then creates
 * a request queue, an error reporter and a resolver, each built from the one before it.
 * CreateContext wraps a FeedContext in a FeedContext2 and, when a provider configuration exists,
 * copies connection properties and service settings into it. The static methods keep three vectors
 * (operations, their items and their outputs) that share one index per registration. Every
 * instance shares the static fields, and any constructor call can overwrite AllowCompression.
 */
using System;
using System.Data;

using System.Collections;
using System.Collections.Generic;

using System.Xml.XPath;
using System.Xml.Xsl;
using System.Xml.Serialization;

using static EvdeFen.Sql.CommandBehaviors;

using MelmeTro.core;
using MelmeTro.core.j2cs;

using System.Data.Common;

namespace DataAccess
{
internal sealed class ConnectionSession
{
	/// <summary>
	/// Set to false in the static constructor and not changed anywhere in this class.
	/// </summary>
	public static bool IsReady;

	/// <summary>
	/// The static constructor fills these setting-key strings once.
	/// </summary>
	public static string SettingKeyPrimary;

	public static string SettingKeyAlternate;
	public static string SettingKeyDefault;

	public static string SettingKeyHost;
	public static string SettingKeyPort;

	public static string SettingKeyUser;
	public static string SettingKeyPassword;

	public static string SettingKeyTimeout;
	public static string SettingKeyScheme;

	/// <summary>
	/// Starts true; the most recent constructor that finds a non-empty compression value overwrites
	/// it for all sessions.
	/// </summary>
	public static bool AllowCompression;

	public static string SettingKeyMode;

	/// <summary>
	/// Service name; the constructor replaces a null name with a default, and GetSourcePath returns
	/// it.
	/// </summary>
	private string serviceName = null;

	private string appPath = null;

	private string logCategory;

	/// <summary>
	/// One table for the whole process, handed out by GetValueTable.
	/// </summary>
	private static JavaHashtable valueTable;
	
	/// <summary>
	/// Operations, operationItems and operationOutputs must stay the same length so that an index
	/// from FindOperationIndex addresses all three.
	/// </summary>
	private static JavaVector operations;
	
	private static JavaVector operationItems;

	private static JavaVector operationOutputs;

	/// <summary>
	/// Holds the queue, reporter and resolver built in the constructor; ResetHandlers clears only
	/// the queue and reporter.
	/// </summary>
	private BehaviorState state = new BehaviorState();

	/// <summary>The session's log, call queue, handler index and type resolver.</summary>
	private sealed class BehaviorState
	{
		internal ErrorReporter Source;
		internal RequestQueue Options;
		internal int Index;
		internal IQueryResolver Handler;
	}

	/// <summary>
	/// The resolver registration runs before any field is set, ahead of the string decoding that
	/// follows.
	/// </summary>
	static ConnectionSession()
	{
		QueryNormalizer2.RegisterResourceResolver();
		IsReady = false;
		SettingKeyPrimary = ResponseParser.DecodeStringAlternate(1, 333513043, 'Ë');
		SettingKeyAlternate = ResponseParser.DecodeStringAlternate(4, 333513046, 'y');
		SettingKeyDefault = ResponseParser.DecodeStringAlternate(8, 333513050, 'ê');
		SettingKeyHost = ResponseParser.DecodeStringAlternate(8, 333513050, 'À');
		SettingKeyPort = ResponseParser.DecodeStringAlternate(6, 333513044, 'S');
		SettingKeyUser = ResponseParser.DecodeStringAlternate(5, 333513047, 'T');
		SettingKeyPassword = ResponseParser.DecodeStringAlternate(4, 333513046, '\u008F');
		SettingKeyTimeout = ResponseParser.DecodeStringAlternate(7, 333513045, 'b');
		SettingKeyScheme = ResponseParser.DecodeStringAlternate(1, 333513043, '$');
		AllowCompression = true;
		SettingKeyMode = ResponseParser.DecodeStringFromTable(5, 851950661, '%');
		valueTable = new JavaHashtable();
		operations = new JavaVector();
		operationItems = new JavaVector();
		operationOutputs = new JavaVector();
	}

	/// <summary>
	/// Every state member is first set to null, so a failure partway through leaves the later
	/// members null.
	/// </summary>
	public ConnectionSession(string name, string path)
	{
		serviceName = null;
		appPath = null;

		Object emptySource = null;
		state.Source = emptySource as ErrorReporter;

		Object emptyQueue = null;
		state.Options = emptyQueue as RequestQueue;

		logCategory = StringResolver.DecodeString(7L, null, 994172469, 0);

		int index = 0;
		state.Index = index;

		Object emptyHandler = null;
		state.Handler = emptyHandler as IQueryResolver;

		if (name == null)
		{
			name = ResponseParser.DecodeStringAlternate(4, 333513046, '¤');
		}
		serviceName = name;

		appPath = path;

		// Settings are read under the final service name, so a null name uses the default name's
		// settings.
		Object settings = new SettingsReader(serviceName);

		// The order matters: the queue takes this session, the reporter takes the queue, and the
		// resolver takes the app path and the reporter.
		object requestQueue = new RequestQueue(this);
		state.Options = (RequestQueue)requestQueue;

		object errorReporter = new ErrorReporter(state.Options);
		state.Source = errorReporter as ErrorReporter;

		object assemblyResolver = new AssemblyResolver(appPath, state.Source);
		state.Handler = (IQueryResolver)assemblyResolver;

		// Combines this service's setting with a profile value for the same kind of key.
		object legacyValue = MelmeTro.core.Utilities.GetValueAsString(((SettingsReader)settings).GetSetting(MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'c', 278979884)), MelmeTro.core.MIRORELEngine.GetProfileValue(MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'è', 278979884)));
		if (!MelmeTro.core.Utilities.IsNullOrEmpty((string)legacyValue))
		{
			// The parsed flag is inverted, so a value of "true" calls SetLegacyMode(false); a
			// value that does not parse uses the false default.
			DeferredResult.SetLegacyMode(!MelmeTro.core.Utilities.GetValueAsBoolSilent((object)legacyValue as string, false));
		}

		object compressionValue = MelmeTro.core.Utilities.GetValueAsString(((SettingsReader)settings).GetSetting(ResponseParser.DecodeStringFromTable(7, 851950883, 'Ä')), MelmeTro.core.MIRORELEngine.GetProfileValue(ResponseParser.DecodeStringFromTable(3, 851950887, '\u009F')));

		if (!MelmeTro.core.Utilities.IsNullOrEmpty(compressionValue as string))
		{
			// A value that does not parse keeps compression on, because true is the default.
			AllowCompression = MelmeTro.core.Utilities.GetValueAsBoolSilent((string) compressionValue, true);
		}
	}

	/// <summary>
	/// Returns the resolver built in the constructor; ResetHandlers does not clear it.
	/// </summary>
	public IQueryResolver GetResultSet()
	{
		object handler = state.Handler;
		return handler as IQueryResolver;
	}

	public string GetSourcePath()
	{
		string path = serviceName;
		return path as string;
	}

	/// <summary>
	/// Returns null after ResetHandlers.
	/// </summary>
	public ErrorReporter GetReader()
	{
		object source = state.Source;
		return source as ErrorReporter;
	}

	public RequestQueue GetFormatter()
	{
		object options = state.Options;
		return options as RequestQueue;	
	}
	
	/// <summary>
	/// When no provider is returned, or when flags equals 8, the context is wrapped without reading
	/// any configuration.
	/// </summary>
	public MelmeTro.MIRORELContext CreateContext(FeedSession session, CoreStream input, CoreStream output,  MelmeTro.MIRORELKnownOperations operation, int flags)
	{
		object context = null;
		context = new FeedContext(this, session, input, output, operation, flags);
		object provider = NullFactory.CreateNullValue();
		if (provider != null)
		{
			var config = ((IProviderContext)provider).GetConfig();
			if (config != null && flags != 8)
			{
				// Records the request parameters before the provider-specific entries below are
				// appended.
				UpdateRequestInfo((FeedContext)context);

				String kind = StringCleaner.Clean<String>(config.GetKind(), '*', '0');

				string alias = config.GetProperty(DaemonDataSourceFactory.ResolveName('\u008C', 7, 1485114242, typeof(CompactEncryptor)));
				// The alias entry is added only when the kind matches the expected string,
				// ignoring case, and an alias is configured.
				if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(kind, ResponseParser.DecodeStringAlternate(7, 333515692, '\u0011')) && alias != null)
				{
					((FeedContext)context).PopPoolEntry().AppendValue(StringResolver.DecodeString(13L, null, 994165841, 0), StringCleaner.Clean<string>((object)alias as string, '0', '*'));
				}
				((FeedContext)context).PopPoolEntry().AppendValue(StringResolver.DecodeString(5L, null, 994165847, 6), StringCleaner.Clean<string>(kind, 'Ƚ', 'ȧ'));
				// The source entry is added only when the property is a string.
				object source = config.GetProperty(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.DaemonSysResultSet), 7, 1094185993));
				if ((source as string) != null)
				{
					((FeedContext)context).PopPoolEntry().AppendValue(ReturnValueCommand.DecodeTableEntry(1079497898, 25, 5, 10L), StringCleaner.Clean<String>((object)source as string, 'ǰ', 'Ǫ'));
				}
				((FeedContext)context).ResultState.AppPath = appPath;
				// A new reader is created on every call, so settings changed after construction
				// take effect here.
				object settings = new SettingsReader(serviceName);

				object value = ((SettingsReader)settings).GetSetting(nsoftware.IPWorks.ECertMgr.Ⴍ(13, 8, 675265179));

				// Each setting is copied only when it is present, so a missing key leaves the
				// context's existing value unchanged.
				if ((String)value != null)
				{
					((FeedContext)context).ResultState.Setting1 = value as string;
				}

				value = ((SettingsReader)settings).GetSetting(nsoftware.IPWorks.ECertMgr.Ⴍ(9, 8, 675265162));

				if (value as string != null)
				{
					((FeedContext)context).ResultState.Setting2 = (string) value;
				}

				value = ((SettingsReader)settings).GetSetting(ResponseParser.DecodeStringFromTable(4, 851952974, '\u009A'));

				if ((string)value != null)
				{
					((FeedContext)context).ResultState.Setting3 = (string)value;
				}

				value = ((SettingsReader)settings).GetSetting(ReturnValueCommand.DecodeTableEntry(1079453250, 10, 6, 6L));

				if ((String)value != null)
				{
					((FeedContext)context).ResultState.Setting4 = value as string;
				}

				value = ((SettingsReader)settings).GetSetting(ReturnValueCommand.DecodeTableEntry(1079498054, 4, 0, 13L));

				if (value as string != null)
				{
					((FeedContext)context).ResultState.Setting5 = value as string;
				}

				value = ((SettingsReader)settings).GetSetting(MelmeTro.core.ConnectionOption.DecodeString(8, 1116024307, 8));

				if ((String)value != null)
				{
					((FeedContext)context).ResultState.Setting6 = value as string;
				}

				value = ((SettingsReader)settings).GetSetting(MelmeTro.core.MIMEPart.Ⴃ(null, 0, 'E', 278966752));

				if (value as string != null)
				{
					((FeedContext)context).ResultState.Setting7 = (string)value;
				}

				// The option flags are parsed from text, not stored as a raw string.
				value = ((SettingsReader)settings).GetSetting(ResponseParser.DecodeStringAlternate(2, 333537768, '\u0011'));

				if (value as string != null)
				{
					((FeedContext)context).ResultState.OptionFlags = ConfigParser.ParseOptionFlags(value as string);
				}

				((FeedContext)context).ResultState.ServiceName = this.serviceName;
				((FeedContext)context).ResultState.LogCategory = this.logCategory;
			}
		}

		// Returns a wrapper, even when configuration was skipped.
		return new FeedContext2(context as FeedContext);
	}

	/// <summary>
	/// Serializes the popped entry into RequestParams and appends a value built from
	/// ConfigParser.FormatUrl to the info node.
	/// </summary>
	private static void UpdateRequestInfo(FeedContext feedContext)
	{
		Object entry = feedContext.PopEntry();
		object serialized = ConfigParser.SerializeParams(entry as ConfigNode);

		Object infoNode = feedContext.GetOrAddEntry(nsoftware.IPWorks.ECertMgr.Ⴍ(9, 1, 675279697));

		((ConfigNode)infoNode).AppendValue(DaemonDataSourceFactory.ResolveName('Ö', 5, 1485123977, typeof(SimpleEntity)), QueryPreparationStatement.ConcatenateValues<string, string>(ConfigParser.FormatUrl(), MelmeTro.Formatters.toitalic.Ⴃ(991535877, '}', 4), 522, 540));
		feedContext.ResultState.RequestParams = (object)serialized as string;
	}

	/// <summary>
	/// The context must be a FeedContext2; any other implementation throws InvalidCastException.
	/// </summary>
	public static void PopulateContext(MelmeTro.MIRORELContext context, System.Collections.IDictionary values)
	{
		FillFromDictionary(((FeedContext2)context).GetConnection(), values);
	}

	/// <summary>
	/// Clears the parameter node, then writes the dictionary into it. With null values the node is
	/// still cleared and applied.
	/// </summary>
	public static void FillFromDictionary(FeedContext context, System.Collections.IDictionary values)
	{
		object node = context.GetOrAddEntry(ReturnValueCommand.DecodeTableEntry(1079497913, 6, 5, 13L));

		((ConfigNode)node).ClearValues(ResponseParser.DecodeStringFromTable(7, 851956687, 'Ø'));

		if (values != null)
		{
			object keys = NetworkHelper.GetKeyEnumerator(values);

			object value;
			string key;
			while ((keys as System.Collections.IEnumerator).MoveNext())
			{
				// Keys are cast to string, so a non-string key throws.
				key = (string)(keys as System.Collections.IEnumerator).Current;
				value = NetworkHelper.GetValue(values, (object)key);
				// Keys that have no registered handler are rewritten into valid attribute names.
				if (ConfigParser.FindHandler(key) == null)
				{
					key = MelmeTro.core.Utilities.GetValidAttrName(key);
				}
				// Values that are neither strings nor lists are skipped silently.
				if (value is string)
				{
					((ConfigNode)node).SetValue(key, (string)value);
				}
				else if (value is System.Collections.IList)
				{
					// Each list element is written under the key joined with a fixed suffix. For
					// example, a list of two strings produces two SetValue calls under the same
					// suffixed key, and a non-string element throws.
					System.Collections.ICollection items = (System.Collections.IList)value;
					System.Collections.IEnumerator itemEnumerator = ((System.Collections.IList)(object)items).GetEnumerator();
					try
					{
						while (itemEnumerator.MoveNext())
						{
							Object item = itemEnumerator.Current;
							((ConfigNode)node).SetValue(QueryPreparationStatement.ConcatenateValues<string, string>(key, ReturnValueCommand.DecodeTableEntry(1079453600, 13, 2, 14L), 239, 249), (string)item);
						}
					}
					finally
					{
						// Disposes the enumerator if it supports disposal, even when a cast
						// throws.
						IDisposable disposable = itemEnumerator as IDisposable;
						if (disposable != null)
						{
							disposable.Dispose();
						}
					}
				}
			}
		}
		// The entries are applied before UpdateRequestInfo, so RequestParams reflects the values
		// just written.
		context.ApplyEntries();

		UpdateRequestInfo(context);
	}

	/// <summary>
	/// The item must be a VectorMirorelItem; its children replace the node's cleared values.
	/// </summary>
	public static void AddItemToContext(MelmeTro.MIRORELContext context, MelmeTro.MIRORELItem item)
	{
		object connection = ((FeedContext2) context ).GetConnection();
		object node = (connection as FeedContext).GetOrAddEntry(ReturnValueCommand.DecodeTableEntry(1079497916, 27, 0, 0L));
		(node as ConfigNode).ClearValues(ResponseParser.DecodeStringFromTable(7, 851956687, '\u0017'));
		Object vectorItem = ((VectorMirorelItem) item).GetVectorItem();
		(node as ConfigNode).CopyChildrenFrom((ConfigNode)vectorItem, false);
		(connection as FeedContext).ApplyEntries();

		UpdateRequestInfo(connection as FeedContext);
	}

	/// <summary>
	/// Stops the queue before dropping it, so pending work is halted rather than orphaned.
	/// </summary>
	public void ResetHandlers()
	{
		bool hasQueue = ((object)state.Options != null);
		if (hasQueue)
		{
			state.Options.Stop();
		}
		state.Options = (RequestQueue)null;
		state.Source = (ErrorReporter)null;
	}

	/// <summary>
	/// Returns the shared instance, not a copy.
	/// </summary>
	public static JavaHashtable GetValueTable()
	{
		Object table = valueTable;
		return (JavaHashtable) table;
	}

	/// <summary>
	/// A null operation registers nothing, which keeps the vectors aligned; the output slot starts
	/// as null until SetItemAt fills it.
	/// </summary>
	public static void RegisterItems(MelmeTro.MIRORELOperation operation, MelmeTro.MIRORELItem[] items)
	{
		if (null != operation)
		{
			MelmeTro.core.ValueResultSet.AddToList<object, System.Collections.ArrayList>(operations, operation, 956, 909);
			MelmeTro.core.ValueResultSet.AddToList<object, System.Collections.ArrayList>(operationItems, items, 392, 441);
			operationOutputs.Add((object)null);
		}
	}

	/// <summary>
	/// Discards all registrations but leaves valueTable untouched.
	/// </summary>
	public static void InitializeCollections()
	{
		operations = new MelmeTro.core.j2cs.JavaVector();
		operationItems = new MelmeTro.core.j2cs.JavaVector();
		operationOutputs = new MelmeTro.core.j2cs.JavaVector();
	}

	/// <summary>
	/// A linear scan compares the resolved objects by reference. It has no early exit, so with
	/// duplicates the last match wins: an operation registered at indexes 1 and 4 returns 4, and
	/// one not found returns -1.
	/// </summary>
	public static int FindOperationIndex(MelmeTro.MIRORELOperation operation)
	{
		int found = -1;
		for (int i = 0; i < operations.Size(); i++)
		{
			Object current = (MelmeTro.MIRORELOperation)operations.Get(i);
			if ((object)TypeRouter.ResolveType<object>(operation, 67, 127) == (object)TypeRouter.ResolveType<object>(current as MelmeTro.MIRORELOperation, 499, 463))
			{
				found = i;
			}
		}
		Object result = found;
		return (int)result;
	}

	/// <summary>
	/// Index -1 returns null; a registration made with null items returns an empty array.
	/// </summary>
	public static MelmeTro.MIRORELItem[] GetItemsAt(int index)
	{
		Array items = null;
		if (index != -1)
		{
			items = (MelmeTro.MIRORELItem[])operationItems.Get(index);
			if ((object)items as MelmeTro.MIRORELItem[] == null)
			{
				items = new MelmeTro.MIRORELItem[0];
			}
		}
		Object result = (MelmeTro.MIRORELItem[])items;
		return result as MelmeTro.MIRORELItem[];
	}

	/// <summary>
	/// The index must come from FindOperationIndex so that the output lines up with its operation.
	/// </summary>
	public static void SetItemAt(MelmeTro.MIRORELItem item, int index)
	{
		operationOutputs.Set(index, item);
	}
	
	/// <summary>
	/// Returns null when the operation is not registered or no output has been set for it.
	/// </summary>
	public static MelmeTro.MIRORELItem FindItemByOperation(MelmeTro.MIRORELOperation operation)
	{
		Object item = null;
		int index = FindOperationIndex(operation);
		if (index != -1)
		{
			item = (MelmeTro.MIRORELItem)operationOutputs.Get(index);
		}
		Object result = item as MelmeTro.MIRORELItem;
		return (MelmeTro.MIRORELItem)result;
	}
}
}
