/*
 * Plugs a 16-byte-block cipher into Fea: the constructor fills subKeys and sBoxes from the key
 * once, and each later aU call reuses both arrays on dtp.
 */
namespace so190b {
    using System;
    using System.Security.Cryptography;

    internal sealed class Fav : Fea {
        private uint[] subKeys = new uint[40]; // encryption subkeys.
        private uint[] sBoxes = new uint[1024]; // key dependent SBoxes

        internal Fav (byte[] key, byte[] iv, CipherMode cipherMode, PaddingMode paddingMode, Int32 feedbackSize) :
            base (iv, 16, 16, cipherMode, paddingMode, feedbackSize) {
            // Fae.R writes the key schedule into the two arrays allocated above, so their sizes of
            // 40 and 1024 must match what it fills.
            Fae.R (key, subKeys, sBoxes);
            dtl = true;
            dtm = true;
        }

        protected override void aU () {
            // Only CFB and OFB go to Fae.F; every other mode goes to Fae.B.
            bool isStreamMode = (dtr == CipherMode.CFB || dtr == CipherMode.OFB);
            if (isStreamMode)
                Fae.F (dtp, subKeys, sBoxes);
            else
                Fae.B (dtp, subKeys, sBoxes);
        }
    }
}
