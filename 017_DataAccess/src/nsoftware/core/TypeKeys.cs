// Type keys of the string decoders: these types appear only as typeof() arguments of the
// decoder calls in this part (the decoders ignore them). Declared empty.

namespace nsoftware.core
{
	internal class IBlowfishEvents { }
	internal class IDesEvents { }
	internal class IEzcryptEvents { }
	internal class IGzipEvents { }
	internal class IIdeaEvents { }
	internal class IRc2Events { }
	internal class IRijndaelEvents { }
	internal class ISevenzipEvents { }
	internal class ITarEvents { }
	internal class ITeaEvents { }
	internal class ITripledesEvents { }
	internal class ITwofishEvents { }
	internal class MultilineEditorForm { }
}
