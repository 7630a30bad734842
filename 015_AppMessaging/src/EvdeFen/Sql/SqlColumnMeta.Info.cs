namespace EvdeFen.Sql
{
	public sealed partial class SqlColumnMeta
	{
		private ColumnInfo _info;
		public IFormula Formula;

		public SqlColumnMeta(ColumnInfo info)
		{
			_info = info;
		}

		public ColumnInfo GetInfo()
		{
			return _info;
		}

		public void SetInfo(ColumnInfo info)
		{
			_info = info;
		}
	}
}
