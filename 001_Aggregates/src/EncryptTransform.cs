/*
 * Encrypts 16-byte blocks. It keeps the first key array from KeySchedule.v and runs KeySchedule.l
 * over dej once for each block.
 */
using System.Security.Cryptography;

namespace Aggregates
{
    sealed class EncryptTransform:BlockCipherTransformBase
    {
        uint[] roundKeys=new uint[64];
        int rounds=10;

        internal EncryptTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 16, 16, mode, padding) 
        {
            rounds=KeySchedule.v(key,roundKeys,new uint[64]);
            def=true;
            deg=true;
        }

        override protected void EncryptBlock() {
            KeySchedule.l(dej,roundKeys,rounds);
        }
    }//end of class
}
