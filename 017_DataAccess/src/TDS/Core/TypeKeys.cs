// Type keys of the string decoders: these types appear only as typeof() arguments of the
// decoder calls in this part (the decoders ignore them). Declared empty.

namespace TDS.Core
{
	internal class SMPErrors { }
	internal class SMPProtocolException { }
	internal class TDS_MsgToken { }
	internal class TDSDataItem { }
	internal class TDSTypeConverter { }
	internal class TDSWriterExt { }
}
