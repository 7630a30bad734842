namespace DataAccess
{
	partial class DsaKeyDecoder
	{
		/// <summary>
		/// ChannelFactory's session adapter: the pair's second connection and first endpoint.
		/// </summary>
		internal struct ValueHolder
		{
			internal RequestContext Parameter;
			internal BigNumber4 BigValue;
		}
	}
}
