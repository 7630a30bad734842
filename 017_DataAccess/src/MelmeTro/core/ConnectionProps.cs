namespace MelmeTro.core
{
	/// <summary>
	/// Connection property names the connection reads by constant: QUALIFY names the hidden
	/// columns a table's column list keeps (015's PseudoColumns property).
	/// </summary>
	internal static class ConnectionProps
	{
		internal const string QUALIFY = "PseudoColumns";
	}
}
