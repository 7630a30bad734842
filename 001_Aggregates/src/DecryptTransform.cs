/*
 * Handles 16-byte blocks on the decrypting side. The constructor keeps one of the two key arrays
 * that KeySchedule.v fills, and ProcessBlock runs dej through the matching routine.
 */
using System.Security.Cryptography;

namespace Aggregates
{
    sealed class DecryptTransform:BlockCipherFeedbackBase
    {
        uint[] roundKeys=new uint[64];
        int rounds=10;

        internal DecryptTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 16, 16, mode, padding) 
        {
            // CFB and OFB keep the first array and use l, like EncryptTransform, because both
            // modes run the block function forward in both directions. Every other mode keeps the
            // second array and uses D.
            bool usesInverseCipher=del!=CipherMode.CFB&&del!=CipherMode.OFB;
            if(!usesInverseCipher) {
                rounds=KeySchedule.v(key,roundKeys,new uint[64]);
            } else {
                rounds=KeySchedule.v(key,new uint[64],roundKeys);
            }
            def=true;
            deg=true;
        }

        override protected void ProcessBlock() {
            bool usesInverseCipher=del!=CipherMode.CFB&&del!=CipherMode.OFB;
            if(!usesInverseCipher) {
                KeySchedule.l(dej,roundKeys,rounds);
            } else {
                KeySchedule.D(dej,roundKeys,rounds);
            }
        }
    }//end of class
}
