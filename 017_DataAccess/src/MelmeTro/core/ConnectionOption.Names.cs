namespace MelmeTro.core
{
	public partial class ConnectionOption
	{
		/// <summary>
		/// The connection properties that allow custom functions and name a dialect profile. Their
		/// names are held by the hidden string tables and stay unfilled: the connection reads no
		/// such property and keeps its defaults.
		/// </summary>
		internal static readonly string CustomizedFunction;

		internal static readonly string DIALECT_PROFILE;
	}
}
