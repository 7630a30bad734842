namespace MelmeTro.core
{
	/// <summary>
	/// What a call to the data source is for: table metadata, table data or procedure information.
	/// </summary>
	public enum CALL_TYPE
	{
		CALL_TABLE_META,
		CALL_TABLE_DATA,
		CALL_TABLE_SPINFO
	}
}
