namespace TDS.Core
{
	public abstract partial class TDS_Header
	{
		/// <summary>
		/// The login texts ResultSession keeps (server, database, user, password, host, instance),
		/// set and read one field at a time.
		/// </summary>
		internal sealed class HeaderStrings
		{
			internal string Server;
			internal string Database;
			internal string UserName;
			internal string Password;
			internal string Host;
			internal string Instance;
		}
	}
}
