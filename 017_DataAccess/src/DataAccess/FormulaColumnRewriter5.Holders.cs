namespace DataAccess
{
	partial class FormulaColumnRewriter5
	{
		/// <summary>The UDP port's listener, which UdpPortEventAdapter fires its events at.</summary>
		internal sealed class EventHolder
		{
			internal nsoftware.core.IUdpportEvents Events;
		}
	}
}
