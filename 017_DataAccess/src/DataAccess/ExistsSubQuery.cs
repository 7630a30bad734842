/*
 * Evaluates a subquery as a source column, turning the first column of its first row into a value.
 * The base executor handles the query, and CreateNewInstance builds clones that carry the same
 * criteria flag and the correlation list returned by CopyCorrelationList.
 */
namespace DataAccess
{
	internal sealed partial class ExistsSubQuery : execmodel.ExistsExecutor
	{
		public ExistsSubQuery(bool isCriteria, MelmeTro.core.j2cs.JavaArrayList<execmodel.IPlugOperand> correlations, EvdeFen.Sql.SqlSubQueryExpression subQuery, string alias, execmodel.IOperator op, bool negate, execmodel.IDataAccessExt dataAccess, EvdeFen.Sql.IDataConnection connection)
			: base(correlations, subQuery, alias, op, negate, dataAccess, connection)
		{
			this.criteria = isCriteria;
		}

		protected override execmodel.SourceColumn CreateNewInstance(EvdeFen.Sql.SqlSubQueryExpression subQuery, string alias, execmodel.IOperator op, bool negate, execmodel.IDataAccessExt dataAccess, EvdeFen.Sql.IDataConnection connection)
		{
			// The criteria flag is passed on explicitly because the base constructor does not take
			// it.
			execmodel.SourceColumn instance = new ExistsSubQuery(this.criteria, base.CopyCorrelationList(), subQuery, alias, op, negate, dataAccess, connection) as execmodel.SourceColumn;
			return instance;
		}

		protected override execmodel.IValue OnAcceptQueryResult(EvdeFen.Sql.IResultSet resultSet)
		{
			execmodel.IValue value;
			// An empty result yields the shared null constant. Only the first row is read, so any
			// further rows are ignored.
			if (!resultSet.Next())
			{
				value = execmodel.Constant.NullValue;
			}
			else
			{
				// The data type comes from the first column's metadata, matching the value read at
				// index 0.
				value = new execmodel.Value(resultSet.GetValue(0), resultSet.GetMetadata()[0].GetDataType());
			}
			return value;
		}

		public override bool IsCriteria()
		{
			bool result = this.criteria;
			return result;
		}

		internal sealed class Lookup
		{
			internal MelmeTro.core.j2cs.JavaHashtable<string, string> columns;

			internal Lookup()
			{
			}
		}
	}
}
