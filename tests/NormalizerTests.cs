using EvdeFen.Sql;
using Xunit;

namespace Tests
{
	public class NormalizerTests
	{
		// The default rewrites on a select of plain column references (no hidden string is read):
		// FixUniqueAlias renames the repeated alias, ResolveTableAlias binds the alias-qualified
		// columns to the FROM table they name.
		[Fact]
		public void DefaultOptionsRenameRepeatedAliasAndResolveTableAlias()
		{
			SqlParser parser = SqlParser.Parse("SELECT x.a AS c, x.b AS c FROM Orders x");
			Assert.Equal("x", ((SqlSelectStatement)parser.GetStatement()).GetColumns().Get(0).GetTable().GetName());

			parser.Normalize(NormalizationOption.BuildNormalizationOption(NormalizationOption.DEFAULT_NORMALIZATIONS), null);

			SqlSelectStatement select = (SqlSelectStatement)parser.GetStatement();
			Assert.Equal("SELECT [x].[a] AS [c], [x].[b] AS [c1] FROM [Orders] AS [x]", SqlBuilder.CreateBuilder().Build(select));
			Assert.Equal("Orders", select.GetColumns().Get(0).GetTable().GetName());
			Assert.Equal("Orders", select.GetColumns().Get(1).GetTable().GetName());
		}

		// MinimizeCriteria drops a filter that is always true: an OR one of whose sides reduces to
		// true (here the inner OR with 1 = 1) is itself always true, so no WHERE is left.
		[Fact]
		public void MinimizeCriteriaDropsAnOrWhoseSideIsAlwaysTrue()
		{
			SqlParser parser = SqlParser.Parse("SELECT * FROM Orders WHERE (Name = 'a' OR 1 = 1) OR Id = 5");
			parser.Normalize(NormalizationOption.BuildNormalizationOption(new[] { "MinimizeCriteria" }), null);
			Assert.Equal("SELECT * FROM [Orders]", SqlBuilder.CreateBuilder().Build(parser.GetStatement()));
		}

		// PredictTrue wraps a bare NOT operand as "operand IS TRUE" inside the NOT, so the
		// condition still means "not true".
		[Fact]
		public void PredictTrueKeepsTheMeaningOfNotOverABareOperand()
		{
			SqlParser parser = SqlParser.Parse("SELECT * FROM Orders");
			((SqlSelectStatement)parser.GetStatement()).SetCriteria(new SqlConditionNot(new SqlGeneralColumn("Active")));
			parser.Normalize(NormalizationOption.BuildNormalizationOption(new[] { "PredictTrue" }), null);
			Assert.Equal("SELECT * FROM [Orders] WHERE NOT ([Active] IS TRUE)", SqlBuilder.CreateBuilder().Build(parser.GetStatement()));
		}
	}
}
