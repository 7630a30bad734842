/*
 * Two sealed transforms, each keeping its own key tables: one 18-entry and four 256-entry uint
 * arrays, sized as in Blowfish. Each constructor fills them from the key through NZR.T, and the
 * overridden hooks then pass bvz and those tables to NZR. NZi always calls NZR.r, while NZA picks
 * NZR.r or NZR.h by cipher mode.
 */
using Microsoft.VisualBasic;
namespace sm190w {

    internal sealed class NZi : NZE {
        //変数
        private uint[] pArray = new uint[18];
        private uint[] sBox0 = new uint[256];
        private uint[] sBox1 = new uint[256];
        private uint[] sBox2 = new uint[256];
        private uint[] sBox3 = new uint[256];

        //コンストラクタ
        internal NZi(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) :
            base(iv, 8, 8, mode, padding) {

            NZR.T(key, pArray, sBox0, sBox1, sBox2, sBox3);

            bvv = true;
            bvw = true;
        }

        //ブロック処理
        protected override void Bv() {
            NZR.r(bvz, pArray, sBox0, sBox1, sBox2, sBox3);
        }
    }

    internal sealed class NZA : NZB {
        //変数
        private uint[] pArray = new uint[18];
        private uint[] sBox0 = new uint[256];
        private uint[] sBox1 = new uint[256];
        private uint[] sBox2 = new uint[256];
        private uint[] sBox3 = new uint[256];

        //コンストラクタ
        internal NZA(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) :
            base(iv, 8, 8, mode, padding) {

            NZR.T(key, pArray, sBox0, sBox1, sBox2, sBox3);

            bvv = true;
            bvw = true;
        }

        //ブロック処理
        protected override void Bs() {
            // CFB and OFB run the block function forward in both directions, so these modes use
            // the same NZR.r call as NZi; every other mode takes NZR.h.
            if (bwb == System.Security.Cryptography.CipherMode.CFB || bwb == System.Security.Cryptography.CipherMode.OFB) {
                NZR.r(bvz, pArray, sBox0, sBox1, sBox2, sBox3);
            } else {
                NZR.h(bvz, pArray, sBox0, sBox1, sBox2, sBox3);
            }
        }
    }
}
