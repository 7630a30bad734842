// Type keys of the string decoders: these types appear only as typeof() arguments of the
// decoder calls in this part (the decoders ignore them). Declared empty.

namespace MySQL.Core
{
	internal class MySqlErrorPacket { }
	internal class MySqlFieldPacket { }
	internal class MySqlInitialHandshakePacket { }
	internal class MySqlOKPacket { }
	internal class MySqlPacket { }
	internal class MySqlPrepareOKPacket { }
	internal class MySqlProtocol { }
	internal class MySqlUtilities { }
}
