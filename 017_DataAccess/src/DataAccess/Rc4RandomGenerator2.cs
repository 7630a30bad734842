/*
 * Produces an RC4 keystream as random bytes. ScheduleKey builds the 256-entry permutation from a
 * secret and resets the two indices. Each GetBytes or GetNonZeroBytes call then continues the
 * stream from the indices saved in state.Slots, so consecutive calls yield consecutive keystream
 * and ScheduleKey has to run first.
 */
using System.Security.Cryptography;

namespace DataAccess
{
    internal sealed class Rc4RandomGenerator2 : RandomNumberGenerator
    {
        private int[] sbox;
        private CacheNode.IntBuffer state;

        public Rc4RandomGenerator2()
        {
            state = new CacheNode.IntBuffer();
            sbox = new int[256];
            this.state.Slots = new int[] { 0, 0 };
        }

        public void ScheduleKey( byte[] secret )
        {
            int i;
            int j;
            int my;
            this.state.Slots[1] = this.state.Slots[0] = 0;
            // A null or empty secret still resets both indices but leaves sbox as it was.
            if ( secret == null || secret.Length == 0 )
                return;

            for ( i = 0; i < 256; i++ )
                this.sbox[i] = i;

            j = 0;
            for ( i = 0; i < 256; i++ ) {
                // The secret's bytes are reused cyclically, so a 5-byte secret supplies secret[0]
                // again at i = 5.
                j = ( j + this.sbox[i] + ( secret[i % secret.Length] ) ) % 256;
                my = this.sbox[i];
                this.sbox[i] = this.sbox[j];
                this.sbox[j] = my;
            }
        }

        public override void GetBytes( byte[] data )
        {
            GetNonZeroBytes( data );
        }

        public override void GetNonZeroBytes( byte[] chars )
        {
            int i;
            int j;
            int my;
            int n;

            if ( chars == null || chars.Length <= 0 )
                return;

            j = this.state.Slots[0];
            n = this.state.Slots[1];

            for ( i = 0; i < chars.Length; i++ ) {
                j = ( j + 1 ) % 256;
                n = ( n + this.sbox[j] ) % 256;
                my = this.sbox[j];
                this.sbox[j] = this.sbox[n];
                this.sbox[n] = my;
                chars[i] = (byte)( this.sbox[( this.sbox[j] + this.sbox[n] ) % 256] % 256 );
            }
            // Both indices are written back after the loop so the next call resumes where this one
            // stopped.
            this.state.Slots[0] = j;
            this.state.Slots[1] = n;
        }
    }
}
