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

		/// <summary>
		/// The TDS gateway's settings of its TLS cipher suites and protocols and of its IP blocking
		/// (the MySQL gateway reads the same settings by hidden names): unfilled, so DaemonService
		/// matches no setting by them and hands such a setting to its base.
		/// </summary>
		internal static readonly string SSLCIPHERSUITES;

		internal static readonly string SSLPROTOCOLS;

		internal static readonly string USECLOUDAUTHHASH;
	}
}
