namespace MelmeTro.core
{
	/// <summary>
	/// Numbers is the obfuscator's state table that the flattened state machines of CriteriaVisitor,
	/// CipherTables, ChannelSession4 and MetadataBuilder read (unfilled, as the other state tables
	/// are). The class itself, the statements' values modifier, is still missing.
	/// </summary>
	internal partial class ADOValuesModifier
	{
		internal static int[] Numbers;
	}
}
