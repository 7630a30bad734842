namespace DataAccess
{
	internal sealed partial class EntryTable2
	{
		private QueryEvaluationResult2.TipCache entryCache;

		internal EntryTable2()
		{
			object obj = new ItemList();
			entryCache.Tips = obj as ItemList;
			Populate();
		}

		public ConnectionAlias GetEntry(int index)
		{
			object obj;
			obj = (ConnectionAlias)entryCache.Tips.GetValueAt(index);
			return obj as ConnectionAlias;
		}

		public void AddEntry(int index, string label, string title)
		{
			entryCache.Tips.InsertAt(index, new ConnectionAlias(label, title));
		}

		public int IndexOfEntry(ConnectionAlias entry)
		{
			// Scanning starts at position 1, so the entry at position 0 is never matched and a
			// search of a table with one entry or fewer returns -1.
			for (int i = 1; i < entryCache.Tips.CountItems(); i++)
			{
				ConnectionAlias current = (ConnectionAlias)entryCache.Tips.GetValueAt(i);
				// A match needs both label and title to compare equal; the first matching position
				// is returned.
				if (SmpSessionTable.KeysEqual<string, string>(current.GetLabel(), entry.GetLabel(), 'Ǖ', 'ƻ')
					&& SmpSessionTable.KeysEqual<string, string>(current.GetTitle(), entry.GetTitle(), 'ʗ', '˹'))
				{
					return i;
				}
			}
			return -1;
		}

		public int IndexOfName(string name)
		{
			int result = -1;
			for (int i = 1; i < entryCache.Tips.CountItems(); i++)
			{
				ConnectionAlias current = (ConnectionAlias)entryCache.Tips.GetValueAt(i);
				// Only the label is compared, so the first entry with that label wins even if
				// titles differ.
				if (SmpSessionTable.KeysEqual<string, string>(current.GetLabel(), name, 'ʳ', '˝'))
				{
					result = i;
					break;
				}
			}
			return result;
		}
	}
}
