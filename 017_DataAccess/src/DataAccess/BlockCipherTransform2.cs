namespace DataAccess
{
    using System.Security.Cryptography;

    internal sealed class BlockCipherTransform2 : ModeTransformBase
    {
        private MelmeTro.core.RemoveQualifier.StateBuffer keyState;

        /// <summary>
        /// Block size and feedback unit are both 8 bytes.
        /// </summary>
        internal BlockCipherTransform2(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int feedbackSize) : base(iv, 8, 8, mode, padding, feedbackSize)
        {
            keyState = new MelmeTro.core.RemoveQualifier.StateBuffer();
            keyState.Values = new uint[32];
            // The key is packed into 32 words, so the key bytes must fill that many words.
            ByteWordConverter.BytesToWords(key, 0, keyState.Values);

            ReuseEnabled = true;
            MultiBlockEnabled = true;
        }

        static BlockCipherTransform2()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        protected override void ProcessBlock()
        {
            // CFB and OFB only ever use the cipher to produce a keystream from the feedback
            // register, so decryption in these modes still runs the forward cipher.
            if (Mode == CipherMode.CFB || Mode == CipherMode.OFB)
            {
                ByteWordConverter.EncryptBlock(InputBuffer, keyState.Values);
            }
            else
            {
                ByteWordConverter.DecryptBlock(InputBuffer, keyState.Values);
            }
        }

        internal sealed class FeedbackState
        {
            internal int Offset;
            internal object Tag;
            internal int Length;

            internal FeedbackState()
            {
            }
        }
    }
}
