namespace MelmeTro.core
{
	public partial class MetadataUtil
	{
		/// <summary>
		/// A table's stored name without its suffix (QueryStatement's table before it is looked
		/// up): 015's SqlMetadataHelper.StripTableSuffix.
		/// </summary>
		public static string ToRealTableName(string tableName)
		{
			return App.Messaging.SqlMetadataHelper.StripTableSuffix(tableName);
		}
	}
}
