using App.Messaging;
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
	/// <summary>
	/// The options of a CACHE or REPLICATE run (cache and status databases, schema and data
	/// handling, the replicate window, batch and transaction sizes): 015's ConnectionOptions2 under
	/// 017's names, read from the statement's options, the options a cache database keeps and the
	/// connection string's cache and sync options, with the settings 017's bulk writers add.
	/// </summary>
	internal partial class CacheOptions : ConnectionOptions2
	{
		public string TempTableSuffix;
		public string TableNamePrefix;
		public bool MergeAlways;
		public bool UpgradeOnly;
		public string Culture;
		public string CustomizedDatetimeFormat;
		public string[] TreatWarningAsError;
		private readonly KeyValueMap<string, string> pairs = new KeyValueMap<string, string>();

		public bool StoreGMTDateTime
		{
			get { return StoreGmtDateTime; }
		}

		public bool StoresUppercaseIdentifiers
		{
			get { return StoreUpperCaseIdentifiers; }
		}

		public bool StoresLowercaseIdentifiers
		{
			get { return StoreLowerCaseIdentifiers; }
		}

		public int GetReplicateIntervalInMinutes()
		{
			return IntervalMinutes();
		}

		/// <summary>
		/// Adds the comma-separated option pairs to the table; a key already there stays.
		/// </summary>
		public static void ParseCacheOptions(string options, JavaHashtable<string, string> table)
		{
			KeyValueMap<string, string> parsed = new KeyValueMap<string, string>();
			ParsePairs(options, parsed);
			foreach (string key in ((System.Collections.Generic.Dictionary<string, string>)parsed).Keys)
			{
				if (!table.ContainsKey(key))
					table.Put(key, parsed.Get(key));
			}
		}

		public static CacheOptions Create(string connectionString, JavaHashtable<string, string> options)
		{
			return Create(connectionString, options, null);
		}

		/// <summary>
		/// The first place that gives an option wins: the given options, then those the defaults
		/// were made from, then the connection string's cacheoptions and syncoptions. A SkipDeleted
		/// the defaults were given directly is kept.
		/// </summary>
		public static CacheOptions Create(string connectionString, JavaHashtable<string, string> options, CacheOptions defaults)
		{
			KeyValueMap<string, string> settings = new KeyValueMap<string, string>();
			BuildMap(connectionString, settings);
			CacheOptions config = new CacheOptions();
			if (options != null)
			{
				foreach (System.Collections.DictionaryEntry entry in options)
					config.AddPair((string)entry.Key, (string)entry.Value);
			}
			if (defaults != null)
			{
				foreach (string key in ((System.Collections.Generic.Dictionary<string, string>)defaults.pairs).Keys)
					config.AddPair(key, defaults.pairs.Get(key));
			}
			foreach (string prefix in new string[] { "cacheoptions", "syncoptions" })
			{
				if (settings.ContainsKey(prefix))
					ParsePairs(settings.Get(prefix), config.pairs);
			}
			Load(config, settings, config.pairs);
			config.SkipDeleted |= defaults != null && defaults.SkipDeleted;
			config.TempTableSuffix = GetString(config.pairs, "TempTableSuffix", null);
			config.TableNamePrefix = GetString(config.pairs, "TableNamePrefix", null);
			config.UpgradeOnly = GetBool(config.pairs, "UpgradeOnly", false);
			config.Culture = GetString(config.pairs, "Culture", null);
			config.CustomizedDatetimeFormat = GetString(config.pairs, "CustomizedDatetimeFormat", null);
			string warnings = GetString(config.pairs, "TreatWarningAsError", null);
			config.TreatWarningAsError = warnings == null ? null : StringUtil.Split(warnings, true, ';');
			return config;
		}

		private void AddPair(string key, string value)
		{
			key = key.ToLower();
			if (!pairs.ContainsKey(key))
				pairs.Put(key, value);
		}
	}
}
