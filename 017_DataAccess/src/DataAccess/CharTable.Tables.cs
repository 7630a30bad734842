namespace DataAccess
{
	/// <summary>
	/// Chars is the obfuscator's state table that the flattened state machines of CriteriaVisitor,
	/// ScalarFunctionBase, CipherTables, ChannelSession4, ExpressionContext and MetadataBuilder read
	/// (unfilled, as SessionConnectorBase.CharTable and ComparisonFormula.charTable are). The class
	/// itself, the element PipelineEncoder reads first, is still missing.
	/// </summary>
	internal partial class CharTable
	{
		internal static char[] Chars;
	}
}
