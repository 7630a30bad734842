/*
 * Parses an outer connection string into typed cache and replication options, and writes those
 * options back as a comma-separated list. FromConnectionString runs BuildMap over the outer
 * string. It then runs ParsePairs over the values of the cacheoptions and syncoptions keys,
 * building a second map. Load copies values from both maps into a new instance and falls back to
 * defaults for missing keys. The getters look keys up in lower case and take the first alias
 * present. ToConnectionString writes only the option pairs, not the Cache fields, in a form
 * ParsePairs reads back.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging {
  /// <summary>
  /// Holds every option as a public field. The initial values match the defaults Load passes to the
  /// getters. ReplicateStartDate and ReplicateEndDate are the exception: they start null but load
  /// as empty strings.
  /// </summary>
  internal class ConnectionOptions2 {
    /// <summary>
    /// Option names as written by ToConnectionString and looked up by Load, which lower-cases them
    /// first. Several names are aliases for one field, such as DropExisting and DropTable.
    /// </summary>
    private const string ALTER_SCHEMA                 = "AlterSchema";
    private const string AUTO_COMMIT                  = "AutoCommit";
    private const string AUTO_TRUNCATE_STRINGS        = "AutoTruncateStrings";
    private const string ARCHIVE_MODE                 = "ArchiveMode";
    private const string BATCH_SIZE                   = "BatchSize";
    private const string BYTES_PER_CHARACTER          = "BytesPerCharacter";
    private const string CONTINUE_ON_ERROR            = "ContinueOnError";
    private const string CONVERT_DATE_TO_DATETIME     = "ConvertDateToDateTime";
    private const string CLOCK_SKEW_INTERVAL          = "ClockSkewInterval";
    private const string COLUMN_NAME_INCLUDE_VOWELS   = "ColumnNameIncludeVowels";
    private const string COLUMN_NAME_MAX_SIZE         = "ColumnNameMaxSize";
    private const string COMMAND_TIMEOUT              = "CommandTimeout";
    private const string DROP_EXISTING                = "DropExisting";
    private const string DROP_TABLE                   = "DropTable";
    private const string ENFORCE_PRIMARY_KEYS         = "EnforcePrimaryKeys";
    private const string IGNORE_DELETED_ERRORS        = "IgnoreDeletedErrors";
    private const string IGNORE_PARTIAL_REPLICATE     = "IgnorePartialReplicate";
    private const string IGNORE_USING_STATUS_TABLE    = "IgnoreUsingStatusTable";
    private const string REPLICATE_INTERVAL_UNIT      = "ReplicateIntervalUnit";
    private const string REPLACE_INVALID_DATES_WITH_NULL = "ReplaceInvalidDatesWithNull";
    private const string REPLICATE_IGNORE_DELETED_ERRORS = "ReplicateIgnoreDeletedErrors";
    private const string REPLICATE_INTERVAL           = "ReplicateInterval";
    private const string REPLICATE_START_DATE         = "ReplicateStartDate";
    private const string REPLICATE_END_DATE           = "ReplicateEndDate";
    private const string START_INTERVAL               = "StartInterval";
    private const string START_INTERVAL_UNIT          = "StartIntervalUnit";
    private const string STORES_UPPER_CASE_IDENTIFIERS= "StoresUpperCaseIdentifiers";
    private const string STORE_UPPER_CASE_IDENTIFIERS = "StoreUpperCaseIdentifiers";
    private const string STORES_LOWER_CASE_IDENTIFIERS= "StoresLowerCaseIdentifiers";
    private const string STORE_LOWER_CASE_IDENTIFIERS = "StoreLowerCaseIdentifiers";
    private const string SKIP_DELETED                 = "SkipDeleted";
    private const string TRUNCATE_TABLE_DATA          = "TruncateTableData";
    private const string TRANSACTION_SIZE             = "TransactionSize";
    private const string TEMP                         = "Temp";
    private const string TEMPORARY                    = "Temporary";
    private const string USE_TEMP_TABLE               = "UseTempTable";
    private const string WITH_TRUNCATE                = "WithTruncate";
    private const string STORE_GMT_DATE_TIME          = "StoreGMTDateTime";
    private const string DISABLE_BACKUP               = "DisableBackup";
    private const string LONG_TEXT_SIZE               = "LongTextSize";
    /// <summary>
    /// Ends each pair in ToConnectionString and matches the ',' separator that ParsePairs sets on
    /// its parser.
    /// </summary>
    private const string OPTION_DELIMITER             = ",";

    public const int MaxIntValue = int.MaxValue;

    public string CacheProvider;
    public string CacheConnection;
    public string CacheLocation;
    public string CacheStatusProvider;
    public string CacheStatusConnection;
    public bool AlterSchema = true;
    public bool AutoCommit;
    public bool AutoTruncateStrings;
    public int BatchSize = 100;
    public int BytesPerCharacter = 1;
    public bool ColumnNameIncludeVowels = true;
    public bool ContinueOnError = true;
    public bool ConvertDateToDateTime;
    public int ClockSkewInterval = 300;
    public int CommandTimeout = 300;
    /// <summary>
    /// -1 here, in TransactionSize and in LongTextSize means no value. ToConnectionString omits
    /// ColumnNameMaxSize and LongTextSize when they are -1.
    /// </summary>
    public int ColumnNameMaxSize = -1;
    public bool DropExisting;
    public bool EnforcePrimaryKeys = true;
    public bool IgnorePartialReplicate;
    public bool IgnoreUsingStatusTable;
    public bool ReplaceInvalidDatesWithNull;
    public string ReplicateStartDate;
    public string ReplicateEndDate;
    public bool ReplicateIgnoreDeletedErrors;
    public int ReplicateInterval = 180;
    /// <summary>
    /// Unit for ReplicateInterval; IntervalMinutes matches it by prefix.
    /// </summary>
    public string IntervalUnit = "days";
    public bool SkipDeleted;
    public bool StoreUpperCaseIdentifiers;
    public bool StoreLowerCaseIdentifiers;
    public int TransactionSize = -1;
    public bool UseTempTable = true;
    public bool WithTruncate;
    public bool StoreGmtDateTime;
    public bool DisableBackup;
    public int LongTextSize = -1;

    /// <summary>
    /// True when an upper-case or lower-case identifier alias has a non-empty value. This lets
    /// callers tell an explicit False apart from an absent key, since both leave the bool field
    /// false.
    /// </summary>
    public bool UpperCaseIdentifierSpecified;
    public bool LowerCaseIdentifierSpecified;
    /// <summary>
    /// These are read from the same TransactionSize and BatchSize keys as TransactionSize and
    /// BatchSize, but with their own defaults. ToConnectionString writes these two fields, not
    /// TransactionSize or BatchSize.
    /// </summary>
    public int DefaultTransactionSize = 50000;
    public int DefaultBatchSize = 100;

    public ConnectionOptions2() {
    }

    /// <summary>
    /// Converts ReplicateInterval to minutes with a multiplier chosen from the lower-cased unit's
    /// prefix. "minutes" gives 1 and "months" gives 43200, because "min" and "mon" differ. A bare
    /// "m" or an unknown unit leaves the multiplier at 0, so the result is 0. With the defaults,
    /// 180 days gives 180 * 1440 = 259200.
    /// </summary>
    public int IntervalMinutes() {
      string unit = IntervalUnit.ToLower();
      int mult = 0;
      if (unit.StartsWith("min")) {
        mult = 1;
      }
      if (unit.StartsWith("h")) {
        mult = 60;
      }
      if (unit.StartsWith("d")) {
        mult = 1440;
      }
      if (unit.StartsWith("w")) {
        mult = 10080;
      }
      if (unit.StartsWith("mon")) {
        mult = 43200;
      }
      if (unit.StartsWith("y")) {
        mult = 525600;
      }
      return ReplicateInterval * mult;
    }

    /// <summary>
    /// The outer map is built first so that the cacheoptions and syncoptions values can be split
    /// into pairs. cacheoptions is parsed first, and since ParsePairs never replaces a key, it wins
    /// when both set the same option.
    /// </summary>
    public static ConnectionOptions2 FromConnectionString(string s) {
      KeyValueMap<string, string> options = new KeyValueMap<string, string>();
      BuildMap(s, options);

      KeyValueMap<string, string> map = new KeyValueMap<string, string>();
      // add settings from map with cacheoptions/syncoptions as the key
      foreach (string prefix in new string[] { "cacheoptions", "syncoptions" }) {
        if (options.ContainsKey(prefix)) {
          ParsePairs(options.Get(prefix), map);
        }
      }

      ConnectionOptions2 config = new ConnectionOptions2();
      Load(config, options, map);
      return config;
    }

    /// <summary>
    /// Sets the options from the outer connection string's keys and the option pairs.
    /// </summary>
    internal static void Load(ConnectionOptions2 config, KeyValueMap<string, string> options, KeyValueMap<string, string> map) {
      // CacheProvider/Driver
      config.CacheProvider = GetString(options, "cacheprovider", null);
      // An empty cacheprovider counts as absent, so cachedriver is used instead.
      if (StringUtil.IsNullOrEmpty(config.CacheProvider)) {
        config.CacheProvider = GetString(options, "cachedriver", null);
      }
      config.CacheConnection = GetString(options, "cacheconnection", null);
      // CacheLocation
      config.CacheLocation = GetString(options, "cachelocation", null);
      // CacheStatusProvider
      config.CacheStatusProvider = GetString(options, "cachestatusprovider", null);
      config.CacheStatusConnection = GetString(options, "cachestatusconnection", null);


      // Every option from here on reads from the pair map, never from the outer keys. Each default
      // passed here is the value used when no alias of the key is present.
      config.AlterSchema = GetBool(map, ALTER_SCHEMA, true);
      config.AutoCommit = GetBool(map, AUTO_COMMIT, false);
      config.AutoTruncateStrings = GetBool(map, AUTO_TRUNCATE_STRINGS, false);
      config.BatchSize = GetInt(map, BATCH_SIZE, 100);
      config.BytesPerCharacter = GetInt(map, BYTES_PER_CHARACTER, 1);
      config.ColumnNameIncludeVowels = GetBool(map, COLUMN_NAME_INCLUDE_VOWELS, true);
      config.CommandTimeout = GetInt(map, COMMAND_TIMEOUT, 300);
      config.ColumnNameMaxSize = GetInt(map, COLUMN_NAME_MAX_SIZE, -1);
      config.ClockSkewInterval = GetInt(map, CLOCK_SKEW_INTERVAL, 300);
      config.ConvertDateToDateTime = GetBool(map, CONVERT_DATE_TO_DATETIME, false);
      config.ContinueOnError = GetBool(map, CONTINUE_ON_ERROR, true);
      // With an alias array the first name present decides, even if a later alias is also set. For
      // example, DropExisting=false together with DropTable=true loads false.
      config.DropExisting = GetBool(map, new string[] { DROP_EXISTING, DROP_TABLE }, false);
      config.EnforcePrimaryKeys = GetBool(map, ENFORCE_PRIMARY_KEYS, true);
      config.IgnorePartialReplicate = GetBool(map, IGNORE_PARTIAL_REPLICATE, false);
      config.IgnoreUsingStatusTable = GetBool(map, IGNORE_USING_STATUS_TABLE, false);
      config.ReplaceInvalidDatesWithNull = GetBool(map, REPLACE_INVALID_DATES_WITH_NULL, false);
      config.ReplicateStartDate = GetString(map, REPLICATE_START_DATE, "");
      config.ReplicateEndDate = GetString(map, REPLICATE_END_DATE, "");
      config.ReplicateIgnoreDeletedErrors = GetBool(map, new string[] { REPLICATE_IGNORE_DELETED_ERRORS, IGNORE_DELETED_ERRORS }, false);
      config.ReplicateInterval = GetInt(map, new string[] { REPLICATE_INTERVAL, START_INTERVAL }, 180);
      config.IntervalUnit = GetString(map, new string[] { REPLICATE_INTERVAL_UNIT, START_INTERVAL_UNIT }, "days");
      config.SkipDeleted = GetBool(map, new string[] { SKIP_DELETED, ARCHIVE_MODE }, false);
      config.StoreUpperCaseIdentifiers = GetBool(map, new string[] { STORES_UPPER_CASE_IDENTIFIERS, STORE_UPPER_CASE_IDENTIFIERS }, false);
      config.StoreLowerCaseIdentifiers = GetBool(map, new string[] { STORES_LOWER_CASE_IDENTIFIERS, STORE_LOWER_CASE_IDENTIFIERS }, false);
      config.TransactionSize = GetInt(map, TRANSACTION_SIZE, -1);
      config.UseTempTable = GetBool(map, new string[] { TEMP, TEMPORARY, USE_TEMP_TABLE }, true);
      config.WithTruncate = GetBool(map, new string[] { WITH_TRUNCATE, TRUNCATE_TABLE_DATA }, false);
      config.StoreGmtDateTime = GetBool(map, new string[] { STORE_GMT_DATE_TIME }, false);
      config.DisableBackup = GetBool(map, new string[] { DISABLE_BACKUP }, false);
      config.LongTextSize = GetInt(map, new string[] { LONG_TEXT_SIZE }, -1);

      // ParsePairs stores a bare key as "true", so StoresUpperCaseIdentifiers with no value still
      // marks the setting as specified.
      config.UpperCaseIdentifierSpecified = !StringUtil.IsNullOrEmpty(GetString(map, new string[] { STORES_UPPER_CASE_IDENTIFIERS, STORE_UPPER_CASE_IDENTIFIERS }, null));
      config.LowerCaseIdentifierSpecified = !StringUtil.IsNullOrEmpty(GetString(map, new string[] { STORES_LOWER_CASE_IDENTIFIERS, STORE_LOWER_CASE_IDENTIFIERS }, null));
      // With no TransactionSize key, TransactionSize stays -1 while DefaultTransactionSize becomes
      // 50000. With TransactionSize=200, both become 200.
      config.DefaultTransactionSize = GetInt(map, TRANSACTION_SIZE, 50000);
      config.DefaultBatchSize = GetInt(map, BATCH_SIZE, 100);
    }

    /// <summary>
    /// Builds the comma-separated option list. True booleans appear as bare keys, which ParsePairs
    /// reads back as "true". The first four defaults-to-true options and ContinueOnError are
    /// written as "Key=False" when false and as a bare key otherwise. Numeric options are skipped
    /// when they equal -1.
    /// </summary>
    public string ToConnectionString() {
      TextBuilder csb = new TextBuilder();
      // The first six pairs are always written, so the result is never empty. With all defaults
      // the output is
      // UseTempTable,ColumnNameIncludeVowels,EnforcePrimaryKeys,AlterSchema,BytesPerCharacter=1,ClockSkewInterval=300,ContinueOnError,ReplicateInterval=180,ReplicateIntervalUnit=days,TransactionSize=50000,BatchSize=100,CommandTimeout=300.
      csb.Append(USE_TEMP_TABLE).Append(!UseTempTable ? "=False" : "").Append(OPTION_DELIMITER);
      csb.Append(COLUMN_NAME_INCLUDE_VOWELS).Append(!ColumnNameIncludeVowels ? "=False" : "").Append(OPTION_DELIMITER);
      csb.Append(ENFORCE_PRIMARY_KEYS).Append(!EnforcePrimaryKeys ? "=False" : "").Append(OPTION_DELIMITER);
      csb.Append(ALTER_SCHEMA).Append(!AlterSchema ? "=False" : "").Append(OPTION_DELIMITER);
      csb.Append(BYTES_PER_CHARACTER).Append("=").Append(BytesPerCharacter).Append(OPTION_DELIMITER);
      csb.Append(CLOCK_SKEW_INTERVAL).Append("=").Append(ClockSkewInterval).Append(OPTION_DELIMITER);
      if (SkipDeleted) {
        csb.Append(SKIP_DELETED).Append(OPTION_DELIMITER);
      }
      if (AutoTruncateStrings) {
        csb.Append(AUTO_TRUNCATE_STRINGS).Append(OPTION_DELIMITER);
      }
      if (AutoCommit) {
        csb.Append(AUTO_COMMIT).Append(OPTION_DELIMITER);
      }
      if (WithTruncate) {
        csb.Append(WITH_TRUNCATE).Append(OPTION_DELIMITER);
      }
      if (ContinueOnError) {
        csb.Append(CONTINUE_ON_ERROR).Append(OPTION_DELIMITER);
      }
      else {
        csb.Append(CONTINUE_ON_ERROR).Append("=False").Append(OPTION_DELIMITER);
      }
      if (ReplaceInvalidDatesWithNull) {
        csb.Append(REPLACE_INVALID_DATES_WITH_NULL).Append(OPTION_DELIMITER);
      }
      if (DropExisting) {
        // Only the first alias of each option is written, for example DropExisting rather than
        // DropTable.
        csb.Append(DROP_EXISTING).Append(OPTION_DELIMITER);
      }
      if (StoreUpperCaseIdentifiers) {
        csb.Append(STORES_UPPER_CASE_IDENTIFIERS).Append(OPTION_DELIMITER);
      }
      if (StoreLowerCaseIdentifiers) {
        csb.Append(STORES_LOWER_CASE_IDENTIFIERS).Append(OPTION_DELIMITER);
      }
      if (ColumnNameMaxSize != -1) {
        csb.Append(COLUMN_NAME_MAX_SIZE).Append("=").Append(ColumnNameMaxSize).Append(OPTION_DELIMITER);
      }
      if (ReplicateInterval != -1) {
        csb.Append(REPLICATE_INTERVAL).Append("=").Append(ReplicateInterval).Append(OPTION_DELIMITER);
      }
      if (!StringUtil.IsNullOrEmpty(IntervalUnit)) {
        csb.Append(REPLICATE_INTERVAL_UNIT).Append("=").Append(IntervalUnit).Append(OPTION_DELIMITER);
      }
      // Written from DefaultTransactionSize, so on reload Load sets both TransactionSize and
      // DefaultTransactionSize to this value. BatchSize below works the same way.
      if (DefaultTransactionSize != -1) {
        csb.Append(TRANSACTION_SIZE).Append("=").Append(DefaultTransactionSize).Append(OPTION_DELIMITER);
      }
        if (DefaultBatchSize != -1) {
        csb.Append(BATCH_SIZE).Append("=").Append(DefaultBatchSize).Append(OPTION_DELIMITER);
      }
        if (CommandTimeout != -1) {
        csb.Append(COMMAND_TIMEOUT).Append("=").Append(CommandTimeout).Append(OPTION_DELIMITER);
      }
      if (ConvertDateToDateTime) {
        csb.Append(CONVERT_DATE_TO_DATETIME).Append(OPTION_DELIMITER);
      }
      // Empty dates are left out, and Load then reads them back as empty strings.
      if (!StringUtil.IsNullOrEmpty(ReplicateStartDate)) {
        csb.Append(REPLICATE_START_DATE).Append("=").Append(ReplicateStartDate).Append(OPTION_DELIMITER);
      }
      if (!StringUtil.IsNullOrEmpty(ReplicateEndDate)) {
        csb.Append(REPLICATE_END_DATE).Append("=").Append(ReplicateEndDate).Append(OPTION_DELIMITER);
      }
      if (StoreGmtDateTime) {
        csb.Append(STORE_GMT_DATE_TIME).Append(OPTION_DELIMITER);
      }
      if (DisableBackup) {
        csb.Append(DISABLE_BACKUP).Append(OPTION_DELIMITER);
      }
      if (LongTextSize != -1) {
        csb.Append(LONG_TEXT_SIZE).Append("=").Append(LongTextSize).Append(OPTION_DELIMITER);
      }
      if (IgnorePartialReplicate) {
        csb.Append(IGNORE_PARTIAL_REPLICATE).Append(OPTION_DELIMITER);
      }
      if (IgnoreUsingStatusTable) {
        csb.Append(IGNORE_USING_STATUS_TABLE).Append(OPTION_DELIMITER);
      }
      // remove trailing comma
      if (csb.ToString().EndsWith(OPTION_DELIMITER)) {
        csb.Delete(csb.Length - 1, csb.Length);
      }
      return csb.ToString();
    }

    /// <summary>
    /// Reads the outer string with the parser's default separator. A key named "other" has its
    /// value parsed recursively into the same map, so nested pairs sit beside the outer ones. A key
    /// with no value is stored as an empty string. The first occurrence of a key wins, whether it
    /// comes from the outer string or from an earlier "other" value.
    /// </summary>
    internal static void BuildMap(string options, KeyValueMap<string, string> map) {
      ConnectionStringParser t = new ConnectionStringParser(options);
      ConnectionStringPair ntok;
      while ((ntok = t.ReadNextPair()) != null) {
        string name = ntok.Key;
        if (name != null) {
          if (name.Equals("other")) {
            BuildMap(ntok.Value, map);
          }
          else {
            if (!map.ContainsKey(name)) {
              map.Put(name, ntok.Value == null ? "" : ntok.Value);
            }
          }
        }
      }
    }

    /// <summary>
    /// Parses comma-separated key=value pairs. A bare key is stored as "true", and an existing key
    /// is never replaced. Values are passed through StringUtil.TrimToEmpty before they are stored.
    /// </summary>
    public static void ParsePairs(string options, KeyValueMap<string, string> map) {
      // Unlike BuildMap, this parser splits on ',' and runs in strict mode.
      ConnectionStringParser st = new ConnectionStringParser(options);
      st.SetSeparator(',');
      st.SetStrictMode(true);
      ConnectionStringPair ntok;
      while ((ntok = st.ReadNextPair()) != null) {
        if (ntok.Key != null) {
          string key;
          string value;
          if (ntok.Value == null) {
            key = ntok.Key;
            value = "true";
          }
          else {
            key = ntok.Key;
            value = ntok.Value;
          }
          if (!map.ContainsKey(key)) {
            map.Put(key, StringUtil.TrimToEmpty(value));
          }
        }
      }
    }

    /// <summary>
    /// Returns def when the key is absent; a present value goes to StringUtil.ParseBool, with def
    /// passed along.
    /// </summary>
    internal static bool GetBool(KeyValueMap<string, string> map, string name, bool def) {
      string value = GetString(map, name, null);
      if (value != null) {
        return StringUtil.ParseBool(value, def);
      }
      return def;
    }

    /// <summary>
    /// Checks the names in order and stops at the first one present, even if its value does not
    /// parse.
    /// </summary>
    private static bool GetBool(KeyValueMap<string, string> map, string[] names, bool def) {
      foreach (string name in names) {
        string value = GetString(map, name, null);
        if (value != null) {
          return StringUtil.ParseBool(value, def);
        }
      }
      return def;
    }

    /// <summary>
    /// Same lookup as GetBool, but the value goes through StringUtil.ParseInt.
    /// </summary>
    private static int GetInt(KeyValueMap<string, string> map, string name, int def) {
      string value = GetString(map, name, null);
      if (value != null) {
        return StringUtil.ParseInt(value, def);
      }
      return def;
    }

    private static int GetInt(KeyValueMap<string, string> map, string[] names, int def) {
      foreach (string name in names) {
        string value = GetString(map, name, null);
        if (value != null) {
          return StringUtil.ParseInt(value, def);
        }
      }
      return def;
    }

    /// <summary>
    /// Lower-cases the name with the current culture before the lookup, so keys must be stored in
    /// lower case to match. A stored empty string is returned as it is, not replaced by def.
    /// </summary>
    internal static string GetString(KeyValueMap<string, string> map, string name, string def) {
      string lower = name.ToLower();
      string value = null;
      if (map.ContainsKey(lower)) {
        value = map.Get(lower);
      }
      if (value == null) {
        return def;
      }
      return value;
    }

    /// <summary>
    /// Unlike the other multi-key getters, this one passes the value found through StringUtil.DefaultIfEmpty
    /// with the default.
    /// </summary>
    private static string GetString(KeyValueMap<string, string> map, string[] names, string def) {
      foreach (string name in names) {
        string value = GetString(map, name, null);
        if (value != null) {
          return StringUtil.DefaultIfEmpty(value, def);
        }
      }
      return def;
    }
  }
}
