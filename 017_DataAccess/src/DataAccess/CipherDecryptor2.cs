/*
 * Decrypts by keeping one of the two key schedules that ExpandKey builds and applying it to the
 * chained block in ProcessBlock. The mode decides both which schedule is kept and which block
 * routine runs.
 */
namespace DataAccess
{
    internal sealed class CipherDecryptor2 : BlockModeTransform
    {
        /// <summary>
        /// Holds 120 uints for the kept schedule. The round count that ExpandKey returns replaces
        /// the default of 10.
        /// </summary>
        private uint[] keys = new uint[8 * 15];
        private int blockLength = CipherCore.DefaultBlockSize;
        private int rounds = 10;

        internal CipherDecryptor2( byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding,
            int blockSize )
            : base( iv, blockSize, blockSize, mode, padding )
        {
            blockLength = blockSize;
            // CFB and OFB run the forward cipher even when decrypting, so they keep the slot that
            // the encryptor also uses; other modes keep the other slot.
            if ( Mode == System.Security.Cryptography.CipherMode.CFB || Mode == System.Security.Cryptography.CipherMode.OFB ) {
                rounds = CipherCore.ExpandKey( key, blockSize, keys, new uint[8 * 15] );
            } else {
                rounds = CipherCore.ExpandKey( key, blockSize, new uint[8 * 15], keys );
            }
            IsReusable = AllowsMultipleBlocks = true;
        }

        protected override void ProcessBlock()
        {
            if ( Mode == System.Security.Cryptography.CipherMode.CFB || Mode == System.Security.Cryptography.CipherMode.OFB )
                CipherCore.EncryptBlock( ChainBlock, keys, rounds, blockLength );
            else {
                CipherCore.DecryptBlock( ChainBlock, keys, rounds, blockLength );
            }
        }
    }
}
