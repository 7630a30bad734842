// Type keys of the string decoders: these types appear only as typeof() arguments of the
// decoder calls in this part (the decoders ignore them). Declared empty.

namespace nsoftware.IPWorksSSL
{
	internal class EHTMLMailerS { }
	internal class EHTTPS { }
	internal class EJSONS { }
	internal class EPOPS { }
	internal class IEIPDaemonSEvents { }
	internal class IEPOPSEvents { }
	internal class IESMTPSEvents { }
}
