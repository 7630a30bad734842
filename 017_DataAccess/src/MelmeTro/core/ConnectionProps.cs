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

	/// <summary>
	/// The property of the source's product name, which user-defined views take as their schema: a
	/// name the hidden string tables hold, unfilled, so the views keep ResultSetMetaData.DEFAULT.
	/// </summary>
	internal static class LiveConnectionProps
	{
		internal static readonly string PRODUCT_NAME;
	}

	/// <summary>
	/// The schema of user-defined views when the source names no product. Its value is its name.
	/// </summary>
	internal static class ResultSetMetaData
	{
		internal const string DEFAULT = "DEFAULT";
	}
}
