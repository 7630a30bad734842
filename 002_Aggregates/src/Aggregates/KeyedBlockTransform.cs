/*
 * Sets up a 16-byte block transform that, whatever the mode, fills roundKeys as the second
 * argument of CipherCore2.G. It runs every block through CipherCore2.w with the round count G
 * returned.
 */
using System.Security.Cryptography;
namespace Aggregates {
  internal sealed class KeyedBlockTransform : BlockTransformBase {
    private uint[] roundKeys = new uint[64];
    private int rounds = 10;
    internal KeyedBlockTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : 
        base(iv, 16, 16, mode, padding) {
      this.rounds = CipherCore2.G(key, this.roundKeys, new uint[64]);
      this.bzr = true;
      this.bzs = true;
    }
    protected override void TransformBlocks() {
      CipherCore2.w(this.bzv, this.roundKeys, this.rounds);
    }
  }
}
