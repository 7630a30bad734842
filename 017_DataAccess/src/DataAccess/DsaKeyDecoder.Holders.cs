namespace DataAccess
{
	partial class DsaKeyDecoder
	{
		/// <summary>
		/// The request context and the number ChannelFactory's session adapter wraps.
		/// </summary>
		internal sealed class ValueHolder
		{
			internal RequestContext Parameter;

			internal BigNumber4 BigValue;
		}
	}
}
