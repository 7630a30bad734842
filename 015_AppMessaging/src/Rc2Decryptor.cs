/*
 * Wraps Rc2KeySchedule for 8-byte blocks. The constructor expands the key once, and EncryptBlock,
 * called through EncryptModeBase, applies Rc2KeySchedule.EncryptBlock to workBlock.
 */
namespace App.Messaging
{
    internal sealed class Rc2Decryptor : EncryptModeBase
    {
        private int[] expandedKey;

        internal Rc2Decryptor(byte[] key, byte[] iv, CipherMode2 mode, CacheLevel padding, int feedbackSize)
            : base(iv, 8, 8, mode, padding, feedbackSize)
        {
            expandedKey = Rc2KeySchedule.ExpandKey(key);
            reusable = true;
            multiBlock = true;
        }

        protected override void EncryptBlock()
        {
            Rc2KeySchedule.EncryptBlock(workBlock, expandedKey);
            return;
        }
    }
}
