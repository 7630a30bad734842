/*
 * Produces an RC4 keystream. Initialize permutes a 256-entry table from the key, and
 * GenerateKeyStream, also reached through GetBytes, steps two indices through the table to fill an
 * array. The indices are saved between calls, so a request for 10 bytes and then 6 gives the same
 * bytes as one 16-byte request.
 */
using System.Security.Cryptography;

namespace App.Messaging
{
    internal sealed class Rc4KeyStream : System.Security.Cryptography.RandomNumberGenerator
    {
        private int[] state = new int[256];
        private int[] indices = new int[2];

        public Rc4KeyStream()
        {
            indices[0] = indices[1] = 0;
        }

        public void Initialize(byte[] key)
        {
            indices[0] = indices[1] = 0;

            // With a null or empty key only the indices are reset, and the table keeps whatever it
            // held before.
            if (key == null || key.Length == 0)
            {
                return;
            }

            for (int index = 0; index < 256; index++)
            {
                state[index] = index;
            }

            int j, swap;
            j = swap = 0;
            for (int n = 0; n < 256; ++n)
            {
                j = (j + state[n] + key[n % key.Length]) & 0xff;
                swap = state[n];
                state[n] = state[j];
                state[j] = swap;
            }

            return;
        }

        /// <summary>
        /// Returns the live table, so any change by the caller alters later output.
        /// </summary>
        public int[] GetPermutation()
        {
            return state;
        }

        public override void GetBytes(byte[] data)
        {
            GenerateKeyStream(data);
        }

        public void GenerateKeyStream(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return;
            }

            int i = indices[0];
            int j = indices[1];
            int swap = 0;
            for (int n = 0; n < data.Length; ++n)
            {
                i = (i + 1) & 0xff;
                j = (j + state[i]) & 0xff;
                swap = state[i];
                state[i] = state[j];
                state[j] = swap;
                data[n] = (byte)(state[(state[i] + state[j]) & 0xff] & 0xff);
            }

            indices[0] = i;
            indices[1] = j;
        }
    }
}
