namespace MelmeTro.core
{
	/// <summary>
	/// How a bulk write (a cache or replicate target) is done: what it may do to the target table
	/// (Actions, BulkWriteAction), how it treats the table's schema and data (BulkWritePolicy), which
	/// warnings fail it (BulkWriteWarnOption), and batch, transaction and formatting settings.
	/// </summary>
	public class BulkWriteOptions
	{
		public byte Actions;
		public int SchemaPolicy;
		public int DataPolicy;
		public int TreatWarningAsError;
		public int BackupPolicy;
		public int StoreIdentifierCase;
		public int BatchSize;
		public int TransactionSize;
		public int CommandTimeout;
		public int ColumnNameMaxSize;
		public int LongTextSize;
		public int BytesPerCharacter = 1;
		public bool CaseSensitive;
		public bool EnableTransaction;
		public bool IncrementalMode;
		public bool BulkMode;
		public bool SkipVowels;
		public bool MergeAlways;
		public bool HasMore;
		public bool StoreGMTDateTime;
		public string TimeCheckColumn;
		public string QueryID;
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

		public object Clone()
		{
			return MemberwiseClone();
		}
	}
}
