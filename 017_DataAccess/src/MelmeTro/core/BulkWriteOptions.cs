namespace MelmeTro.core
{
	/// <summary>
	/// How a bulk write (a cache or replicate target) is done: what it may do to the target table
	/// (Actions, BulkWriteAction), how it treats the table's schema and data (BulkWritePolicy), which
	/// warnings fail it (BulkWriteWarnOption), and batch, transaction and formatting settings.
	/// These are 015's ResultOptions, the settings its CacheStatementExecutor runs a cache write
	/// with, under 017's names (the pairs ResultOptions' own comment lists); the rest are 017's own.
	/// </summary>
	internal class BulkWriteOptions : App.Messaging.ResultOptions
	{
		public int Actions { get { return n; } set { n = value; } }
		public int SchemaPolicy { get { return O; } set { O = value; } }
		public int DataPolicy { get { return V; } set { V = value; } }
		public int BackupPolicy { get { return ag; } set { ag = value; } }
		public int StoreIdentifierCase { get { return z; } set { z = value; } }
		public int TransactionSize { get { return aa; } set { aa = value; } }
		public int CommandTimeout { get { return am; } set { am = value; } }
		public int ColumnNameMaxSize { get { return aI; } set { aI = value; } }
		public int LongTextSize { get { return aE; } set { aE = value; } }
		public bool CaseSensitive { get { return B; } set { B = value; } }
		public bool EnableTransaction { get { return hib; } set { hib = value; } }
		public bool BulkMode { get { return R; } set { R = value; } }
		public bool SkipVowels { get { return A; } set { A = value; } }
		public string TimeCheckColumn { get { return Y; } set { Y = value; } }
		public string QueryID { get { return hia; } set { hia = value; } }
		public int TreatWarningAsError;
		public int BytesPerCharacter = 1;
		public bool IncrementalMode;
		public bool MergeAlways;
		public bool HasMore;
		public bool StoreGMTDateTime;
		public string TempTableSuffix;
		public string CustomizedDatetimeFormat;
		public string Culture;

		public bool CheckAction(int action)
		{
			return (Actions & action) != 0;
		}

		public bool CheckSchemaPolicy(int policy)
		{
			return (SchemaPolicy & policy) != 0;
		}

		public bool CheckDataPolicy(int policy)
		{
			return (DataPolicy & policy) != 0;
		}

		public bool CheckTreatWarningAsError(int option)
		{
			return (TreatWarningAsError & option) != 0;
		}

		public new object Clone()
		{
			return MemberwiseClone();
		}
	}
}
