/*
 * Processes the base buffer djy with routines from akV, using round keys and state the constructor
 * derives once from the key.
 */
using System.Security.Cryptography;

namespace sm190j
{
    internal sealed class akY : gZw
    {
        private uint[] roundKeys = new uint[16];
        private byte[] state = new byte[16];
        private int rounds = 16;

        internal akY(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding, int feedbackSize) : base(iv, 8, 8, mode, padding, feedbackSize)
        {
            // akV.R fills both arrays and returns the round count, replacing the default of 16.
            rounds = akV.R(key, this.roundKeys, this.state);
            dju = true;
            djv = true;
        }

        protected override void dJ()
        {
            // CFB and OFB go to akV.f; every other mode goes to akV.e.
            if (dka == CipherMode.CFB || dka == CipherMode.OFB)
            {
                sm190j.akV.f(base.djy, this.roundKeys, this.state, rounds);
            }
            else
            {
                sm190j.akV.e(base.djy, this.roundKeys, this.state, rounds);
            }
        }
    }
}
