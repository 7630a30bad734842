namespace EvdeFen.Sql
{
	partial class SqlConditionNot
	{
		/// <summary>
		/// The status-table upgrade step whose fields an ExpressionContext reads.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct UpgradeStepHolder
		{
			internal global::DataAccess.UpgradeStep Step;
		}
	}
}
