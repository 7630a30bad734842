using App.Messaging;
using EvdeFen.Sql;

namespace MelmeTro.core
{
	/// <summary>
	/// Index list sorted by catalog, schema, table and column. Order, key, field values and filter
	/// rules are those of App.Messaging.IndexInfoList.
	/// </summary>
	internal class IndexCollection : ItemCollectionBase<IndexInfo>
	{
		private static readonly IndexInfoList rules = new IndexInfoList();

		public IndexCollection()
		{
		}

		public IndexCollection(IndexInfo[] indexes) : base(indexes)
		{
		}

		public override int Compare(IndexInfo first, IndexInfo second)
		{
			return rules.CompareItems(first, second);
		}

		protected internal override string GetPrimaryKeyValue(IndexInfo index)
		{
			return rules.GetKey(index);
		}

		protected internal override string GetValueByName(IndexInfo index, string name)
		{
			return rules.GetValueByName(index, name);
		}

		protected internal override bool MatchesRule(IndexInfo index, int rule, string pattern, string field)
		{
			return rules.MatchesRule(index, rule, pattern, field);
		}

		/// <summary>
		/// The position of the index entry of these names, or -1.
		/// </summary>
		public int IndexOf(string catalog, string schema, string table, string column)
		{
			return new IndexInfoList(ToArray()).FindIndex(catalog, schema, table, column);
		}

		public IndexInfo GetIndexInfo(int index)
		{
			return GetItem(index);
		}
	}
}
