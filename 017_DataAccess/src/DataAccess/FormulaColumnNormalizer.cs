/*
 * Normalizes query statements in a normalization pipeline and leaves every other statement
 * untouched. A union is handled by normalizing its left and right sides recursively. A plain
 * select is first visited by a NormalizingQueryVisitor that shares this stage's error list and
 * metadata. When the select list holds a non-aggregate column, a formula column wrapping a second
 * formula column with a specific name is then collapsed into one formula column.
 */
namespace DataAccess
{
	using global::EvdeFen.Sql;
	internal sealed class FormulaColumnNormalizer : global::MelmeTro.core.QryNormalizePipeLine
	{
		public FormulaColumnNormalizer(global::MelmeTro.core.QryNormalizePipeLine next, global::System.Collections.Generic.IList<global::System.Exception> errors) : base(next, errors)
		{
		}
		static FormulaColumnNormalizer()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
		public  override void Normalize(global::EvdeFen.Sql.SqlStatement statement, global::EvdeFen.Sql.IDataMetadata metadata)
		{
			if (!((object)statement is SqlQueryStatement))
			{
				return;
			}
			if ((object)statement is SqlSelectUnionStatement)
			{
				Normalize(((SqlSelectUnionStatement)(object)statement).GetLeft(), metadata);
				Normalize(((SqlSelectUnionStatement)(object)statement).GetRight(), metadata);
				return;
			}
			SqlSelectStatement select = (SqlSelectStatement)(object)statement;
			NormalizingQueryVisitor visitor = new NormalizingQueryVisitor(this, exceptions, metadata);
			select.Accept(visitor);
			// Select lists with no non-aggregate column skip the collapsing pass.
			if (!SqlQueryAnalyzer.ContainsNonAggregateColumn(select.GetColumns()))
			{
				return;
			}
			for (int index = 0; index < select.GetColumns().Size(); index++)
			{
				ISqlElement element = select.GetColumns().Get(index);
				if (!((object)element is SqlFormulaColumn))
				{
					continue;
				}
				// Column names are compared case-insensitively with decoded names, first for the
				// outer formula and then for the inner one.
				if (!global::MelmeTro.core.Utilities.EqualIgnoreCase(global::nsoftware.IPWorks.ECertMgr.Ⴍ(12, 6, 675251155), ((SqlColumn)(object)element).GetColumnName()))
				{
					continue;
				}
				SqlFormulaColumn formula = (SqlFormulaColumn)(object)element;
				object parameter = formula.GetParameters().Get(0);
				if (!(parameter is SqlFormulaColumn))
				{
					continue;
				}
				SqlFormulaColumn inner = (SqlFormulaColumn)parameter;
				if (!global::MelmeTro.core.Utilities.EqualIgnoreCase(global::nsoftware.IPWorks.ECertMgr.Ⴍ(4, 4, 675254613), inner.GetColumnName()))
				{
					continue;
				}
				// For example, outer(inner(x, y)) AS a becomes a new formula with parameters (x,
				// y) and alias a. The outer formula's other parameters are dropped.
				SqlFormulaColumn replacement = new SqlFormulaColumn(ResponseParser.DecodeStringFromTable(2, 851961926, '÷'), formula.GetAlias(), inner.GetParameters());
				// The replacement is written at the same index, so the column count and order stay
				// the same.
				select.GetColumns().Set(index, replacement);
			}
		}
		internal static global::System.DateTime GetCreationTime<T0>(T0 info, int key1, int key2) where T0 : global::System.IO.FileSystemInfo
		{
			return info.CreationTime;
		}
	}
}
