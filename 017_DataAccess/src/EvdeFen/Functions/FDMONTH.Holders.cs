namespace EvdeFen.Functions
{
	internal partial class FDMONTH
	{
		/// <summary>
		/// AttributeCollector's state: the attribute names to list (Ⴅ) and the list it fills and
		/// reuses for each item (Ⴃ).
		/// </summary>
		internal struct AttributeStore
		{
			internal string[] Ⴅ;

			internal System.Collections.Generic.List<string> Ⴃ;
		}
	}
}
