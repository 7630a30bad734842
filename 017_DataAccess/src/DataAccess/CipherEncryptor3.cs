/*
 * Encrypts every chained block, in any mode, with the schedule ExpandKey writes into its third
 * argument and the round count it returns.
 */
namespace DataAccess
{
    internal sealed class CipherEncryptor3 : CipherModeTransform
    {
        private uint[] encryptionKeys;
        private NetworkUtilities.ParseState roundState;

        internal CipherEncryptor3( byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode,
            System.Security.Cryptography.PaddingMode padding, int blockSize )
            : base( iv, blockSize, blockSize, mode, padding )
        {
            encryptionKeys = new uint[8 * 15];
            PendingBytes = CipherCore.DefaultBlockSize;
            roundState.Value = 10;
            // PendingBytes ends up as the block size in bytes, and ProcessBlock passes it to
            // EncryptBlock as the block length.
            PendingBytes = blockSize;
            roundState.Value = CipherCore.ExpandKey( key, blockSize, encryptionKeys, new uint[8 * 15] );
            IsReusable = AllowsMultipleBlocks = true;
        }

        protected override void ProcessBlock()
        {
            CipherCore.EncryptBlock( ChainBlock, encryptionKeys, roundState.Value, PendingBytes );
        }
    }
}
