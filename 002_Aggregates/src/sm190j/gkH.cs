using System;
using System.Security.Cryptography;

namespace sm190j
{
    internal sealed class gkH : XZT
    {
        private uint[] keySchedule = new uint[ 16 ];
        private byte[] keyBytes = new byte[ 16 ];
        /// <summary>
        /// The 16 is only a default, because the constructor always replaces it with the count
        /// returned by gkM.s for the given key.
        /// </summary>
        private Int32 roundCount = 16;

        /// <summary>
        /// Constructor.
        /// </summary>
        internal gkH(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) :
            base(iv, 8, 8, mode, padding)
        {

            // Generate the internal key schedule.
            this.roundCount = gkM.s( key, keySchedule, keyBytes );
            // These flags are set only after gkM.s has filled keySchedule and keyBytes and set the
            // round count.
            this.cfy = true;
            this.cfz = true;
        }

        /// <summary>
        /// Transforms a block of data using the specified parameters.
        /// </summary>
        protected override void Ea()
        {

            // Determine which transform method to use.
            bool boolUICRYPTO = (this.cge != CipherMode.CFB && this.cge != CipherMode.OFB);
            // CFB and OFB go through gkM.y. Every other mode, ECB and CBC included, goes through
            // gkM.e. Both calls use the same schedule, key bytes and round count.
            if (boolUICRYPTO)
            {
                // Transform the temporary block.
                gkM.e( this.cgc, this.keySchedule, this.keyBytes, this.roundCount );
            }
            else
            {
                // Transform the temporary block.
                gkM.y(this.cgc, keySchedule, keyBytes, this.roundCount);
            }

        }

    }

}
