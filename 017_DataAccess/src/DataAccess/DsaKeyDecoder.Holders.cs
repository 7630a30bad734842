using System.Collections;

namespace DataAccess
{
	partial class DsaKeyDecoder
	{
		/// <summary>
		/// TypeRegistry's state: the catalogs by assembly name, the object that guards them, and
		/// the error reporter.
		/// </summary>
		internal struct KeyHolder
		{
			internal Hashtable Table;
			internal object Value;
			internal ErrorReporter Handler;
		}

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
