namespace EvdeFen.Functions
{
	internal partial class FDMONTH
	{
		/// <summary>
		/// AttributeCollector's state: the attribute names to list (Names) and the list it fills and
		/// reuses for each item (Items).
		/// </summary>
		internal struct AttributeStore
		{
			internal string[] Names;

			internal System.Collections.Generic.List<string> Items;
		}
	}
}
