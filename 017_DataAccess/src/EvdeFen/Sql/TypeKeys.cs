// Type keys of the string decoders: these types appear only as typeof() arguments of the
// decoder calls in this part (the decoders ignore them). Declared empty.

namespace EvdeFen.Sql
{
	internal class ForeignKeyTypes { }
	internal class IConvertibleObject { }
	internal class IWarningsSupport { }
	internal class SqlCallSPStatement { }
	internal class SqlKillStatement { }
	internal class SqlUpdatability { }
}
