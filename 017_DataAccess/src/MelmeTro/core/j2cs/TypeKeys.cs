// Type keys of the string decoders: these types appear only as typeof() arguments of the
// decoder calls in this part (the decoders ignore them). Declared empty.

namespace MelmeTro.core.j2cs
{
	internal class DotNetInputStream { }
	internal class DotNetOutputStream { }
	internal class MD2CryptoServiceProvider { }
	internal class OutputStreamWriter { }
}
