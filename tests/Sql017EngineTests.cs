using DataAccess;
using EvdeFen.Functions;
using EvdeFen.Sql;
using Xunit;

namespace Tests
{
	/// <summary>
	/// 017's SQL engine pieces brought into the build (x017-sql).
	/// </summary>
	public class Sql017EngineTests
	{
		[Fact]
		public void FunctionsOn015sFunctionBaseCheckCountsNullsAndConvert()
		{
			Assert.Equal(-5, new NEGATE().Evaluate(new object[] { 5 }));
			Assert.Null(new NEGATE().Evaluate(new object[] { null }));
			// Two arguments to a one-argument function: refused by the count check (message in the UI language).
			Assert.ThrowsAny<System.Exception>(() => new NEGATE().Evaluate(new object[] { 1, 2 }));
			// Both texts are read through DbFunction.Converter: the position of the first in the second.
			Assert.Equal(4, new POSITION().Evaluate(new object[] { "lo", "hello" }));
		}
	
		[Fact]
		public void AggregatesOn015sAggregateBaseTypeTheirResultAndName()
		{
			IFunctionArg[] intColumn = { new App.Messaging.FunctionArgument(new MetaInfo(-1, "", "", "", "", "N", "N", 2, 0, 4, 0, 0, false, false, false, true, true, false, false, null, null, null), null) };
			// MAX has no OnPrepare of its own: the base keeps the column's type and size.
			ColumnInfo result = new MaxFunction().Prepare(intColumn).GetDynamicBinding();
			Assert.Equal(2, result.GetDataType());
			Assert.Equal(4, result.GetColumnSize());
			Assert.Equal("STDEVP", new StdevPFunction().GetName());
		}

		[Fact]
		public void GreatestWidensToTheWidestNumber()
		{
			// Numbers are compared in the widest type among them and the winner comes back in it; nulls are skipped.
			Assert.Equal(7.5, new GREATEST().Evaluate(new object[] { 3, 7.5, 2 }));
			Assert.Equal(9L, new GREATEST().Evaluate(new object[] { 9, 4L }));
			Assert.Equal("b", new GREATEST().Evaluate(new object[] { "a", null, "b" }));
			Assert.Null(new GREATEST().Evaluate(new object[] { null, null }));
		}

		[Fact]
		public void GreatestAndLeastCompareInTheirArgumentsTypeBesideNullsShortsAndBooleans()
		{
			// A null among numbers is skipped without turning the comparison into text, where "9" beats "10".
			Assert.Equal(10, new GREATEST().Evaluate(new object[] { 9, null, 10 }));
			Assert.Equal((short)7, new GREATEST().Evaluate(new object[] { (short)3, (short)7 }));
			Assert.Equal((short)3, new LEAST().Evaluate(new object[] { (short)7, (short)3 }));
			// All-boolean arguments come back as the boolean their column is declared as, not as text.
			Assert.Equal(true, new GREATEST().Evaluate(new object[] { false, true }));
			Assert.Equal(false, new LEAST().Evaluate(new object[] { true, false }));
		}

		[Fact]
		public void PeriodTableNamesReadIntoThreeParts()
		{
			Assert.Equal(new[] { "c", "s", "t" }, MelmeTro.core.ParserCore.ParsePeriodTableName(new SqlTokenizer("c.s.t")));
			Assert.Equal(new[] { null, null, "t" }, MelmeTro.core.ParserCore.ParsePeriodTableName(new SqlTokenizer("t")));
		}
	

		[Fact]
		public void ConditionCollectorTakesTheCriteriaOnAColumnThroughAndAndOr()
		{
			SqlConditionNode where = ((SqlSelectStatement)SqlParser.Parse("SELECT * FROM T WHERE A = 1 AND (B = 2 OR a > 3) AND 4 < A").GetStatement()).GetCriteria();
			SqlCollection<SqlConditionNode> found = new SqlCollection<SqlConditionNode>();
			new ConditionCollector(found, new ColumnNameFilter("A")).Visit(where);
			// Both comparisons with A on the left, found inside AND and OR whatever the case; the one with A on the right is not.
			Assert.Equal(2, found.Size());
			Assert.Equal("1", ((SqlCriteria)found.Get(0)).GetRight().Evaluate().GetOriginalValue().ToString());
			Assert.Equal(ComparisonType.BIGGER, ((SqlCriteria)found.Get(1)).GetOperator());
		}

		// The catalogue listings filter names by a LIKE criteria (StringMatcher2): the whole name must match the pattern.
		[Fact]
		public void CatalogueNamesAreFilteredByTheWholeLikePattern()
		{
			SqlConditionNode where = ((SqlSelectStatement)SqlParser.Parse("SELECT * FROM T WHERE Name LIKE 'Ord_r%'").GetStatement()).GetCriteria();
			MelmeTro.core.j2cs.JavaVector found = new MelmeTro.core.j2cs.JavaVector();
			StringMatcher2.CollectMatchingNames(new[] { "Orders", "Customers", "orderItems", "Ord" }, where, found);
			Assert.Equal(2, found.Size());
			Assert.Equal("Orders", found.Get(0));
			Assert.Equal("orderItems", found.Get(1));
		}

		// A schema proxy that answers the view "v" with the table "real" and passes every other table through.
		private sealed class ViewRenamingProxy : MelmeTro.core.SchemaProxy
		{
			public override string[] GetNames(string type) { return new[] { "v" }; }
			public override ColumnInfo[] GetSchema(string name) { return null; }
			public override SqlTable GetTable(SqlTable t)
			{
				return t.GetName() != "v" ? t : new SqlTable(t.GetCatalog(), t.GetSchema(), "real", t.GetAlias(), t.GetJoin(), t.GetNestedJoin(), t.GetQuery(), t.GetTableValueFunction(), t.GetCrossApply());
			}
		}

		// The customized-schema context's rewrite hands plain tables to the proxies and walks into a nested join
		// ("(v JOIN b ...)"), so a view inside the parentheses is rewritten as well.
		[Fact]
		public void SchemaProxiesRewriteATableInsideANestedJoin()
		{
			SqlParser parser = SqlParser.Parse("SELECT * FROM (v JOIN b ON v.x = b.x)");
			MelmeTro.core.j2cs.JavaArrayList<MelmeTro.core.SchemaProxy> proxies = new MelmeTro.core.j2cs.JavaArrayList<MelmeTro.core.SchemaProxy>();
			proxies.Add(new ViewRenamingProxy());
			new MelmeTro.core.CustomizedSchemaDataContext.ProxySqlModifier().ModifyWithProxies(proxies, parser);
			SqlTable nested = ((SqlSelectStatement)parser.GetStatement()).GetTables().Get(0).GetNestedJoin();
			Assert.NotNull(nested);
			Assert.Equal("real", nested.GetName());
			Assert.Equal("b", nested.GetJoin().GetTable().GetName());
		}

		// A renaming pattern (PatternParser, SchemaColumnRenamer) without a {min,max} part sets no
		// length limit: rejected characters become '_' when the class allows it, the rest is kept.
		[Fact]
		public void ColumnRenamingPatternWithoutALengthKeepsTheWholeName()
		{
			Assert.Equal("order_id", new PatternParser("[a-z_]").Translate("order id"));
			Assert.Equal("ord", new PatternParser("[a-z_]{1,3}").Translate("order id"));
		}
	}
}
