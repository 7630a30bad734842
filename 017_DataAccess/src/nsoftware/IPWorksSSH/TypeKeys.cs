// Type keys of the string decoders: these types appear only as typeof() arguments of the
// decoder calls in this part (the decoders ignore them). Declared empty.

namespace nsoftware.IPWorksSSH
{
	internal class ECertMgr { }
	internal class EPSClient { }
	internal class ESCP { }
	internal class ESFTP { }
	internal class ESFTPServer { }
	internal class ESSHClient { }
}
