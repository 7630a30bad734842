using System;
using System.Security.Cryptography;

namespace sm190j
{
    internal sealed class gkI : XZf
    {

        // Encapsulated state information for this instance.
        /// <summary>
        /// internal schedule array
        /// </summary>
        private System.UInt32[] subkeys = new System.UInt32[ 18 ];
        /// <summary>
        /// Four 256-entry tables of 32-bit words, all filled by gkR.m from the key, so each
        /// instance holds its own tables and shares none with other instances.
        /// </summary>
        private System.UInt32[] sBox0 = new System.UInt32[ 256 ];
        private System.UInt32[] sBox1 = new System.UInt32[ 256 ];
        private System.UInt32[] sBox2 = new System.UInt32[ 256 ];
        private System.UInt32[] sBox3 = new System.UInt32[ 256 ];




        /// <summary>
        /// Constructor.
        /// </summary>
        internal gkI(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) :
            base(iv, 8, 8, mode, padding)
        {

            // Generate the internal key schedule.
            gkR.m(key, this.subkeys, this.sBox0, this.sBox1, this.sBox2, this.sBox3);
            // These flags are set only after the schedule and tables are filled, so the instance
            // is never marked this way with an empty schedule.
            this.cfy = true;
            this.cfz = true;
        }

        /// <summary>
        /// Encrypts a block of data using the specified parameters.
        /// </summary>
        protected override void Er()
        {

            // Encrypt the temporary block.
            gkR.V(this.cgc, this.subkeys, this.sBox0, this.sBox1, this.sBox2, this.sBox3);


        }

    }

}
