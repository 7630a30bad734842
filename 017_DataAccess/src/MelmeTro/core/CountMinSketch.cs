using System;
using System.Linq;

namespace MelmeTro.core
{
    public class CountMinSketch
    {
        static readonly int PRIME = int.MaxValue;
        int numHashes;
        int size;
        int[,] table;
        long[] coeffA, coeffB;
        MurmurHash3 hashFunc;
        int HASH_SEED;

        public CountMinSketch(double delta, double epsilon)
        {
            // Width sets the error bound. For example, epsilon 0.01 gives ceil(2.718/0.01) = 272
            // counters per row.
            size = (int)Math.Ceiling(Math.E / epsilon);
            // Depth sets the confidence. For example, delta 0.01 gives ceil(ln 100) = 5 rows.
            numHashes = (int)Math.Ceiling(Math.Log(1.0 / delta));

            // initialize coefficients
            initCoeffs();

            // initialize hash
            hashFunc = new MurmurHash3();

            // initialize table sizes
            table = new int[numHashes, size];
        }

        public void Add(string key)
        {
            // A non-negative x keeps the row hash's modulo from going negative.
            int keyHash = hash(key) & int.MaxValue;

            // for each hash function/table
            for (int i = 0; i < numHashes; i++)
            {
                // get bucket 
                int bucket = hash(i, keyHash);

                // increment counter
                table[i, bucket]++;
            }
        }

        // returns count estimate for key
        public int Get(string key)
        {
            int minVal = int.MaxValue;
            int keyHash = hash(key) & int.MaxValue;

            // loop over hash functions/tables
            for (int i = 0; i < numHashes; i++)
            {
                // determine bucket
                int bucket = hash(i, keyHash);

                // check minVal
                minVal = Math.Min(table[i, bucket], minVal);
            }
            // Counters only ever grow, so the smallest row is never below the true count.
            return minVal;
        }

        // generates 32bit hash for key specified
        private int hash(string key)
        {
            return hashFunc.Hash32(key, HASH_SEED);
        }

        // hash function for sketch row
        private int hash(int i, int x)
        {
            // coeffA and x are both below 2^31, so their product stays below 2^62 and cannot
            // overflow a long. Every term is non-negative, so the bucket always falls in [0,
            // size).
            return (int)((coeffA[i] * x + coeffB[i]) % PRIME % size);
        }

        // initialize hash function coefficients
        private void initCoeffs()
        {
            coeffA = new long[numHashes];
            coeffB = new long[numHashes];
            Random random = new Random();

            // generate seed for hash
            HASH_SEED = random.Next(PRIME);

            for (int i = 0; i < numHashes; i++)
            {
                // generate big random numbers between 0 and PRIME
                coeffA[i] = (long)(random.NextDouble() * (PRIME - 1));
                coeffB[i] = (long)(random.NextDouble() * (PRIME - 1));
            }
        }
    }
}
