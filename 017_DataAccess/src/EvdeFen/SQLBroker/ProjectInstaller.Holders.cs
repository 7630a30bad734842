namespace EvdeFen.SQLBroker
{
	/// <summary>
	/// Named as a decoder type key (SecureChannel4) and as the outer type of ColumnList2's holder;
	/// nothing else of it exists.
	/// </summary>
	internal partial class ProjectInstaller
	{
		/// <summary>
		/// ColumnList2's column definitions.
		/// </summary>
		internal sealed class ColumnStore
		{
			internal DataAccess.ColumnDefinition[] Columns;
		}
	}
}
