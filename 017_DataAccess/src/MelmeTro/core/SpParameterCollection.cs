using App.Messaging;
using EvdeFen.Sql;
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
	/// <summary>
	/// Procedure parameter list keyed by parameter name, sorted by name. Order, key, field values and
	/// filter rules are those of App.Messaging.ParameterInfoList.
	/// </summary>
	internal class SpParameterCollection : ItemCollectionBase<SpParameterInfo>
	{
		private static readonly ParameterInfoList rules = new ParameterInfoList();

		public SpParameterCollection()
		{
		}

		public SpParameterCollection(SpParameterInfo[] parameters) : base(parameters)
		{
		}

		public override int Compare(SpParameterInfo first, SpParameterInfo second)
		{
			return rules.CompareItems(first, second);
		}

		protected internal override string GetPrimaryKeyValue(SpParameterInfo parameter)
		{
			return rules.GetKey(parameter);
		}

		protected internal override string GetValueByName(SpParameterInfo parameter, string name)
		{
			return rules.GetValueByName(parameter, name);
		}

		protected internal override bool MatchesRule(SpParameterInfo parameter, int rule, string pattern, string field)
		{
			return rules.MatchesRule(parameter, rule, pattern, field);
		}

		/// <summary>
		/// The position of the parameter of this name, or -1.
		/// </summary>
		public int IndexOf(string name)
		{
			return IndexOfKey(name);
		}

		/// <summary>
		/// The parameters in list order, in a list of their own.
		/// </summary>
		public JavaArrayList<SpParameterInfo> ToJavaArrayList()
		{
			JavaArrayList<SpParameterInfo> parameters = new JavaArrayList<SpParameterInfo>();
			parameters.AddAll(ToArray());
			return parameters;
		}

		public SpParameterInfo GetSpParameterInfo(int index)
		{
			return GetItem(index);
		}

		public string GetParameterName(int index)
		{
			return GetItem(index).GetParameterName();
		}

		public string GetParameterId(int index)
		{
			return GetItem(index).GetId();
		}

		public int GetParamType(int index)
		{
			return GetItem(index).GetParamType();
		}

		public string GetCatalogName(int index)
		{
			return GetItem(index).GetCatalogName();
		}

		public string GetSchemaName(int index)
		{
			return GetItem(index).GetSchemaName();
		}

		public string GetProcedureName(int index)
		{
			return GetItem(index).GetProcedureName();
		}

		public int GetOrdinal(int index)
		{
			return GetItem(index).GetOrdinal();
		}

		public string GetDataTypeName(int index)
		{
			return GetItem(index).GetDataTypeName();
		}

		public int GetDataType(int index)
		{
			return GetItem(index).GetDataType();
		}
	}
}
