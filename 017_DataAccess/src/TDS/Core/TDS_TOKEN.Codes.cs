namespace TDS.Core
{
	/// <summary>
	/// Token codes of the tokens built from a code of this list.
	/// </summary>
	public enum TDS_TOKEN : byte
	{
		TDS_RETURNVALUE = TDSProtocol.PACKET_DATA_TOKEN_RETURNVALUE
	}
}
