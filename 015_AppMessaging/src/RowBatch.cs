namespace App.Messaging
{
	/// <summary>
	/// Collects the rows a script pushes while it runs. TakeRows hands them over and starts an
	/// empty batch.
	/// </summary>
	internal sealed class RowBatch : EventSource
	{
		private ItemList<DataRow2> rows = new ItemList<DataRow2>();

		public void AddRow(DataRow2 row)
		{
			lock (this)
			{
				rows.Add(row);
			}
		}

		public ItemList<DataRow2> GetRows()
		{
			return rows;
		}

		public ItemList<DataRow2> TakeRows()
		{
			lock (this)
			{
				ItemList<DataRow2> taken = rows;
				rows = new ItemList<DataRow2>();
				return taken;
			}
		}
	}
}
