namespace MelmeTro.core
{
	/// <summary>
	/// Warnings a bulk write treats as errors (BulkWriteOptions.TreatWarningAsError, bit flags).
	/// </summary>
	public static class BulkWriteWarnOption
	{
		public const int DATA_PRECISION = 1;
	}
}
