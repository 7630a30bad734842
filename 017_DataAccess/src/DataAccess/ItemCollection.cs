/*
 * Holds a row limit and two arrays of column definitions: the source columns and the resulting
 * columns, which are kept in a ChannelBuffers segments field. Counts come from array lengths.
 * Indexed access checks the range and throws MySqlProtocolException code 3 with a localized
 * IndexOutOfRange message.
 */
namespace DataAccess
{
	internal sealed class ItemCollection : ItemBase
	{
		public ItemCollection(int limit, ColumnDefinition[] sourceColumns, ColumnDefinition[] columns)
		{
			this.sourceColumns = sourceColumns;
			this.buffers.segments = columns;
			this.limit = limit;
		}

		public int GetLimit()
		{
			return this.limit;
		}

		public int GetCount()
		{
			return this.buffers.segments.Length;
		}

		public int GetSourceCount()
		{
			return this.sourceColumns.Length;
		}

		public ColumnDefinition GetItemAt(int index)
		{
			// Valid indexes run from 0 to count minus one; with three columns, index 3 or -1
			// throws.
			if (index <= -1 || index >= this.GetCount())
			{
				throw new MySQL.Core.MySqlProtocolException(3, MySQL.Core.MySqlExceptions.LocalizedMessage("IndexOutOfRange", new object[]
				{
					index
				}));
			}
			// Entries are cast back from the segments array with as.
			return this.buffers.segments[index] as ColumnDefinition;
		}

		public ColumnDefinition GetSourceItemAt(int index)
		{
			if (index <= -1 || index >= this.GetSourceCount())
			{
				throw new MySQL.Core.MySqlProtocolException(3, MySQL.Core.MySqlExceptions.LocalizedMessage("IndexOutOfRange", new object[]
				{
					index
				}));
			}
			return this.sourceColumns[index];
		}

		private ColumnDefinition[] sourceColumns;

		private ChannelSession3.ChannelBuffers buffers = new ChannelSession3.ChannelBuffers();

		private int limit;
	}
}
