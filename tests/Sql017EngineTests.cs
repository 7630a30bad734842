using EvdeFen.Functions;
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
			Assert.ThrowsAny<System.Exception>(() => new NEGATE().Evaluate(new object[] { 1, 2 }));
			// Both texts are read through DbFunction.Converter: the position of the first in the second.
			Assert.Equal(4, new POSITION().Evaluate(new object[] { "lo", "hello" }));
		}
	}
}
