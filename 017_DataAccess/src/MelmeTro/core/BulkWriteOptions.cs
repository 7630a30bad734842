namespace MelmeTro.core
{
	/// <summary>
	/// How a bulk write (a cache or replicate target) is done: what it may do to the target table
	/// (Actions, BulkWriteAction), how it treats the table's schema and data (BulkWritePolicy), which
	/// warnings fail it (BulkWriteWarnOption), and batch, transaction and formatting settings.
	/// It adds 017's own settings to 015's ResultOptions, the settings its CacheStatementExecutor
	/// runs a cache write with.
	/// </summary>
	internal class BulkWriteOptions : App.Messaging.ResultOptions
	{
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
