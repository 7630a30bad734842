using App.Messaging;
using EvdeFen.Sql;
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
	/// <summary>
	/// The statements' formula resolver: 015's FormulaFactory (formulas and constants of the SELECT
	/// columns by alias) under 017's name, seen through 017's IFormulaResolver and its table columns.
	/// </summary>
	internal sealed class FormulaResolverImpl : FormulaFactory, IFormulaResolver
	{
		public FormulaResolverImpl(EvdeFenConnection connection)
			: base(connection)
		{
		}

		public IFormula GetPreparedFunction(string column)
		{
			return CreateFormula(column);
		}

		public SqlValue GetPreparedConstants(string column)
		{
			return CreateValue(column);
		}

		public void SetSourceResolvesFunctions(string mode)
		{
			SetResolverMode(mode);
		}

		public void Prepare(SqlParser parser, JavaHashtable<string, ColumnCollection> schemas)
		{
			Build(parser, MetadataSchemaMgr.ToColumnMap(schemas));
		}
	}
}
