/*
 * Sets up a block transform whose key schedule depends on the cipher mode. The constructor and Ea
 * apply the same CFB/OFB test, which picks the ggP.e array to keep and whether ggP.v or ggP.N
 * handles cgc.
 */
using System.Security.Cryptography;

namespace sm190j {
    internal sealed class ggB : XZT {
        private uint[] keySchedule = new uint[120];
        private int blockSize = ggP.C;
        private int rounds = 10;

        internal ggB(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int size) : base(iv, size, size, mode, padding) {
            blockSize = size;
            // CFB and OFB keep the array passed third to ggP.e, and other modes keep the fourth.
            if (cge == CipherMode.CFB || cge == CipherMode.OFB) {
				rounds = ggP.e(key, size, keySchedule, new uint[120]);
            } else {
				rounds = ggP.e(key, size, new uint[120], keySchedule);
            }

            
            cfy = true;
            cfz = true;

		}

		protected override void Ea() {
            if (cge == CipherMode.CFB || cge == CipherMode.OFB) {
				ggP.v(cgc, keySchedule, rounds, blockSize);
			} else {
				ggP.N(cgc, keySchedule, rounds, blockSize);
            }
        }
    }
}
