namespace TDS.Core
{
	public sealed class TDS_ColMetaToken : TDS_Token
	{
		public readonly ColumnData[] Columns;

		/// <summary>
		/// Token code 0x81, as TDS_COLMETADATA.
		/// </summary>
		public TDS_ColMetaToken(ColumnData[] columns) : base(0x81)
		{
			Columns = columns;
		}
	}
}
