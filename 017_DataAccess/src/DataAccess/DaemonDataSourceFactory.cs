using System;
using System.Runtime.InteropServices;
using System.Text;
using MelmeTro.core;

namespace DataAccess {
    internal sealed partial class DaemonDataSourceFactory : MelmeTro.core.IDaemonDSFactory {

        internal static int GetBlockPadding<T>(T algorithm, short a, int b) where T : System.Security.Cryptography.SymmetricAlgorithm {
            // Returns the block size only when a and b combine to 64; otherwise b comes back
            // unchanged.
            if ((b ^ a) - 64 == 0) {
                return algorithm.BlockSize;
            }

            return b;
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct DecodeCache {
            internal TreeNode3 Entries;
        }
    }
}
