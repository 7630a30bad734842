using System.Collections;

namespace DataAccess
{
	/// <summary>
	/// Adds the host-key names as a string array and the numbered "-kne" key-name entries as
	/// TransferContext items.
	/// </summary>
	internal sealed class StringResultList : ResultListBase
	{
		public string[] GetOsMajorVersion()
		{
			return this.values;
		}

		public ItemList GetQuoteString()
		{
			return this.Results;
		}

		public StringResultList(string target, FileTransfer settings, int mode) : base(target, settings, mode)
		{
			this.values = null;
			this.Results = new ItemList();
			object prefix = settings.GetPendingText2();
			int index = 1;
			ItemList names = new ItemList();
			while (settings.TryLoadEntry(ArrayJoiner.JoinValues(new object[]
			{
				prefix as string,
				"-hk",
				index,
				StringResolver.DecodeString(2L, null, 994157573, 8)
			}, 'ʹ', '˓')))
			{
				MelmeTro.core.ValueResultSet.AddItem<object, ArrayList>(names, settings.FindValueByName(MelmeTro.core.MIMEPart.DecodeString(null, 3, 'i', 278969733)), 198, 247);
				index++;
			}
			// values stays null rather than an empty array when no host-key entry exists; callers
			// must check for null.
			if (names.CountItems() > 0)
			{
				this.values = new string[names.CountItems()];
				int position = 0;
				while (position < names.CountItems())
				{
					this.values[position] = (string)names.GetValueAt(position);
					position++;
				}
			}
			// Restarts numbering at 1 for the second list; the two lists are scanned
			// independently.
			index = 1;
			while (settings.TryLoadEntry(ArrayJoiner.JoinValues(new object[]
			{
				prefix as string,
				"-kne",
				index,
				StringResolver.DecodeString(4L, null, 994157576, 5)
			}, '4', '^')))
			{
				MelmeTro.core.ValueResultSet.AddItem<object, ArrayList>(this.Results, new TransferContext(this.GetTarget(), settings, mode), 795, 810);
				index++;
			}
			settings.ValidateInput(prefix as string);
		}

		private string[] values;
	}
}
