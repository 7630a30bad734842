/*
 * Serves connection-property metadata for one of five provider variants, one row at a time,
 * through a MoveNext-and-accessor cursor. The constructor builds five flat string tables in which
 * each property takes twelve consecutive slots. It then picks one table by matching the lowercased
 * provider name against a fixed key list; a null or unknown name selects none, and the cursor is
 * then empty. MoveNext asks FindNext for the next row start past the current one, skipping rows
 * whose slot 8 is not exactly "true" unless includeAll was given, and commits that start to
 * position. The eleven accessors read position + 1 through position + 11 of the chosen table, so
 * they only make sense after MoveNext has returned true.
 */
using System;
using System.Collections;
namespace App.Errors
{
	/// <summary>
	/// Forward-only cursor over one property table. Callers must advance with MoveNext and read
	/// each field through the named accessor methods, because the non-generic Current property
	/// throws. position and nextPosition change on every MoveNext call and nothing guards them, so
	/// two callers stepping one instance would interleave and read each other's rows.
	/// </summary>
	internal class PropertyEnumerator : IEnumerator
	{
		/// <summary>
		/// Every table uses the same row layout: slot 0 key name, 1 display name, 2 default value,
		/// 3 notes, 4 description, 5 the value IsHidden returns, 6 category, 7 type name, 8 the
		/// value IsRequired returns and FindNext filters on, 9 the value IsSecret returns, 10 the
		/// value IsReadOnly returns, 11 hint tokens. This table is selected by the key "ado". Each
		/// of its 29 rows (348 strings) has "true" in slot 8, so includeAll changes nothing for it.
		/// </summary>
		internal readonly string[] BasicProperties;
		/// <summary>
		/// Selected by the second key in the constructor's list. The first 12 rows carry
		/// descriptions and "true" in slot 8. Every later row has an empty description and "false"
		/// there, so without includeAll the cursor yields exactly those 12 rows.
		/// </summary>
		internal readonly string[] FullProperties;
		/// <summary>
		/// Selected by the third key. The first 23 rows carry "true" in slot 8 and are the ones
		/// yielded without includeAll. Unlike BasicProperties, this table has no Pool rows and no
		/// ConnectionLifeTime or UseConnectionPooling rows at all.
		/// </summary>
		internal readonly string[] ServerProperties;
		/// <summary>
		/// Selected by the fourth key. The first 17 rows carry "true" in slot 8. The logging, pool,
		/// Readonly, RTK and Verbosity rows sit in the tail with "false", so only includeAll brings
		/// them out.
		/// </summary>
		internal readonly string[] CachingProperties;
		/// <summary>
		/// Selected by the fifth key. The first 21 rows carry "true" in slot 8. Logfile and RTK
		/// follow with "false", and, as in ServerProperties, there are no Pool rows.
		/// </summary>
		internal readonly string[] LegacyProperties;
		/// <summary>
		/// The provider name exactly as passed in. It is kept unchanged; only the lowercased copy
		/// in the constructor is used for matching.
		/// </summary>
		private string provider;
		/// <summary>
		/// Start slot of the current row, always a multiple of 12 once MoveNext has succeeded. The
		/// value -12 means "before the first row", so that position + 12 lands on slot 0 as the
		/// first candidate.
		/// </summary>
		private int position;
		/// <summary>
		/// Scratch value written by FindNext and copied into position by MoveNext. It holds a
		/// meaningful candidate only between those two steps.
		/// </summary>
		private int nextPosition;
		/// <summary>
		/// Reference to one of the five tables above, not a copy, so changing an element of that
		/// table changes what the cursor returns. It stays null when the provider name is null or
		/// matches no key, and being readonly it can only be set during construction.
		/// </summary>
		private readonly string[] properties;
		/// <summary>
		/// When true, FindNext yields every row. When false, it yields only rows whose slot 8 is
		/// the exact lowercase string "true".
		/// </summary>
		private bool includeAll;
		/// <summary>
		/// Builds all five tables on every construction, then binds properties to one of them by
		/// provider name. "ADO" matches after lowercasing, but " ado" with surrounding spaces
		/// matches nothing, because the name is not trimmed.
		/// </summary>
		public PropertyEnumerator(string providerName, bool includeAll)
		{
			// Locals for the lookup: key is the lowercased provider name, while names and tables
			// are parallel arrays walked together by index.
			string key;
			string[] names;
			string[][] tables;
			int index;
			// Each table literal must stay a whole multiple of 12 strings. One missing or extra
			// string shifts every later row, so the accessors return neighbouring fields. A
			// trailing partial row can also make FindNext read past the end and throw
			// IndexOutOfRangeException. Only this table gives Location a non-empty default, a path
			// under %APPDATA%.
			this.BasicProperties = new string[]
			{
				"AllowPreparedStatement", "Allow Prepared Statement", "True", "", "Prepare a query statement before its execution.", "false", "", "bool", "true", "false", "false", "",
				"BrowsableSchemas", "Browsable Schemas", "", "", "Comma-separated list of schemas to restrict browse-able database object tree.", "false", "", "string", "true", "false", "false", "",
				"ConnectionLifeTime", "Connection Life Time", "0", "", "接続の最大有効期間（秒単位）。その時間が経過すると、接続オブジェクトは削除されます。", "false", "", "string", "true", "false", "false", "",
				"DataSource", "Data Source", "", "", "Oracle Net Services Name, Connect Descriptor, or an easy connect naming that identifies the database to which to connect.", "false", "Authentication", "string", "true", "false", "false", "CATORDINAL=1 ORDINAL=4",
				"Location", "Location", "%APPDATA%\\EvdeFen\\OracleOci Data Provider\\Schema", "", "テーブル、ビュー、およびストアドプロシージャを定義するスキーマファイルを格納するディレクトリへのパス。", "false", "Schema", "string", "true", "false", "false", "DEFAULT FOLDERSELECTOR",
				"Logfile", "Logfile", "", "", "ログファイルの名前と場所を指定するファイルパス。", "false", "Logging", "string", "true", "false", "false", "FILESELECTOR",
				"MaxLobSize", "Max Lob Size", "2000", "", "The volume in numbers of bytes or UTF-8 chars which is allowed to query by non-parameterized SELECT query.", "false", "", "int", "true", "false", "false", "",
				"MaxLogFileCount", "Max Log File Count", "", "", "ログファイルの最大ファイル数を指定する文字列。サイズリミットを超えると、日付と時刻が末尾に追加された新しいログが同じフォルダ内に作成され、最も古いログファイルが削除されます。", "false", "Logging", "string", "true", "false", "false", "",
				"MaxLogFileSize", "Max Log File Size", "100MB", "", "ログファイルの最大バイトサイズ（例えば、10MB）を指定する文字列。サイズリミットを超えると、日付と時刻が末尾に追加された新しいログが同じフォルダ内に作成されます。", "false", "Logging", "string", "true", "false", "false", "",
				"MaxRows", "Max Rows", "-1", "", "クエリで集計またはグループ化を使用しない場合に返される行数を制限します。これにより、設計時にパフォーマンスの問題を回避できます。", "false", "", "string", "true", "false", "false", "",
				"Other", "Other", "", "", "これらの隠しプロパティは特定のユースケースでのみ使用されます。", "false", "", "string", "true", "false", "false", "",
				"Password", "Password", "", "", "ユーザーの認証で使用されるパスワード。", "true", "Authentication", "string", "true", "false", "true", "PASSWORD CATORDINAL=1 ORDINAL=3",
				"PoolIdleTimeout", "Pool Idle Timeout", "", "", "接続が閉じられる前に許容されたアイドル時間。", "false", "", "string", "true", "false", "false", "",
				"PoolMaxSize", "Pool Max Size", "100", "", "プールの最大接続数。", "false", "", "string", "true", "false", "false", "",
				"PoolMinSize", "Pool Min Size", "1", "", "プール内の最小接続数。", "false", "", "string", "true", "false", "false", "",
				"PoolWaitTime", "Pool Wait Time", "", "", "使用可能な接続を待機する最大秒数。", "false", "", "string", "true", "false", "false", "",
				"Port", "Port", "1521", "", "The port used to connect to the server hosting the Oracle database.", "false", "Authentication", "string", "true", "false", "false", "CATORDINAL=1 ORDINAL=2",
				"QueryPassthrough", "Query Passthrough", "true", "", "このオプションは、クエリをOracle OCI サーバーにas-is で渡します。", "false", "", "bool", "true", "false", "false", "",
				"Readonly", "Readonly", "false", "", "このプロパティを使用して、provider からOracle OCI へのアクセスを読み取り専用に設定できます。", "false", "", "bool", "true", "false", "false", "",
				"ReconnectTimeout", "Reconnect Timeout", "1", "", "The sleep time, in seconds, before retrying to reconnect to the server on a maximum idle time exceeded error.", "false", "", "int", "true", "false", "false", "",
				"ReconnectTries", "Reconnect Tries", "0", "", "The number of retry to connect server when a maximum idle time exceeded error is reported by server.", "false", "", "int", "true", "false", "false", "",
				"RTK", "RTK", "", "", "ライセンス供与で使用されるランタイムキー。", "false", "", "string", "true", "false", "false", "",
				"Server", "Server", "localhost", "", "The host name or IP of the server hosting the Oracle database.", "true", "Authentication", "string", "true", "false", "false", "CATORDINAL=1 ORDINAL=1",
				"ServiceName", "Service Name", "XE", "", "The service name of the Oracle database.", "true", "Authentication", "string", "true", "false", "false", "CATORDINAL=1 ORDINAL=3",
				"Tables", "Tables", "", "", "このプロパティは、レポートされたテーブルを使用可能なテーブルのサブセットに制限します。例えば、Tables=TableA,TableB,TableC です。", "false", "Schema", "string", "true", "false", "false", "",
				"UseConnectionPooling", "Use Connection Pooling", "False", "", "このプロパティは、コネクションプーリングを有効にします。", "false", "", "bool", "true", "false", "false", "",
				"User", "User", "", "", "認証で使用されるOracle OCI ユーザーアカウント。", "true", "Authentication", "string", "true", "false", "false", "CATORDINAL=1 ORDINAL=2",
				"Verbosity", "Verbosity", "1", "", "ログファイルに含まれる詳細の量を決定するメッセージレベル。", "false", "Logging", "string", "true", "false", "false", "",
				"Views", "Views", "", "", "レポートされたビューを使用可能なテーブルのサブセットに制限します。例えば、Views=ViewA,ViewB,ViewC です。", "false", "Schema", "string", "true", "false", "false", ""
			};
			// Enumeration order is exactly array order, with no sorting at runtime. The leading
			// "true" rows therefore come out first, and a row moved into the tail is hidden unless
			// includeAll is set.
			this.FullProperties = new string[]
			{
				"AllowPreparedStatement", "Allow Prepared Statement", "True", "", "Prepare a query statement before its execution.", "false", "", "bool", "true", "false", "false", "",
				"BrowsableSchemas", "Browsable Schemas", "", "", "Comma-separated list of schemas to restrict browse-able database object tree.", "false", "", "string", "true", "false", "false", "",
				"DataSource", "Data Source", "", "", "Oracle Net Services Name, Connect Descriptor, or an easy connect naming that identifies the database to which to connect.", "false", "Authentication", "string", "true", "false", "false", "CATORDINAL=1 ORDINAL=4",
				"MaxLobSize", "Max Lob Size", "2000", "", "The volume in numbers of bytes or UTF-8 chars which is allowed to query by non-parameterized SELECT query.", "false", "", "int", "true", "false", "false", "",
				"MaxRows", "Max Rows", "-1", "", "クエリで集計またはグループ化を使用しない場合に返される行数を制限します。これにより、設計時にパフォーマンスの問題を回避できます。", "false", "", "string", "true", "false", "false", "",
				"Password", "Password", "", "", "ユーザーの認証で使用されるパスワード。", "true", "Authentication", "string", "true", "false", "true", "PASSWORD CATORDINAL=1 ORDINAL=3",
				"Port", "Port", "1521", "", "The port used to connect to the server hosting the Oracle database.", "false", "Authentication", "string", "true", "false", "false", "CATORDINAL=1 ORDINAL=2",
				"ReconnectTimeout", "Reconnect Timeout", "1", "", "The sleep time, in seconds, before retrying to reconnect to the server on a maximum idle time exceeded error.", "false", "", "int", "true", "false", "false", "",
				"ReconnectTries", "Reconnect Tries", "0", "", "The number of retry to connect server when a maximum idle time exceeded error is reported by server.", "false", "", "int", "true", "false", "false", "",
				"Server", "Server", "localhost", "", "The host name or IP of the server hosting the Oracle database.", "true", "Authentication", "string", "true", "false", "false", "CATORDINAL=1 ORDINAL=1",
				"ServiceName", "Service Name", "XE", "", "The service name of the Oracle database.", "true", "Authentication", "string", "true", "false", "false", "CATORDINAL=1 ORDINAL=3",
				"User", "User", "", "", "認証で使用されるOracle OCI ユーザーアカウント。", "true", "Authentication", "string", "true", "false", "false", "CATORDINAL=1 ORDINAL=2",
				"Location", "Location", "", "", "", "false", "Schema", "string", "false", "false", "false", "DEFAULT FOLDERSELECTOR",
				"Logfile", "Logfile", "", "", "", "false", "Logging", "string", "false", "false", "false", "FILESELECTOR",
				"MaxLogFileCount", "Max Log File Count", "", "", "", "false", "Logging", "string", "false", "false", "false", "",
				"MaxLogFileSize", "Max Log File Size", "100MB", "", "", "false", "Logging", "string", "false", "false", "false", "",
				"Other", "Other", "", "", "", "false", "", "string", "false", "false", "false", "",
				"PoolIdleTimeout", "Pool Idle Timeout", "", "", "", "false", "", "string", "false", "false", "false", "",
				"PoolMaxSize", "Pool Max Size", "100", "", "", "false", "", "string", "false", "false", "false", "",
				"PoolMinSize", "Pool Min Size", "1", "", "", "false", "", "string", "false", "false", "false", "",
				"PoolWaitTime", "Pool Wait Time", "", "", "", "false", "", "string", "false", "false", "false", "",
				"QueryPassthrough", "Query Passthrough", "true", "", "", "false", "", "bool", "false", "false", "false", "",
				"Readonly", "Readonly", "false", "", "", "false", "", "bool", "false", "false", "false", "",
				"RTK", "RTK", "", "", "", "false", "", "string", "false", "false", "false", "",
				"Tables", "Tables", "", "", "", "false", "Schema", "string", "false", "false", "false", "",
				"Verbosity", "Verbosity", "1", "", "", "false", "Logging", "string", "false", "false", "false", "",
				"Views", "Views", "", "", "", "false", "Schema", "string", "false", "false", "false", "",
				"AllowLoadLocalInfile", "Allow Load Local Infile", "", "", "", "false", "", "string", "false", "false", "false", "",
				"AllowLocalInfile", "Allow Local Infile", "", "", "", "false", "", "string", "false", "false", "false", "",
				"AllowReadOnlyColumnsInUpdate", "Allow Read Only Columns In Update", "false", "", "", "false", "", "bool", "false", "false", "false", "",
				"AutoCache", "Auto Cache", "false", "", "", "false", "Caching", "bool", "false", "false", "false", "",
				"BooleanAsBit", "Boolean As Bit", "True", "", "", "false", "", "bool", "false", "false", "false", "",
				"BooleanColumnSize", "Boolean Column Size", "", "", "", "false", "", "string", "false", "false", "false", "",
				"CacheCommandTimeout", "Cache Command Timeout", "300", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CacheConnection", "Cache Connection", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CacheDriver", "Cache Driver", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CacheLocation", "Cache Location", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CacheMetadata", "Cache Metadata", "false", "", "", "false", "Caching", "bool", "false", "false", "false", "",
				"CacheOptions", "Cache Options", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CacheProvider", "Cache Provider", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CacheSchema", "Cache Schema", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CacheStatusConnection", "Cache Status Connection", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CacheStatusProvider", "Cache Status Provider", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CacheTolerance", "Cache Tolerance", "600", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CacheTransactionSize", "Cache Transaction Size", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CallbackURL", "Callback URL", "", "", "", "false", "OAuth", "string", "false", "false", "false", "",
				"Charset", "Charset", "", "", "", "false", "", "string", "false", "false", "false", "",
				"CheckPromptMode", "Check Prompt Mode", "True", "", "", "false", "", "bool", "false", "false", "false", "",
				"Class", "Class", "", "", "", "false", "", "string", "false", "false", "false", "",
				"ClientCulture", "Client Culture", "", "", "", "false", "", "string", "false", "false", "false", "",
				"ConnectTimeout", "Connect Timeout", "", "", "", "false", "", "string", "false", "false", "false", "",
				"ContentBidiFormatStr", "Content Bidi Format Str", "", "", "", "false", "", "string", "false", "false", "false", "",
				"ConvertDatetimeToGMT", "Convert Datetime To GMT", "", "", "", "false", "", "bool", "false", "false", "false", "",
				"Culture", "Culture", "", "", "", "false", "", "string", "false", "false", "false", "",
				"Database", "Database", "", "", "", "false", "", "string", "false", "false", "false", "",
				"DateStringFormat", "Date String Format", "", "", "", "false", "", "string", "false", "false", "false", "",
				"DateTimeStringFormat", "Date Time String Format", "", "", "", "false", "", "string", "false", "false", "false", "",
				"DefaultColumnSize", "Default Column Size", "", "", "", "false", "", "string", "false", "false", "false", "",
				"DefaultDecimalPrecision", "Default Decimal Precision", "", "", "", "false", "", "string", "false", "false", "false", "",
				"DefaultDecimalScale", "Default Decimal Scale", "", "", "", "false", "", "string", "false", "false", "false", "",
				"DefaultTimestampScale", "Default Timestamp Scale", "", "", "", "false", "", "string", "false", "false", "false", "",
				"DisableTelemetry", "Disable Telemetry", "", "", "", "false", "", "string", "false", "false", "false", "",
				"Driver", "Driver", "", "", "", "false", "", "string", "false", "false", "false", "",
				"EmptyDateValue", "Empty Date Value", "", "", "", "false", "", "string", "false", "false", "false", "",
				"EnableLooseCriteriaEvaluation", "Enable Loose Criteria Evaluation", "false", "", "", "false", "", "bool", "false", "false", "false", "",
				"EnableMultipeSyncs", "Enable Multipe Syncs", "false", "", "", "false", "", "bool", "false", "false", "false", "",
				"EnablePowerBICriteriaModifier", "Enable Power BI Criteria Modifier", "false", "", "", "false", "", "bool", "false", "false", "false", "",
				"EncAlgo", "Enc Algo", "", "", "", "false", "", "string", "false", "false", "false", "",
				"EncIV", "Enc IV", "", "", "", "false", "", "string", "false", "false", "false", "",
				"EncKey", "Enc Key", "", "", "", "false", "", "string", "false", "false", "false", "",
				"EncKeyLen", "Enc Key Len", "", "", "", "false", "", "string", "false", "false", "false", "",
				"ExcludeEmbeddedSchemas", "Exclude Embedded Schemas", "False", "", "", "false", "", "string", "false", "false", "false", "",
				"ExecuteStoredProcForSchema", "Execute Stored Proc For Schema", "True", "", "", "false", "", "string", "false", "false", "false", "",
				"HideConnectionStringInLog", "Hide Connection String In Log", "false", "", "", "false", "", "bool", "false", "false", "false", "",
				"IgnoreTypeErrors", "Ignore Type Errors", "", "", "", "false", "", "string", "false", "false", "false", "",
				"IgnoreTypes", "Ignore Types", "", "", "", "false", "", "string", "false", "false", "false", "",
				"IncludeSynonyms", "Include Synonyms", "", "", "", "false", "", "string", "false", "false", "false", "",
				"Jar", "Jar", "", "", "", "false", "", "string", "false", "false", "false", "",
				"JdbcDriverClassName", "Jdbc Driver Class Name", "", "", "", "false", "", "string", "false", "false", "false", "",
				"JdbcURL", "Jdbc URL", "", "", "", "false", "", "string", "false", "false", "false", "",
				"LogPrefix", "Log Prefix", "", "", "", "false", "Logging", "string", "false", "false", "false", "",
				"MaxKeyColumnSize", "Max Key Column Size", "", "", "", "false", "", "string", "false", "false", "false", "",
				"MaxPrecision", "Max Precision", "", "", "", "false", "", "string", "false", "false", "false", "",
				"MaxThreads", "Max Threads", "5", "", "", "false", "", "string", "false", "false", "false", "",
				"MetadataBidiFormatStr", "Metadata Bidi Format Str", "", "", "", "false", "", "string", "false", "false", "false", "",
				"MinimumDateTime", "Minimum Date Time", "", "", "", "false", "", "bool", "false", "false", "false", "",
				"OAuthTokenLeaseTime", "OAuth Token Lease Time", "0", "", "", "false", "", "int", "false", "false", "false", "MULTILINE",
				"OdaDriverClass", "Oda Driver Class", "", "", "", "false", "", "string", "false", "false", "false", "",
				"OdaJndiName", "Oda Jndi Name", "", "", "", "false", "", "string", "false", "false", "false", "",
				"OdaPassword", "Oda Password", "", "", "", "false", "", "string", "false", "false", "false", "",
				"OdaPropertyConfigId", "Oda Property Config Id", "", "", "", "false", "", "string", "false", "false", "false", "",
				"OdaURL", "Oda URL", "", "", "", "false", "", "string", "false", "false", "false", "",
				"OdaUser", "Oda User", "", "", "", "false", "", "string", "false", "false", "false", "",
				"OEMKey", "OEM Key", "", "", "", "false", "", "string", "false", "false", "false", "",
				"Offline", "Offline", "false", "", "", "false", "Caching", "bool", "false", "false", "false", "",
				"PreferredDateFormats", "Preferred Date Formats", "", "", "", "false", "", "string", "false", "false", "false", "",
				"PreloadDataLocation", "Preload Data Location", "", "", "", "false", "", "string", "false", "false", "false", "",
				"Prompt", "Prompt", "", "", "", "false", "", "string", "false", "false", "false", "",
				"ProviderCapabilities", "Provider Capabilities", "All", "", "", "false", "", "string", "false", "false", "false", "",
				"PWD", "PWD", "", "", "", "false", "", "string", "false", "false", "false", "",
				"QueryCache", "Query Cache", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"RemarksReporting", "Remarks Reporting", "", "", "", "false", "", "string", "false", "false", "false", "",
				"ReplaceInvalidDatesWithNull", "Replace Invalid Dates With Null", "false", "", "", "false", "", "bool", "false", "false", "false", "",
				"ReplaceInvalidTypesWithNull", "Replace Invalid Types With Null", "false", "", "", "false", "", "bool", "false", "false", "false", "",
				"ReplicateIgnoreDeletedErrors", "Replicate Ignore Deleted Errors", "false", "", "", "false", "Caching", "bool", "false", "false", "false", "",
				"ReplicateInterval", "Replicate Interval", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"ReplicateStartDate", "Replicate Start Date", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"ReturnCatalog", "Return Catalog", "", "", "", "false", "", "bool", "false", "false", "false", "",
				"ReturnSchema", "Return Schema", "", "", "", "false", "", "bool", "false", "false", "false", "",
				"ReturnViewsAsTables", "Return Views As Tables", "", "", "", "false", "", "string", "false", "false", "false", "",
				"SchemaCacheDuration", "Schema Cache Duration", "3600", "", "", "false", "", "string", "false", "false", "false", "",
				"SelectMethod", "Select Method", "", "", "", "false", "", "string", "false", "false", "false", "",
				"SetBigStringTryClob", "Set Big String Try Clob", "", "", "", "false", "", "bool", "false", "false", "false", "",
				"SSLCert", "SSL Cert", "", "", "", "false", "", "string", "false", "false", "false", "MULTILINE",
				"SupportAccessLinkedMode", "Support Access Linked Mode", "True", "", "", "false", "", "bool", "false", "false", "false", "",
				"SupportsCatalogsInTableDefinitions", "Supports Catalogs In Table Definitions", "False", "", "", "false", "", "bool", "false", "false", "false", "",
				"SupportsSchemasInTableDefinitions", "Supports Schemas In Table Definitions", "False", "", "", "false", "", "bool", "false", "false", "false", "",
				"ThrowsKeyNotFound", "Throws Key Not Found", "", "", "", "false", "", "bool", "false", "false", "false", "",
				"TimeStringFormat", "Time String Format", "", "", "", "false", "", "string", "false", "false", "false", "",
				"TransactionAsBatch", "Transaction As Batch", "false", "", "", "false", "", "bool", "false", "false", "false", "",
				"UID", "UID", "", "", "", "false", "", "string", "false", "false", "false", "",
				"URL", "URL", "", "", "", "false", "", "string", "false", "false", "false", "",
				"UseCacheInAccessLinkedMode", "Use Cache In Access Linked Mode", "", "", "", "false", "", "string", "false", "false", "false", "",
				"Username", "Username", "", "", "", "false", "", "string", "false", "false", "false", "",
				"ValidateStoredProcedureParameters", "Validate Stored Procedure Parameters", "False", "", "", "false", "", "string", "false", "false", "false", ""
			};
			// Shares its leading rows with BasicProperties except for the pool and
			// connection-lifetime entries. Location's default is empty here, not the %APPDATA%
			// path.
			this.ServerProperties = new string[]
			{
				"AllowPreparedStatement", "Allow Prepared Statement", "True", "", "Prepare a query statement before its execution.", "false", "", "bool", "true", "false", "false", "",
				"BrowsableSchemas", "Browsable Schemas", "", "", "Comma-separated list of schemas to restrict browse-able database object tree.", "false", "", "string", "true", "false", "false", "",
				"DataSource", "Data Source", "", "", "Oracle Net Services Name, Connect Descriptor, or an easy connect naming that identifies the database to which to connect.", "false", "Authentication", "string", "true", "false", "false", "CATORDINAL=1 ORDINAL=4",
				"Location", "Location", "", "", "テーブル、ビュー、およびストアドプロシージャを定義するスキーマファイルを格納するディレクトリへのパス。", "false", "Schema", "string", "true", "false", "false", "DEFAULT FOLDERSELECTOR",
				"Logfile", "Logfile", "", "", "ログファイルの名前と場所を指定するファイルパス。", "false", "Logging", "string", "true", "false", "false", "FILESELECTOR",
				"MaxLobSize", "Max Lob Size", "2000", "", "The volume in numbers of bytes or UTF-8 chars which is allowed to query by non-parameterized SELECT query.", "false", "", "int", "true", "false", "false", "",
				"MaxLogFileCount", "Max Log File Count", "", "", "ログファイルの最大ファイル数を指定する文字列。サイズリミットを超えると、日付と時刻が末尾に追加された新しいログが同じフォルダ内に作成され、最も古いログファイルが削除されます。", "false", "Logging", "string", "true", "false", "false", "",
				"MaxLogFileSize", "Max Log File Size", "100MB", "", "ログファイルの最大バイトサイズ（例えば、10MB）を指定する文字列。サイズリミットを超えると、日付と時刻が末尾に追加された新しいログが同じフォルダ内に作成されます。", "false", "Logging", "string", "true", "false", "false", "",
				"MaxRows", "Max Rows", "-1", "", "クエリで集計またはグループ化を使用しない場合に返される行数を制限します。これにより、設計時にパフォーマンスの問題を回避できます。", "false", "", "string", "true", "false", "false", "",
				"Other", "Other", "", "", "これらの隠しプロパティは特定のユースケースでのみ使用されます。", "false", "", "string", "true", "false", "false", "",
				"Password", "Password", "", "", "ユーザーの認証で使用されるパスワード。", "true", "Authentication", "string", "true", "false", "true", "PASSWORD CATORDINAL=1 ORDINAL=3",
				"Port", "Port", "1521", "", "The port used to connect to the server hosting the Oracle database.", "false", "Authentication", "string", "true", "false", "false", "CATORDINAL=1 ORDINAL=2",
				"QueryPassthrough", "Query Passthrough", "true", "", "このオプションは、クエリをOracle OCI サーバーにas-is で渡します。", "false", "", "bool", "true", "false", "false", "",
				"Readonly", "Readonly", "false", "", "このプロパティを使用して、provider からOracle OCI へのアクセスを読み取り専用に設定できます。", "false", "", "bool", "true", "false", "false", "",
				"ReconnectTimeout", "Reconnect Timeout", "1", "", "The sleep time, in seconds, before retrying to reconnect to the server on a maximum idle time exceeded error.", "false", "", "int", "true", "false", "false", "",
				"ReconnectTries", "Reconnect Tries", "0", "", "The number of retry to connect server when a maximum idle time exceeded error is reported by server.", "false", "", "int", "true", "false", "false", "",
				"RTK", "RTK", "", "", "ライセンス供与で使用されるランタイムキー。", "false", "", "string", "true", "false", "false", "",
				"Server", "Server", "localhost", "", "The host name or IP of the server hosting the Oracle database.", "true", "Authentication", "string", "true", "false", "false", "CATORDINAL=1 ORDINAL=1",
				"ServiceName", "Service Name", "XE", "", "The service name of the Oracle database.", "true", "Authentication", "string", "true", "false", "false", "CATORDINAL=1 ORDINAL=3",
				"Tables", "Tables", "", "", "このプロパティは、レポートされたテーブルを使用可能なテーブルのサブセットに制限します。例えば、Tables=TableA,TableB,TableC です。", "false", "Schema", "string", "true", "false", "false", "",
				"User", "User", "", "", "認証で使用されるOracle OCI ユーザーアカウント。", "true", "Authentication", "string", "true", "false", "false", "CATORDINAL=1 ORDINAL=2",
				"Verbosity", "Verbosity", "1", "", "ログファイルに含まれる詳細の量を決定するメッセージレベル。", "false", "Logging", "string", "true", "false", "false", "",
				"Views", "Views", "", "", "レポートされたビューを使用可能なテーブルのサブセットに制限します。例えば、Views=ViewA,ViewB,ViewC です。", "false", "Schema", "string", "true", "false", "false", "",
				"AllowLoadLocalInfile", "Allow Load Local Infile", "", "", "", "false", "", "string", "false", "false", "false", "",
				"AllowLocalInfile", "Allow Local Infile", "", "", "", "false", "", "string", "false", "false", "false", "",
				"AllowReadOnlyColumnsInUpdate", "Allow Read Only Columns In Update", "false", "", "", "false", "", "bool", "false", "false", "false", "",
				"AutoCache", "Auto Cache", "false", "", "", "false", "Caching", "bool", "false", "false", "false", "",
				"BooleanAsBit", "Boolean As Bit", "True", "", "", "false", "", "bool", "false", "false", "false", "",
				"BooleanColumnSize", "Boolean Column Size", "", "", "", "false", "", "string", "false", "false", "false", "",
				"CacheCommandTimeout", "Cache Command Timeout", "300", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CacheConnection", "Cache Connection", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CacheDriver", "Cache Driver", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CacheLocation", "Cache Location", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CacheMetadata", "Cache Metadata", "false", "", "", "false", "Caching", "bool", "false", "false", "false", "",
				"CacheOptions", "Cache Options", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CacheProvider", "Cache Provider", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CacheSchema", "Cache Schema", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CacheStatusConnection", "Cache Status Connection", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CacheStatusProvider", "Cache Status Provider", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CacheTolerance", "Cache Tolerance", "600", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CacheTransactionSize", "Cache Transaction Size", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CallbackURL", "Callback URL", "", "", "", "false", "OAuth", "string", "false", "false", "false", "",
				"Charset", "Charset", "", "", "", "false", "", "string", "false", "false", "false", "",
				"CheckPromptMode", "Check Prompt Mode", "True", "", "", "false", "", "bool", "false", "false", "false", "",
				"Class", "Class", "", "", "", "false", "", "string", "false", "false", "false", "",
				"ClientCulture", "Client Culture", "", "", "", "false", "", "string", "false", "false", "false", "",
				"ConnectTimeout", "Connect Timeout", "", "", "", "false", "", "string", "false", "false", "false", "",
				"ContentBidiFormatStr", "Content Bidi Format Str", "", "", "", "false", "", "string", "false", "false", "false", "",
				"ConvertDatetimeToGMT", "Convert Datetime To GMT", "", "", "", "false", "", "bool", "false", "false", "false", "",
				"Culture", "Culture", "", "", "", "false", "", "string", "false", "false", "false", "",
				"Database", "Database", "", "", "", "false", "", "string", "false", "false", "false", "",
				"DateStringFormat", "Date String Format", "", "", "", "false", "", "string", "false", "false", "false", "",
				"DateTimeStringFormat", "Date Time String Format", "", "", "", "false", "", "string", "false", "false", "false", "",
				"DefaultColumnSize", "Default Column Size", "", "", "", "false", "", "string", "false", "false", "false", "",
				"DefaultDecimalPrecision", "Default Decimal Precision", "", "", "", "false", "", "string", "false", "false", "false", "",
				"DefaultDecimalScale", "Default Decimal Scale", "", "", "", "false", "", "string", "false", "false", "false", "",
				"DefaultTimestampScale", "Default Timestamp Scale", "", "", "", "false", "", "string", "false", "false", "false", "",
				"DisableTelemetry", "Disable Telemetry", "", "", "", "false", "", "string", "false", "false", "false", "",
				"Driver", "Driver", "", "", "", "false", "", "string", "false", "false", "false", "",
				"EmptyDateValue", "Empty Date Value", "", "", "", "false", "", "string", "false", "false", "false", "",
				"EnableLooseCriteriaEvaluation", "Enable Loose Criteria Evaluation", "false", "", "", "false", "", "bool", "false", "false", "false", "",
				"EnableMultipeSyncs", "Enable Multipe Syncs", "false", "", "", "false", "", "bool", "false", "false", "false", "",
				"EnablePowerBICriteriaModifier", "Enable Power BI Criteria Modifier", "false", "", "", "false", "", "bool", "false", "false", "false", "",
				"EncAlgo", "Enc Algo", "", "", "", "false", "", "string", "false", "false", "false", "",
				"EncIV", "Enc IV", "", "", "", "false", "", "string", "false", "false", "false", "",
				"EncKey", "Enc Key", "", "", "", "false", "", "string", "false", "false", "false", "",
				"EncKeyLen", "Enc Key Len", "", "", "", "false", "", "string", "false", "false", "false", "",
				"ExcludeEmbeddedSchemas", "Exclude Embedded Schemas", "False", "", "", "false", "", "string", "false", "false", "false", "",
				"ExecuteStoredProcForSchema", "Execute Stored Proc For Schema", "True", "", "", "false", "", "string", "false", "false", "false", "",
				"HideConnectionStringInLog", "Hide Connection String In Log", "false", "", "", "false", "", "bool", "false", "false", "false", "",
				"IgnoreTypeErrors", "Ignore Type Errors", "", "", "", "false", "", "string", "false", "false", "false", "",
				"IgnoreTypes", "Ignore Types", "", "", "", "false", "", "string", "false", "false", "false", "",
				"IncludeSynonyms", "Include Synonyms", "", "", "", "false", "", "string", "false", "false", "false", "",
				"Jar", "Jar", "", "", "", "false", "", "string", "false", "false", "false", "",
				"JdbcDriverClassName", "Jdbc Driver Class Name", "", "", "", "false", "", "string", "false", "false", "false", "",
				"JdbcURL", "Jdbc URL", "", "", "", "false", "", "string", "false", "false", "false", "",
				"LogPrefix", "Log Prefix", "", "", "", "false", "Logging", "string", "false", "false", "false", "",
				"MaxKeyColumnSize", "Max Key Column Size", "", "", "", "false", "", "string", "false", "false", "false", "",
				"MaxPrecision", "Max Precision", "", "", "", "false", "", "string", "false", "false", "false", "",
				"MaxThreads", "Max Threads", "5", "", "", "false", "", "string", "false", "false", "false", "",
				"MetadataBidiFormatStr", "Metadata Bidi Format Str", "", "", "", "false", "", "string", "false", "false", "false", "",
				"MinimumDateTime", "Minimum Date Time", "", "", "", "false", "", "bool", "false", "false", "false", "",
				"OAuthTokenLeaseTime", "OAuth Token Lease Time", "0", "", "", "false", "", "int", "false", "false", "false", "MULTILINE",
				"OdaDriverClass", "Oda Driver Class", "", "", "", "false", "", "string", "false", "false", "false", "",
				"OdaJndiName", "Oda Jndi Name", "", "", "", "false", "", "string", "false", "false", "false", "",
				"OdaPassword", "Oda Password", "", "", "", "false", "", "string", "false", "false", "false", "",
				"OdaPropertyConfigId", "Oda Property Config Id", "", "", "", "false", "", "string", "false", "false", "false", "",
				"OdaURL", "Oda URL", "", "", "", "false", "", "string", "false", "false", "false", "",
				"OdaUser", "Oda User", "", "", "", "false", "", "string", "false", "false", "false", "",
				"OEMKey", "OEM Key", "", "", "", "false", "", "string", "false", "false", "false", "",
				"Offline", "Offline", "false", "", "", "false", "Caching", "bool", "false", "false", "false", "",
				"PreferredDateFormats", "Preferred Date Formats", "", "", "", "false", "", "string", "false", "false", "false", "",
				"PreloadDataLocation", "Preload Data Location", "", "", "", "false", "", "string", "false", "false", "false", "",
				"Prompt", "Prompt", "", "", "", "false", "", "string", "false", "false", "false", "",
				"ProviderCapabilities", "Provider Capabilities", "All", "", "", "false", "", "string", "false", "false", "false", "",
				"PWD", "PWD", "", "", "", "false", "", "string", "false", "false", "false", "",
				"QueryCache", "Query Cache", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"RemarksReporting", "Remarks Reporting", "", "", "", "false", "", "string", "false", "false", "false", "",
				"ReplaceInvalidDatesWithNull", "Replace Invalid Dates With Null", "false", "", "", "false", "", "bool", "false", "false", "false", "",
				"ReplaceInvalidTypesWithNull", "Replace Invalid Types With Null", "false", "", "", "false", "", "bool", "false", "false", "false", "",
				"ReplicateIgnoreDeletedErrors", "Replicate Ignore Deleted Errors", "false", "", "", "false", "Caching", "bool", "false", "false", "false", "",
				"ReplicateInterval", "Replicate Interval", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"ReplicateStartDate", "Replicate Start Date", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"ReturnCatalog", "Return Catalog", "", "", "", "false", "", "bool", "false", "false", "false", "",
				"ReturnSchema", "Return Schema", "", "", "", "false", "", "bool", "false", "false", "false", "",
				"ReturnViewsAsTables", "Return Views As Tables", "", "", "", "false", "", "string", "false", "false", "false", "",
				"SchemaCacheDuration", "Schema Cache Duration", "3600", "", "", "false", "", "string", "false", "false", "false", "",
				"SelectMethod", "Select Method", "", "", "", "false", "", "string", "false", "false", "false", "",
				"SetBigStringTryClob", "Set Big String Try Clob", "", "", "", "false", "", "bool", "false", "false", "false", "",
				"SSLCert", "SSL Cert", "", "", "", "false", "", "string", "false", "false", "false", "MULTILINE",
				"SupportAccessLinkedMode", "Support Access Linked Mode", "True", "", "", "false", "", "bool", "false", "false", "false", "",
				"SupportsCatalogsInTableDefinitions", "Supports Catalogs In Table Definitions", "False", "", "", "false", "", "bool", "false", "false", "false", "",
				"SupportsSchemasInTableDefinitions", "Supports Schemas In Table Definitions", "False", "", "", "false", "", "bool", "false", "false", "false", "",
				"ThrowsKeyNotFound", "Throws Key Not Found", "", "", "", "false", "", "bool", "false", "false", "false", "",
				"TimeStringFormat", "Time String Format", "", "", "", "false", "", "string", "false", "false", "false", "",
				"TransactionAsBatch", "Transaction As Batch", "false", "", "", "false", "", "bool", "false", "false", "false", "",
				"UID", "UID", "", "", "", "false", "", "string", "false", "false", "false", "",
				"URL", "URL", "", "", "", "false", "", "string", "false", "false", "false", "",
				"UseCacheInAccessLinkedMode", "Use Cache In Access Linked Mode", "", "", "", "false", "", "string", "false", "false", "false", "",
				"Username", "Username", "", "", "", "false", "", "string", "false", "false", "false", "",
				"ValidateStoredProcedureParameters", "Validate Stored Procedure Parameters", "False", "", "", "false", "", "string", "false", "false", "false", ""
			};
			// Its leading section omits Logfile, MaxLogFileCount, MaxLogFileSize, Readonly, RTK
			// and Verbosity. Those rows appear later with empty descriptions and "false" in slot
			// 8.
			this.CachingProperties = new string[]
			{
				"AllowPreparedStatement", "Allow Prepared Statement", "True", "", "Prepare a query statement before its execution.", "false", "", "bool", "true", "false", "false", "",
				"BrowsableSchemas", "Browsable Schemas", "", "", "Comma-separated list of schemas to restrict browse-able database object tree.", "false", "", "string", "true", "false", "false", "",
				"DataSource", "Data Source", "", "", "Oracle Net Services Name, Connect Descriptor, or an easy connect naming that identifies the database to which to connect.", "false", "Authentication", "string", "true", "false", "false", "CATORDINAL=1 ORDINAL=4",
				"Location", "Location", "", "", "テーブル、ビュー、およびストアドプロシージャを定義するスキーマファイルを格納するディレクトリへのパス。", "false", "Schema", "string", "true", "false", "false", "DEFAULT FOLDERSELECTOR",
				"MaxLobSize", "Max Lob Size", "2000", "", "The volume in numbers of bytes or UTF-8 chars which is allowed to query by non-parameterized SELECT query.", "false", "", "int", "true", "false", "false", "",
				"MaxRows", "Max Rows", "-1", "", "クエリで集計またはグループ化を使用しない場合に返される行数を制限します。これにより、設計時にパフォーマンスの問題を回避できます。", "false", "", "string", "true", "false", "false", "",
				"Other", "Other", "", "", "これらの隠しプロパティは特定のユースケースでのみ使用されます。", "false", "", "string", "true", "false", "false", "",
				"Password", "Password", "", "", "ユーザーの認証で使用されるパスワード。", "true", "Authentication", "string", "true", "false", "true", "PASSWORD CATORDINAL=1 ORDINAL=3",
				"Port", "Port", "1521", "", "The port used to connect to the server hosting the Oracle database.", "false", "Authentication", "string", "true", "false", "false", "CATORDINAL=1 ORDINAL=2",
				"QueryPassthrough", "Query Passthrough", "true", "", "このオプションは、クエリをOracle OCI サーバーにas-is で渡します。", "false", "", "bool", "true", "false", "false", "",
				"ReconnectTimeout", "Reconnect Timeout", "1", "", "The sleep time, in seconds, before retrying to reconnect to the server on a maximum idle time exceeded error.", "false", "", "int", "true", "false", "false", "",
				"ReconnectTries", "Reconnect Tries", "0", "", "The number of retry to connect server when a maximum idle time exceeded error is reported by server.", "false", "", "int", "true", "false", "false", "",
				"Server", "Server", "localhost", "", "The host name or IP of the server hosting the Oracle database.", "true", "Authentication", "string", "true", "false", "false", "CATORDINAL=1 ORDINAL=1",
				"ServiceName", "Service Name", "XE", "", "The service name of the Oracle database.", "true", "Authentication", "string", "true", "false", "false", "CATORDINAL=1 ORDINAL=3",
				"Tables", "Tables", "", "", "このプロパティは、レポートされたテーブルを使用可能なテーブルのサブセットに制限します。例えば、Tables=TableA,TableB,TableC です。", "false", "Schema", "string", "true", "false", "false", "",
				"User", "User", "", "", "認証で使用されるOracle OCI ユーザーアカウント。", "true", "Authentication", "string", "true", "false", "false", "CATORDINAL=1 ORDINAL=2",
				"Views", "Views", "", "", "レポートされたビューを使用可能なテーブルのサブセットに制限します。例えば、Views=ViewA,ViewB,ViewC です。", "false", "Schema", "string", "true", "false", "false", "",
				"Logfile", "Logfile", "", "", "", "false", "Logging", "string", "false", "false", "false", "FILESELECTOR",
				"MaxLogFileCount", "Max Log File Count", "", "", "", "false", "Logging", "string", "false", "false", "false", "",
				"MaxLogFileSize", "Max Log File Size", "100MB", "", "", "false", "Logging", "string", "false", "false", "false", "",
				"PoolIdleTimeout", "Pool Idle Timeout", "", "", "", "false", "", "string", "false", "false", "false", "",
				"PoolMaxSize", "Pool Max Size", "100", "", "", "false", "", "string", "false", "false", "false", "",
				"PoolMinSize", "Pool Min Size", "1", "", "", "false", "", "string", "false", "false", "false", "",
				"PoolWaitTime", "Pool Wait Time", "", "", "", "false", "", "string", "false", "false", "false", "",
				"Readonly", "Readonly", "false", "", "", "false", "", "bool", "false", "false", "false", "",
				"RTK", "RTK", "", "", "", "false", "", "string", "false", "false", "false", "",
				"Verbosity", "Verbosity", "1", "", "", "false", "Logging", "string", "false", "false", "false", "",
				"AllowLoadLocalInfile", "Allow Load Local Infile", "", "", "", "false", "", "string", "false", "false", "false", "",
				"AllowLocalInfile", "Allow Local Infile", "", "", "", "false", "", "string", "false", "false", "false", "",
				"AllowReadOnlyColumnsInUpdate", "Allow Read Only Columns In Update", "false", "", "", "false", "", "bool", "false", "false", "false", "",
				"AutoCache", "Auto Cache", "false", "", "", "false", "Caching", "bool", "false", "false", "false", "",
				"BooleanAsBit", "Boolean As Bit", "True", "", "", "false", "", "bool", "false", "false", "false", "",
				"BooleanColumnSize", "Boolean Column Size", "", "", "", "false", "", "string", "false", "false", "false", "",
				"CacheCommandTimeout", "Cache Command Timeout", "300", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CacheConnection", "Cache Connection", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CacheDriver", "Cache Driver", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CacheLocation", "Cache Location", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CacheMetadata", "Cache Metadata", "false", "", "", "false", "Caching", "bool", "false", "false", "false", "",
				"CacheOptions", "Cache Options", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CacheProvider", "Cache Provider", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CacheSchema", "Cache Schema", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CacheStatusConnection", "Cache Status Connection", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CacheStatusProvider", "Cache Status Provider", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CacheTolerance", "Cache Tolerance", "600", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CacheTransactionSize", "Cache Transaction Size", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CallbackURL", "Callback URL", "", "", "", "false", "OAuth", "string", "false", "false", "false", "",
				"Charset", "Charset", "", "", "", "false", "", "string", "false", "false", "false", "",
				"CheckPromptMode", "Check Prompt Mode", "True", "", "", "false", "", "bool", "false", "false", "false", "",
				"Class", "Class", "", "", "", "false", "", "string", "false", "false", "false", "",
				"ClientCulture", "Client Culture", "", "", "", "false", "", "string", "false", "false", "false", "",
				"ConnectTimeout", "Connect Timeout", "", "", "", "false", "", "string", "false", "false", "false", "",
				"ContentBidiFormatStr", "Content Bidi Format Str", "", "", "", "false", "", "string", "false", "false", "false", "",
				"ConvertDatetimeToGMT", "Convert Datetime To GMT", "", "", "", "false", "", "bool", "false", "false", "false", "",
				"Culture", "Culture", "", "", "", "false", "", "string", "false", "false", "false", "",
				"Database", "Database", "", "", "", "false", "", "string", "false", "false", "false", "",
				"DateStringFormat", "Date String Format", "", "", "", "false", "", "string", "false", "false", "false", "",
				"DateTimeStringFormat", "Date Time String Format", "", "", "", "false", "", "string", "false", "false", "false", "",
				"DefaultColumnSize", "Default Column Size", "", "", "", "false", "", "string", "false", "false", "false", "",
				"DefaultDecimalPrecision", "Default Decimal Precision", "", "", "", "false", "", "string", "false", "false", "false", "",
				"DefaultDecimalScale", "Default Decimal Scale", "", "", "", "false", "", "string", "false", "false", "false", "",
				"DefaultTimestampScale", "Default Timestamp Scale", "", "", "", "false", "", "string", "false", "false", "false", "",
				"DisableTelemetry", "Disable Telemetry", "", "", "", "false", "", "string", "false", "false", "false", "",
				"Driver", "Driver", "", "", "", "false", "", "string", "false", "false", "false", "",
				"EmptyDateValue", "Empty Date Value", "", "", "", "false", "", "string", "false", "false", "false", "",
				"EnableLooseCriteriaEvaluation", "Enable Loose Criteria Evaluation", "false", "", "", "false", "", "bool", "false", "false", "false", "",
				"EnableMultipeSyncs", "Enable Multipe Syncs", "false", "", "", "false", "", "bool", "false", "false", "false", "",
				"EnablePowerBICriteriaModifier", "Enable Power BI Criteria Modifier", "false", "", "", "false", "", "bool", "false", "false", "false", "",
				"EncAlgo", "Enc Algo", "", "", "", "false", "", "string", "false", "false", "false", "",
				"EncIV", "Enc IV", "", "", "", "false", "", "string", "false", "false", "false", "",
				"EncKey", "Enc Key", "", "", "", "false", "", "string", "false", "false", "false", "",
				"EncKeyLen", "Enc Key Len", "", "", "", "false", "", "string", "false", "false", "false", "",
				"ExcludeEmbeddedSchemas", "Exclude Embedded Schemas", "False", "", "", "false", "", "string", "false", "false", "false", "",
				"ExecuteStoredProcForSchema", "Execute Stored Proc For Schema", "True", "", "", "false", "", "string", "false", "false", "false", "",
				"HideConnectionStringInLog", "Hide Connection String In Log", "false", "", "", "false", "", "bool", "false", "false", "false", "",
				"IgnoreTypeErrors", "Ignore Type Errors", "", "", "", "false", "", "string", "false", "false", "false", "",
				"IgnoreTypes", "Ignore Types", "", "", "", "false", "", "string", "false", "false", "false", "",
				"IncludeSynonyms", "Include Synonyms", "", "", "", "false", "", "string", "false", "false", "false", "",
				"Jar", "Jar", "", "", "", "false", "", "string", "false", "false", "false", "",
				"JdbcDriverClassName", "Jdbc Driver Class Name", "", "", "", "false", "", "string", "false", "false", "false", "",
				"JdbcURL", "Jdbc URL", "", "", "", "false", "", "string", "false", "false", "false", "",
				"LogPrefix", "Log Prefix", "", "", "", "false", "Logging", "string", "false", "false", "false", "",
				"MaxKeyColumnSize", "Max Key Column Size", "", "", "", "false", "", "string", "false", "false", "false", "",
				"MaxPrecision", "Max Precision", "", "", "", "false", "", "string", "false", "false", "false", "",
				"MaxThreads", "Max Threads", "5", "", "", "false", "", "string", "false", "false", "false", "",
				"MetadataBidiFormatStr", "Metadata Bidi Format Str", "", "", "", "false", "", "string", "false", "false", "false", "",
				"MinimumDateTime", "Minimum Date Time", "", "", "", "false", "", "bool", "false", "false", "false", "",
				"OAuthTokenLeaseTime", "OAuth Token Lease Time", "0", "", "", "false", "", "int", "false", "false", "false", "MULTILINE",
				"OdaDriverClass", "Oda Driver Class", "", "", "", "false", "", "string", "false", "false", "false", "",
				"OdaJndiName", "Oda Jndi Name", "", "", "", "false", "", "string", "false", "false", "false", "",
				"OdaPassword", "Oda Password", "", "", "", "false", "", "string", "false", "false", "false", "",
				"OdaPropertyConfigId", "Oda Property Config Id", "", "", "", "false", "", "string", "false", "false", "false", "",
				"OdaURL", "Oda URL", "", "", "", "false", "", "string", "false", "false", "false", "",
				"OdaUser", "Oda User", "", "", "", "false", "", "string", "false", "false", "false", "",
				"OEMKey", "OEM Key", "", "", "", "false", "", "string", "false", "false", "false", "",
				"Offline", "Offline", "false", "", "", "false", "Caching", "bool", "false", "false", "false", "",
				"PreferredDateFormats", "Preferred Date Formats", "", "", "", "false", "", "string", "false", "false", "false", "",
				"PreloadDataLocation", "Preload Data Location", "", "", "", "false", "", "string", "false", "false", "false", "",
				"Prompt", "Prompt", "", "", "", "false", "", "string", "false", "false", "false", "",
				"ProviderCapabilities", "Provider Capabilities", "All", "", "", "false", "", "string", "false", "false", "false", "",
				"PWD", "PWD", "", "", "", "false", "", "string", "false", "false", "false", "",
				"QueryCache", "Query Cache", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"RemarksReporting", "Remarks Reporting", "", "", "", "false", "", "string", "false", "false", "false", "",
				"ReplaceInvalidDatesWithNull", "Replace Invalid Dates With Null", "false", "", "", "false", "", "bool", "false", "false", "false", "",
				"ReplaceInvalidTypesWithNull", "Replace Invalid Types With Null", "false", "", "", "false", "", "bool", "false", "false", "false", "",
				"ReplicateIgnoreDeletedErrors", "Replicate Ignore Deleted Errors", "false", "", "", "false", "Caching", "bool", "false", "false", "false", "",
				"ReplicateInterval", "Replicate Interval", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"ReplicateStartDate", "Replicate Start Date", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"ReturnCatalog", "Return Catalog", "", "", "", "false", "", "bool", "false", "false", "false", "",
				"ReturnSchema", "Return Schema", "", "", "", "false", "", "bool", "false", "false", "false", "",
				"ReturnViewsAsTables", "Return Views As Tables", "", "", "", "false", "", "string", "false", "false", "false", "",
				"SchemaCacheDuration", "Schema Cache Duration", "3600", "", "", "false", "", "string", "false", "false", "false", "",
				"SelectMethod", "Select Method", "", "", "", "false", "", "string", "false", "false", "false", "",
				"SetBigStringTryClob", "Set Big String Try Clob", "", "", "", "false", "", "bool", "false", "false", "false", "",
				"SSLCert", "SSL Cert", "", "", "", "false", "", "string", "false", "false", "false", "MULTILINE",
				"SupportAccessLinkedMode", "Support Access Linked Mode", "True", "", "", "false", "", "bool", "false", "false", "false", "",
				"SupportsCatalogsInTableDefinitions", "Supports Catalogs In Table Definitions", "False", "", "", "false", "", "bool", "false", "false", "false", "",
				"SupportsSchemasInTableDefinitions", "Supports Schemas In Table Definitions", "False", "", "", "false", "", "bool", "false", "false", "false", "",
				"ThrowsKeyNotFound", "Throws Key Not Found", "", "", "", "false", "", "bool", "false", "false", "false", "",
				"TimeStringFormat", "Time String Format", "", "", "", "false", "", "string", "false", "false", "false", "",
				"TransactionAsBatch", "Transaction As Batch", "false", "", "", "false", "", "bool", "false", "false", "false", "",
				"UID", "UID", "", "", "", "false", "", "string", "false", "false", "false", "",
				"URL", "URL", "", "", "", "false", "", "string", "false", "false", "false", "",
				"UseCacheInAccessLinkedMode", "Use Cache In Access Linked Mode", "", "", "", "false", "", "string", "false", "false", "false", "",
				"Username", "Username", "", "", "", "false", "", "string", "false", "false", "false", "",
				"ValidateStoredProcedureParameters", "Validate Stored Procedure Parameters", "False", "", "", "false", "", "string", "false", "false", "false", ""
			};
			// Like ServerProperties in its leading section, but Logfile and RTK are moved to the
			// tail with "false" in slot 8. Their descriptions are empty there.
			this.LegacyProperties = new string[]
			{
				"AllowPreparedStatement", "Allow Prepared Statement", "True", "", "Prepare a query statement before its execution.", "false", "", "bool", "true", "false", "false", "",
				"BrowsableSchemas", "Browsable Schemas", "", "", "Comma-separated list of schemas to restrict browse-able database object tree.", "false", "", "string", "true", "false", "false", "",
				"DataSource", "Data Source", "", "", "Oracle Net Services Name, Connect Descriptor, or an easy connect naming that identifies the database to which to connect.", "false", "Authentication", "string", "true", "false", "false", "CATORDINAL=1 ORDINAL=4",
				"Location", "Location", "", "", "テーブル、ビュー、およびストアドプロシージャを定義するスキーマファイルを格納するディレクトリへのパス。", "false", "Schema", "string", "true", "false", "false", "DEFAULT FOLDERSELECTOR",
				"MaxLobSize", "Max Lob Size", "2000", "", "The volume in numbers of bytes or UTF-8 chars which is allowed to query by non-parameterized SELECT query.", "false", "", "int", "true", "false", "false", "",
				"MaxLogFileCount", "Max Log File Count", "", "", "ログファイルの最大ファイル数を指定する文字列。サイズリミットを超えると、日付と時刻が末尾に追加された新しいログが同じフォルダ内に作成され、最も古いログファイルが削除されます。", "false", "Logging", "string", "true", "false", "false", "",
				"MaxLogFileSize", "Max Log File Size", "100MB", "", "ログファイルの最大バイトサイズ（例えば、10MB）を指定する文字列。サイズリミットを超えると、日付と時刻が末尾に追加された新しいログが同じフォルダ内に作成されます。", "false", "Logging", "string", "true", "false", "false", "",
				"MaxRows", "Max Rows", "-1", "", "クエリで集計またはグループ化を使用しない場合に返される行数を制限します。これにより、設計時にパフォーマンスの問題を回避できます。", "false", "", "string", "true", "false", "false", "",
				"Other", "Other", "", "", "これらの隠しプロパティは特定のユースケースでのみ使用されます。", "false", "", "string", "true", "false", "false", "",
				"Password", "Password", "", "", "ユーザーの認証で使用されるパスワード。", "true", "Authentication", "string", "true", "false", "true", "PASSWORD CATORDINAL=1 ORDINAL=3",
				"Port", "Port", "1521", "", "The port used to connect to the server hosting the Oracle database.", "false", "Authentication", "string", "true", "false", "false", "CATORDINAL=1 ORDINAL=2",
				"QueryPassthrough", "Query Passthrough", "true", "", "このオプションは、クエリをOracle OCI サーバーにas-is で渡します。", "false", "", "bool", "true", "false", "false", "",
				"Readonly", "Readonly", "false", "", "このプロパティを使用して、provider からOracle OCI へのアクセスを読み取り専用に設定できます。", "false", "", "bool", "true", "false", "false", "",
				"ReconnectTimeout", "Reconnect Timeout", "1", "", "The sleep time, in seconds, before retrying to reconnect to the server on a maximum idle time exceeded error.", "false", "", "int", "true", "false", "false", "",
				"ReconnectTries", "Reconnect Tries", "0", "", "The number of retry to connect server when a maximum idle time exceeded error is reported by server.", "false", "", "int", "true", "false", "false", "",
				"Server", "Server", "localhost", "", "The host name or IP of the server hosting the Oracle database.", "true", "Authentication", "string", "true", "false", "false", "CATORDINAL=1 ORDINAL=1",
				"ServiceName", "Service Name", "XE", "", "The service name of the Oracle database.", "true", "Authentication", "string", "true", "false", "false", "CATORDINAL=1 ORDINAL=3",
				"Tables", "Tables", "", "", "このプロパティは、レポートされたテーブルを使用可能なテーブルのサブセットに制限します。例えば、Tables=TableA,TableB,TableC です。", "false", "Schema", "string", "true", "false", "false", "",
				"User", "User", "", "", "認証で使用されるOracle OCI ユーザーアカウント。", "true", "Authentication", "string", "true", "false", "false", "CATORDINAL=1 ORDINAL=2",
				"Verbosity", "Verbosity", "1", "", "ログファイルに含まれる詳細の量を決定するメッセージレベル。", "false", "Logging", "string", "true", "false", "false", "",
				"Views", "Views", "", "", "レポートされたビューを使用可能なテーブルのサブセットに制限します。例えば、Views=ViewA,ViewB,ViewC です。", "false", "Schema", "string", "true", "false", "false", "",
				"Logfile", "Logfile", "", "", "", "false", "Logging", "string", "false", "false", "false", "FILESELECTOR",
				"RTK", "RTK", "", "", "", "false", "", "string", "false", "false", "false", "",
				"AllowLoadLocalInfile", "Allow Load Local Infile", "", "", "", "false", "", "string", "false", "false", "false", "",
				"AllowLocalInfile", "Allow Local Infile", "", "", "", "false", "", "string", "false", "false", "false", "",
				"AllowReadOnlyColumnsInUpdate", "Allow Read Only Columns In Update", "false", "", "", "false", "", "bool", "false", "false", "false", "",
				"AutoCache", "Auto Cache", "false", "", "", "false", "Caching", "bool", "false", "false", "false", "",
				"BooleanAsBit", "Boolean As Bit", "True", "", "", "false", "", "bool", "false", "false", "false", "",
				"BooleanColumnSize", "Boolean Column Size", "", "", "", "false", "", "string", "false", "false", "false", "",
				"CacheCommandTimeout", "Cache Command Timeout", "300", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CacheConnection", "Cache Connection", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CacheDriver", "Cache Driver", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CacheLocation", "Cache Location", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CacheMetadata", "Cache Metadata", "false", "", "", "false", "Caching", "bool", "false", "false", "false", "",
				"CacheOptions", "Cache Options", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CacheProvider", "Cache Provider", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CacheSchema", "Cache Schema", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CacheStatusConnection", "Cache Status Connection", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CacheStatusProvider", "Cache Status Provider", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CacheTolerance", "Cache Tolerance", "600", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CacheTransactionSize", "Cache Transaction Size", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"CallbackURL", "Callback URL", "", "", "", "false", "OAuth", "string", "false", "false", "false", "",
				"Charset", "Charset", "", "", "", "false", "", "string", "false", "false", "false", "",
				"CheckPromptMode", "Check Prompt Mode", "True", "", "", "false", "", "bool", "false", "false", "false", "",
				"Class", "Class", "", "", "", "false", "", "string", "false", "false", "false", "",
				"ClientCulture", "Client Culture", "", "", "", "false", "", "string", "false", "false", "false", "",
				"ConnectTimeout", "Connect Timeout", "", "", "", "false", "", "string", "false", "false", "false", "",
				"ContentBidiFormatStr", "Content Bidi Format Str", "", "", "", "false", "", "string", "false", "false", "false", "",
				"ConvertDatetimeToGMT", "Convert Datetime To GMT", "", "", "", "false", "", "bool", "false", "false", "false", "",
				"Culture", "Culture", "", "", "", "false", "", "string", "false", "false", "false", "",
				"Database", "Database", "", "", "", "false", "", "string", "false", "false", "false", "",
				"DateStringFormat", "Date String Format", "", "", "", "false", "", "string", "false", "false", "false", "",
				"DateTimeStringFormat", "Date Time String Format", "", "", "", "false", "", "string", "false", "false", "false", "",
				"DefaultColumnSize", "Default Column Size", "", "", "", "false", "", "string", "false", "false", "false", "",
				"DefaultDecimalPrecision", "Default Decimal Precision", "", "", "", "false", "", "string", "false", "false", "false", "",
				"DefaultDecimalScale", "Default Decimal Scale", "", "", "", "false", "", "string", "false", "false", "false", "",
				"DefaultTimestampScale", "Default Timestamp Scale", "", "", "", "false", "", "string", "false", "false", "false", "",
				"DisableTelemetry", "Disable Telemetry", "", "", "", "false", "", "string", "false", "false", "false", "",
				"Driver", "Driver", "", "", "", "false", "", "string", "false", "false", "false", "",
				"EmptyDateValue", "Empty Date Value", "", "", "", "false", "", "string", "false", "false", "false", "",
				"EnableLooseCriteriaEvaluation", "Enable Loose Criteria Evaluation", "false", "", "", "false", "", "bool", "false", "false", "false", "",
				"EnableMultipeSyncs", "Enable Multipe Syncs", "false", "", "", "false", "", "bool", "false", "false", "false", "",
				"EnablePowerBICriteriaModifier", "Enable Power BI Criteria Modifier", "false", "", "", "false", "", "bool", "false", "false", "false", "",
				"EncAlgo", "Enc Algo", "", "", "", "false", "", "string", "false", "false", "false", "",
				"EncIV", "Enc IV", "", "", "", "false", "", "string", "false", "false", "false", "",
				"EncKey", "Enc Key", "", "", "", "false", "", "string", "false", "false", "false", "",
				"EncKeyLen", "Enc Key Len", "", "", "", "false", "", "string", "false", "false", "false", "",
				"ExcludeEmbeddedSchemas", "Exclude Embedded Schemas", "False", "", "", "false", "", "string", "false", "false", "false", "",
				"ExecuteStoredProcForSchema", "Execute Stored Proc For Schema", "True", "", "", "false", "", "string", "false", "false", "false", "",
				"HideConnectionStringInLog", "Hide Connection String In Log", "false", "", "", "false", "", "bool", "false", "false", "false", "",
				"IgnoreTypeErrors", "Ignore Type Errors", "", "", "", "false", "", "string", "false", "false", "false", "",
				"IgnoreTypes", "Ignore Types", "", "", "", "false", "", "string", "false", "false", "false", "",
				"IncludeSynonyms", "Include Synonyms", "", "", "", "false", "", "string", "false", "false", "false", "",
				"Jar", "Jar", "", "", "", "false", "", "string", "false", "false", "false", "",
				"JdbcDriverClassName", "Jdbc Driver Class Name", "", "", "", "false", "", "string", "false", "false", "false", "",
				"JdbcURL", "Jdbc URL", "", "", "", "false", "", "string", "false", "false", "false", "",
				"LogPrefix", "Log Prefix", "", "", "", "false", "Logging", "string", "false", "false", "false", "",
				"MaxKeyColumnSize", "Max Key Column Size", "", "", "", "false", "", "string", "false", "false", "false", "",
				"MaxPrecision", "Max Precision", "", "", "", "false", "", "string", "false", "false", "false", "",
				"MaxThreads", "Max Threads", "5", "", "", "false", "", "string", "false", "false", "false", "",
				"MetadataBidiFormatStr", "Metadata Bidi Format Str", "", "", "", "false", "", "string", "false", "false", "false", "",
				"MinimumDateTime", "Minimum Date Time", "", "", "", "false", "", "bool", "false", "false", "false", "",
				"OAuthTokenLeaseTime", "OAuth Token Lease Time", "0", "", "", "false", "", "int", "false", "false", "false", "MULTILINE",
				"OdaDriverClass", "Oda Driver Class", "", "", "", "false", "", "string", "false", "false", "false", "",
				"OdaJndiName", "Oda Jndi Name", "", "", "", "false", "", "string", "false", "false", "false", "",
				"OdaPassword", "Oda Password", "", "", "", "false", "", "string", "false", "false", "false", "",
				"OdaPropertyConfigId", "Oda Property Config Id", "", "", "", "false", "", "string", "false", "false", "false", "",
				"OdaURL", "Oda URL", "", "", "", "false", "", "string", "false", "false", "false", "",
				"OdaUser", "Oda User", "", "", "", "false", "", "string", "false", "false", "false", "",
				"OEMKey", "OEM Key", "", "", "", "false", "", "string", "false", "false", "false", "",
				"Offline", "Offline", "false", "", "", "false", "Caching", "bool", "false", "false", "false", "",
				"PreferredDateFormats", "Preferred Date Formats", "", "", "", "false", "", "string", "false", "false", "false", "",
				"PreloadDataLocation", "Preload Data Location", "", "", "", "false", "", "string", "false", "false", "false", "",
				"Prompt", "Prompt", "", "", "", "false", "", "string", "false", "false", "false", "",
				"ProviderCapabilities", "Provider Capabilities", "All", "", "", "false", "", "string", "false", "false", "false", "",
				"PWD", "PWD", "", "", "", "false", "", "string", "false", "false", "false", "",
				"QueryCache", "Query Cache", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"RemarksReporting", "Remarks Reporting", "", "", "", "false", "", "string", "false", "false", "false", "",
				"ReplaceInvalidDatesWithNull", "Replace Invalid Dates With Null", "false", "", "", "false", "", "bool", "false", "false", "false", "",
				"ReplaceInvalidTypesWithNull", "Replace Invalid Types With Null", "false", "", "", "false", "", "bool", "false", "false", "false", "",
				"ReplicateIgnoreDeletedErrors", "Replicate Ignore Deleted Errors", "false", "", "", "false", "Caching", "bool", "false", "false", "false", "",
				"ReplicateInterval", "Replicate Interval", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"ReplicateStartDate", "Replicate Start Date", "", "", "", "false", "Caching", "string", "false", "false", "false", "",
				"ReturnCatalog", "Return Catalog", "", "", "", "false", "", "bool", "false", "false", "false", "",
				"ReturnSchema", "Return Schema", "", "", "", "false", "", "bool", "false", "false", "false", "",
				"ReturnViewsAsTables", "Return Views As Tables", "", "", "", "false", "", "string", "false", "false", "false", "",
				"SchemaCacheDuration", "Schema Cache Duration", "3600", "", "", "false", "", "string", "false", "false", "false", "",
				"SelectMethod", "Select Method", "", "", "", "false", "", "string", "false", "false", "false", "",
				"SetBigStringTryClob", "Set Big String Try Clob", "", "", "", "false", "", "bool", "false", "false", "false", "",
				"SSLCert", "SSL Cert", "", "", "", "false", "", "string", "false", "false", "false", "MULTILINE",
				"SupportAccessLinkedMode", "Support Access Linked Mode", "True", "", "", "false", "", "bool", "false", "false", "false", "",
				"SupportsCatalogsInTableDefinitions", "Supports Catalogs In Table Definitions", "False", "", "", "false", "", "bool", "false", "false", "false", "",
				"SupportsSchemasInTableDefinitions", "Supports Schemas In Table Definitions", "False", "", "", "false", "", "bool", "false", "false", "false", "",
				"ThrowsKeyNotFound", "Throws Key Not Found", "", "", "", "false", "", "bool", "false", "false", "false", "",
				"TimeStringFormat", "Time String Format", "", "", "", "false", "", "string", "false", "false", "false", "",
				"TransactionAsBatch", "Transaction As Batch", "false", "", "", "false", "", "bool", "false", "false", "false", "",
				"UID", "UID", "", "", "", "false", "", "string", "false", "false", "false", "",
				"URL", "URL", "", "", "", "false", "", "string", "false", "false", "false", "",
				"UseCacheInAccessLinkedMode", "Use Cache In Access Linked Mode", "", "", "", "false", "", "string", "false", "false", "false", "",
				"Username", "Username", "", "", "", "false", "", "string", "false", "false", "false", "",
				"ValidateStoredProcedureParameters", "Validate Stored Procedure Parameters", "False", "", "", "false", "", "string", "false", "false", "false", ""
			};
			// Stored before the null check, so it keeps a null name as well.
			this.provider = providerName;
			// Sentinel start so the first FindNext examines slot 0. Reset restores the same value.
			this.position = -12;
			// Fixed for the lifetime of the cursor; Reset does not change it.
			this.includeAll = includeAll;
			// With a null name the lookup is skipped and properties stays null. MoveNext then
			// returns false at once, and any accessor throws NullReferenceException.
			if (providerName != null)
			{
				// Lowercases with String.ToLower(), which follows the current culture. The result
				// is then compared case-sensitively against the lowercase keys below.
				key = this.provider.ToLower();
				// The position of each key must line up with the table at the same position in
				// tables. Reordering one array without the other binds a name to the wrong table.
				names = new string[] { "ado", "cloudhub", "apiserver", "datasync", "arcesb" };
				// Holds references to the same arrays as the fields. Selecting from it shares the
				// table rather than copying it.
				tables = new string[][]
				{
					this.BasicProperties,
					this.FullProperties,
					this.ServerProperties,
					this.CachingProperties,
					this.LegacyProperties
				};
				// Linear search from the first key. The first match wins, so a duplicate key would
				// never reach its second table.
				index = 0;
				// Ends either through the break on a match or when every key has been tried.
				while (index < names.Length)
				{
					// String.Equals(string) is an ordinal, case-sensitive comparison, which is why
					// key was lowercased first. For example, "Ado" becomes "ado" and matches the
					// first entry, index 0.
					if (names[index].Equals(key))
					{
						// From here on the cursor reads only this table. For example, key "ado" at
						// index 0 binds BasicProperties.
						this.properties = tables[index];
						// Stops at the first match so index is not advanced past the chosen table.
						break;
					}
					else
					{
						// When no key matches, the loop runs out at index 5 with properties still
						// null. The cursor then behaves as empty.
						index++;
					}
				}
			}
		}
		/// <summary>
		/// Explicit IEnumerator member that always throws. Any code that reads Current, such as a
		/// foreach over an IEnumerable wrapping this cursor, gets NotSupportedException; row data
		/// is reachable only through the accessor methods.
		/// </summary>
		object IEnumerator.Current
		{
			get
			{
				// Rows are spread over twelve slots, and this property does not return any single
				// object for them.
				throw new NotSupportedException();
			}
		}
		/// <summary>
		/// Two-phase advance: FindNext locates a row without moving, and only a hit is committed to
		/// position. On a miss, position keeps the last yielded row, so the accessors still return
		/// that row and later calls keep returning false. For example, on FullProperties without
		/// includeAll, after the twelfth hit position is 132 and every further call scans 144 to
		/// the end and fails.
		/// </summary>
		public bool MoveNext()
		{
			bool result;
			// FindNext returns false both for an exhausted table and for a null table. MoveNext
			// does not distinguish the two.
			if (this.FindNext())
			{
				// Commits the row found by FindNext; position now points at that row's key-name
				// slot.
				this.position = this.nextPosition;
				result = true;
			}
			else
			{
				// position is left alone here, so the cursor stays on the last valid row instead
				// of moving past the end.
				result = false;
			}
			return result;
		}
		/// <summary>
		/// Rewinds to before the first row of the same table with the same filter. nextPosition is
		/// not cleared, but FindNext always overwrites it before MoveNext reads it.
		/// </summary>
		public void Reset()
		{
			// Same sentinel as the constructor, so the next MoveNext re-examines slot 0.
			this.position = -12;
		}
		/// <summary>
		/// Reads slot 1 of the current row. Before the first successful MoveNext, position is -12,
		/// so the index is -11 and the read throws IndexOutOfRangeException. Example: Port is row
		/// 16 of BasicProperties, so position is 192 and this returns slot 193, "Port".
		/// </summary>
		public string DisplayName()
		{
			// Indexing is relative to the row start, so the same offset scheme serves every table.
			string result = this.properties[this.position + 1];
			return result;
		}
		/// <summary>
		/// Reads slot 2, returned as raw text with no parsing: "1521" for Port (slot 194 in
		/// BasicProperties), "-1" for MaxRows, "100MB" for MaxLogFileSize, and "" where no default
		/// is set.
		/// </summary>
		public string DefaultValue()
		{
			string result = this.properties[this.position + 2];
			return result;
		}
		/// <summary>
		/// Reads slot 3. Each row written in this document leaves that slot as an empty string.
		/// </summary>
		public string Notes()
		{
			string result = this.properties[this.position + 3];
			return result;
		}
		/// <summary>
		/// Reads slot 4. Leading rows carry a description, while tail rows return an empty string.
		/// </summary>
		public string Description()
		{
			string result = this.properties[this.position + 4];
			return result;
		}
		/// <summary>
		/// Reads slot 5 and returns it as a string, not a bool. In each table, the rows whose slot
		/// 5 holds "true" are Password, Server, ServiceName and User.
		/// </summary>
		public string IsHidden()
		{
			string result = this.properties[this.position + 5];
			return result;
		}
		/// <summary>
		/// Reads slot 6. Values seen are "Authentication", "Logging", "Schema", "Caching" and
		/// "OAuth", and an empty string means the row has no category.
		/// </summary>
		public string Category()
		{
			string result = this.properties[this.position + 6];
			return result;
		}
		/// <summary>
		/// Reads slot 7: "bool", "string" or "int". Nothing ties it to the default value;
		/// ExcludeEmbeddedSchemas is typed "string" with default "False", and MinimumDateTime is
		/// typed "bool" with an empty default.
		/// </summary>
		public string PropertyType()
		{
			string result = this.properties[this.position + 7];
			return result;
		}
		/// <summary>
		/// Reads slot 8, the same slot FindNext tests. When includeAll is false, every row this
		/// cursor yields returns "true" here.
		/// </summary>
		public string IsRequired()
		{
			string result = this.properties[this.position + 8];
			return result;
		}
		/// <summary>
		/// Reads slot 9 as a string.
		/// </summary>
		public string IsSecret()
		{
			string result = this.properties[this.position + 9];
			return result;
		}
		/// <summary>
		/// Reads slot 10 as a string. The Password rows hold "true" here.
		/// </summary>
		public string IsReadOnly()
		{
			string result = this.properties[this.position + 10];
			return result;
		}
		/// <summary>
		/// Reads slot 11, a space-separated list of uppercase tokens such as "PASSWORD CATORDINAL=1
		/// ORDINAL=3" or "DEFAULT FOLDERSELECTOR". An empty string means no tokens. The ORDINAL
		/// numbers repeat within a table (User and Port both have 2), so ordering by them alone is
		/// not unique.
		/// </summary>
		public string Hint()
		{
			string result = this.properties[this.position + 11];
			return result;
		}
		/// <summary>
		/// Searches forward from the row after position and stores the first acceptable row start
		/// in nextPosition. It never changes position itself, which is what lets MoveNext leave the
		/// cursor in place on a miss.
		/// </summary>
		private bool FindNext()
		{
			// A null table, from a null or unmatched provider name, falls straight through to
			// return false.
			if (this.properties != null)
			{
				// Starts one whole row ahead. With the -12 sentinel the first index tested is 0,
				// and after a hit at 192 the next one tested is 204.
				int offset = 12;
				int index;
				// Computes the next row start and stops once it reaches the array length. Only the
				// row start is bounds-checked, so slot index + 8 is in range only while the table
				// length is a multiple of 12.
				while ((index = this.position + offset) < this.properties.Length)
				{
					// Short-circuits: with includeAll the slot is never read. Otherwise
					// "true".Equals is ordinal and case-sensitive, so a row holding "True" or
					// "TRUE" in slot 8 would be skipped.
					if (this.includeAll || "true".Equals(this.properties[index + 8]))
					{
						// Records the hit for MoveNext to commit; the early return ends the search
						// at the first match.
						this.nextPosition = index;
						return true;
					}
					// Advances by one row, keeping index on a row boundary. A rejected row costs
					// one comparison and is not revisited.
					offset += 12;
				}
			}
			// Reached when the table is null or when no acceptable row remains after position.
			// MoveNext treats both cases as the end of enumeration.
			return false;
		}
	}
}
