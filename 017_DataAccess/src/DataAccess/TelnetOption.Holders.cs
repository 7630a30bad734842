namespace DataAccess
{
	partial class TelnetOption
	{
		/// <summary>
		/// The daemon ConnectionDatabaseFunction looks connections up in.
		/// </summary>
		internal sealed class OptionPayload
		{
			internal AbstractDaemon Token;
		}
	}
}
