// Type keys of the string decoders: these types appear only as typeof() arguments of the
// decoder calls in this part (the decoders ignore them). Declared empty.

namespace nsoftware.IPWorksEncrypt
{
	internal class DefaultEDESEvents { }
	internal class DefaultEJWSEvents { }
	internal class DefaultEPoly1305Events { }
	internal class DefaultERC2Events { }
	internal class DefaultETEAEvents { }
	internal class EAES { }
	internal class ECAST { }
	internal class EDSA { }
	internal class EElgamal { }
	internal class EEzCrypt { }
	internal class EIDEA { }
	internal class EOpenPGP { }
	internal class ERSA { }
	internal class ETEA { }
	internal class ETripleDES { }
	internal class ETwofish { }
	internal class EXMLSig { }
}
