using App.Messaging;
using EvdeFen.Sql;

namespace MelmeTro.core
{
	/// <summary>
	/// Procedure list keyed by procedure name, sorted by catalog, schema and name. Order, key, field
	/// values and filter rules are those of App.Messaging.ProcedureInfoList.
	/// </summary>
	internal class SpCollection : ItemCollectionBase<SpInfo>
	{
		private static readonly ProcedureInfoList rules = new ProcedureInfoList();

		public SpCollection()
		{
		}

		public SpCollection(SpInfo[] procedures) : base(procedures)
		{
		}

		public override int Compare(SpInfo first, SpInfo second)
		{
			return rules.CompareItems(first, second);
		}

		protected internal override string GetPrimaryKeyValue(SpInfo procedure)
		{
			return rules.GetKey(procedure);
		}

		protected internal override string GetValueByName(SpInfo procedure, string name)
		{
			return rules.GetValueByName(procedure, name);
		}

		protected internal override bool MatchesRule(SpInfo procedure, int rule, string pattern, string field)
		{
			return rules.MatchesRule(procedure, rule, pattern, field);
		}

		public SpInfo GetSpInfo(int index)
		{
			return GetItem(index);
		}

		public string GetProcedureName(int index)
		{
			return GetItem(index).GetProcedureName();
		}

		public string GetCatalogName(int index)
		{
			return GetItem(index).GetCatalogName();
		}

		public string GetSchemaName(int index)
		{
			return GetItem(index).GetSchemaName();
		}
	}
}
