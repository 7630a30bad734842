/*
 * Wraps column descriptions in a token with code 0x81 and records their count once.
 */
namespace TDS.Core
{
	public class TDS_COLMETADATA : TDS_Token
	{
		public readonly ColumnData[] Columns;
		public readonly int ColumnCount;

		public TDS_COLMETADATA(ColumnData[] columns) : base(0x81)
		{
			Columns = columns;
			// A null columns array throws here.
			ColumnCount = Columns.Length;
		}
	}
}
