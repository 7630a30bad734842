// Type keys of the string decoders: these types appear only as typeof() arguments of the
// decoder calls in this part (the decoders ignore them). Declared empty.

namespace nsoftware.IPWorks
{
	internal class CursorWrapper { }
	internal class DefaultESSLFilterEvents { }
	internal class DefaultEWebSocketEvents { }
	internal class DefaultEWhoisEvents { }
	internal class EAtom { }
	internal class ECalDAV { }
	internal class EIMAP { }
	internal class EIPDaemon { }
	internal class EMIME { }
	internal class EMX { }
	internal class ENetCode { }
	internal class ENNTP { }
	internal class EOAuth { }
	internal class EPOP { }
	internal class ESNPP { }
	internal class ESOAP { }
	internal class EXML { }
	internal class EXMPP { }
}
