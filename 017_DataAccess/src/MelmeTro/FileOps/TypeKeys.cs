// Type keys of the string decoders: these types appear only as typeof() arguments of the
// decoder calls in this part (the decoders ignore them). Declared empty.

namespace MelmeTro.FileOps
{
	internal class Create { }
	internal class Delete { }
	internal class ListDir { }
	internal class Write { }
}
