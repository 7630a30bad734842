namespace DataAccess
{
	/// <summary>
	/// What an ICondition matches a condition node on; ConditionCollector asks by column name.
	/// </summary>
	internal enum CompareMode
	{
		ColumnName
	}
}
