// Type keys of the string decoders: these types appear only as typeof() arguments of the
// decoder calls in this part (the decoders ignore them). Declared empty. Kerberos is also the type of
// TypeRouter's holder field that only the left-out KerberosClient sets (README).

namespace nsoftware.Sys.Internal.Public
{
	internal class Kerberos { }
}
