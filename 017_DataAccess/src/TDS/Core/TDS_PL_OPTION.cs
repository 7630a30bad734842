namespace TDS.Core
{
	/// <summary>
	/// The options of a client's pre-login message that the server answers.
	/// </summary>
	public class TDS_PL_OPTION
	{
		/// <summary>
		/// PL_OPTION_ENCRYPT_*; a client that sends no ENCRYPTION option can't encrypt.
		/// </summary>
		public int encryption = TDSProtocol.PL_OPTION_ENCRYPT_NOT_SUP;
		public int mars;
	}
}
