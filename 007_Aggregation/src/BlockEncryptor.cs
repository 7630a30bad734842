using System;

namespace Aggregation
{
    /// <summary>
    /// 加密演算法實作類別。
    /// </summary>
    internal sealed class BlockEncryptor : CipherTransformBase
    {

        /// <summary>
        /// 長度為 16 的陣列，存放虛擬金鑰，用來執行運算。
        /// </summary>
        private UInt32[] subKeys = new UInt32[16];

        /// <summary>
        /// 長度為 16 個位元組陣列，用來儲存 (key) 計算出來的虛擬金鑰。
        /// </summary>
        private Byte[] keyBytes = new Byte[16];

        /// <summary>
        /// 儲存演算法金鑰的長度。
        /// </summary>
        private Int32 keyLength = 16;

        /// <summary>
        /// 初始化 <see cref="BlockEncryptor"/> 類別的新執行個體，其為 <see cref="CipherTransformBase"/> 與
        /// <see cref="BlockEncryptor"/> 類別所有初始化動作的進入點。
        /// </summary>
        /// <param name="key">設定演算法共用的密鑰。</param>
        /// <param name="iv">設定演算法初始向量 (IV)。</param>
        /// <param name="mode">設定演算法編碼處理的串連模式。</param>
        /// <param name="padding">設定演算法編碼處理的填補方式。</param>
        /// <param name="feedbackSize">設定演算法編碼處理的回饋大小。</param>
        internal BlockEncryptor(Byte[] key, Byte[] iv, System.Security.Cryptography.CipherMode mode,
            System.Security.Cryptography.PaddingMode padding, Int32 feedbackSize)
            : base(iv, (64 / 8), (64 / 8), mode, padding, feedbackSize)
        {
            //設定密鑰
            this.keyLength = BlockCipherCore.mT(key, subKeys, keyBytes);

            //設定標籤，演算法完整
            this.dhh = true;
            // Both flags are set only after mT has filled subKeys and keyBytes and returned
            // keyLength. Anything gated on them therefore sees a finished key schedule. Moving
            // these lines above the mT call would let the base class treat the transform as ready
            // while the arrays still hold their initial contents.
            this.dhi = true;
        }

        /// <summary>
        /// 以虛擬金鑰對目前的區塊執行加密運算。
        /// </summary>
        protected override void EncryptBlocks()
        {
            //密碼編譯或轉換加密演算法
            BlockCipherCore.ri(dhm, subKeys, keyBytes, keyLength);
        }

    } // class

} // namespace.
