// Type keys of the string decoders: these types appear only as typeof() arguments of the
// decoder calls in this part (the decoders ignore them). Declared empty.

namespace MelmeTro
{
	internal class MIRORELEventService { }
}

namespace MelmeTro.ODBC.Remoting.Internals
{
	internal class ODBCMethods
	{
		internal class ႳႼႷ { }
	}
}
