namespace TDS.Core
{
	/// <summary>
	/// A column or value being read: its type and where the bytes of the last value read for it
	/// stand in the array the reader returned (start inclusive, end exclusive).
	/// </summary>
	public partial class ColumnData
	{
		public int start;
		public int end;
		public TDS_TYPE_INFO TypeInfo;
	}
}
