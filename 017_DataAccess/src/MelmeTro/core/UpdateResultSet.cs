using EvdeFen.Sql;
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
	/// <summary>
	/// The result of an insert, update or delete: the count of rows it changed, and the rows it
	/// gave back (such as generated keys), whose columns are the attributes of the first row.
	/// </summary>
	public class UpdateResultSet : DaemonSysResultSet
	{
		private readonly int rowsAffected;

		public UpdateResultSet(int rowsAffected) : this(new JavaArrayList<MIRORELItem>(), rowsAffected)
		{
		}

		public UpdateResultSet(JavaArrayList<MIRORELItem> items, int rowsAffected) : base(ColumnsOf(items), items, CoreTypeConverter.Default)
		{
			this.rowsAffected = rowsAffected;
		}

		private static ColumnInfo[] ColumnsOf(JavaArrayList<MIRORELItem> items)
		{
			if (items == null || items.Size() == 0)
			{
				return new ColumnInfo[0];
			}
			string[] names = items.Get(0).ListAttrs();
			ColumnInfo[] result = new ColumnInfo[names.Length];
			for (int index = 0; index < names.Length; index++)
			{
				result[index] = new ColumnInfo(names[index], names[index]);
			}
			return result;
		}

		public override int GetRowsAffected()
		{
			return rowsAffected;
		}

		/// <summary>
		/// The rows the statement gave back.
		/// </summary>
		public JavaArrayList<MIRORELItem> GetRows()
		{
			return rows;
		}
	}
}
