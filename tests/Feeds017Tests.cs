using System;
using Xunit;

namespace Tests
{
	/// <summary>
	/// 017's script formatters brought into the build.
	/// </summary>
	public class Feeds017Tests
	{
		[Fact]
		public void FormatterLoadedByItsNameChoosesTheTrueOrFalseValue()
		{
			// Found as the formatter loaders find one: its name under MelmeTro.Formatters., created
			// with its parameterless constructor.
			Type type = typeof(MelmeTro.MIRORELFormatter).Assembly.GetType("MelmeTro.Formatters." + "startswith");
			MelmeTro.MIRORELFormatter formatter = (MelmeTro.MIRORELFormatter)Activator.CreateInstance(type);
			Assert.Equal("yes", formatter.Format(new[] { "invoice-17" }, new[] { "invoice", "yes", "no" }));
			Assert.Equal("no", formatter.Format(new[] { "order-17" }, new[] { "invoice", "yes", "no" }));
			Assert.Equal("true", formatter.Format(new[] { "invoice-17" }, new[] { "inv" }));
			// No prefix, or a missing value, is refused.
			Assert.ThrowsAny<Exception>(() => formatter.Format(new[] { "invoice-17" }, new string[0]));
			Assert.ThrowsAny<Exception>(() => formatter.Format(new string[0], new[] { "inv" }));
		}
	}
}
