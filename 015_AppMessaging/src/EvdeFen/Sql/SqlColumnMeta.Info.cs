namespace EvdeFen.Sql
{
	public sealed partial class SqlColumnMeta
	{
		private readonly ColumnInfo _info;

		public SqlColumnMeta(ColumnInfo info)
		{
			_info = info;
		}

		public ColumnInfo GetInfo()
		{
			return _info;
		}
	}
}
